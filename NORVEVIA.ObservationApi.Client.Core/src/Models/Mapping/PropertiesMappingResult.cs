namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  using System.Collections.Generic;

  public class PropertiesMappingResult
  {
    public IEnumerable<Property> Properties { get; set; }
    /// <summary>
    /// One entry per property, in the same order as Properties.
    /// </summary>
    public IEnumerable<PropertyConstraints> PropertyConstraints { get; set; }
  }
}
