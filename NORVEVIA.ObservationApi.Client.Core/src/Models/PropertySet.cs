/*
 * A property set record holding only its identifier and ETag.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class PropertySet : IDbTable, IHasETag {
        public string PropertySetId { get; set; }

        public string ETag {get; set; }
    }
}
