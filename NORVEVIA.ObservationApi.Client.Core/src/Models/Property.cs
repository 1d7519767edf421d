/*
 * A property definition with its type, a flag for a single value and an ETag; Constraints is
 * marked Ignore, so SQLite leaves it out of this row.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class Property : IDbTable, IHasETag  {
        public string PropertyId { get; set; }
        public string Name { get; set; }
        public string PropertyTypeId { get; set; }
        public bool IsSingleValueProperty { get; set; }

        public string ETag { get; set; }

        // Wordt in de database bewaard in een andere tabel
        [Ignore]
        public PropertyConstraints Constraints { get; set; }
    }
}
