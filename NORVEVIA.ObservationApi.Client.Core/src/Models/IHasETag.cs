/*
 * Contract for objects exposing a read-only ETag string through this interface.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
  public interface IHasETag
  {
    string ETag { get; }
  }
}
