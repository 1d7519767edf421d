/*
 * Result of mapping property sets: the sets and their set-property entries, kept as two separate
 * sequences.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  using System.Collections.Generic;

  public class PropertySetsMappingResult
  {
    public IEnumerable<PropertySet> PropertySets { get; set; }
    public IEnumerable<PropertySetProperty> PropertySetProperties { get; set; }
  }
}
