/*
 * Declares the grid overview presenter, which extends IObservationPresenterBase with lifecycle
 * calls for IObservationOverviewView. It also covers loading values for a visible row range,
 * search and barcode jumps, and support for IObservationOverviewValuesView. Create, resume, pause
 * and destroy are separate calls, and resume also receives the id of the item to select.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IObservationOverviewPresenter : IObservationPresenterBase
    {
        string SortedPropertyId { get; }

        void OnCreateObservationOverviewView(IObservationOverviewView view);
        void OnResumeObservationOverviewView(IObservationOverviewView view, string selectedItemId);
        void OnPauseObservationOverviewView(IObservationOverviewView view);
        void OnDestroyObservationOverviewView(IObservationOverviewView view);

        ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item);
        /// <summary>
        /// Receives the first and last visible row positions, so loading can be limited to that
        /// range.
        /// </summary>
        void LoadPropertyValuesForItemRange(IObservationOverviewView view, int firstVisisbleItemPosition, int lastVisibleItemPosition);
        void SetSelectedListViewSheetItemForOverview(string itemId);
        void JumpToNextMatch(IObservationOverviewView view, string searchTerm);
        void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);
        void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);
        bool OnPropertyDialogClosed(int itemRowPosition, string propertyId);
        void ReopenLastPropertyDialog();
        void JumpToBarcodeMatch(IObservationOverviewView view, string barcode);
    }
}
