/*
 * An observation round record whose start and end times are both nullable, plus a flag and an
 * ETag.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class ObservationRound : IDbTable, IHasETag {
        public string ObservationRoundId { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public bool IsSingleValuePropertyContainer { get; set; }
        public string ETag { get; set; }
    }
}
