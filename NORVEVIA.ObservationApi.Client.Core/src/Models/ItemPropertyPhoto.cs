/*
 * Links a photo to an item, property and observation round, with an ETag and a flag for a pending
 * upload.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class ItemPropertyPhoto : IDbTable {
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string ObservationRoundId { get; set; }
        public string PhotoId { get; set; }
        public string ETag { get; set; }
        public bool PhotoNeedsToBeUploaded { get; set; }
    }
}
