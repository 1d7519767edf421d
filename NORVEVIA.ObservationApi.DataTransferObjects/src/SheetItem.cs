/*
 * Places one item on a sheet at a Sequence position. The links to the Sheet and Item objects are
 * kept out of the JSON, which leaves SheetId and ItemId.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class SheetItem
    {
        [Required]
        public string SheetId { get; set; }

        [JsonIgnore]
        public virtual Sheet Sheet {get; set;}

        [Required]
        public string ItemId { get; set; }

		[JsonIgnore]
        public virtual Item Item { get; set; }

        [Required]
        public int Sequence { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
