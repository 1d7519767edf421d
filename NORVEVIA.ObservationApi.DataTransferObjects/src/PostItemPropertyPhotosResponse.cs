/*
 * Answers a photo upload with the photo id, the file name and any errors.
 */
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostItemPropertyPhotosResponse
    {
        [Required]
        public string PhotoId { get; set; }

        [Required]
        public string FileName { get; set; }

		private PostItemPropertyPhotoResponseErrorItem[] _errors;
		[Required]
	    public PostItemPropertyPhotoResponseErrorItem[] Errors
	    {
		    // A null field comes back as a new empty array, so readers and the JSON see an empty
		    // list instead of null; each read allocates a new array.
		    get { return _errors ?? new PostItemPropertyPhotoResponseErrorItem[0]; }
		    set { _errors = value; }
	    }
    }
}
