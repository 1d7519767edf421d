/*
 * Records a photo's id, its creation time and the id of the user who created it.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class Photo
    {
        [Required]
        public string PhotoId { get; set; }

        [Required]
        public DateTime DateTimeCreated { get; set; }
       
        [Required]
        public string UserId { get; set; }

        /// <summary>
        /// Never serialized, so only UserId travels, and this stays null after deserializing.
        /// </summary>
        [JsonIgnore]
        public User User { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
