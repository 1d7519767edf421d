/*
 * A property constraint that ties a property to a code table through CodeTableId.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class CodeTableValueConstraints : PropertyConstraints, IDbTable {
        public string CodeTableId { get; set; }
    }
}
