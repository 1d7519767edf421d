/*
 * Places an item on a sheet with an integer Sequence and a subitem flag, and HasLocalChanges
 * starts false, which matches the default for bool.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class SheetItem : IDbTable, IHasETag {
        public SheetItem() {
            HasLocalChanges = false;
        }

        public string SheetId { get; set; }
        public string ItemId { get; set; }
        public int Sequence { get; set; }
        public bool IsSubitem { get; set; }

        public bool HasLocalChanges { get; set; }
        public string ETag { get; set; }
    }
}
