using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Fragment = Android.Support.V4.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Overview
{
    /// <summary>
    /// One page of the overview grid: a header with the page's property names and a list with one
    /// row per refined item, each row holding the item's values for those properties. The rows
    /// line up with the activity's fixed item column: the activity scrolls this list to the item
    /// column's position (SetCorrectListViewPosition) and forwards the item column's swipes to it,
    /// and this list's scrolling moves the item column along. A tap on an editable cell selects
    /// the item and opens the PropertyDialogFragment for the cell.
    /// </summary>
    public class ObservationOverviewValuesFragment : Fragment, IObservationOverviewValuesView, IOnValueViewClickedListener
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private const string ArgsContextId = "Args.ContextId";
        private const string ArgsUserId = "Args.UserId";
        private const string ArgsSheetId = "Args.SheetId";
        private const string ArgsColumnWidth = "Args.ColumnWidth";
        private const string ArgsPosition = "Args.Position";
        private const string ArgsPropertyIds = "Args.PropertyIds";

        /// <summary>
        /// Sent by ObservationOverviewActivity after the items were set, sorted or refined.
        /// </summary>
        internal const string ActionSortingItemsFinished = "local_intent_OnSortingItemsFinished";
        internal const string ExtraSelectedItemIndex = "local_intent_extra_SelectedItemIndex";

        private LinearLayout _llHeadersContent;
        private RecyclerView _recyclerView;
        private LinearLayoutManager _layoutManager;
        private ObservationOverviewRecylcerAdapter _adapter;
        private SortingItemsFinishedReceiver _sortingItemsFinishedReceiver;
        private List<TextView> _headerViews = new List<TextView>();
        private List<SheetPropertyView> _properties = new List<SheetPropertyView>();
        private int _selectedItemIndex = -1;

        private PropertyDialogFragment _propertyDialogFragment;

        /// <summary>
        /// The cell of the last opened dialog, kept until the presenter accepts its close, so the
        /// dialog can be reopened after a value error.
        /// </summary>
        private string _dialogPropertyId;
        private int _dialogRowPosition;

        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        public string UserId { get { return Arguments.GetString(ArgsUserId); } }

        private string SheetId { get { return Arguments.GetString(ArgsSheetId); } }

        private int ColumnWidth { get { return Arguments.GetInt(ArgsColumnWidth); } }

        private int Position { get { return Arguments.GetInt(ArgsPosition); } }

        public string[] PropertyIds { get { return Arguments.GetStringArray(ArgsPropertyIds); } }

        /// <summary>
        /// The list of value rows; null while the page has no view.
        /// </summary>
        public RecyclerView RecyclerView { get { return _recyclerView; } }

        /// <summary>
        /// The open cell editor, or null.
        /// </summary>
        public PropertyDialogFragment PropertyDialogFragment { get { return _propertyDialogFragment; } }

        /// <summary>
        /// Resolved from the host activity on each use, so it is only valid while the fragment is
        /// attached.
        /// </summary>
        private IObservationOverviewPresenter Presenter
        {
            get
            {
                var hasObservationPresenter = Activity as IHasObservationPresenter;
                var presenter = hasObservationPresenter == null ? null : hasObservationPresenter.ObservationPresenterBase as IObservationOverviewPresenter;
                if (presenter == null)
                {
                    throw new ApplicationException("ObservationOverviewValuesFragment can only be used within an activity that has an observation overview presenter");
                }
                return presenter;
            }
        }

        private bool IsPropertyDialogShowing
        {
            get { return _propertyDialogFragment != null && _propertyDialogFragment.Dialog != null && _propertyDialogFragment.Dialog.IsShowing; }
        }

        /// <summary>
        /// A page shows as many columns as it has property ids, each columnWidth pixels wide;
        /// propertiesPerPage (the most a page holds) is not needed for that.
        /// </summary>
        public static Fragment NewInstance(string contextId, string userId, string sheetId, int propertiesPerPage, int columnWidth, int position, string[] propertyIds)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            bundle.PutString(ArgsUserId, userId);
            bundle.PutString(ArgsSheetId, sheetId);
            bundle.PutInt(ArgsColumnWidth, columnWidth);
            bundle.PutInt(ArgsPosition, position);
            bundle.PutStringArray(ArgsPropertyIds, propertyIds);
            return new ObservationOverviewValuesFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Registered for the whole life of the fragment, so pages that are off screen are
            // refreshed too.
            _sortingItemsFinishedReceiver = new SortingItemsFinishedReceiver(this);
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(Activity).RegisterReceiver(_sortingItemsFinishedReceiver, new IntentFilter(ActionSortingItemsFinished));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ObservationOverviewValuesView, container, false);

            _llHeadersContent = view.FindViewById<LinearLayout>(Resource.Id.llHeadersContent);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            // The activity casts the layout manager to LinearLayoutManager to read and set the
            // scroll position.
            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var overviewView = Activity as IObservationOverviewView;
            if (overviewView != null)
            {
                _selectedItemIndex = overviewView.SelectedItemIndex;
            }

            // The presenter answers with SetProperties.
            Presenter.GetPropertiesAndValuesForObservationOverviewValuesView(this);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (_adapter != null)
            {
                _adapter.SetValueViewClickedListener(null);
            }
            _adapter = null;
            _recyclerView = null;
            _layoutManager = null;
            _llHeadersContent = null;
            _headerViews.Clear();
        }

        public override void OnDestroy()
        {
            if (_sortingItemsFinishedReceiver != null)
            {
                Android.Support.V4.Content.LocalBroadcastManager.GetInstance(Activity).UnregisterReceiver(_sortingItemsFinishedReceiver);
                _sortingItemsFinishedReceiver = null;
            }

            base.OnDestroy();
        }

        public void SetProperties(IEnumerable<SheetPropertyView> properties, List<ObservationOverviewItem> valuesForView)
        {
            _properties = properties.ToList();

            if (_recyclerView == null)
            {
                Log.Debug(m => m("SetProperties - page {0} has no view", Position));
                return;
            }

            CreateHeaders(Presenter.SortedPropertyId);

            // The number of cells per row must equal the number of properties, because every
            // item gets one value per property.
            _adapter = new ObservationOverviewRecylcerAdapter(valuesForView, _properties.Count, ColumnWidth, _properties, Presenter);
            _adapter.SetValueViewClickedListener(this);
            _adapter.SelectedItemIndex = _selectedItemIndex;
            _recyclerView.SetAdapter(_adapter);
        }

        public void RefreshValuesForView(List<ObservationOverviewItem> valuesForView, string sortedPropertyId)
        {
            if (_adapter == null)
            {
                return;
            }

            _adapter.SetOverviewItems(valuesForView);
            MarkSortedPropertyHeader(sortedPropertyId);
        }

        public void OnSortingItemsFinished(int selectedItemIndex)
        {
            if (_adapter == null)
            {
                return;
            }

            // The rows follow the new order of the items; the presenter answers with
            // RefreshValuesForView.
            Presenter.RefreshValuesForObservationOverviewValuesView(this);
            SetSelectedItem(selectedItemIndex);
        }

        /// <summary>
        /// Takes the property ids of a new refinement; the page's columns are rebuilt with them.
        /// </summary>
        public void SetNewProperties(string[] propertyIds)
        {
            Arguments.PutStringArray(ArgsPropertyIds, propertyIds);

            if (_recyclerView != null)
            {
                Presenter.GetPropertiesAndValuesForObservationOverviewValuesView(this);
            }
        }

        /// <summary>
        /// Scrolls the rows to the item column's first visible row and its offset.
        /// </summary>
        public void SetCorrectListViewPosition(int firstVisibleItem, int scrollTop)
        {
            if (_layoutManager == null)
            {
                return;
            }

            _layoutManager.ScrollToPositionWithOffset(firstVisibleItem, scrollTop);
        }

        /// <summary>
        /// Rebinds the visible rows, so values loaded while this page was not the current one are
        /// shown.
        /// </summary>
        public void RefreshVisisbleRecyclerViewItems()
        {
            if (_adapter == null)
            {
                return;
            }

            var first = _layoutManager.FindFirstVisibleItemPosition();
            var last = _layoutManager.FindLastVisibleItemPosition();
            if (first == RecyclerView.NoPosition || last < first)
            {
                return;
            }

            _adapter.NotifyItemRangeChanged(first, last - first + 1);
        }

        public void SetSelectedItem(int index)
        {
            var oldIndex = _selectedItemIndex;
            _selectedItemIndex = index;

            if (_adapter == null)
            {
                return;
            }

            _adapter.SelectedItemIndex = index;
            if (oldIndex >= 0 && oldIndex < _adapter.ItemCount)
            {
                _adapter.NotifyItemChanged(oldIndex);
            }
            if (index >= 0 && index < _adapter.ItemCount)
            {
                _adapter.NotifyItemChanged(index);
            }
        }

        public void OnValueViewClicked(string propertyId, string sheetItemId, int rowPosition)
        {
            if (IsPropertyDialogShowing)
            {
                return;
            }

            // The dialog edits the selected item, so the tapped row's item is selected first; the
            // presenter also moves the selection in the item column.
            Presenter.SetSelectedListViewSheetItemForOverview(sheetItemId);

            _dialogPropertyId = propertyId;
            _dialogRowPosition = rowPosition;
            ShowPropertyDialog();
        }

        /// <summary>
        /// Opens the last cell's dialog again after the presenter refused to close it (the
        /// message about the value error has been acknowledged).
        /// </summary>
        public void ReopenDialog()
        {
            if (_dialogPropertyId == null || IsPropertyDialogShowing)
            {
                return;
            }

            ShowPropertyDialog();
        }

        /// <summary>
        /// The presenter accepted the dialog's close.
        /// </summary>
        public void DialogClosed()
        {
            _propertyDialogFragment = null;
            _dialogPropertyId = null;
        }

        /// <summary>
        /// Empties the row's values, so its next bind reads them again from the presenter.
        /// </summary>
        public void RefreshItemAtIndex(int index)
        {
            if (_adapter == null)
            {
                return;
            }

            _adapter.ClearItemAtIndex(index);
        }

        private void ShowPropertyDialog()
        {
            _propertyDialogFragment = PropertyDialogFragment.NewInstance(ContextId, UserId, SheetId, _dialogPropertyId, _dialogRowPosition);
            // Shown in the activity's manager, where PropertyPhotoView looks for it by its tag.
            _propertyDialogFragment.Show(Activity.SupportFragmentManager, PropertyDialogFragment.TagPropertyDialog);
        }

        private void CreateHeaders(string sortedPropertyId)
        {
            _llHeadersContent.RemoveAllViews();
            _headerViews.Clear();

            foreach (var property in _properties)
            {
                var headerView = new TextView(Activity);
                headerView.LayoutParameters = new LinearLayout.LayoutParams(ColumnWidth, ViewGroup.LayoutParams.MatchParent)
                {
                    LeftMargin = (int)DpConverter.DpToPixels(16)
                };
                headerView.SetMaxLines(2);
                headerView.Ellipsize = TextUtils.TruncateAt.End;
                headerView.Gravity = GravityFlags.CenterVertical;
                headerView.Text = Presenter.GetPropertyName(property);

                _llHeadersContent.AddView(headerView);
                _headerViews.Add(headerView);
            }

            MarkSortedPropertyHeader(sortedPropertyId);
        }

        /// <summary>
        /// The header of the property the items are sorted by is shown in the focus colour.
        /// </summary>
        private void MarkSortedPropertyHeader(string sortedPropertyId)
        {
            for (int i = 0; i < _headerViews.Count; i++)
            {
                var isSorted = sortedPropertyId != null && _properties[i].PropertyId == sortedPropertyId;
                _headerViews[i].SetTextColor(Resources.GetColor(isSorted ? Resource.Color.blue_focus : Resource.Color.black));
            }
        }

        /// <summary>
        /// Holds the fragment weakly, so a registered receiver does not keep a dropped page alive.
        /// </summary>
        private class SortingItemsFinishedReceiver : BroadcastReceiver
        {
            private readonly WeakReference<ObservationOverviewValuesFragment> _fragmentWeak;

            public SortingItemsFinishedReceiver(ObservationOverviewValuesFragment fragment)
            {
                _fragmentWeak = new WeakReference<ObservationOverviewValuesFragment>(fragment);
            }

            public override void OnReceive(Context context, Intent intent)
            {
                ObservationOverviewValuesFragment fragment;
                if (_fragmentWeak.TryGetTarget(out fragment))
                {
                    fragment.OnSortingItemsFinished(intent.GetIntExtra(ExtraSelectedItemIndex, 0));
                }
            }
        }
    }
}
