/*
 * Read model of a property as shown on a sheet, whose sequence and flag columns for items and
 * subitems may be null. A non-null ItemSequence or SubitemSequence makes it an item or a subitem
 * property, so it can be both or neither. Visibility for each view lives in one StateMap, and the
 * three visibility properties read and write its Items, Subitems and Overview entries.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class SheetPropertyView {
        public string PropertyId { get; set; }

        public string Name { get; set; }

        public string PropertyTypeId { get; set; }

        public bool IsSingleValueProperty { get; set; }

        public int? ItemSequence { get; set; }

        public int? SubitemSequence { get; set; }

        public bool? IsReadOnlyItems { get; set; }

        public bool? PhotosAvailableItems { get; set; }

        public bool? IsReadOnlySubitems { get; set; }

        public bool? PhotosAvailableSubitems { get; set; }

        /// <summary>
        /// For example, ItemSequence 3 with SubitemSequence null makes an item property and not a
        /// subitem property.
        /// </summary>
        [Ignore]
        public bool IsItemProperty { get { return ItemSequence.HasValue; } }

        [Ignore]
        public bool IsSubitemProperty { get { return SubitemSequence.HasValue; } }

        /// <summary>
        /// A plain flag that can be set, not derived from the sequences.
        /// </summary>
        [Ignore]
        public bool IsLastItemProperty { get; set; }

        /// <summary>
        /// Built with true as its constructor argument and readonly, so the map itself is never
        /// replaced, only its entries change.
        /// </summary>
        readonly StateMap<PropertiesViewMode, bool> _isVisibleFor = new StateMap<PropertiesViewMode, bool>(true);
        [Ignore]
        public StateMap<PropertiesViewMode, bool> IsVisibleFor { get { return _isVisibleFor; } }
        /// <summary>Is visible for Waarnemingen invoeren: Waar/niet waar.</summary>
        [Ignore]
        public bool IsVisibleForItemRefinement { get { return IsVisibleFor[PropertiesViewMode.Items]; } set { IsVisibleFor[PropertiesViewMode.Items] = value; } }
        /// <summary>Is visible for Metingen invoeren: Waar/niet waar.</summary>
        [Ignore]
        public bool IsVisibleForSubitemRefinement { get { return IsVisibleFor[PropertiesViewMode.Subitems]; } set { IsVisibleFor[PropertiesViewMode.Subitems] = value; } }
        /// <summary>Is visible for Overzicht: Waar/niet waar.</summary>
        [Ignore]
        public bool IsVisibleForOverviewRefinement { get { return IsVisibleFor[PropertiesViewMode.Overview]; } set { IsVisibleFor[PropertiesViewMode.Overview] = value; } }

        public string ETag { get; set; }

        // Wordt in de database bewaard in een andere tabel
        [Ignore]
        public PropertyConstraints Constraints { get; set; }
    }
}
