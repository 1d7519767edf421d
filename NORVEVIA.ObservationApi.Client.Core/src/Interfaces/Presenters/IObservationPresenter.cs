/*
 * Declares the item-by-item observation presenter, which extends IObservationPresenterBase. It
 * serves three views, IObservationView, IObservationItemsView and IObservationPropertiesView, each
 * with its own lifecycle calls. It also handles navigation between items and properties and search
 * and barcode jumps, and it exposes the loaded sheet items, items and properties.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IObservationPresenter : IObservationPresenterBase
    {
        void OnCreateObservationView(IObservationView view);
        void OnResumeObservationView(IObservationView view);
        void OnPauseObservationView(IObservationView view);
        void OnDestroyObservationView(IObservationView view);

        /// <summary>
        /// Takes an IRefinableView rather than an IObservationView, so any refinable view can be
        /// passed when returning from the overview.
        /// </summary>
        void OnObservationViewReturnedFromOverview(IRefinableView view);

        void OnCreateObservationItemsView(IObservationItemsView view);
        void OnResumeObservationItemsView(IObservationItemsView view);
        void OnPauseObservationItemsView(IObservationItemsView view);
        void OnDestroyObservationItemsView(IObservationItemsView view);

        void OnResumeObservationPropertiesView(IObservationPropertiesView view);
        void OnPauseObservationPropertiesView(IObservationPropertiesView view);

        void NavigateToNextObservationItem();
        void NavigateToPreviousObservationItem();
        void OnAfterListViewSheetItemsSet(IObservationItemsView view);
        void NavigateToGridOverview(IObservationView view);
        bool OnLeave();
        /// <summary>
        /// The save flag defaults to true when a caller leaves it out.
        /// </summary>
        void NavigateToItem(IObservationView view, ListViewSheetItem listViewSheetItem, bool save = true);
        List<SheetItem> SheetItems { get;  }
        List<Item> Items { get; }
        SheetPropertyView[] Properties { get; }
        string GetSubtitleText(IObservationItemsView view, Item selectedItem);

        void JumpToNextMatch(IObservationItemsView view, string searchTerm);
        void UpdateListViewProperyItem(IObservationPropertiesView view, string propertyId);
        void RefreshPropertyListItem(string propertyId);
        void NavigateToProperty(ListViewPropertyItem listViewPropertyItem);
        void JumpToBarcodeMatch(IObservationItemsView view, string barcode);
        void OnResignActivation();
        bool IsDownloadingPhoto(string photoId);
        string ItemNavigationDisplayValueForCurrentItem();
        void OnListViewSheetItemClick(IObservationItemsView view, ListViewSheetItem item);
        /// <summary>
        /// Receives both the items view and the observation view, so one call can reach both of
        /// them.
        /// </summary>
        void OnAfterReloadListViewSheetItems(IObservationItemsView view, IObservationView observationView);
        void OpenDefaultDialog();
        bool CanLeaveObservationView();
    }
}
