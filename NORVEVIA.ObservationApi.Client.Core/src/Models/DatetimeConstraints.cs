/*
 * A property constraint that records the DatetimePrecision type from the DataTransferObjects
 * namespace.
 */
using NORVEVIA.ObservationApi.DataTransferObjects;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class DatetimeConstraints : PropertyConstraints, IDbTable {
        public DatetimePrecision Precision { get; set; }
    }
}
