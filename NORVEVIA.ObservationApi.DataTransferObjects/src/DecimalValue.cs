/*
 * Carries a decimal observation value as a Value subtype.
 */
namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class DecimalValue : Value
    {
        public decimal Decimal { get; set; }
    }
}
