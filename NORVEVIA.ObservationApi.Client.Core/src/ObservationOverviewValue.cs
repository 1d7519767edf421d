/*
 * Holds one displayed property value of an overview row and flags for photo presence, whether it
 * can be edited, and whether it is the item's last property.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationOverviewValue
    {
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string PropertyValueDisplayValue { get; set; }
        public bool HasPhoto { get; set; }
        public bool AllowEdit { get; set; }
        public bool IsLastItemProperty { get; set; }
    }
}
