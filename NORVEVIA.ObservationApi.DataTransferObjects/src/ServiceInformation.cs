/*
 * Describes the service: its id, its version, its minimum component version and the names of the
 * features it supports. It can also carry extra info and app settings, which are left out of the
 * JSON when null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class ServiceInformation
    {
        [Required]
        public string ServiceId { get; set; }

        [Required]
        public string Version { get; set; }

        [Required]
        public string MinimumComponentVersion { get; set; }

        /// <summary>
        /// Required: a null array fails validation, while an empty array passes.
        /// </summary>
        [Required]
        public string[] SupportedFeatures { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ExtraInfo ExtraInfo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AppSettings AppSettings { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
	}
}
