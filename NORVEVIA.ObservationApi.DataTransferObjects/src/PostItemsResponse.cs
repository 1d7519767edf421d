/*
 * Answers an items post with id mappings and errors for each item.
 */
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostItemsResponse
    {
	    private PostItemsResponseIdMappingItem[] _idMappings;
	    private PostItemsResponseErrorItem[] _errors;
		/// <summary>
		/// Both getters turn a null field into a new empty array. Validation and serialization read
		/// through the getters, so they never see null, and the JSON shows an empty list.
		/// </summary>
		[Required]
		public PostItemsResponseIdMappingItem[] IdMappings { get { return _idMappings ?? new PostItemsResponseIdMappingItem[0]; } set { _idMappings = value; } }
        
        [Required]
	    public PostItemsResponseErrorItem[] Errors { get { return _errors ?? new PostItemsResponseErrorItem[0]; } set { _errors = value; } }
    }
}
