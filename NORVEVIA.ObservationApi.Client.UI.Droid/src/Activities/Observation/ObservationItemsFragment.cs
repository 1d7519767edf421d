/*
 * Shows a sheet's items in a RecyclerView and acts as the items view for the observation presenter
 * supplied by the host activity. The fragment's lifecycle callbacks report to that presenter,
 * which calls back into the public methods to fill the list, select and scroll to an item,
 * announce inserts and removals, and tint or hide the toolbar buttons. The adapter and layout
 * manager are created when the view is created, and later item lists replace the adapter's
 * contents rather than the adapter itself. Many callbacks go through Activity.RunOnUiThread, so
 * the presenter can call them from other threads. The search box and FIND button exist only
 * between ShowSearchEditText and RemoveSearchEditText.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Adapters;
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Support.V4.Content;
    using Android.Support.V7.Widget;
    using Android.Text;
    using Android.Util;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
    using Core.Interfaces.Presenters;
    using Core.Interfaces.Views;
    using Core.Logging;
    using ZXing.Mobile;

    public class ObservationItemsFragment : Android.Support.V4.App.Fragment, IObservationItemsView
    {
        /// <summary>
        /// Set only by ShowSearchEditText and cleared by RemoveSearchEditText, so code that reads
        /// it assumes the search row is showing.
        /// </summary>
        private EditText _searchBox;
        private LinearLayout _searchHolder;
        private Button _searchButton;
        private ImageButton _btnSetDefaultPropertyValues;
        private ImageButton _refineButton;
        private TextView _refineOptionsTextView;
        private CustomViews.RecyclerViewNoAnimations _itemsRecyclerView;
        private LinearLayoutManager _itemsLayoutManager;
        private ListViewSheetItemRecyclerViewAdapter _itemsRecyclerAdapter;

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private string ContextId
        {
            get
            {
                return Activity.Intent.GetStringExtra(ObservationActivity.ParameterContextId);
            }
        }

        /// <summary>
        /// Read from the host activity's launching intent on every access; GetStringExtra gives
        /// null when the extra is missing.
        /// </summary>
        public string UserId
        {
            get
            {
                return Activity.Intent.GetStringExtra(ObservationActivity.ParameterUserId);
            }
        }
        public string SheetId
        {
            get
            {
                return Activity.Intent.GetStringExtra(ObservationActivity.ParameterSheetId);
            }
        }

        /// <summary>
        /// Looked up through the host activity on every access instead of being cached; a host
        /// without IHasObservationPresenter makes every presenter call throw.
        /// </summary>
        private IObservationPresenter Presenter
        {
            get
            {
                var iHasObservationPresenter = Activity as IHasObservationPresenter;
                if (iHasObservationPresenter == null)
                {
                    throw new ApplicationException("Activity does not implement IHasObservationPresenter");
                }
                return iHasObservationPresenter.ObservationPresenter;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.ObservationItemsView, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The support library calls OnViewCreated before OnActivityCreated, so the adapter and
            // views already exist when the presenter registers this view and starts calling back.
            Presenter.OnCreateObservationItemsView(this);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _searchHolder = View.FindViewById<LinearLayout>(Resource.Id.llSearchHolder);

            _refineButton = View.FindViewById<ImageButton>(Resource.Id.btnRefine);
            _refineButton.Click += RefineButtonOnClick;

            _refineOptionsTextView = View.FindViewById<TextView>(Resource.Id.tvRefinementOptions);

            _btnSetDefaultPropertyValues = View.FindViewById<ImageButton>(Resource.Id.btnSetDefaultPropertyValues);
            _btnSetDefaultPropertyValues.Click += SetDefaultPropertyValuesOnClick;

            _itemsRecyclerView = View.FindViewById<CustomViews.RecyclerViewNoAnimations>(Resource.Id.rvItems);

            _itemsLayoutManager = new LinearLayoutManager(Activity);

            _itemsRecyclerView.SetLayoutManager(_itemsLayoutManager);

            // Starts with an empty list so the RecyclerView has an adapter at once; SetItems and
            // ReloadItems later replace the list in place.
            _itemsRecyclerAdapter = new ListViewSheetItemRecyclerViewAdapter(new List<ListViewSheetItem>(), Presenter, Activity);
            _itemsRecyclerAdapter.ListViewSheetItemClicked += OnListViewSheetItemClicked;

            _itemsRecyclerView.SetAdapter(_itemsRecyclerAdapter);
        }

        private void RefineButtonOnClick(object sender, EventArgs eventArgs)
        {
            // Opening the refine dialog needs the host to implement IRefinableView as well;
            // otherwise the click is logged and ignored.
            var refinableView = Activity as IRefinableView;

            if (refinableView == null)
            {
                Log.Warn(m => m("RefineButtonOnClick - Activity does not implement IRefinableView"));
                return;
            }

            Presenter.OpenRefineDialog(refinableView);
        }

        private void SetDefaultPropertyValuesOnClick(object sender, EventArgs eventArgs)
        {
            Presenter.OpenDefaultDialog();
        }

        public async Task ScanForNavigation()
        {
            // The scanner is initialized with the Application before each scan.
            MobileBarcodeScanner.Initialize(Activity.Application);
            var scanner = new MobileBarcodeScanner();

            var result = await scanner.Scan();

            // No result means no barcode was returned, and the method ends without navigating.
            if (result == null) return;

            // The code after the await may not run on the UI thread, so the presenter call is
            // marshalled; the text is trimmed before matching.
            Activity.RunOnUiThread(() =>
            {
                Presenter.JumpToBarcodeMatch(this, result.Text.Trim());
            });
        }

        /// <summary>
        /// Each call adds a new box and button to the holder, box first and then button;
        /// RemoveSearchEditText removes every child of the holder.
        /// </summary>
        public void ShowSearchEditText()
        {
            _searchBox = new EditText(Activity);

            // A width of 0 with Weight 1 lets the box fill whatever space the FIND button leaves.
            var layoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);

            layoutParams.SetMargins(0, (int)DpConverter.DpToPixels(2), 0, (int)DpConverter.DpToPixels(2));

            layoutParams.Weight = 1;

            _searchBox.LayoutParameters = layoutParams;

            _searchHolder.AddView(_searchBox);

            _searchBox.SetPadding(0, (int)DpConverter.DpToPixels(6), 0, (int)DpConverter.DpToPixels(6));

            _searchBox.SetCompoundDrawablesWithIntrinsicBounds(Resources.GetDrawable(Resource.Drawable.ic_action_search), null, null, null);

            _searchBox.SetTextSize(ComplexUnitType.Sp, 20);

            _searchBox.SetTextColor(Resources.GetColor(Resource.Color.default_text_color));

            _searchBox.SetMaxLines(1);

            // The keyboard's Done key is labelled "Find" and raises EditorAction, so pressing it
            // does the same as tapping FIND.
            _searchBox.SetImeActionLabel("Find", ImeAction.Done);

            _searchBox.ImeOptions = ImeAction.Done;

            _searchBox.InputType = InputTypes.TextVariationFilter;

            _searchBox.EditorAction += SearchBoxOnEditorAction;

            // Search Button
            _searchButton = new Button(Activity);

            _searchButton.Text = "FIND";

            _searchButton.SetTextColor(Activity.Resources.GetColor(Resource.Color.blue_focus));

            _searchButton.SetBackgroundResource(Resource.Drawable.button_selector);

            _searchButton.SetTextSize(ComplexUnitType.Sp, 18);

            var searchButtonLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, (int)DpConverter.DpToPixels(40));

            searchButtonLayoutParams.SetMargins((int)DpConverter.DpToPixels(5), (int)DpConverter.DpToPixels(5), 0, (int)DpConverter.DpToPixels(5));

            _searchButton.LayoutParameters = searchButtonLayoutParams;

            _searchHolder.AddView(_searchButton);

            _searchButton.Click += SearchButtonOnClick;
        }

        private void SearchButtonOnClick(object sender, EventArgs eventArgs)
        {
            JumpToNextMatchAndCloseKeyboard();
        }

        /// <summary>
        /// Every editor action runs the search, whatever action id it carries.
        /// </summary>
        private void SearchBoxOnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            JumpToNextMatchAndCloseKeyboard();
        }

        /// <summary>
        /// Sends the box's current text to the presenter, then hides the keyboard using the token
        /// of whichever view has focus.
        /// </summary>
        void JumpToNextMatchAndCloseKeyboard()
        {
            Presenter.JumpToNextMatch(this, _searchBox.Text);

            var inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            inputManager.HideSoftInputFromWindow(Activity.Window.CurrentFocus.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Assumes ShowSearchEditText has run, because _searchBox is read here.
        /// </summary>
        public void RemoveSearchEditText()
        {
            _searchHolder.RemoveAllViews();

            var inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);

            // The keyboard is hidden using the box's window token, so this must happen before the
            // field is set to null.
            inputManager.HideSoftInputFromWindow(_searchBox.WindowToken, HideSoftInputFlags.None);

            // Handlers are detached before the fields are cleared so the discarded views keep no
            // reference back to this fragment.
            _searchButton.Click -= SearchButtonOnClick;

            _searchBox.EditorAction -= SearchBoxOnEditorAction;

            _searchBox = null;

            _searchButton = null;
        }

        public override void OnResume()
        {
            base.OnResume();

            Presenter.OnResumeObservationItemsView(this);
        }

        public override void OnPause()
        {
            base.OnPause();

            Presenter.OnPauseObservationItemsView(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Removes the handlers attached in OnViewCreated before the presenter is told the view
            // is gone.
            _refineButton.Click -= RefineButtonOnClick;

            _btnSetDefaultPropertyValues.Click -= SetDefaultPropertyValuesOnClick;

            Presenter.OnDestroyObservationItemsView(this);
        }

        public void NotifyItemRangeChanged(int positionStart, int itemCount)
        {
            // The null check runs inside the UI-thread callback, so it sees the adapter as it is
            // when the callback actually runs.
            Activity.RunOnUiThread(() =>
            {
                if (_itemsRecyclerAdapter == null)
                {
                    return;
                }

                _itemsRecyclerAdapter.NotifyItemRangeChanged(positionStart, itemCount);
            });
        }

        /// <summary>
        /// The adapter takes the new list without a full refresh (forceUpdate false) and is then
        /// told about one removed position, so only that row changes. For example, a list of 5 with
        /// index 2 removed arrives as 4 items and NotifyItemRemoved(2). The callback runs on the UI
        /// thread after the notification, even when there is no adapter.
        /// </summary>
        public void NotifyItemRemoved(List<ListViewSheetItem> items, int index, Action onAfterRemovedAction)
        {
            Activity.RunOnUiThread(() =>
            {
                if (_itemsRecyclerAdapter != null)
                {
                    _itemsRecyclerAdapter.SetSheetItems(items, forceUpdate: false);

                    _itemsRecyclerAdapter.NotifyItemRemoved(index);
                }

                onAfterRemovedAction();
            });
        }

        /// <summary>
        /// Same as NotifyItemRemoved: list swap without a full refresh, one inserted position, then
        /// the callback.
        /// </summary>
        public void NotifyItemInserted(List<ListViewSheetItem> items, int index, Action onAfterInsertedAction)
        {
            Activity.RunOnUiThread(() =>
            {
                if (_itemsRecyclerAdapter != null)
                {
                    _itemsRecyclerAdapter.SetSheetItems(items, forceUpdate: false);

                    _itemsRecyclerAdapter.NotifyItemInserted(index);
                }

                onAfterInsertedAction();
            });
        }

        /// <summary>
        /// Runs on the calling thread, unlike ReloadItems. The adapter is replaced with a forced
        /// refresh, or built if it is missing, then attached only when the RecyclerView has none.
        /// The presenter is told last, once the items are in place.
        /// </summary>
        public void SetItems(List<ListViewSheetItem> items)
        {
            Log.Debug(m => m("SetItems (count: {0})", items.Count));

            Log.Debug(m => m("[SetItems] creating adapter..."));

            using (LogUtils.TimedDebugLog(Log, ms => $"[SetItems] created adapter in {ms} ms."))
            {
                if (_itemsRecyclerAdapter == null)
                {
                    _itemsRecyclerAdapter = new ListViewSheetItemRecyclerViewAdapter(items, Presenter, Activity);
                }
                else
                {
                    _itemsRecyclerAdapter.SetSheetItems(items, forceUpdate: true);
                }
            }

            if (_itemsRecyclerView.GetAdapter() == null)
            {
                Log.Debug(m => m("[SetItems] attaching adapter..."));

                using (LogUtils.TimedDebugLog(Log, ms => $"[SetItems] attached adapter in {ms} ms."))
                {
                    _itemsRecyclerView.SetAdapter(_itemsRecyclerAdapter);
                }
            }

            Presenter.OnAfterListViewSheetItemsSet(this);
        }
        public void ShowItemNotFoundDialog(string title, string message, string buttonText)
        {
            // The dialog cannot be cancelled, so only its single button closes it; the empty
            // handler relies on the dialog closing itself on a button click.
            new AlertDialog.Builder(Activity)
                .SetMessage(message)
                .SetTitle(title)
                .SetPositiveButton(buttonText, (sender, args) => { })
                .SetCancelable(false)
                .Show();
        }

        /// <summary>
        /// A null item throws. Otherwise the item's position is looked up, the selection moves
        /// there, and that row scrolls to the top of the list (offset 0). The refinement text is
        /// then refreshed.
        /// </summary>
        public void SetSelectedItem(ListViewSheetItem item)
        {
            if (item == null)
            {
                throw new ApplicationException("SetSelectedItem - item cannot be null");
            }

            Log.Debug(m => m("SetSelectedItem - item: '{0}'", Presenter.GetDisplayValue(item)));

            if (_itemsRecyclerAdapter == null)
            {
                Log.Error(m => m("SetSelectedItem - _itemsRecyclerAdapter is null"));
                return;
            }

            if (_itemsLayoutManager == null)
            {
                Log.Error(m => m("SetSelectedItem - _itemsLayoutManager is null"));
                return;
            }

            int index = _itemsRecyclerAdapter.GetPositionForListViewSheetItem(item);

            SetSelectedItemIndex(index);

            _itemsLayoutManager.ScrollToPositionWithOffset(index, 0);

            UpdateRefinementText();
        }

        /// <summary>
        /// Both the old and the new position are re-bound, so the old row loses its highlight and
        /// the new one gains it. For example, going from 3 to 7 notifies 3 and then 7; reselecting
        /// 3 notifies 3 twice.
        /// </summary>
        private void SetSelectedItemIndex(int itemIndex)
        {
            int previousItemIndex = _itemsRecyclerAdapter.SelectedItemIndex;

            _itemsRecyclerAdapter.SelectedItemIndex = itemIndex;

            _itemsRecyclerAdapter.NotifyItemChanged(previousItemIndex);

            _itemsRecyclerAdapter.NotifyItemChanged(itemIndex);
        }

        public void NotifyListViewDataSetChanged()
        {
            Activity.RunOnUiThread(() =>
           {
               _itemsRecyclerAdapter.NotifyDataSetChanged();
           });
        }

        /// <summary>
        /// The TextView is looked up by id on each call instead of being kept in a field, and a
        /// missing view is only logged.
        /// </summary>
        public void SetNumberOfItemsText(string text)
        {
            if (View == null)
            {
                Log.Error(m => m("Cannot set Number of items text, Fragment's View is null"));
                return;
            }

            var tvNumberOfItems = View.FindViewById<TextView>(Resource.Id.tvNumberOfItems);
            if (tvNumberOfItems == null)
            {
                Log.Error(m => m("Cannot set Number of items text, numberOfItems TextView not found"));
                return;
            }

            tvNumberOfItems.Text = text;
        }

        /// <summary>
        /// Forwards the tapped item to the presenter, then closes the left drawer only when the
        /// host is an ObservationActivity.
        /// </summary>
        private void OnListViewSheetItemClicked(ListViewSheetItem value, int position)
        {
            Presenter.OnListViewSheetItemClick(this, value);

            var observationActivity = Activity as ObservationActivity;
            if (observationActivity != null)
            {
                observationActivity.CloseLeftDrawer();
            }
        }

        public void UpdateRefinementText()
        {
            var refinementText = Presenter.PropertiesRefinementText;

            // Gone instead of Invisible, so an empty or null refinement text takes up no space in
            // the layout.
            _refineOptionsTextView.Visibility = string.IsNullOrEmpty(refinementText) ? ViewStates.Gone : ViewStates.Visible;

            _refineOptionsTextView.Text = refinementText;
        }

        /// <summary>
        /// Checks for an Activity and an adapter before marshalling; when either is missing it only
        /// logs. The items are replaced with a forced refresh, and the presenter gets the host as
        /// IObservationView, which is null if the host does not implement it.
        /// </summary>
        public void ReloadItems(List<ListViewSheetItem> items)
        {
            Log.Debug(m => m("ReloadItems"));

            if (Activity == null)
            {
                Log.Error(m => m("ObservationItemsFragment.ReloadItems - Items not reloaded, Activity is null"));
                return;
            }

            if (_itemsRecyclerAdapter == null)
            {
                Log.Error(m => m("ObservationItemsFragment.ReloadItems - Items not reloaded, Activity is null"));
                return;
            }

            Activity.RunOnUiThread(() =>
            {
                _itemsRecyclerAdapter.SetSheetItems(items, forceUpdate: true);

                Presenter.OnAfterReloadListViewSheetItems(this, Activity as IObservationView);
            });
        }

        public void SetRefineButtonActive(bool isActive)
        {
            if (Activity != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    // Looked up by id rather than through _refineButton. blue_focus is the normal
                    // tint and defaults_active marks the active state.
                    var refineButton = View.FindViewById<ImageButton>(Resource.Id.btnRefine);

                    if (refineButton != null)
                    {
                        var color = new Color(ContextCompat.GetColor(Context, Resource.Color.blue_focus));

                        if (isActive)
                        {
                            color = new Color(ContextCompat.GetColor(Context, Resource.Color.defaults_active));
                        }

                        refineButton.SetColorFilter(color);
                    }
                });
            }
        }

        public void SetDefaultsButtonVisible(bool isVisible)
        {
            if (_btnSetDefaultPropertyValues != null)
            {
                // Gone, so a hidden button leaves no gap in the toolbar.
                _btnSetDefaultPropertyValues.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Uses the same two tints as SetRefineButtonActive, applied to the defaults button.
        /// </summary>
        public void SetDefaultsButtonActive(bool isActive)
        {
            if (Activity != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    if (_btnSetDefaultPropertyValues != null)
                    {
                        var color = new Color(ContextCompat.GetColor(Context, Resource.Color.blue_focus));

                        if (isActive)
                        {
                            color = new Color(ContextCompat.GetColor(Context, Resource.Color.defaults_active));
                        }

                        _btnSetDefaultPropertyValues.SetColorFilter(color);
                    }
                });
            }
        }
    }
}
