/*
 * Edits the sort options of either items or subitems and passes each change to the presenter at
 * once. The context id and the view type come from the arguments. OnResume asks the presenter for
 * the sortable properties and the current options. The fragment keeps its own copy in
 * _currentOptions. Each user action copies it, changes one field, stores the new copy and sends it
 * to the presenter, and UpdateViews then redraws the spinner and buttons. UpdateViews and the
 * spinner refill set _isUpdatingViews, so the spinner selections they make in code are not sent
 * back as edits. All handlers do nothing until options have arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Fragment = Android.Support.V4.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    /// <summary>
    /// Sort options of items or of subitems: the property to sort by (or none), its order
    /// (ascending, descending, with photo first, without photo first) and, for items, whether
    /// items with or without subitems come first. Every change goes to the presenter at once.
    /// </summary>
    public class RefineSortFragment : Fragment, IRefineSortView
    {
        private const string ArgsContextId = "Args.ContextId";
        private const string ArgsViewType = "Args.ViewType";

        /// <summary>
        /// Text of spinner position 0. Position p greater than 0 shows _sortableProperties[p - 1].
        /// </summary>
        private const string NoSortPropertyText = "(none)";

        private IRefinePresenter _presenter;
        private Spinner _spnProperties;
        private Button _btnPropertySortAsc;
        private Button _btnPropertySortDesc;
        private Button _btnPropertySortHasPhoto;
        private Button _btnPropertySortNoPhoto;
        private Button _btnPropertySortHasSubitems;
        private Button _btnPropertySortNoSubitems;
        private View _btnResetSortPropertySettings;

        /// <summary>
        /// Starts empty so that UpdateViews and the spinner handler can run before the presenter
        /// sends properties.
        /// </summary>
        private List<SheetPropertyView> _sortableProperties = new List<SheetPropertyView>();
        /// <summary>
        /// Null until SetCurrentSortOptions; every handler checks for this.
        /// </summary>
        private SheetRefinementSortOptions _currentOptions;

        /// <summary>
        /// Set while the views are being updated from the options, so the spinner's selection
        /// event is not taken for the user's choice.
        /// </summary>
        private bool _isUpdatingViews;

        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        /// <summary>
        /// Chooses the options class that CopyOptions creates and whether the subitem sort row is
        /// shown.
        /// </summary>
        public ObservationSortViewType ViewType { get { return (ObservationSortViewType)Arguments.GetInt(ArgsViewType); } }

        public static RefineSortFragment NewInstance(string contextId, ObservationSortViewType viewType)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            bundle.PutInt(ArgsViewType, (int)viewType);
            return new RefineSortFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var context = ObservationApiContextManager.Instance.GetContext(ContextId);
            if (context == null) throw new ApplicationException(String.Format("Unable to create presenter. No context with id {0}", ContextId));

            _presenter = context.CreateRefinePresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.RefineSortView, container, false);
            var translator = ObservationApiContextManager.Instance.GetContext(ContextId).Translator;

            // Any view type other than Items is treated as subitems for the title and the subitem
            // row.
            var isItemsView = ViewType == ObservationSortViewType.Items;
            view.FindViewById<TextView>(Resource.Id.txtSortItemsTitle).Text = string.Format("Sort {0}", translator.Translate(isItemsView ? "items" : "subitems"));

            _btnResetSortPropertySettings = view.FindViewById<View>(Resource.Id.btnResetSortPropertySettings);
            _btnResetSortPropertySettings.Click += OnBtnResetClick;

            // Subitems have no subitems of their own, so only items sort by having them.
            view.FindViewById<View>(Resource.Id.llPropertySortOptionsSubitems).Visibility = isItemsView ? ViewStates.Visible : ViewStates.Gone;
            // The subitem buttons are wired even when their row is hidden, so OnDestroyView can
            // unhook all of them without checking.
            _btnPropertySortHasSubitems = view.FindViewById<Button>(Resource.Id.btnPropertySortHasSubitems);
            _btnPropertySortHasSubitems.Text = string.Format("With {0} first", translator.Translate("subitems"));
            _btnPropertySortHasSubitems.Click += OnBtnHasSubitemsClick;
            _btnPropertySortNoSubitems = view.FindViewById<Button>(Resource.Id.btnPropertySortNoSubitems);
            _btnPropertySortNoSubitems.Text = string.Format("Without {0} first", translator.Translate("subitems"));
            _btnPropertySortNoSubitems.Click += OnBtnNoSubitemsClick;

            _spnProperties = view.FindViewById<Spinner>(Resource.Id.spnProperties);
            // The handler ignores selections made while _isUpdatingViews is set, so only changes
            // outside UpdateViews and the adapter refill count as edits.
            _spnProperties.ItemSelected += OnSpinnerItemSelected;

            _btnPropertySortAsc = view.FindViewById<Button>(Resource.Id.btnPropertySortAsc);
            _btnPropertySortAsc.Click += OnBtnAscClick;
            _btnPropertySortDesc = view.FindViewById<Button>(Resource.Id.btnPropertySortDesc);
            _btnPropertySortDesc.Click += OnBtnDescClick;
            _btnPropertySortHasPhoto = view.FindViewById<Button>(Resource.Id.btnPropertySortHasPhoto);
            _btnPropertySortHasPhoto.Click += OnBtnHasPhotoClick;
            _btnPropertySortNoPhoto = view.FindViewById<Button>(Resource.Id.btnPropertySortNoPhoto);
            _btnPropertySortNoPhoto.Click += OnBtnNoPhotoClick;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Answers with SetSortableProperties and SetCurrentSortOptions.
            _presenter.OnResumeSortView(this);
        }

        public override void OnDestroyView()
        {
            _btnResetSortPropertySettings.Click -= OnBtnResetClick;
            _btnPropertySortHasSubitems.Click -= OnBtnHasSubitemsClick;
            _btnPropertySortNoSubitems.Click -= OnBtnNoSubitemsClick;
            _spnProperties.ItemSelected -= OnSpinnerItemSelected;
            _btnPropertySortAsc.Click -= OnBtnAscClick;
            _btnPropertySortDesc.Click -= OnBtnDescClick;
            _btnPropertySortHasPhoto.Click -= OnBtnHasPhotoClick;
            _btnPropertySortNoPhoto.Click -= OnBtnNoPhotoClick;
            base.OnDestroyView();
        }

        public void SetSortableProperties(IEnumerable<SheetPropertyView> properties)
        {
            // ToList takes a snapshot, and the spinner indexes match this list.
            _sortableProperties = properties.ToList();

            // The first entry stands for no sort property.
            var names = new List<string> { NoSortPropertyText };
            names.AddRange(_sortableProperties.Select(p => p.Name));

            _isUpdatingViews = true;
            // A new adapter can move the selection to (none); the flag keeps that from being taken
            // as the user clearing the sort property.
            _spnProperties.Adapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, names);
            _isUpdatingViews = false;

            // The presenter's two answers can come in either order. If the options came first,
            // UpdateViews ran against an empty list and chose (none); this call moves the spinner
            // to the stored property.
            if (_currentOptions != null)
            {
                UpdateViews();
            }
        }

        /// <summary>
        /// The view keeps its own copy, so its edits reach the loader only through SetSortOptions.
        /// </summary>
        public void SetCurrentSortOptions(SheetRefinementSortOptions options)
        {
            _currentOptions = CopyOptions(options);
            UpdateViews();
        }

        private SheetRefinementSortOptions CopyOptions(SheetRefinementSortOptions options)
        {
            SheetRefinementSortOptions copy;
            // The type follows this fragment's ViewType rather than the type of the options passed
            // in. With null options the copy keeps the defaults of its constructor, which the
            // reset handler relies on.
            if (ViewType == ObservationSortViewType.Items)
            {
                copy = new SheetRefinementItemSortOptions();
            }
            else
            {
                copy = new SheetRefinementSubitemSortOptions();
            }

            if (options != null)
            {
                copy.CopyFrom(options);
            }
            return copy;
        }

        private void UpdateViews()
        {
            _isUpdatingViews = true;

            // Example: with properties [A, B, C] and B's id, FindIndex gives 1 and the spinner
            // goes to position 2. An unknown id gives -1 and position 0.
            var propertyIndex = _sortableProperties.FindIndex(p => p.PropertyId == _currentOptions.SortPropertyId);
            // Position 0 is "no sort property", also for an id that is no longer sortable.
            _spnProperties.SetSelection(_currentOptions.SortPropertyId == null || propertyIndex < 0 ? 0 : propertyIndex + 1);

            // An order needs a property to sort by.
            var hasSortProperty = _currentOptions.SortPropertyId != null;
            SetOrderButton(_btnPropertySortAsc, SortOrder.Ascending, hasSortProperty);
            SetOrderButton(_btnPropertySortDesc, SortOrder.Descending, hasSortProperty);
            SetOrderButton(_btnPropertySortHasPhoto, SortOrder.HasPhoto, hasSortProperty);
            SetOrderButton(_btnPropertySortNoPhoto, SortOrder.NoPhoto, hasSortProperty);

            // With SubitemSortOrder.Default neither subitem button is selected.
            _btnPropertySortHasSubitems.Selected = _currentOptions.SubitemSortOrder == SubitemSortOrder.HasSubitems;
            _btnPropertySortNoSubitems.Selected = _currentOptions.SubitemSortOrder == SubitemSortOrder.NoSubitems;

            _isUpdatingViews = false;
        }

        private void SetOrderButton(Button button, SortOrder sortOrder, bool enabled)
        {
            button.Enabled = enabled;
            // A disabled button is never shown as selected, even if SortOrder still holds that
            // value.
            button.Selected = enabled && _currentOptions.SortOrder == sortOrder;
        }

        /// <summary>
        /// The presenter stores the options; when the sort property changed it also resets the
        /// order and hands the adjusted options back through SetCurrentSortOptions.
        /// </summary>
        private void ApplySortOptions(SheetRefinementSortOptions options)
        {
            // Stored before the presenter call. If the presenter answers with
            // SetCurrentSortOptions during the call, that adjusted copy replaces this one and is
            // not overwritten afterwards. The presenter gets this very instance, and later edits
            // always copy it first instead of changing it.
            _currentOptions = options;
            _presenter.SetSortOptions(this, options);
            UpdateViews();
        }

        private void OnSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isUpdatingViews || _currentOptions == null)
            {
                return;
            }

            var options = CopyOptions(_currentOptions);
            // Position 0 or a position past the list clears the property. Example: position 2 with
            // three properties picks _sortableProperties[1].
            options.SortPropertyId = e.Position <= 0 || e.Position > _sortableProperties.Count ? null : _sortableProperties[e.Position - 1].PropertyId;
            ApplySortOptions(options);
        }

        private void SetSortOrder(SortOrder sortOrder)
        {
            // Without a sort property an order click is ignored, which matches the disabled order
            // buttons.
            if (_currentOptions == null || _currentOptions.SortPropertyId == null)
            {
                return;
            }

            var options = CopyOptions(_currentOptions);
            options.SortOrder = sortOrder;
            ApplySortOptions(options);
        }

        private void SetSubitemSortOrder(SubitemSortOrder subitemSortOrder)
        {
            // This runs in the subitems view too, although that view hides the row with these
            // buttons.
            if (_currentOptions == null)
            {
                return;
            }

            var options = CopyOptions(_currentOptions);
            options.SubitemSortOrder = subitemSortOrder;
            ApplySortOptions(options);
        }

        private void OnBtnAscClick(object sender, EventArgs e)
        {
            SetSortOrder(SortOrder.Ascending);
        }

        private void OnBtnDescClick(object sender, EventArgs e)
        {
            SetSortOrder(SortOrder.Descending);
        }

        private void OnBtnHasPhotoClick(object sender, EventArgs e)
        {
            SetSortOrder(SortOrder.HasPhoto);
        }

        private void OnBtnNoPhotoClick(object sender, EventArgs e)
        {
            SetSortOrder(SortOrder.NoPhoto);
        }

        private void OnBtnHasSubitemsClick(object sender, EventArgs e)
        {
            SetSubitemSortOrder(SubitemSortOrder.HasSubitems);
        }

        private void OnBtnNoSubitemsClick(object sender, EventArgs e)
        {
            SetSubitemSortOrder(SubitemSortOrder.NoSubitems);
        }

        /// <summary>
        /// Back to the sheet's own order: no sort property, no order, no subitem order.
        /// </summary>
        private void OnBtnResetClick(object sender, EventArgs e)
        {
            if (_currentOptions == null)
            {
                return;
            }

            // A new options object of this view's type with the three sort fields set to none.
            // Before any options have arrived, the guard above makes reset do nothing.
            var options = CopyOptions(null);
            options.SortPropertyId = null;
            options.SortOrder = SortOrder.Default;
            options.SubitemSortOrder = SubitemSortOrder.Default;
            ApplySortOptions(options);
        }
    }
}
