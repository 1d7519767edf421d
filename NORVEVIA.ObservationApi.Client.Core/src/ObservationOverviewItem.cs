/*
 * Holds one row of the observation overview together with its displayed values and flags that mark
 * the row as a parent item or a subitem.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationOverviewItem
    {
        public string ItemId { get; set; }
        /// <summary>
        /// The list is not initialized here, so it stays null until it is assigned.
        /// </summary>
        public List<ObservationOverviewValue> ObservationOverviewValues { get; set; }
        public bool IsParentItem { get; set; }
        public bool IsSubitem { get; set; }
    }
}
