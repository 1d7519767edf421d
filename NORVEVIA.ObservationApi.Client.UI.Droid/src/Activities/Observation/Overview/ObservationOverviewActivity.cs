/*
 * Shows a sheet's items as a fixed left column of item rows next to a pager whose pages each show
 * a slice of the chosen properties as value columns, and passes user actions (menu, buttons,
 * search, barcode scans, dialogs) to a presenter built from the context named in the launching
 * intent. Layout happens once: a global-layout callback measures the main layout, derives the
 * column count and width, then builds the pager. The item list and the visible page's values list
 * are kept in step by a scroll listener on that page's list that scrolls the item list to the same
 * row and pixel offset. The same row and offset are stored on the pager adapter so each page can
 * be lined up as it is swiped in. Values are loaded lazily for the visible rows when scrolling
 * stops or after a short delay. Dialogs asked for between OnPause and OnResumeFragments are held
 * as pending flags and shown on resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.BroadcastReceivers;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Object = Java.Lang.Object;
using Thread = Java.Lang.Thread;
using Android.Support.V4.App;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using ZXing.Mobile;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentPagerAdapter = Android.Support.V4.App.FragmentPagerAdapter;
using AndroidActivity = Android.App.Activity;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Overview
{
    /// <summary>
    /// Landscape is fixed, and listing KeyboardHidden and Orientation in ConfigurationChanges makes
    /// Android deliver those changes to the running activity instead of recreating it, so the
    /// measured layout and pager survive them.
    /// </summary>
    [Activity(Label = "Observation Overview", Theme = "@style/ObsApi", ScreenOrientation = ScreenOrientation.Landscape, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class ObservationOverviewActivity : Android.Support.V7.App.AppCompatActivity, IObservationOverviewView, IRefinableView, IHasSubitemContextMenuView, IHasBluetoothDeviceSelectorOptionView, ViewTreeObserver.IOnGlobalLayoutListener, IHasPictureUtility, IDialogInterfaceOnDismissListener, IItemSelectionDialogDismissListener, IHasObservationPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Left-hand item list; it is handed a weak reference to the current page's values list
        /// through DispatchTouchRecyclerViewWeak whenever the page changes.
        /// </summary>
        private FixedGridRecyclerView _recyclerView;
        /// <summary>
        /// Values list of the page now shown, held weakly and replaced on every page sync; read it
        /// through CurrentValuesRecyclerView, which gives null when it is unset or has been
        /// collected.
        /// </summary>
        private WeakReference<RecyclerView> _currentValuesRecyclerView;

        private ViewPager _viewPager;
        private ObservationOverviewPagerAdapter _viewPagerAdapter;
        private LinearLayout _llMain;

        /// <summary>
        /// Set in OnGlobalLayout; one column always goes to the item list, so a page holds
        /// _columnsPerPage - 1 properties.
        /// </summary>
        private int _columnsPerPage;
        /// <summary>
        /// Main layout width divided by _columnsPerPage in integer pixels; used for the left column
        /// and for each value column.
        /// </summary>
        private int _columnWidth;
        /// <summary>
        /// Last page reported by PageSelected; PageScrolled compares against it to tell the swipe
        /// direction.
        /// </summary>
        private int _currentPage;

        private ListViewSheetItemRecyclerViewAdapter _itemsRecyclerAdapter;
        private LinearLayoutManager _itemsLayoutManager;

        private ObservationOverviewActivity.RecylcerScrollListener _rvCurrentValuesScrollListener;
        private IPictureUtility _pictureUtility;

        private EditText _searchBox;
        /// <summary>
        /// Position of the selected row in the current (refined) item list; shifted on row insert
        /// and remove so it keeps pointing at the same item.
        /// </summary>
        private int _selectedItemIndex;
        private ImageButton _btnRefine;
        /// <summary>
        /// Guards against opening a second refine dialog from repeated taps; set before opening,
        /// cleared only in OnDismiss.
        /// </summary>
        private bool _refineDialogOpened;
        private Button _btnFind;
        private ImageButton _btnSetDefaultPropertyValues;
        /// <summary>
        /// Registered in OnResumeFragments and unregistered in OnPause, so barcode broadcasts only
        /// reach this screen while it is in the foreground.
        /// </summary>
        private BarcodeIntentReceiver _barcodeIntentReceiver;

        private const string TagRefineDialog = "TagOverviewRefineDialog";
        private const string TagAddSubitemsDialog = "TagObservationViewAddSubitemsDialog";
        private const string TagDefaultsDialog = "TagDefaultsDialog";

        public const string ParameterContextId = "ContextId";
        public const string ParameterSheetId = "SheetId";
        public const string ParameterUserId = "UserId";
        public const string ParameterSelectedItemId = "SelectedItemId";

        /// <summary>
        /// Request code matched in OnActivityResult to recognise the return from the fullscreen
        /// photo screen.
        /// </summary>
        private const int RequestCodeFullscreenPhoto = 1323;

        /// <summary>
        /// These three read the launching intent's extras on every access; they are null when
        /// NewInstance was not used or an extra was missing.
        /// </summary>
        private string ContextId { get { return Intent.GetStringExtra(ObservationOverviewActivity.ParameterContextId); } }

        public string UserId { get { return Intent.GetStringExtra(ObservationOverviewActivity.ParameterUserId); } }

        public string SheetId { get { return Intent.GetStringExtra(ObservationOverviewActivity.ParameterSheetId); } }

        /// <summary>
        /// True from OnPause until OnResumeFragments; while set, dialogs are not shown through the
        /// fragment manager but stored as pending and shown on resume.
        /// </summary>
        private bool _isStateAlreadySaved;

        private bool _pendingBluetoothDeviceSelectorDialog;

        private const string TagBluetoothDeviceSelectorDialog = "TagBluetoothDeviceSelectorDialog";
        private const string TagItemSelectionDialog = "TagItemSelectionDialog";

        /// <summary>
        /// Arguments of an item selection dialog that was asked for while state was saved; cleared
        /// once the dialog is shown on resume.
        /// </summary>
        private List<ListViewSheetItem> _pendingItemSelectionDialogItems;
        private string _pendingItemSelectionDialogBarcode;
        private bool _pendingItemSelectionDialog;
        /// <summary>
        /// True while an item selection dialog is on screen; further requests are dropped, not
        /// queued, until OnItemSelectionDialogDismissed clears it.
        /// </summary>
        private bool _itemSelectionDialogIsActive;
        private CoordinatorLayout _parentCoordinatorLayout;
        private IObservationOverviewPresenter _presenter;
        /// <summary>
        /// Item id from the intent, handed to the presenter on the first resume only and then
        /// cleared, so later resumes pass null.
        /// </summary>
        private string _selectedItemId;

        /// <summary>
        /// Returns null both when no page has been synced yet and when the weak reference's target
        /// has been collected; callers must handle null.
        /// </summary>
        private RecyclerView CurrentValuesRecyclerView
        {
            get
            {
                if (this._currentValuesRecyclerView == null)
                {
                    return null;
                }

                RecyclerView target;
                if (this._currentValuesRecyclerView.TryGetTarget(out target))
                {
                    return target;
                }
                else
                {
                    Log.Info((m) => m("CurrentValuesRecyclerView - Weak reference has been collected"));
                    return null;
                }

            }
        }

        public IObservationOverviewPresenter ObservationOverviewPresenter { get { return _presenter; } }

        public IObservationPresenterBase ObservationPresenterBase { get { return _presenter; } }

        /// <summary>
        /// This view exposes only the overview presenter; the general observation presenter is
        /// always null and IsOverview is always true here.
        /// </summary>
        public IObservationPresenter ObservationPresenter { get { return null; } }

        public bool IsOverview { get { return true; } }

        public IPictureUtility PictureUtility { get { return this._pictureUtility; } }

        public int SelectedItemIndex { get { return this._selectedItemIndex; } }

        /// <summary>
        /// Null when the pager has no pages; otherwise the fragment at the pager's current
        /// position, fetched through InstantiateItem, which returns the fragment already added for
        /// that page or creates one.
        /// </summary>
        private ObservationOverviewValuesFragment CurrentViewPagerFragment
        {
            get
            {
                if (this._viewPagerAdapter.Count == 0)
                {
                    return null;
                }
                else
                {
                    return this._viewPagerAdapter.GetObservationOverviewValuesFragment(this._viewPager, this._viewPager.CurrentItem);
                }
            }
        }

        /// <summary>
        /// Row count of the current values list, or 0 when the list or its adapter is missing;
        /// ScrollToSelectedItem uses it as the upper clamp.
        /// </summary>
        private int CurrentValuesRecyclerViewItemCount
        {
            get
            {
                if (this.CurrentValuesRecyclerView == null)
                {
                    Log.Error((m) => m("get_CurrentValuesRecyclerViewItemCount - _currentValuesRecyclerView is null"));
                    return 0;
                }
                if (this.CurrentValuesRecyclerView.GetAdapter() == null)
                {
                    Log.Info((m) => m("get_CurrentValuesRecyclerViewItemCount - _currentValuesRecyclerView.GetAdapter() is null"));
                    return 0;
                }
                return this.CurrentValuesRecyclerView.GetAdapter().ItemCount;
            }
        }

        /// <summary>
        /// The pager is not built here because column widths are not known until the first layout
        /// pass; OnGlobalLayout does that once the main layout has a width.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ObservationOverviewView);
            this.RemoveNotificationBar();

            // Create presenter here, so it is always available to other methods, like OptionsItemSelected
            this.CreateObservationPresenter();

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            this._parentCoordinatorLayout = FindViewById<Android.Support.Design.Widget.CoordinatorLayout>(Resource.Id.coordinatorParent);

            this.CreatePictureUtility();

            _btnRefine = FindViewById<ImageButton>(Resource.Id.btnRefine);
            _btnRefine.Click += BtnRefineOnClick;

            _btnSetDefaultPropertyValues = FindViewById<ImageButton>(Resource.Id.btnSetDefaultPropertyValues);
            _btnSetDefaultPropertyValues.Click += SetDefaultPropertyValuesOnClick;

            _btnFind = FindViewById<Button>(Resource.Id.btnFind);
            _btnFind.Click += BtnFindOnClick;

            _viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            _recyclerView = FindViewById<FixedGridRecyclerView>(Resource.Id.rvItems);
            _itemsLayoutManager = new LinearLayoutManager(this);
            _recyclerView.SetLayoutManager(_itemsLayoutManager);
            _searchBox = FindViewById<EditText>(Resource.Id.etSearch);
            _searchBox.EditorAction += (sender, args) =>
            {
                FindNext();
            };

            // The context is looked up again only for its translator to label the items column.
            var context = ObservationApiContextManager.Instance.GetContext(this.ContextId);

            FindViewById<TextView>(Resource.Id.titleLabelItems).Text = context.Translator.Translate("items", upperCaseFirstChar: true);

            // An empty id counts as none, leaving _selectedItemId null.
            string selectedItemId = Intent.GetStringExtra(ParameterSelectedItemId);
            if (!string.IsNullOrEmpty(selectedItemId))
            {
                _selectedItemId = selectedItemId;
            }
			// The presenter learns of the view before the layout listener is registered, so it can
			// supply items and refined properties before OnGlobalLayout needs them.
			ObservationOverviewPresenter.OnCreateObservationOverviewView(this);

            this._llMain = FindViewById<LinearLayout>(Resource.Id.llMain);
            // OnGlobalLayout unregisters itself after its first run, so the column layout is
            // computed only once per activity instance.
            _llMain.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        /// <summary>
        /// Throws ApplicationException when the context manager has no context for the intent's id;
        /// every presenter call below depends on this having succeeded.
        /// </summary>
        private void CreateObservationPresenter()
        {
            var context = ObservationApiContextManager.Instance.GetContext(this.ContextId);
            if (context == null) throw new ApplicationException(String.Format("Unable to create presenter. No context with id {0}", this.ContextId));

            _presenter = context.CreateObservationOverviewPresenter();
        }

        /// <summary>
        /// Shared by the find button and any editor action in the search box; the presenter
        /// searches from the current selection for the next row matching the text, then the soft
        /// keyboard is hidden.
        /// </summary>
        void FindNext()
        {
            ObservationOverviewPresenter.JumpToNextMatch(this, _searchBox.Text);

            var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // Window.CurrentFocus is null when no view has focus; there is then no keyboard to hide.
            imm.HideSoftInputFromWindow(Window.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }

        private void BtnFindOnClick(object sender, EventArgs eventArgs)
        {
            FindNext();
        }

        /// <summary>
        /// The menu content depends on presenter state, which is why selection, Bluetooth and
        /// resume paths call InvalidateOptionsMenu to rebuild it.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            ObservationMenuBuilder.CreateObservationMenu(true, menu, ObservationOverviewPresenter);

            return true;
        }

        /// <summary>
        /// Handled entries return true; Overview and Refine fall through to the base class, and the
        /// toolbar Home button behaves like Back.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case ObservationMenuBuilder.MenuItemShowItemInfo:
                    ObservationOverviewPresenter.OnShowItemInfoClicked(this);
                    return true;
                case ObservationMenuBuilder.MenuItemAddSubitem:
                    ObservationOverviewPresenter.OnAddSubitemClicked(this);
                    return true;
                case ObservationMenuBuilder.MenuItemEditSubitem:
                    ObservationOverviewPresenter.OnEditSubitemClicked(this);
                    return true;
                case ObservationMenuBuilder.MenuItemDeleteSubitem:
                    ObservationOverviewPresenter.OnDeleteSubitemClicked(this);
                    return true;

                case ObservationMenuBuilder.MenuItemSelectBluetoothDevice:
                    ObservationOverviewPresenter.OnSelectBluetoothDeviceClicked(this);
                    return true;
                case ObservationMenuBuilder.MenuItemConnectLastBluetoothDevice:
                    ObservationOverviewPresenter.OnConnectBluetoothDeviceClicked(this);
                    return true;
                case ObservationMenuBuilder.MenuItemScanBarcode:
                    // Scanning is started on a thread-pool task that is not awaited;
                    // ScanForNavigation returns to the UI thread itself before touching the
                    // presenter.
                    Task.Run(() => ScanForNavigation());
                    return true;

                case ObservationMenuBuilder.MenuItemOverview:
                    break;
                case ObservationMenuBuilder.MenuItemRefine:
                    break;
                default:
                    if (item.ItemId == Android.Resource.Id.Home)
                    {
                        OnBackPressed();
                        return true;
                    }
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Opens the camera barcode scanner and waits for it; a null result (the scan ended without
        /// a code) does nothing, otherwise the trimmed text is passed to the presenter on the UI
        /// thread to jump to the matching item.
        /// </summary>
        public async Task ScanForNavigation()
        {
            MobileBarcodeScanner.Initialize(this.Application);

            var scanner = new MobileBarcodeScanner();
            
            var result = await scanner.Scan();
            if (result == null) return;

            RunOnUiThread(() =>
            {
                ObservationOverviewPresenter.JumpToBarcodeMatch(this, result.Text.Trim());
            });
        }

        public void OpenItemInfoDialog(string contextId, string itemId)
        {
            ItemInfoDialogFragment.NewInstance(contextId, itemId).Show(this.SupportFragmentManager, "itemInfoDialog");
        }

        /// <summary>
        /// Only the positive button deletes, through the presenter; the negative button only closes
        /// the dialog.
        /// </summary>
        void IHasSubitemContextMenuView.ShowConfirmDeleteSubitemDialog(string title, string message, string positiveButtonText, string negativeButtonText)
        {
            new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveButtonText, (sender, args) =>
                {
                    ObservationOverviewPresenter.DeleteSubitem(this);
                })
                .SetNegativeButton(negativeButtonText, (sender, args) =>
                {
                })
                .Show();
        }

        /// <summary>
        /// Keeps the selection on the same item: a row inserted at or above it pushes it down one.
        /// Example: selected 5, insert at 3 gives 6; insert at 5 gives 6; insert at 7 leaves 5. The
        /// adapter takes the new list without a full refresh and is told of the single insert,
        /// every page's values are refreshed, the current page selects the inserted row, and the
        /// caller's action runs last.
        /// </summary>
        void IHasSubitemContextMenuView.NotifyItemInserted(List<ListViewSheetItem> items, int index, Action onAfterInsertedAction)
        {
            RunOnUiThread(() =>
            {
                this._selectedItemIndex += (this._selectedItemIndex < index ? 0 : 1);

                this._itemsRecyclerAdapter.SetSheetItems(items, false);
                this._itemsRecyclerAdapter.NotifyItemInserted(index);

                this.RefreshAllValueViews();
                this.CurrentViewPagerFragment.SetSelectedItem(index);

                onAfterInsertedAction();
            });
        }

        /// <summary>
        /// Redraws items.Count rows of the item list starting at index, then refreshes every page's
        /// values.
        /// </summary>
        void IHasSubitemContextMenuView.NotifyItemsChanged(int index, List<ListViewSheetItem> items)
        {
            RunOnUiThread(() =>
            {
                this._itemsRecyclerAdapter.NotifyItemRangeChanged(index, items.Count);
                this.RefreshAllValueViews();
            });
        }

        /// <summary>
        /// Mirror of insertion: removing a row at or above the selection moves it up one. Example:
        /// selected 5, remove 3 gives 4; remove 5 gives 4; remove 7 leaves 5. Removing row 0 while
        /// it is selected gives -1, which ScrollToSelectedItem later resets to 0.
        /// </summary>
        void IHasSubitemContextMenuView.NotifyItemRemoved(List<ListViewSheetItem> items, int index, Action onAfterRemovedAction)
        {
            RunOnUiThread(() =>
            {
                this._selectedItemIndex -= (this._selectedItemIndex < index ? 0 : 1);

                this._itemsRecyclerAdapter.SetSheetItems(items, false);
                this._itemsRecyclerAdapter.NotifyItemRemoved(index);

                this.RefreshAllValueViews();
                onAfterRemovedAction();
            });
        }

        /// <summary>
        /// Finds the presenter's selected item in the refined list and throws when it is absent;
        /// the found position becomes the new selection for the same path the refine dialog uses.
        /// </summary>
        void IHasSubitemContextMenuView.NotifyItemRefinementChanged()
        {
            int refinedItemIndex = ObservationOverviewPresenter.RefinedListViewSheetItems.IndexOf(ObservationOverviewPresenter.SelectedListViewSheetItem);

            if (refinedItemIndex < 0)
            {
                throw new ApplicationException("selected 'list view sheet item' not found in 'refined list view sheet item'-list");
            }

            this.OnRefineItemsFinished(ObservationOverviewPresenter.RefinedListViewSheetItems, refinedItemIndex, false);

        }

        /// <summary>
        /// The selector dialog opens only once Bluetooth is on; when it has to be switched on, the
        /// answer arrives in OnActivityResult under RequestEnableBluetooth.
        /// </summary>
        void IHasBluetoothDeviceSelectorOptionView.OpenBluetoothDeviceSelectorDialog()
        {
            BluetoothHelper.CheckBluetoothEnabled(this, ShowBluetoothSelectorDialog);
        }

        void IHasBluetoothDeviceSelectorOptionView.OnBluetoothDeviceSelectorDialogDeviceSelected()
        {
            ObservationOverviewPresenter.ConnectBluetoothScanner();
        }

        void IHasBluetoothDeviceSelectorOptionView.DisConnectBluetoothDevice()
        {
            ObservationOverviewPresenter.DisconnectBluetoothScanner();
        }

        /// <summary>
        /// Deferred while state is saved, because showing a dialog fragment then is not allowed;
        /// OnResumeFragments retries it. The dialog is given the currently connected device.
        /// </summary>
        private void ShowBluetoothSelectorDialog()
        {
            if (_isStateAlreadySaved)
            {
                _pendingBluetoothDeviceSelectorDialog = true;
                return;
            }
            BluetoothDeviceSelectorDialogFragment.GetInstance(ContextId, ObservationOverviewPresenter.GetConnectedBluetoothDevice()).Show(this.SupportFragmentManager, TagBluetoothDeviceSelectorDialog);
        }

        /// <summary>
        /// Marshalled to the UI thread so callers on any thread can report errors; action text and
        /// callback are optional.
        /// </summary>
        public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null)
        {
            this.RunOnUiThread(() =>
            {
                var snackbar = SnackbarFactory.MakeSnackbar(_parentCoordinatorLayout, message, actionText, buttonAction);

                snackbar.Show();
            });
        }

        /// <summary>
        /// Walks every page, so values change on hidden pages too; since the offscreen limit equals
        /// the page count, those pages stay alive, and InstantiateItem creates any that do not
        /// exist yet.
        /// </summary>
        private void RefreshAllValueViews()
        {
            for (int i = 0; i < _viewPagerAdapter.Count; i++)
            {
                var fragment = _viewPagerAdapter.GetObservationOverviewValuesFragment(this._viewPager, i);

                if (fragment != null)
                {
                    this.ObservationOverviewPresenter.RefreshValuesForObservationOverviewValuesView(fragment);
                }
                else
                {
                    Log.Warn((m) => m("view pager adapter item is not an overview values fragment"));
                }
            }

        }

        /// <summary>
        /// Opens the default property values dialog for this user and sheet.
        /// </summary>
        private void SetDefaultPropertyValuesOnClick(object sender, EventArgs eventArgs)
        {
            DefaultPropertyValuesDialogFragment.NewInstance(ContextId, UserId, SheetId).Show(this.SupportFragmentManager, TagDefaultsDialog);
        }

        /// <summary>
        /// The presenter is asked to open the refine dialog; OpenRefineDialog below is the view
        /// method that actually shows it.
        /// </summary>
        private void BtnRefineOnClick(object sender, EventArgs eventArgs)
        {
            if (_refineDialogOpened == false)
            {
                _refineDialogOpened = true;
                ObservationOverviewPresenter.OpenRefineDialog(this);
            }
        }

        /// <summary>
        /// Sets the guard itself too, so a call that does not come through the button also blocks
        /// further taps until OnDismiss.
        /// </summary>
        public void OpenRefineDialog()
        {
            _refineDialogOpened = true;
            RefineDialogFragment.NewInstance(ContextId, SheetId, true).Show(this.SupportFragmentManager, TagRefineDialog);
        }

        public void SetSearchHint(string hintText)
        {
            _searchBox.Hint = hintText;
        }

        /// <summary>
        /// The utility holds this activity only weakly; OnResumeFragments gives it the current
        /// instance again through UpdateReference.
        /// </summary>
        private void CreatePictureUtility()
        {
            this._pictureUtility = new AndroidPictureUtility(this, this.ContextId, new WeakReference<IHasObservationPresenter>(this));
        }

        /// <summary>
        /// State is marked saved first so dialogs asked for from now on are deferred; the barcode
        /// receiver is dropped here and re-created on resume; the presenter is told last.
        /// </summary>
        protected override void OnPause()
        {
            Log.Debug((m) => m("OnPause"));

            _isStateAlreadySaved = true;

            if (_barcodeIntentReceiver != null)
            {
                this.UnregisterReceiver(_barcodeIntentReceiver);
                _barcodeIntentReceiver = null;
            }

            base.OnPause();
            GCHelper.CollectOnNougat();

			ObservationOverviewPresenter.OnPauseObservationOverviewView(this);
		}

		/// <summary>
		/// Fragment transactions are only allowed once fragments have resumed, so deferred dialogs
		/// are shown here rather than in OnResume. The saved flag is cleared before the pending
		/// dialogs are shown, because both show methods would otherwise defer them again.
		/// </summary>
		protected override void OnResumeFragments()
        {
            base.OnResumeFragments();

            ((AndroidPictureUtility)this._pictureUtility).UpdateReference(this);

            InvalidateOptionsMenu();
	        // The intent's selected item id is passed only on the first resume; clearing it first
	        // makes every later resume pass null.
	        string selectedItemId = _selectedItemId; 
	        _selectedItemId = null;
			ObservationOverviewPresenter.OnResumeObservationOverviewView(this, selectedItemId);

			_isStateAlreadySaved = false;

            if (_pendingItemSelectionDialog)
            {
                ShowItemSelectionDialog(_pendingItemSelectionDialogItems, _pendingItemSelectionDialogBarcode);
                _pendingItemSelectionDialog = false;
                _pendingItemSelectionDialogBarcode = null;
                _pendingItemSelectionDialogItems = null;
            }

            if (_pendingBluetoothDeviceSelectorDialog)
            {
                ShowBluetoothSelectorDialog();
                _pendingBluetoothDeviceSelectorDialog = false;
            }

            // The receiver listens for the presenter's broadcast action and reads the barcode from
            // the presenter's extra key.
            if (_barcodeIntentReceiver == null)
            {
                _barcodeIntentReceiver = new BarcodeIntentReceiver(this, ObservationOverviewPresenter.BarcodeScanIntentExtraBarcode);
                RegisterReceiver(_barcodeIntentReceiver, new IntentFilter(ObservationOverviewPresenter.BarcodeScanIntentAction));
            }
        }

        /// <summary>
        /// While state is saved, the latest request overwrites any earlier pending one. Once
        /// resumed, a dialog is shown only if none is already active.
        /// </summary>
        public void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode)
        {
            if (_isStateAlreadySaved)
            {
                _pendingItemSelectionDialog = true;
                _pendingItemSelectionDialogItems = items;
                _pendingItemSelectionDialogBarcode = barcode;
                return;
            }
            if (!_itemSelectionDialogIsActive)
            {
                ItemSelectionDialogFragment.GetInstance(items, this.ContextId, barcode).Show(this.SupportFragmentManager, TagItemSelectionDialog);
                _itemSelectionDialogIsActive = true;
            }
        }

        public void OnItemSelectionDialogDismissed()
        {
            _itemSelectionDialogIsActive = false;
        }

        /// <summary>
        /// Picture taken and picture chosen both go to the picture utility first, then the
        /// presenter gets the photo view of the property dialog open on the current page, which may
        /// be null. A declined Bluetooth request shows a snackbar. For the fullscreen photo screen,
        /// only the returned intent's action decides whether the photo is deleted; the result code
        /// is not read. Any other code goes to the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == AndroidPictureUtility.DispatchTakePictureIntentActionCode)
            {
                ((AndroidPictureUtility)this.PictureUtility).OnAndroidPictureTaken(resultCode);
                this.ObservationOverviewPresenter.OnAfterPictureTakenFromDialog(GetCurrentPropertyPhotoView());
                return;
            }
            else if (requestCode == AndroidPictureUtility.DispatchChoosePictureIntentActionCode)
            {
                ((AndroidPictureUtility)this.PictureUtility).OnAndroidPictureSelected(resultCode, data);
                this.ObservationOverviewPresenter.OnAfterPictureTakenFromDialog(GetCurrentPropertyPhotoView());
                return;
            }

            if (requestCode == BluetoothHelper.RequestEnableBluetooth)
            {
                if (resultCode == Result.Ok)
                {
                    ShowBluetoothSelectorDialog();
                }
                else
                {
                    ShowBluetoothErrorMessage("Bluetooth has to be enabled to connect with devices.");
                }
                return;
            }
            
            if (requestCode ==RequestCodeFullscreenPhoto)
            {
                if (data != null && data.Action == FullscreenPhotoActivity.ActionDeletePhoto)
                {
                    string photoId = data.GetStringExtra(FullscreenPhotoActivity.ExtrasPhotoId);
                    ObservationOverviewPresenter.DeletePhoto(null, this.PictureUtility, photoId);
                }
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Null when no page exists or the current page has no property dialog open.
        /// </summary>
        private IPropertyPhotoView GetCurrentPropertyPhotoView()
        {
            
            if (this.CurrentViewPagerFragment != null &&
                this.CurrentViewPagerFragment.PropertyDialogFragment != null)
                return this.CurrentViewPagerFragment.PropertyDialogFragment.PropertyPhotoView;
            else
                return null;
        }

        private IPropertyValueView GetCurrentPropertyValueView()
        {
            return this.CurrentViewPagerFragment?.PropertyDialogFragment?.PropertyValueView;
        }

        /// <summary>
        /// Builds the launch intent with the four extras that ContextId, SheetId, UserId and the
        /// selected item id are read back from.
        /// </summary>
        public static Intent NewInstance(Context context, string contextId, string sheetId, string userId, string selectedItemId)
        {
            Intent intent = new Intent(context, typeof(ObservationOverviewActivity));

            intent.PutExtra(ObservationOverviewActivity.ParameterContextId, contextId);
            intent.PutExtra(ObservationOverviewActivity.ParameterSheetId, sheetId);
            intent.PutExtra(ObservationOverviewActivity.ParameterUserId, userId);
            intent.PutExtra(ObservationOverviewActivity.ParameterSelectedItemId, selectedItemId);

            return intent;
        }

        /// <summary>
        /// The presenter is told before the button handlers are detached.
        /// </summary>
        protected override void OnDestroy()
        {
	        ObservationOverviewPresenter.OnDestroyObservationOverviewView(this);
	       
	        _btnRefine.Click -= BtnRefineOnClick;
            _btnSetDefaultPropertyValues.Click -= SetDefaultPropertyValuesOnClick;
            _btnFind.Click -= BtnFindOnClick;

            base.OnDestroy();
        }

        /// <summary>
        /// Not cancelable, so only the OK button closes it; the overload below also runs an action
        /// on OK.
        /// </summary>
        public void ShowMessageToUser(string title, string message)
        {
            new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("OK", (sender, args) => { })
                .Create()
                .Show();
        }

        public void ShowMessageToUser(string title, string message, Action positiveButtonAction)
        {
            new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("OK", (sender, args) => { positiveButtonAction.Invoke(); })
                .Create()
                .Show();
        }

        /// <summary>
        /// Shows an indeterminate spinner titled with the translated items word straight away and
        /// returns it wrapped in a SortingItemsDialog.
        /// </summary>
        public ISortingItemsDialog ShowSortingItemsDialog()
        {
            var context = ObservationApiContextManager.Instance.GetContext(this.ContextId);
            var progressDialog = new ProgressDialog(this);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetTitle(string.Format("Sorting {0}", context.Translator.Translate("items", false)));
            progressDialog.SetMessage("Please wait...");
            progressDialog.Indeterminate = true;
            progressDialog.SetCancelable(false);
            progressDialog.Show();

            return new SortingItemsDialog(progressDialog);
        }

        /// <summary>
        /// Hides the status bar for the whole window.
        /// </summary>
        private void RemoveNotificationBar()
        {
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
        }

        /// <summary>
        /// Builds a fresh adapter on every call. If the pager already exists, pages are told the
        /// sort finished and values load after a delay; before the first layout those steps happen
        /// in InitializeProperties instead. ScrollToSelectedItem does nothing until the pager and a
        /// values list exist.
        /// </summary>
        public void SetItems(List<ListViewSheetItem> items, int selectedItemIndex)
        {
            this._itemsRecyclerAdapter = new ListViewSheetItemRecyclerViewAdapter(items, ObservationOverviewPresenter, this);
            this._itemsRecyclerAdapter.ListViewSheetItemClicked += OnRecyclerAdapterListViewSheetItemClicked;
            this._recyclerView.SetAdapter(this._itemsRecyclerAdapter);

            this.SetSelectedItemIndexInItemsList(selectedItemIndex);

            if (this._viewPagerAdapter != null)
            {
                this.SendSortingItemsFinishedBroadcast(selectedItemIndex);
                this.LoadPropertyValuesForVisibleItemsDelayed();
            }

            this.ScrollToSelectedItem();
        }

        /// <summary>
        /// The fullscreen screen may return a delete request, which OnActivityResult handles under
        /// RequestCodeFullscreenPhoto.
        /// </summary>
        public void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed)
        {
            var intent = FullscreenPhotoActivity.CreateIntent(this, ContextId, photoId, photoPath, deleteAllowed);
            StartActivityForResult(intent, RequestCodeFullscreenPhoto);
        }

        /// <summary>
        /// On the UI thread the item list is fully replaced, the selection set, pages notified,
        /// both lists scrolled to the top and values loaded after a delay;
        /// propertiesHaveBeenRefreshed is not read here.
        /// </summary>
        public void OnRefineItemsFinished(List<ListViewSheetItem> sortedListViewSheetItems, int selectedItemIndex, bool propertiesHaveBeenRefreshed)
        {
            this.RunOnUiThread(() =>
            {
                this.UpdateItems(sortedListViewSheetItems, selectedItemIndex);

                this.SendSortingItemsFinishedBroadcast(selectedItemIndex);

                this.ScrollToTop();

                this.LoadPropertyValuesForVisibleItemsDelayed();

                GCHelper.CollectOnNougat();
            });
        }

        /// <summary>
        /// Pages pick up the new selected index from this in-process broadcast rather than through
        /// direct calls.
        /// </summary>
        private void SendSortingItemsFinishedBroadcast(int selectedItemIndex)
        {
            var notifyIntent = new Intent(ObservationOverviewValuesFragment.ActionSortingItemsFinished);
            notifyIntent.PutExtra(ObservationOverviewValuesFragment.ExtraSelectedItemIndex, selectedItemIndex);

            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(this).SendBroadcast(notifyIntent);

            GCHelper.CollectOnNougat();
        }

        /// <summary>
        /// blue_focus is the idle tint and defaults_active the active one; the button is looked up
        /// again by id on each call.
        /// </summary>
        public void SetRefineButtonActive(bool isActive)
        {
            RunOnUiThread(() =>
            {
                var imageButton = FindViewById<ImageButton>(Resource.Id.btnRefine);

                if (imageButton != null)
                {
                    Color color = new Color(ContextCompat.GetColor(this, Resource.Color.blue_focus));

                    if (isActive)
                    {
                        color = new Color(ContextCompat.GetColor(this, Resource.Color.defaults_active));
                    }

                    imageButton.SetColorFilter(color);
                }

            });
        }

        /// <summary>
        /// Full refresh of the item adapter (true), then the selection is moved and its old and new
        /// rows redrawn.
        /// </summary>
        private void UpdateItems(List<ListViewSheetItem> listViewSheetItems, int selectedItemIndex)
        {
            _itemsRecyclerAdapter.SetSheetItems(listViewSheetItems, true);
            SetSelectedItemIndexInItemsList(selectedItemIndex);
        }

        /// <summary>
        /// Clicks on a null item are ignored; the presenter receives only the item id, and the menu
        /// is rebuilt so item-dependent entries match the new selection.
        /// </summary>
        private void OnRecyclerAdapterListViewSheetItemClicked(ListViewSheetItem item, int position)
        {
            if (item == null) return;

	        ObservationOverviewPresenter.SetSelectedListViewSheetItemForOverview(item.Item.ItemId);
	        
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Throws when the presenter has no refined properties; an empty set only logs a warning.
        /// Property ids are split by the per-page count, and existing page fragments are given
        /// their new ids first so they can be kept; if any page in range has no fragment, the whole
        /// adapter is rebuilt instead.
        /// </summary>
        public void OnSelectedPropertiesHaveChanged()
        {
            var selectedProperties = this.ObservationOverviewPresenter.RefinedProperties;

            if (selectedProperties == null)
            {
                throw new ApplicationException("Properties not set");
            }

            if (!selectedProperties.Any())
            {
                Log.Warn((m) => m("OnSelectedPropertiesHaveChanged - No properties selected in Overview. Please prevent the user from hiding all properties"));
            }

            var propertiesPerPage = _columnsPerPage - 1;
            var propertySections = selectedProperties.Select(p => p.PropertyId).ToList().Split(propertiesPerPage);

            var fragmentsExist = true;
            for (int i = 0; i < propertySections.Count; i++)
            {
                if (i < _viewPagerAdapter.Count)
                {
                    var fragmentAtIndex = _viewPagerAdapter.GetObservationOverviewValuesFragment(_viewPager, i);

                    if (fragmentAtIndex == null)
                    {
                        fragmentsExist = false;
                        break;
                    }
                    else
                    {
                        fragmentAtIndex.SetNewProperties(propertySections[i].ToArray());
                    }
                }
            }

            if (fragmentsExist)
            {
                // GetItemPosition returns PositionNone, so the data-set change makes the pager
                // re-instantiate every page; FragmentPagerAdapter finds already-added fragments by
                // tag and reattaches them, which is why they received their new ids above.
                _viewPagerAdapter.SetProperties(selectedProperties, propertiesPerPage);
            }
            else
            {
                Log.Info((m) => m("OnSelectedPropertiesHaveChanged - Unable to use registered fragments; recreate all fragments"));
                _viewPagerAdapter = new ObservationOverviewPagerAdapter(this.SupportFragmentManager, selectedProperties, propertiesPerPage, _columnWidth, ContextId, SheetId, UserId);
                _viewPager.Adapter = _viewPagerAdapter;
            }

            // Keeping every page offscreen-alive lets InstantiateItem return the live fragment for
            // any page and lets swiped-in pages be aligned before they show.
            _viewPager.OffscreenPageLimit = _viewPagerAdapter.Count;

            // Reset viewPager to position 0, otherwise onPageScrolled will create threading
            // exceptions if we are currently on page 0 and it gets reset to 0
            if (_viewPagerAdapter.Count > 0)
            {
                _viewPager.SetCurrentItem(0, true);
                SyncListViewsForCurrentViewPagerPosition();
                ScrollToTop();
            }
        }

        /// <summary>
        /// Runs once, from OnGlobalLayout. Throws when the presenter has not set refined properties
        /// yet; values load immediately here, not after a delay.
        /// </summary>
        private void InitializeProperties()
        {
            var selectedProperties = this.ObservationOverviewPresenter.RefinedProperties;

            if (selectedProperties == null)
            {
                throw new ApplicationException("Properties not set");
            }

            var propertiesPerPage = _columnsPerPage - 1;

            this.InitializeViewPager(selectedProperties, propertiesPerPage);

            this.SyncListViewsForCurrentViewPagerPosition();

            this.ScrollToSelectedItem();
            this.LoadPropertyValuesForVisibleItems();
        }

        /// <summary>
        /// The page event handlers are attached only here; since this runs once per activity, they
        /// are attached once.
        /// </summary>
        private void InitializeViewPager(SheetPropertyView[] properties, int propertiesPerPage)
        {
            _viewPagerAdapter = new ObservationOverviewPagerAdapter(this.SupportFragmentManager, properties, propertiesPerPage, _columnWidth, ContextId, SheetId, UserId);
            _viewPager.OffscreenPageLimit = _viewPagerAdapter.Count;
            _viewPager.Adapter = _viewPagerAdapter;

            _viewPager.PageSelected += this.ViewPagerOnPageSelected;
            _viewPager.PageScrolled += this.ViewPagerOnPageScrolled;

            if (this.CurrentViewPagerFragment != null)
            {
                this.CurrentViewPagerFragment.SetSelectedItem(SelectedItemIndex);
            }
        }

        /// <summary>
        /// Both old and new rows are redrawn so the highlight moves; example: moving from 3 to 7
        /// redraws rows 3 and 7. Needs the item adapter from SetItems.
        /// </summary>
        private void SetSelectedItemIndexInItemsList(int itemIndex)
        {
            var oldIndex = this._selectedItemIndex;
            this._selectedItemIndex = itemIndex;
            this._itemsRecyclerAdapter.SelectedItemIndex = itemIndex;
            this._itemsRecyclerAdapter.NotifyItemChanged(oldIndex);
            this._itemsRecyclerAdapter.NotifyItemChanged(_selectedItemIndex);

            this.InvalidateOptionsMenu();
        }

        /// <summary>
        /// Puts row 0 at the very top of the item list and, when a page has been synced, of its
        /// values list.
        /// </summary>
        private void ScrollToTop()
        {
            _itemsLayoutManager.ScrollToPositionWithOffset(0, 0);

            if (_currentValuesRecyclerView != null)
                ((LinearLayoutManager)this.CurrentValuesRecyclerView.GetLayoutManager()).ScrollToPositionWithOffset(0, 0);
        }

        /// <summary>
        /// Does nothing until the pager and a values list exist. A negative selection becomes 0;
        /// one past the end becomes the last row, e.g. 25 with 20 rows becomes 19. Both lists then
        /// put that row at the top, and the adapter records it with offset 0 so other pages line up
        /// the same way.
        /// </summary>
        private void ScrollToSelectedItem()
        {
            if (_viewPagerAdapter != null && _currentValuesRecyclerView != null)
            {
                if (this.SelectedItemIndex < 0)
                {
                    SetSelectedItemIndexInItemsList(0);
                }

                // The upper clamp is the last row (the first one while the list has no rows).
                if (this.SelectedItemIndex >= this.CurrentValuesRecyclerViewItemCount)
                {
                    SetSelectedItemIndexInItemsList(Math.Max(0, this.CurrentValuesRecyclerViewItemCount - 1));
                }

                ((LinearLayoutManager)this.CurrentValuesRecyclerView.GetLayoutManager()).ScrollToPositionWithOffset(this.SelectedItemIndex, 0);
                _itemsLayoutManager.ScrollToPositionWithOffset(this.SelectedItemIndex, 0);

                _viewPagerAdapter.CurrentFirstVisibleItem = this.SelectedItemIndex;
                _viewPagerAdapter.CurrentScrollTop = 0;
            }
        }

        /// <summary>
        /// The event's Position is the left page of the pair on screen. When it equals the current
        /// page the user is dragging toward the next page, otherwise toward the previous one.
        /// Example: on page 2, revealing page 3 reports Position 2 and page 3 is aligned; revealing
        /// page 1 reports Position 1 and page 1 is aligned. An offset of 0 means the pager has
        /// settled and nothing is done.
        /// </summary>
        private void ViewPagerOnPageScrolled(object sender, ViewPager.PageScrolledEventArgs pageScrolledEventArgs)
        {
            int currentPage = pageScrolledEventArgs.Position;

            if (pageScrolledEventArgs.PositionOffset > 0)
            {
                if (currentPage == _currentPage) // right
                {
                    if (_currentPage + 1 < _viewPagerAdapter.Count)
                    {
                        this.SetCorrectListViewPositionForPage(_currentPage + 1);
                    }
                }
                else // left
                {
                    if (_currentPage - 1 >= 0)
                    {
                        this.SetCorrectListViewPositionForPage(_currentPage - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Throws when the page has no fragment; otherwise applies the recorded first row, its top
        /// offset and the current selection.
        /// </summary>
        private void SetCorrectListViewPositionForPage(int position)
        {
            var fragment = _viewPagerAdapter.GetObservationOverviewValuesFragment(_viewPager, position);

            if (fragment == null)
            {
                throw new ApplicationException("next fragment not found");
            }

            fragment.SetCorrectListViewPosition(_viewPagerAdapter.CurrentFirstVisibleItem, _viewPagerAdapter.CurrentScrollTop);
            fragment.SetSelectedItem(this.SelectedItemIndex);
        }

        /// <summary>
        /// Example: a 1200 px wide main layout with 5 columns gives a 240 px column width, a 960 px
        /// pager and a 240 px left column; any remainder of the integer division is left unused.
        /// After the pager is built the listener removes itself, so later size changes do not
        /// recompute the columns.
        /// </summary>
        public void OnGlobalLayout()
        {
            _columnsPerPage = PropertiesPerPageHelper.CalculatePropertiesPerPage(ObservationOverviewPresenter, _llMain.Width);

            LinearLayout.LayoutParams viewPagerParams = _viewPager.LayoutParameters as LinearLayout.LayoutParams;

            if (viewPagerParams == null)
            {
                throw new ApplicationException("view pager params not of correct type");
            }

            _columnWidth = _llMain.Width / _columnsPerPage;
            viewPagerParams.Width = (_columnsPerPage - 1) * _columnWidth;

            LinearLayout layoutLeft = FindViewById<LinearLayout>(Resource.Id.llLeft);
            LinearLayout.LayoutParams leftParams = layoutLeft.LayoutParameters as LinearLayout.LayoutParams;
            leftParams.Width = _columnWidth;

            _viewPager.LayoutParameters = viewPagerParams;
            layoutLeft.LayoutParameters = leftParams;

            InitializeProperties();

            _llMain.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
        }

        /// <summary>
        /// The page number is recorded before syncing because PageScrolled relies on it for
        /// direction; a page without a fragment throws.
        /// </summary>
        private void ViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs pageSelectedEventArgs)
        {
            _currentPage = pageSelectedEventArgs.Position;

            var observationOverviewValuesFragment = _viewPagerAdapter.GetObservationOverviewValuesFragment(_viewPager, _currentPage);

            if (observationOverviewValuesFragment == null)
            {
                throw new ApplicationException("current page fragment not found");
            }

            SyncListViewsForCurrentViewPagerPosition();
            observationOverviewValuesFragment.RefreshVisisbleRecyclerViewItems();
        }

        /// <summary>
        /// The old page's listener is detached first, while CurrentValuesRecyclerView still points
        /// at the old list, so that page can no longer drive the item list. The new page's list
        /// then gets a listener, is shared with the item list for touch dispatch, and is scrolled
        /// to the recorded row and offset.
        /// </summary>
        private void SyncListViewsForCurrentViewPagerPosition()
        {
            this.RemoveScrollListener();

            if (this.CurrentValuesRecyclerView != null)
            {
                this.CurrentValuesRecyclerView.ClearOnScrollListeners();
            }

            if (this.CurrentViewPagerFragment != null)
            {
                this._currentValuesRecyclerView = new WeakReference<RecyclerView>(this.CurrentViewPagerFragment.RecyclerView);

                this._recyclerView.DispatchTouchRecyclerViewWeak = this._currentValuesRecyclerView;

                if (this.CurrentValuesRecyclerView != null)
                {
                    this.CreateScrollListener();
                    this.CurrentValuesRecyclerView.AddOnScrollListener(this._rvCurrentValuesScrollListener);

                    this.CurrentViewPagerFragment.SetCorrectListViewPosition(this._viewPagerAdapter.CurrentFirstVisibleItem, this._viewPagerAdapter.CurrentScrollTop);
                }
            }
        }

        /// <summary>
        /// A fresh listener per sync; its two events feed the scroll mirroring and the idle-time
        /// value loading.
        /// </summary>
        private void CreateScrollListener()
        {
            _rvCurrentValuesScrollListener = new ObservationOverviewActivity.RecylcerScrollListener();

            _rvCurrentValuesScrollListener.OnScrollListener += this.CurrentValuesRecyclerViewOnScroll;
            _rvCurrentValuesScrollListener.OnScrollStateChangedListener += this.CurrentValuesRecyclerViewOnScrollStateChanged;
        }

        /// <summary>
        /// Unsubscribes and drops the listener so a detached list can no longer call back into this
        /// activity.
        /// </summary>
        private void RemoveScrollListener()
        {
            if (_rvCurrentValuesScrollListener != null)
            {
                _rvCurrentValuesScrollListener.OnScrollListener -= this.CurrentValuesRecyclerViewOnScroll;
                _rvCurrentValuesScrollListener.OnScrollStateChangedListener -= this.CurrentValuesRecyclerViewOnScrollStateChanged;
                _rvCurrentValuesScrollListener = null;
            }
        }

        private void CurrentValuesRecyclerViewOnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            if (newState == RecyclerView.ScrollStateIdle) // Means the visible items are stationary
            {
                this.LoadPropertyValuesForVisibleItems();
            }
        }

        /// <summary>
        /// The range comes from the item list, which is kept aligned with the values list; both
        /// positions are -1 when no row is shown. Results return through ItemsLoaded and
        /// ItemLoadedAtIndex.
        /// </summary>
        private void LoadPropertyValuesForVisibleItems()
        {
            var firstVisisbleItemPosition = _itemsLayoutManager.FindFirstVisibleItemPosition();
            var lastVisibleItemPosition = _itemsLayoutManager.FindLastVisibleItemPosition();
            Log.Debug((m) => m("Scroll state changed to idle - [first {0} - last {1}]", firstVisisbleItemPosition, lastVisibleItemPosition));

            ObservationOverviewPresenter.LoadPropertyValuesForItemRange(this, firstVisisbleItemPosition, lastVisibleItemPosition);
        }

        /// <summary>
        /// Mirrors the values list onto the item list: same first row, same pixel top, which is
        /// negative while that row is partly scrolled off. Example: row 12 at top -35 puts row 12
        /// at -35 in the item list. The pair is stored on the adapter for the other pages. A
        /// missing or non-linear layout manager throws.
        /// </summary>
        private void CurrentValuesRecyclerViewOnScroll(RecyclerView recyclerView, int dx, int dy)
        {
            var layoutManager = recyclerView.GetLayoutManager();

            if (layoutManager == null)
            {
                throw new NotImplementedException("layout manager is not set");
            }


            LinearLayoutManager linearLayoutManager = layoutManager as LinearLayoutManager;

            if (linearLayoutManager == null)
            {
                throw new NotImplementedException("layout manager is not of the correct type");
            }

            int position = linearLayoutManager.FindFirstVisibleItemPosition();
            // FindViewByPosition returns null when no row is shown, for example on an empty list;
            // there is then no row to line the item list up with.
            var firstVisibleView = linearLayoutManager.FindViewByPosition(position);
            if (firstVisibleView == null)
                return;
            int top = firstVisibleView.Top;


            _itemsLayoutManager.ScrollToPositionWithOffset(position, top);

            _viewPagerAdapter.CurrentFirstVisibleItem = position;
            _viewPagerAdapter.CurrentScrollTop = top;
        }

        /// <summary>
        /// The dialog receives the presenter directly along with the parent item and the item.
        /// </summary>
        void IHasSubitemContextMenuView.OpenAddSubitemsDialog(Item parentItem, Item item)
        {
            AddSubitemsDialogFragment.GetInstance(ContextId, parentItem, item, ObservationOverviewPresenter).Show(this.SupportFragmentManager, TagAddSubitemsDialog);
        }

        public void SetTitleAndSubtitle(string title, string subtitle)
        {
            this.SupportActionBar.Title = title;
            this.SupportActionBar.Subtitle = subtitle;
        }

        /// <summary>
        /// Null when no values list is synced; throws when the list's adapter is of another type.
        /// </summary>
        private ObservationOverviewRecylcerAdapter GetObservationOverviewRecylcerAdapter()
        {
            if (this.CurrentValuesRecyclerView == null)
            {
                Log.Info((m) => m("GetObservationOverviewRecylcerAdapter - CurrentValuesRecyclerView is null"));
                return null;
            }

            ObservationOverviewRecylcerAdapter adapter = this.CurrentValuesRecyclerView.GetAdapter() as ObservationOverviewRecylcerAdapter;

            if (adapter == null)
            {
                throw new ApplicationException("CurrentValuesRecyclerView has wrong adaptertype");
            }

            return adapter;
        }

        /// <summary>
        /// One page per section of property ids; CurrentFirstVisibleItem and CurrentScrollTop are
        /// the shared scroll state the activity writes and every page is aligned to.
        /// </summary>
        private class ObservationOverviewPagerAdapter : FragmentPagerAdapter
        {
            private List<List<string>> _propertySections;
            private int _propertiesPerPage;
            private string _contextId;
            private string _userId;
            private string _sheetId;
            private int _columnWidth;

            public int CurrentFirstVisibleItem { get; set; }

            public int CurrentScrollTop { get; set; }

            public ObservationOverviewPagerAdapter(FragmentManager fm, SheetPropertyView[] properties, int propertiesPerPage, int columnWidth, string contextId, string sheetId, string userId)
                : base(fm)
            {
                this._propertySections = properties.Select(p => p.PropertyId).ToList().Split(propertiesPerPage);
                this._propertiesPerPage = propertiesPerPage;
                this._contextId = contextId;
                this._sheetId = sheetId;
                this._userId = userId;
                this._columnWidth = columnWidth;
            }

            /// <summary>
            /// FragmentPagerAdapter calls this only when no fragment with that page's tag has been
            /// added yet; the fragment gets its page index and its section of ids.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                return ObservationOverviewValuesFragment.NewInstance(_contextId, _userId, _sheetId, this._propertiesPerPage, this._columnWidth, position, this._propertySections[position].ToArray());
            }

            /// <summary>
            /// PositionNone forces every page to be re-instantiated after NotifyDataSetChanged
            /// instead of being kept in place.
            /// </summary>
            public override int GetItemPosition(Object @object)
            {
                return PositionNone;
            }

            public override int Count
            {
                get { return this._propertySections.Count; }
            }

            /// <summary>
            /// Returns the existing or newly created fragment for the page; null if the page's
            /// fragment is of another type.
            /// </summary>
            public ObservationOverviewValuesFragment GetObservationOverviewValuesFragment(ViewPager viewPager, int position)
            {
                return this.InstantiateItem(viewPager, position) as ObservationOverviewValuesFragment;
            }

            /// <summary>
            /// Re-splits the ids and refreshes the pages; the stored scroll state is left
            /// unchanged.
            /// </summary>
            public void SetProperties(SheetPropertyView[] properties, int propertiesPerPage)
            {
                this._propertySections = properties.Select(p => p.PropertyId).ToList().Split(propertiesPerPage);
                this._propertiesPerPage = propertiesPerPage;
                this.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Turns the Java scroll callbacks into C# events; with no subscribers both callbacks do
        /// nothing.
        /// </summary>
        private class RecylcerScrollListener : RecyclerView.OnScrollListener
        {
            public delegate void Scrolled(RecyclerView recyclerView, int dx, int dy);

            public delegate void ScrollStateChanged(RecyclerView recyclerView, int newState);

            public event Scrolled OnScrollListener;
            public event ScrollStateChanged OnScrollStateChangedListener;

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                if (OnScrollListener != null)
                {
                    OnScrollListener(recyclerView, dx, dy);
                }
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                if (OnScrollStateChangedListener != null)
                {
                    OnScrollStateChangedListener(recyclerView, newState);
                }
            }
        }

        /// <summary>
        /// Redraws the whole span from the lowest to the highest loaded index. Example: indexes 4,
        /// 7 and 9 give start 4 and length 6, redrawing rows 4 to 9. If the list is idle and the
        /// visible rows now reach outside the loaded range, loading restarts; e.g. loaded 10 to 25
        /// while rows 30 to 45 are shown reloads because 45 is past 25. An empty index list does
        /// nothing.
        /// </summary>
        public void ItemsLoaded(int firstLoadedItemIndex, int lastLoadedItemIndex, List<int> itemIndexes)
        {
            RunOnUiThread(() =>
            {
                Log.Debug((m) => m("ItemsLoaded - Loaded {0} items in range {1} - {2}", itemIndexes.Count, firstLoadedItemIndex, lastLoadedItemIndex));

                if (itemIndexes.Count > 0)
                {
                    ObservationOverviewRecylcerAdapter adapter = GetObservationOverviewRecylcerAdapter();
                    if (adapter != null)
                    {
                        int rangeStartIndex = itemIndexes.Min();

                        int rangeLength = itemIndexes.Max() + 1 - rangeStartIndex;

                        adapter.NotifyItemRangeChanged(rangeStartIndex, rangeLength);

                        // IF user has scrolled out of started range by now, restart the range loading!!!
                        if (this.CurrentValuesRecyclerView.ScrollState == RecyclerView.ScrollStateIdle)
                        {
                            var firstVisisbleItemPosition = _itemsLayoutManager.FindFirstVisibleItemPosition();
                            var lastVisibleItemPosition = _itemsLayoutManager.FindLastVisibleItemPosition();

                            if (firstVisisbleItemPosition < firstLoadedItemIndex || lastVisibleItemPosition > lastLoadedItemIndex)
                            {
                                Log.Debug((m) => m("User scrolled out of original range while loading -> reload"));
                                this.LoadPropertyValuesForVisibleItems();
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Redraws one row of the current page's values list, skipped when no values list is
        /// synced.
        /// </summary>
        public void ItemLoadedAtIndex(int index)
        {
            RunOnUiThread(() =>
            {
                Log.Debug((m) => m("ItemLoadedAtIndex - Index {0}", index));

                ObservationOverviewRecylcerAdapter adapter = GetObservationOverviewRecylcerAdapter();
                if (adapter != null)
                {
                    adapter.NotifyItemChanged(index);
                }
            });
        }

        public void ReopenDialog()
        {
            if (this.CurrentViewPagerFragment != null)
            {
                this.CurrentViewPagerFragment.ReopenDialog();
            }
        }

        /// <summary>
        /// The page's dialog state is closed before the row is redrawn; propertyId is not read.
        /// </summary>
        public void RefreshItemAtIndex(int index, string propertyId)
        {
            if (this.CurrentViewPagerFragment != null)
            {
                this.CurrentViewPagerFragment.DialogClosed();

                this.CurrentViewPagerFragment.RefreshItemAtIndex(index);
            }
        }

        /// <summary>
        /// Values load after a delay so the scroll has settled before the visible range is read.
        /// </summary>
        public void JumpToItem(int itemIndex)
        {
            SetSelectedRowIndex(itemIndex);
            ScrollToSelectedItem();
            LoadPropertyValuesForVisibleItemsDelayed();
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Waits one second on a pool thread, then loads on the UI thread; the visible range is
        /// read when the wait ends, not when this is called.
        /// </summary>
        private void LoadPropertyValuesForVisibleItemsDelayed()
        {
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                RunOnUiThread(() =>
                {
                    this.LoadPropertyValuesForVisibleItems();
                });
            });
        }

        /// <summary>
        /// Moves the item list's selection and, when a page exists, that page's selection as well.
        /// </summary>
        public void SetSelectedRowIndex(int itemIndex)
        {
            this.SetSelectedItemIndexInItemsList(itemIndex);

            if (this.CurrentViewPagerFragment != null)
            {
                this.CurrentViewPagerFragment.SetSelectedItem(itemIndex);
            }
        }

        public void ShowItemNotFoundDialog(string title, string message, string buttonText)
        {
            new AlertDialog.Builder(this)
                .SetMessage(message)
                .SetTitle(title)
                .SetPositiveButton(buttonText, (sender, args) =>
                {
                })
                .SetCancelable(false)
                .Show();
        }

        /// <summary>
        /// Every dismissal reported here clears the refine guard and tells the presenter the refine
        /// dialog closed.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog)
        {
            this._refineDialogOpened = false;
            ObservationOverviewPresenter.OnRefineDialogClosed(this);
        }

        /// <summary>
        /// Only the start is marshalled to the UI thread; AsyncTaskWrapper runs the three steps
        /// from there.
        /// </summary>
        public void RunInBackground<TResult>(Action preExecute, Func<TResult> backgroundTask, Action<TResult> postExecute)
        {
            RunOnUiThread(() =>
            {
                AsyncTaskWrapper<TResult>.RunInBackground(preExecute, backgroundTask, postExecute);
            });
        }

        /// <summary>
        /// Same spinner as the sorting dialog, titled for loading and wrapped in a
        /// LoadingItemsDialog.
        /// </summary>
        public ILoadingItemsDialog ShowLoadingItemsDialog()
        {
            var context = ObservationApiContextManager.Instance.GetContext(this.ContextId);
            var progressDialog = new ProgressDialog(this);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetTitle(string.Format("Loading {0}", context.Translator.Translate("items", false)));
            progressDialog.SetMessage("Please wait...");
            progressDialog.Indeterminate = true;
            progressDialog.SetCancelable(false);
            progressDialog.Show();

            return new LoadingItemsDialog(progressDialog);
        }

        /// <summary>
        /// Nothing to do in the overview when a property dialog closes.
        /// </summary>
        public void OnPropertyDialogClosed()
        {
        }

        /// <summary>
        /// Reloads photos only when a property dialog with a photo view is open on the current
        /// page.
        /// </summary>
        public void RefreshViewsAfterPhotosChangedWhenDialogIsVisisble()
        {
            GetCurrentPropertyPhotoView()?.ReloadPhotos();
        }

        public void SetDefaultsButtonActive(bool isActive)
        {
            RunOnUiThread(() =>
            {
                if (_btnSetDefaultPropertyValues != null)
                {
                    Color color = new Color(ContextCompat.GetColor(this, Resource.Color.blue_focus));

                    if (isActive)
                    {
                        color = new Color(ContextCompat.GetColor(this, Resource.Color.defaults_active));
                    }

                    _btnSetDefaultPropertyValues.SetColorFilter(color);
                }

            });
        }

        /// <summary>
        /// Gone also removes the button from the layout; unlike the tint setter, this runs on the
        /// caller's thread.
        /// </summary>
        public void SetDefaultsButtonVisible(bool isVisible)
        {
            this._btnSetDefaultPropertyValues.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The menu is rebuilt on the UI thread so the Bluetooth entries match the connection
        /// state.
        /// </summary>
        public void OnBluetoothDeviceConnected(Core.Bluetooth.ObservationBluetoothDevice device)
        {
            RunOnUiThread(InvalidateOptionsMenu);
        }

        public void OnBluetoothDeviceDisconnected()
        {
            RunOnUiThread(InvalidateOptionsMenu);
        }

        /// <summary>
        /// The scanned value goes to the value field of the property dialog open on the current
        /// page and is dropped when none is open.
        /// </summary>
        public void OnPropertyValueScanned(string scannedValue)
        {
            GetCurrentPropertyValueView()?.SetScannedValue(scannedValue);
        }
    }
}
