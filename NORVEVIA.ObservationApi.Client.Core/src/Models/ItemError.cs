/*
 * An error for an item, with a numeric ErrorCode and a message, linked to the item by ItemId.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class ItemError : IDbTable {
        public string ItemErrorId { get; set; }
        public string ItemId { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
