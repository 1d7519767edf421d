/*
 * A pair of name and value for application information that implements IDbTable.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class ApplicationInfo : IDbTable {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
