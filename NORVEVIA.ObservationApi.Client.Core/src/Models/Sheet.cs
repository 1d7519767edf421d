/*
 * A sheet record that ties a user, an observation round and property sets for items and subitems
 * together, with a flag that allows adding subitems.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class Sheet : IDbTable, IHasETag {
        /// <summary>
        /// A new sheet starts in SynchronisationState.None until this is changed.
        /// </summary>
        public Sheet() {
            SynchronisationState = SheetSynchronisationState.None;
        }

        public string SheetId { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string PropertySetId { get; set; }

        public string SubitemPropertySetId { get; set; }

        public string UserId { get; set; }

        public string ObservationRoundId { get; set; }

        public bool AllowAddSubitems { get; set; }

        public SheetSynchronisationState SynchronisationState { get; set; }

        public string ETag { get; set; }
    }
}
