/*
 * Lists date-time precisions; Date is the only member, with value 0.
 */
namespace NORVEVIA.ObservationApi.DataTransferObjects
{
	public enum DatetimePrecision { Date };
}
