/*
 * Treats a sheet, an item and the sheet-item link between them as one list row, and checks on
 * construction that the link's ids match both objects. Equality and hashing use only the link's
 * sheet and item ids, so two rows for the same pairing compare equal whatever their sort value.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    using System;
    using Models;
    public class ListViewSheetItem
    {
        private readonly Sheet _sheet;

        private readonly SheetItem _sheetItem;

        private readonly Item _item;

        /// <summary>
        /// Not used in equality or the hash, so changing it leaves a row's hash unchanged.
        /// </summary>
        public SortValue SortValue { get; set; }


        public ListViewSheetItem(Sheet sheet, SheetItem sheetItem, Item item)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (sheetItem == null)
            {
                throw new ArgumentNullException("sheetItem");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // After these checks the link's ids equal the sheet's and the item's ids, which lets
            // equality look at the link alone.
            if (sheet.SheetId != sheetItem.SheetId)
            {
                throw new ArgumentException("sheet id does not match", "sheetItem");
            }

            if (item.ItemId != sheetItem.ItemId)
            {
                throw new ArgumentException("item id does not match", "item");
            }

            _sheet = sheet;
            _sheetItem = sheetItem;
            _item = item;
        }


        public Sheet Sheet { get { return _sheet; } }
        public SheetItem SheetItem { get { return _sheetItem; } }
        public Item Item { get { return _item; } }

        protected bool Equals(ListViewSheetItem other)
        {
            return Equals(_sheetItem.SheetId, other._sheetItem.SheetId) && Equals(_sheetItem.ItemId, other._sheetItem.ItemId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ListViewSheetItem)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The leading zero term drops out, and unchecked lets the multiply wrap. For
                // example, id hashes 2 and 5 give 794 ^ 5 = 799.
                return (((0 * 397) ^ _sheetItem.SheetId.GetHashCode()) * 397) ^ _sheetItem.ItemId.GetHashCode();
            }
        }
    }
}
