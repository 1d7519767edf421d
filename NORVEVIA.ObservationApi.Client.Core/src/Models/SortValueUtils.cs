/*
 * Each instance serves one kind of key. The first constructor fills only the value and sequence
 * lookups used by GetSortValueForItem. The second fills only the photo set used by
 * GetSortValueHasPhotoForItem, so calling the other method throws a NullReferenceException.
 * Dispose drops all the lookups, and any call after it throws the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// Builds the sort keys of items for one property: from its values (code table values by their
    /// sequence), or from whether the item has photos for it.
    /// </summary>
    public class SortValueUtils : IDisposable
    {
        private Dictionary<string, Value> _valuesByItemId;
        private Dictionary<string, int> _sequenceByCodeTableValueId;
        private HashSet<string> _itemIdsWithPhoto;

        public SortValueUtils(SheetPropertyView property, List<PropertyValue> propertyValues, IEnumerable<CodeTableValue> codeTableValues)
        {
            // Deleted rows and rows without a value are skipped. If an item still has several
            // rows, the first in list order wins: rows [deleted 5, 7, 9] give 7.
            _valuesByItemId = propertyValues
                .Where(pv => !pv.IsDeleted && pv.Value != null)
                .GroupBy(pv => pv.ItemId)
                .ToDictionary(g => g.Key, g => g.First().Value);
            // ToDictionary throws an ArgumentException if two code table values share an id.
            _sequenceByCodeTableValueId = codeTableValues.ToDictionary(c => c.CodeTableValueId, c => c.Sequence);
        }

        public SortValueUtils(List<ItemPropertyPhoto> itemPropertyPhotos)
        {
            _itemIdsWithPhoto = new HashSet<string>(itemPropertyPhotos.Select(p => p.ItemId));
        }

        /// <summary>
        /// Null when the item has no value for the property.
        /// </summary>
        public SortValue GetSortValueForItem(string itemId)
        {
            Value value;
            if (!_valuesByItemId.TryGetValue(itemId, out value))
                return null;

            switch (value)
            {
                // Typed values sort by their underlying value, so numbers, dates and booleans
                // compare as such and not as text.
                case IntegerValue integer:
                    return new SortValue(integer.Integer);
                case DecimalValue decimalValue:
                    return new SortValue(decimalValue.Decimal);
                case BooleanValue boolean:
                    return new SortValue(boolean.Boolean);
                case DatetimeValue datetime:
                    return new SortValue(datetime.Datetime);
                // A code table value sorts by its sequence and not its text, so sequence 2 comes
                // before 10. A null or unknown id gives no key, the same as a missing value.
                case CodeTableValueValue codeTableValue:
                    int sequence;
                    return _sequenceByCodeTableValueId.TryGetValue(codeTableValue.CodeTableValueId ?? "", out sequence) ? new SortValue(sequence) : null;
                default:
                    // Any other value type sorts by its value string, with null turned into "", so
                    // it still gets a key.
                    return new SortValue(value.ToValueString() ?? "");
            }
        }

        public SortValue GetSortValueHasPhotoForItem(string itemId)
        {
            // Every item gets a key here: true if any photo row names the item, false otherwise,
            // and false sorts before true.
            return new SortValue(_itemIdsWithPhoto.Contains(itemId));
        }

        public void Dispose()
        {
            _valuesByItemId = null;
            _sequenceByCodeTableValueId = null;
            _itemIdsWithPhoto = null;
        }
    }
}
