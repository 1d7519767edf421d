/*
 * Image compression levels; None is zero, so the default value means no compression.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public enum CompressionSize
    {
        None = 0,
        Large = 1,
        Medium = 2,
        Small = 3
    }
}
