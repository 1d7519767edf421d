/*
 * Identifies a user by id and username. The user's sheets are kept out of the JSON, and a null
 * ETag is left out.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
	public class User
	{
		[Required]
		public string UserId { get; set; }

		[Required]
		public string Username { get; set; }

		[JsonIgnore]
		public virtual ICollection<Sheet> Sheets { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
	}
}
