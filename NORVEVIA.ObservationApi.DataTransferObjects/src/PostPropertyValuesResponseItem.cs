/*
 * Pairs a TempId with a RealId; it has no validation or JSON attributes.
 */
namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostPropertyValuesResponseItem
    {
        public string TempId { get; set; }
        public string RealId { get; set; }
    }
}
