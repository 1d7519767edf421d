/*
 * Declares the refine sort view. It receives the current sort options and the sortable properties,
 * and it reports its ObservationSortViewType.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IRefineSortView
    {
        void SetCurrentSortOptions(SheetRefinementSortOptions options);
        void SetSortableProperties(IEnumerable<SheetPropertyView> properties);

        ObservationSortViewType ViewType { get; }
    }
}
