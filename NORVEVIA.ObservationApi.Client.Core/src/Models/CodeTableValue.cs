/*
 * One entry of a code table, linked to it by CodeTableId, with an integer Sequence, display text
 * and ETag.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class CodeTableValue : IDbTable, IHasETag {
        public string CodeTableValueId { get; set; }
        public string CodeTableId { get; set; }
        public int Sequence { get; set; }
        public string DisplayValue { get; set; }
        public string ETag { get; set; }
    }
}
