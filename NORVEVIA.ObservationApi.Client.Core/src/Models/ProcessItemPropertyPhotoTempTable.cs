/*
 * Holds the same keys as ItemPropertyPhoto plus UserId, has no ETag or upload flag, and does not
 * implement IDbTable.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class ProcessItemPropertyPhotoTempTable {
        public string UserId { get; set; }
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string ObservationRoundId { get; set; }
        public string PhotoId { get; set; }
    }
}
