/*
 * Holds the arrays built by the item mapping. Values is keyed by property value ID to match the
 * entries in PropertyValues.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  using System.Collections.Generic;

  public class ItemsMappingResult
  {
    public Item[] Items { get; set; }
    public ItemPropertyPhoto[] ItemPropertyPhotos { get; set; }
    public PropertyValue[] PropertyValues { get; set; }
    public IDictionary<string, Value> Values { get; set; }
    public ItemExtraInfo[] ExtraInfos { get; set; }
    public ProxyUser[] Users { get; set; }
  }
}
