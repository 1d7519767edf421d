/*
 * Declares the overview values view. It exposes the user id and its property ids, and it receives
 * properties with values, the selected index once sorting finishes, and refreshed values with the
 * sorted property id.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IObservationOverviewValuesView
    {
        string UserId { get; }
        string[] PropertyIds { get; }

        void SetProperties(IEnumerable<SheetPropertyView> properties, List<ObservationOverviewItem> valuesForView);
        void OnSortingItemsFinished(int selectedItemIndex);
        void RefreshValuesForView(List<ObservationOverviewItem> valuesForView, string sortedPropertyId);
    }
}
