using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class PropertiesPerPageHelper
    {
        /// <summary>
        /// Columns (or property pages) that fit in the width when each gets at least the
        /// presenter's minimum width (in dp), and never fewer than minimum. The overview grid's
        /// default of two (the item column and a property column) keeps a property on each page.
        /// </summary>
        public static int CalculatePropertiesPerPage(IObservationPresenterBase presenter, int availableWidthPx, int minimum = 2)
        {
            var minimumWidthPx = Math.Max(1, (int)DpConverter.DpToPixels(presenter.MinimumPropertyViewWidth));
            return Math.Max(minimum, availableWidthPx / minimumWidthPx);
        }
    }
}
