namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    using Models;

    /// <summary>
    /// One row of the properties list of the selected item: the property, its value as shown and
    /// whether it has photos.
    /// </summary>
    public class ListViewPropertyItem
    {
        public ListViewPropertyItem(SheetPropertyView property, string propertyValueString)
        {
            Property = property;
            PropertyValueString = propertyValueString;
        }

        public SheetPropertyView Property { get; }

        public string PropertyValueString { get; set; }

        public bool HasPhoto { get; set; }
    }
}
