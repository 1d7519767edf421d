/*
 * Result of mapping sheets: the sheets and their sheet items, as arrays.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  public class SheetsMappingResult
  {
    public Sheet[] Sheets { get; set; }
    public SheetItem[] SheetItems { get; set; }
  }
}
