using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class PropertiesPerPageHelper
    {
        /// <summary>
        /// Columns of the overview grid (the item column plus the property columns) that fit in
        /// the width when each gets at least the presenter's minimum width (in dp). Never fewer
        /// than two, so a page always holds a property column.
        /// </summary>
        public static int CalculatePropertiesPerPage(IObservationPresenterBase presenter, int availableWidthPx)
        {
            var minimumWidthPx = Math.Max(1, (int)DpConverter.DpToPixels(presenter.MinimumPropertyViewWidth));
            return Math.Max(2, availableWidthPx / minimumWidthPx);
        }
    }
}
