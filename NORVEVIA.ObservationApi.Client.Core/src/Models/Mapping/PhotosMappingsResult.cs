/*
 * Mapping result that holds mapped photos together with mapped proxy users.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  public class PhotosMappingsResult
  {
    public Photo[] Photos { get; set; }
    public ProxyUser[] Users { get; set; }
  }
}
