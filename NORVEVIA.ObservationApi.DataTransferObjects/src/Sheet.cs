/*
 * Describes a user's observation sheet. It names the property set for its items and, optionally,
 * for subitems, the observation round it belongs to, and its items. The user object is kept out of
 * the JSON, and only UserId travels.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class Sheet
    {
        [Required]
        public string SheetId { get; set; }

        [Required]
        public string PropertySetId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SubitemPropertySetId { get; set; }

        [Required]
        public string UserId { get; set; }

        [JsonIgnore]
        public User User { get; set; }

        [Required]
        public string DisplayName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [Required]
        public string ObservationRoundId { get; set; }

		[Required]
		public virtual Collection<SheetItem> SheetItems { get; set; }

		/// <summary>
		/// One constant drives both the field initializer and the DefaultValue attribute. So the
		/// value dropped on write is the same value restored on read, and a new Sheet starts with
		/// true.
		/// </summary>
		private const bool DefaultAllowAddSubitems = true;
		private bool _allowAddSubitems = DefaultAllowAddSubitems;
		/// <summary>
		/// Only false is written to the JSON; true, the default, is left out.
		/// </summary>
		[DefaultValue(DefaultAllowAddSubitems)]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool AllowAddSubitems { get { return _allowAddSubitems; } set { _allowAddSubitems = value; } }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
