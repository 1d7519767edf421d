/*
 * Declares the refinement presenter that serves three refine views: select-properties, settings
 * and sort. It supplies them with refinable item and subitem properties, flags and setters, and
 * CanCloseRefineDialog lets the dialog ask before it closes.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IRefinePresenter
    {
        SheetPropertyView[] RefinableItemProperties { get; }

        SheetPropertyView[] RefinableSubitemProperties { get; }

        bool IsRefineSubitemPropertiesEnabled { get; }

        bool IsSubitemRefinementAllowed { get; }

        bool CanCloseRefineDialog(IRefineDialog dialog);

        void OnResumeObservationOverviewSelectPropertiesView(IRefineSelectPropertiesView view, PropertiesViewMode mode);

        void OnResumeObservationSettingsView(IRefineSettingsView view);
        void SetObservationItemRefinement(IRefineSettingsView view, ItemRefinement itemRefinement);

        void OnResumeSortView(IRefineSortView view);
        void SetSortOptions(IRefineSortView view, SheetRefinementSortOptions options);
    }
}
