/*
 * An item record with identifier, display text, description, barcode and an optional parent item,
 * and ETag, plus computed flags that SQLite leaves unmapped through Ignore.
 */
using SQLite;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class Item : IDbTable, IHasETag {
        /// <summary>
        /// Sets both flags to false, which is also the default for bool.
        /// </summary>
        public Item() {
            HasSubitems = false;
            IsNewItem = false;
        }

        public string ItemId { get; set; }
        public string DisplayValue { get; set; }
        public string Description { get; set; }
        public string Barcode { get; set; }
        public string ParentItemId { get; set; }
        public bool IsDefaultsPropertyValueContainer { get; set; }
        public bool IsNewItem { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// HasSubitems is not stored, so it reads false after loading until some code sets it.
        /// </summary>
        [Ignore]
        public bool HasSubitems { get; set; }
        [Ignore]
        public bool IsParentItem {
            get {
                return ParentItemId == null;
            }
        }
        [Ignore]
        public bool IsSubitem {
            get {
                return ParentItemId != null;
            }
        }

        public override string ToString() {
            return String.Format("Item: '{0}'", this.ItemId);
        }
    }
}
