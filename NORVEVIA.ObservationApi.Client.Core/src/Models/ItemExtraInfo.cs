/*
 * Extra information for an item, held as a JSON string column next to a Values array that SQLite
 * does not map.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ItemExtraInfo : IDbTable, IHasETag
    {
        ItemExtraInfoValue[] _values;

        public string ItemId { get; set; }

        public string ExtraInfoValuesJsonData { get; set; }

        [Ignore]
        public ItemExtraInfoValue[] Values 
        {
            // Returns a new empty array instead of null when nothing has been assigned.
            get { return _values ?? new ItemExtraInfoValue[0]; }
            set { _values = value; }
        }

        public string ETag {get; set; }
    }
}
