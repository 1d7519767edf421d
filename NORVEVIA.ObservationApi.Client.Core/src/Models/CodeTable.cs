/*
 * A code table record with identifier, name and ETag, whose ToString shows only the identifier.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class CodeTable : IDbTable, IHasETag {
        public string CodeTableId { get; set; }

        public string Name { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// Formats as CodeTable: 'X' for identifier X, and a null identifier gives empty quotes.
        /// </summary>
        public override string ToString() {
            return String.Format("CodeTable: '{0}'", this.CodeTableId);
        }
    }
}
