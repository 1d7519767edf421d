/*
 * Carries a set of code tables together with a set of code table values.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping {
	public class CodeTableMappingResult {
		public IEnumerable<CodeTable> CodeTables { get; set; }

        public IEnumerable<CodeTableValue> CodeTableValues { get; set; }
	}
}
