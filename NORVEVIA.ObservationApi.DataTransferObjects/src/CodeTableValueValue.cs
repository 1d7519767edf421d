/*
 * Carries an observation value that refers to one code table entry by id.
 */
namespace NORVEVIA.ObservationApi.DataTransferObjects
{
	public class CodeTableValueValue : Value
	{
		public string CodeTableValueId { get; set; }
	}
}
