/*
 * Backs the refine screens: item refinement settings, property selection and sort views. It reads
 * and writes all state on the shared SheetItemLoader and keeps none of its own. Each loader access
 * goes through ObservationApiContext, so every call sees the current loader. CanCloseRefineDialog
 * validates only when refined properties changed. Its rules depend on IsOverview, which the
 * overview presenter sets on resume.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class RefinePresenter : PresenterBase, IRefinePresenter
    {
        public RefinePresenter(string contextId) : base(contextId) { }

        /// <summary>
        /// Resolved on every access rather than cached, so it follows whatever loader the context
        /// currently holds.
        /// </summary>
        private ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;

        public bool IsRefineSubitemPropertiesEnabled
        {
            // Checks the unrefined ListViewSheetItems, so this stays true even when the current
            // refinement hides all subitems.
            get { return SheetItemLoader.ListViewSheetItems.Any(x => x.Item.IsSubitem); }
        }

        public SheetPropertyView[] RefinableItemProperties => SheetItemLoader.RefinableItemProperties;
        public SheetPropertyView[] RefinableSubitemProperties => SheetItemLoader.RefinableSubitemProperties;

        public bool IsSubitemRefinementAllowed
        {
            get
            {
                return SheetItemLoader.IsItemRefinementAllowed(ItemRefinement.Subitems, out _);
            }
        }

        /// <summary>
        /// Unchanged properties always allow closing, even if a list is empty. Example: outside the
        /// overview with no item or subitem properties enabled, the message reads "Please enable at
        /// least one property for items, and one property for subitems" and false is returned.
        /// </summary>
        public bool CanCloseRefineDialog(IRefineDialog dialog)
        {
            if (SheetItemLoader.RefinedPropertiesHaveChanged())
            {
                var msg = "";
                if (SheetItemLoader.IsOverview)
                {
                    if (!SheetItemLoader.RefinedOverviewProperties.Any())
                    {
                        msg = "Please enable at least one property";
                    }
                }
                else
                {
                    if (!SheetItemLoader.RefinedItemProperties.Any())
                    {
                        msg = $"Please enable at least one property for {Translator.Translate("items")}";
                    }

                    if (!SheetItemLoader.RefinedSubitemProperties.Any())
                    {
                        if (!string.IsNullOrEmpty(msg))
                        {
                            msg += $", and one property for {Translator.Translate("subitems")}";
                        }
                        else
                        { 
                            msg = $"Please enable at least one property for {Translator.Translate("subitems")}";
                        }
                    }
                }

                if (!string.IsNullOrEmpty(msg))
                {
                    dialog.ShowMessageToUser("Refine", msg, "Ok");
                    return false;
                }
            }

            return true;
        }

        public void OnResumeObservationSettingsView(IRefineSettingsView view)
        {
            view.SetCurrentItemRefinement(SheetItemLoader.ItemRefinement, IsSubitemRefinementAllowed);
        }

        /// <summary>
        /// Overview mode offers every loader property rather than a refinable subset. Any other
        /// mode value throws.
        /// </summary>
        public void OnResumeObservationOverviewSelectPropertiesView(IRefineSelectPropertiesView view, PropertiesViewMode mode)
        {
            switch (mode)
            {
                case PropertiesViewMode.Items:
                    view.SetRefinableProperties(SheetItemLoader.RefinableItemProperties);
                    break;
                case PropertiesViewMode.Subitems:
                    view.SetRefinableProperties(SheetItemLoader.RefinableSubitemProperties);
                    break;
                case PropertiesViewMode.Overview:
                    view.SetRefinableProperties(SheetItemLoader.Properties);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }
        
        /// <summary>
        /// A rejected refinement shows the loader's reason as a toast and resets the view to the
        /// current refinement, so the view does not keep showing the rejected choice.
        /// </summary>
        public void SetObservationItemRefinement(IRefineSettingsView view, ItemRefinement itemRefinement)
        {
            string msg;
            if (SheetItemLoader.IsItemRefinementAllowed(itemRefinement, out msg))
            {
                SheetItemLoader.ItemRefinement = itemRefinement;
            }
            else
            {
                view.ShowToastMessage(msg);
                view.SetCurrentItemRefinement(SheetItemLoader.ItemRefinement, IsSubitemRefinementAllowed);
            }
        }

        public void SetSortOptions(IRefineSortView view, SheetRefinementSortOptions options)
        {
            // CheckSortOptions runs before the type check and may change newOptions and the view.
            // Values are copied into the loader's existing options objects rather than replacing
            // them. View types other than Items and Subitems do nothing.
            switch (view.ViewType)
            {
                case ObservationSortViewType.Items:
                    CheckSortOptions(view, SheetItemLoader.ItemSortOptions, options);
                    if (!(options is SheetRefinementItemSortOptions itemsSortOptions))
                    {
                        throw new ApplicationException(
                            "ItemSortOptions have to be of type SheetRefinementItemSortOptions");
                    }

                    SheetItemLoader.ItemSortOptions.CopyFrom(itemsSortOptions);
                    break;
                case ObservationSortViewType.Subitems:
                    CheckSortOptions(view, SheetItemLoader.SubitemSortOptions, options);
                    if (!(options is SheetRefinementSubitemSortOptions subitemSortOptions))
                    {
                        throw new ApplicationException(
                            "SubitemSortOptions have to be of type SheetRefinementSubitemSortOptions");
                    }

                    SheetItemLoader.SubitemSortOptions.CopyFrom(subitemSortOptions);
                    break;
            }
        }

        public void OnResumeSortView(IRefineSortView view)
        {
            // Any view type other than Items gets the subitem properties and options.
            if (view.ViewType == ObservationSortViewType.Items)
            {
                view.SetSortableProperties(SheetItemLoader.RefinableItemProperties);
                view.SetCurrentSortOptions(SheetItemLoader.ItemSortOptions);
            }
            else
            {
                view.SetSortableProperties(SheetItemLoader.RefinableSubitemProperties);
                view.SetCurrentSortOptions(SheetItemLoader.SubitemSortOptions);
            }
        }

        private void CheckSortOptions(
            IRefineSortView view, SheetRefinementSortOptions oldOptions, SheetRefinementSortOptions newOptions)
        {
            // Changing the sort property resets the order: a new property starts Ascending, and a
            // null property means Default. Keeping the same property keeps whatever order
            // newOptions carries. The adjusted options are pushed back to the view.
            if (oldOptions.SortPropertyId != newOptions.SortPropertyId)
            {
                newOptions.SortOrder = newOptions.SortPropertyId != null ? SortOrder.Ascending : SortOrder.Default;
                view.SetCurrentSortOptions(newOptions);
            }
        }
    }
}
