/*
 * Carries one photo upload. It names the target item, property and observation round, the creating
 * user and the creation time, and holds the file name and the photo content as a string.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostItemPropertyPhotosRequest
    {
        [Required]
        public string ItemId { get; set; }

        [Required]
        public string PropertyId { get; set; }

        [Required]
        public string ObservationRoundId { get; set; }

        [Required]
        public DateTime DateTimeCreated { get; set; }

        [Required]
        public string UserId { get; set; }
                
        [Required]
        public string EncodedBytes { get; set; }

        [Required]
        public string FileName { get; set; }
    }
}
