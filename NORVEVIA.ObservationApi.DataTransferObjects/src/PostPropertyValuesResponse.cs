/*
 * Answers a property values post with id mappings and errors for each value. Both getters return a
 * new empty array in place of a null field, so readers and the JSON never see null.
 */
using System.ComponentModel.DataAnnotations;
namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostPropertyValuesResponse
    {
	    private PostPropertyValuesResponseIdMappingItem[] _idMappings;
	    private PostPropertyValuesResponseErrorItem[] _errors;
		[Required]
		public PostPropertyValuesResponseIdMappingItem[] IdMappings { get { return _idMappings ?? new PostPropertyValuesResponseIdMappingItem[0]; } set { _idMappings = value; } }

        [Required]
	    public PostPropertyValuesResponseErrorItem[] Errors { get { return _errors ?? new PostPropertyValuesResponseErrorItem[0]; } set { _errors = value; } }
    }
}
