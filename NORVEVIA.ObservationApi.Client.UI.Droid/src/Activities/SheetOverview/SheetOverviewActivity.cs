/*
 * Android screen that lists the sheets of one context, opens a sheet on tap, filters the list
 * through a search box, and lets the user select sheets for synchronising or for synchronising and
 * removing. The context id and user id travel as intent extras written by NewInstance; OnCreate
 * uses the context id to obtain a presenter and later lifecycle calls are forwarded to it. The
 * presenter pushes data back through the ISheetOverviewView members, and several of them post
 * their work with RunOnUiThread. Each SetSheets call installs a new SheetArrayAdapter, whose
 * IsActive and ActionModeActive flags the activity toggles during pause and action mode.
 * Synchronisation progress appears in the nested SynchronisationDialog, and WrappedMenu lets the
 * presenter add options-menu items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using SearchView = Android.Support.V7.Widget.SearchView;
using AlertDialog = Android.App.AlertDialog;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Tips;
using Android.Views;
using Android.OS;
using Android.Support.V7.App;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
	/// <summary>
	/// The listed configuration changes do not recreate the activity, so the presenter and adapter
	/// survive rotation. SingleTask keeps one instance, and because OnNewIntent is not overridden,
	/// Intent keeps the extras it was launched with.
	/// </summary>
	[Activity(Label = "Sheets", Theme="@style/ObsApi", ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
	public class SheetOverviewActivity : AppCompatActivity, ISheetOverviewView, AbsListView.IMultiChoiceModeListener
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Extra keys written by NewInstance and read back by ContextId and UserId.
		/// </summary>
		public const string ParameterContextId = "ContextId";
		public const string ParameterUserId = "UserId";

		private ListView _sheetListView;
		private SearchView _searchView;
		private SheetArrayAdapter _sheetArrayAdapter;
		private IMenuItem _searchViewMenuItem;

		private ISheetOverviewPresenter _presenter;

		/// <summary>
		/// Read from the intent on every access rather than cached; it is null when the extra is
		/// absent.
		/// </summary>
		private string ContextId
		{
			get { return Intent.GetStringExtra(ParameterContextId); }
		}

		public string UserId
		{
			get { return Intent.GetStringExtra(ParameterUserId); }
		}

		/// <summary>
		/// The getter throws instead of returning null, so any use before
		/// CreateSheetOverviewPresenter succeeds fails loudly.
		/// </summary>
		public ISheetOverviewPresenter Presenter
		{
			get
			{
				if (_presenter == null)
				{
					throw new ApplicationException("Presenter cannot be null");
				}
				return _presenter;
			}
			set { _presenter = value; }
		}
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

			SetContentView(Resource.Layout.SheetOverviewView);

			// The presenter has to exist before OnCreateOptionsMenu and OnResume run, because both
			// call into it.
			CreateSheetOverviewPresenter();

			_sheetListView = GetSheetListView();

			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			InitializeSheetListView();
		}

		private void CreateSheetOverviewPresenter()
		{
			// An unknown or missing id aborts creation with an exception rather than leaving the
			// presenter null.
			var context = ObservationApiContextManager.Instance.GetContext(ContextId);
			if (context == null)
			{
				throw new ApplicationException(string.Format("Unable to create presenter. No context with id {0}", ContextId));
			}
			Presenter = context.CreateSheetOverviewPresenter();
		}


		private void InitializeSheetListView()
		{
			_sheetListView.ItemClick += (sender, args) =>
			{
				if (_sheetListView.Adapter == null)
				{
					Log.Debug(m => m("sheet list view adapter not set"));
					return;
				}

				var adapter = _sheetListView.Adapter as SheetArrayAdapter;
				if (adapter == null)
				{
					Log.Debug(m => m("sheet list view adapter is not a sheet list view adapter"));
					return;
				}

				if (args.Position < 0 || args.Position > adapter.Count)
				{
					Log.Debug(m => m("invalid item click event position (pos: {0}, adapter count: {1})", args.Position, adapter.Count));
					return;
				}

				var sheetRow = adapter.GetItem(args.Position);

				// launch activity
				var intent = ObservationActivity.NewInstance(this, ContextId, sheetRow.SheetId, UserId);
				StartActivity(intent);
			};

			// In MultipleModal mode, checking an item starts a contextual action mode whose
			// callbacks are the IMultiChoiceModeListener methods of this class.
			_sheetListView.ChoiceMode = ChoiceMode.MultipleModal;
			_sheetListView.SetMultiChoiceModeListener(this);
		}

		/// <summary>
		/// Precondition: an adapter must be set and must be a SheetArrayAdapter, because the cast
		/// is unchecked.
		/// </summary>
		private void NotifyListViewDataSetChanged()
		{
			RunOnUiThread(() => {
				((SheetArrayAdapter) _sheetListView.Adapter).NotifyDataSetChanged();
			});
		}

		/// <summary>
		/// Throws when the layout lacks the list, so the rest of the class can treat _sheetListView
		/// as non-null.
		/// </summary>
		private ListView GetSheetListView()
		{
			var listView = FindViewById<ListView>(Resource.Id.sheetListView);
			if (listView == null)
			{
				throw new Exception("sheetListView not found");
			}
			return listView;
		}

		protected override void OnResume()
		{
			base.OnResume();
			Log.Debug(m => m("OnResume"));
			Presenter.OnResume(this);
		}

		protected override void OnPause()
		{
			base.OnPause();
			Log.Debug(m => m("OnPause [finishing: {0}]", IsFinishing));

			// Pausing deactivates the adapter and collapses search; SetSheets undoes both when new
			// sheets arrive.
			RunOnUiThread(() => {
				SetSheetListViewIsActive(false);
				CloseSearchView();
			});

			GCHelper.CollectOnNougat();

			Presenter.OnPause(this);
		}

		private void SetSheetListViewIsActive(bool isActive)
		{
			// Returns quietly when no SheetArrayAdapter is set yet, for example on a pause before
			// the first SetSheets.
			var adapter = _sheetListView != null ? _sheetListView.Adapter as SheetArrayAdapter : null;
			if (adapter == null)
			{
				Log.Debug(m => m("sheet list view adapter is not a sheet list view adapter"));
				return;
			}

			adapter.IsActive = isActive;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Presenter.OnDestroy(this);
			Log.Debug(m => m("OnDestroy [finishing: {0}]", IsFinishing));
		}

		void ISheetOverviewView.SetUsernameInSubtitle(User user)
		{
			// Unlike SetSheets, this is not posted to the UI thread, so it has to be called on
			// that thread.
			SupportActionBar.Subtitle = Presenter.GetUserDisplayName(user);
		}

		void ISheetOverviewView.SetSheets(Sheet[] sheets)
		{
			RunOnUiThread(() => {
				// A fresh adapter per call drops any previous filter; _sheetArrayAdapter is the
				// instance the search listener filters.
				_sheetArrayAdapter = new SheetArrayAdapter(this, sheets, Presenter);
				GetSheetListView().Adapter = _sheetArrayAdapter;

				// invalidate options menu, so onPrepareOptionsMenu(...) is called when sheets are loaded
				this.InvalidateOptionsMenu();

				// Collapsing search after the swap keeps the search box from showing text that no
				// longer matches the unfiltered new adapter.
				CloseSearchView();
				SetSheetListViewIsActive(true);
			});
		}

		public ISynchronisationDialog CreateSynchronisationDialog(string title, string message, Action cancelAction)
		{
			// Keeps the screen on while synchronising; the flag is cleared only when the returned
			// dialog is disposed.
			RunOnUiThread(SetKeepScreenOnFlag);
			var dialog = new ProgressDialog(this);
			// Spinner style
			dialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			dialog.SetMessage(message);
			dialog.SetTitle(title);
			dialog.Indeterminate = true;
			dialog.SetCancelable(false);
			// The empty handler only makes the button exist; GetButton returns it once the dialog
			// has been shown.
			dialog.SetButton((int) DialogButtonType.Neutral, "Cancel", (sender, args) => {});
			
			dialog.Show();

			// Replaces listener after showing, so validation logic and the dialog isn't dismissed
			// when the button is clicked.
			dialog.GetButton((int) DialogButtonType.Neutral).Click += (sender, args) => {
				cancelAction();
			};

			// Dispose dismisses the dialog and then runs this callback, which clears
			// keep-screen-on.
			return new SynchronisationDialog(this, dialog, NotifyDisposedAction.Create(() => {
				RunOnUiThread(ClearKeepScreenOnFlag);
				GCHelper.CollectOnNougat();
			}));
		}

		private void SetKeepScreenOnFlag()
		{
			Window.AddFlags(WindowManagerFlags.KeepScreenOn);
		}

		private void ClearKeepScreenOnFlag()
		{
			Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
		}

		public void CreateConfirmationDialog(string title, string message, Action positiveAction, Action negativeAction)
		{
			var builder = new AlertDialog.Builder(this);
			builder.SetTitle(title);
			builder.SetMessage(message);
			builder.SetPositiveButton("Yes", (sender, args) => { positiveAction(); });
			builder.SetNegativeButton("No", (sender, args) => { negativeAction(); });
			// Back presses and outside taps do not close the dialog, so it ends through Yes or No.
			builder.SetCancelable(false);
			builder.Show();
		}

		public void ShowUnableToSynchronize(string message)
		{
			Toast.MakeText(this, message, ToastLength.Short).Show();
		}

		/// <summary>
		/// A null okButtonAction is allowed; the button then only closes the dialog.
		/// </summary>
		public void ShowErrorDialog(string title, string message, string buttonText, System.Action okButtonAction)
		{
			RunOnUiThread(() => {
				new AlertDialog.Builder(this)
					.SetTitle(title)
					.SetMessage(message)
					.SetCancelable(false)
					.SetPositiveButton(buttonText, (sender, args) => {
						if (okButtonAction != null)
							okButtonAction();
					})
					.Show();
			});
		}

		public void BackToLoginScreen()
		{
			Finish();
		}

		/// <summary>
		/// Callers should build the intent here so both extras that ContextId and UserId expect are
		/// present.
		/// </summary>
		public static Intent NewInstance(Context context, string contextId, string userId)
		{
			var intent = new Intent(context, typeof (SheetOverviewActivity));
			intent.PutExtra(ParameterContextId, contextId);
			intent.PutExtra(ParameterUserId, userId);
			return intent;
		}

		private void CloseSearchView()
		{
			// Both fields stay null until OnCreateOptionsMenu runs, so earlier calls do nothing.
			if(_searchView != null && _searchViewMenuItem != null)
				_searchViewMenuItem.CollapseActionView();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);
			MenuInflater.Inflate(Resource.Menu.SearchMenu, menu);
			// The presenter adds its own items after the search menu has been inflated.
			Presenter.CreateMenu(new WrappedMenu(menu));

			_searchViewMenuItem = menu.FindItem(Resource.Id.action_search);
			var searchMenu = MenuItemCompat.GetActionView(_searchViewMenuItem);
			_searchView = searchMenu.JavaCast<SearchView>();

			// register listeners
			_searchView.QueryTextChange += (s, e) => _sheetArrayAdapter?.Filter.InvokeFilter(e.NewText);
			// Submitting only hides the keyboard; setting Handled stops the default submit
			// handling.
			_searchView.QueryTextSubmit += (s, e) =>
			{
				_searchView.ClearFocus();
				e.Handled = true;
			};

			return true;
		}

		public void SwitchToSheetSelectionMode()
		{
			// pre-select sheets with unsynchronized data
			var adapter = _sheetListView.Adapter as SheetArrayAdapter;
			if (adapter != null)
			{
				for (var i = 0; i < adapter.Count; i++)
				{
					var sheet = adapter.GetItem(i);

					if (sheet != null && Presenter.IsSheetWithLocalChanges(sheet.SheetId))
					{
						_sheetListView.SetItemChecked(i, true);
					}
				}
			}

			// Checking InvalidPosition (-1) makes the list enter action mode even when no sheet
			// was pre-selected. The resulting -1 callback is ignored by OnItemCheckedStateChanged.
			_sheetListView.SetItemChecked(ListView.InvalidPosition, true);
		}

		public void ShowTipsView()
		{
			var intent = TipsActivity.CreateIntent(this, ContextId);
			StartActivity(intent);
		}

		/// <summary>
		/// Throws instead of returning an empty array when the adapter is missing. The selection
		/// comes from the adapter's GetSelectedSheets, not from the list's checked positions.
		/// </summary>
		private string[] GetSelectedSheetIds()
		{
			var adapter = _sheetListView.Adapter;
			if (adapter == null)
			{
				throw new ApplicationException("sheet list view adapter is not set");
			}

			var sheetArrayAdapter = adapter as SheetArrayAdapter;
			if (sheetArrayAdapter == null)
			{
				throw new ApplicationException("Invalid adapter type");
			}

			return sheetArrayAdapter.GetSelectedSheets().Select(x => x.SheetId).ToArray();
		}

		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			if (item.ItemId == Resource.Id.sync_remove)
			{
				var selectedSheetIds = GetSelectedSheetIds();
				// With nothing selected, the states are reset and a synchronisation runs without
				// any per-sheet state.
				if (!selectedSheetIds.Any())
				{
					SynchronizeSheetsImpl();
					NotifyListViewDataSetChanged();
					mode.Finish();
					return true;
				}

                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("Synchronize & remove sheets");
                // For example, 1 selected id gives "remove 1 sheet" and 3 give "remove 3 sheets".
                builder.SetMessage(string.Format("Are you sure you want to synchronize and remove {0} {1}?", selectedSheetIds.Length, selectedSheetIds.Length == 1 ? "sheet" : "sheets"));
                builder.SetPositiveButton("Yes", (sender, args) =>
				{
					SynchronizeSheetsImpl(SheetSynchronisationState.Final, selectedSheetIds);
					NotifyListViewDataSetChanged();
					mode.Finish();
                });
                // No only refreshes the rows; the action mode and its selection stay open.
                builder.SetNegativeButton("No", (sender, args) =>  { NotifyListViewDataSetChanged(); });
                builder.SetCancelable(false);
                builder.Show();
				return true;
			}

			if (item.ItemId == Resource.Id.sync)
			{
				var selectedSheetIds = GetSelectedSheetIds();
				SynchronizeSheetsImpl(SheetSynchronisationState.Synchronize, selectedSheetIds);
				NotifyListViewDataSetChanged();
				mode.Finish();
				return true;
			}

			// Any other item just closes the action mode.
			mode.Finish();
			return true;
		}

		/// <summary>
		/// States are reset first so that states from an earlier run do not carry over. A null id
		/// list means reset and then synchronize.
		/// </summary>
		private void SynchronizeSheetsImpl(SheetSynchronisationState state = SheetSynchronisationState.None, IEnumerable<string> selectedSheetIds = null)
		{
			// build synchronisation state(s)
			Presenter.ResetSheetSynchronizationStates();
			foreach (var sheetId in selectedSheetIds ?? Enumerable.Empty<string>())
			{
				Presenter.ChangeSheetSynchronizationState(sheetId, state);
			}

			Presenter.Synchronize(this);
		}

		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			// update adapter state
			var adapter = _sheetListView.Adapter as SheetArrayAdapter;
			if (adapter != null)
			{
				adapter.ActionModeActive = true;
				NotifyListViewDataSetChanged();
			}

			// Returning true lets the action mode start.
			mode.MenuInflater.Inflate(Resource.Menu.CABSheetOverview, menu);
			return true;
		}

		public void OnDestroyActionMode(ActionMode mode)
		{
			// update adapter state
			var adapter = _sheetListView.Adapter as SheetArrayAdapter;
			if (adapter != null)
			{
				adapter.ActionModeActive = false;
				NotifyListViewDataSetChanged();
			}
		}

		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			// False: the action menu is not changed after creation.
			return false;
		}

		/// <summary>
		/// Real row changes re-check the -1 entry if it was cleared and refresh the rows. Callbacks
		/// for position -1 itself are skipped, so the re-check cannot loop.
		/// </summary>
		public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool isChecked)
		{
			var adapter = _sheetListView.Adapter as SheetArrayAdapter;

			// call only on professional sheet
			if (adapter != null && position != ListView.InvalidPosition)
			{
				// call only once (when professional sheet got checked)
				if(!_sheetListView.IsItemChecked(ListView.InvalidPosition))
					_sheetListView.SetItemChecked(ListView.InvalidPosition, true);

				NotifyListViewDataSetChanged();
			}
		}

		public bool IsSheetChecked(int position)
		{
			return _sheetListView.IsItemChecked(position);
		}

		/// <summary>
		/// Walks the sparse checked array, keeping only true entries and skipping the -1 key. For
		/// example, entries {-1: true, 2: true, 5: false} give [2].
		/// </summary>
		public List<int> GetCheckedSheetPositions()
		{
			var list = new List<int>();
			for (var i = 0; i < _sheetListView.CheckedItemPositions.Size(); i++)
			{
				var row = _sheetListView.CheckedItemPositions.KeyAt(i);
				if (row != ListView.InvalidPosition)
				{
					if (_sheetListView.CheckedItemPositions.Get(row) == true)
					{
						list.Add(row);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Synchronisation dialog which is shown until the synchronisation is finished.
		/// </summary>
		private class SynchronisationDialog : ISynchronisationDialog
		{
			private readonly Activity _activity;
			private readonly ProgressDialog _dialog;
			private string _currentMessage;
			private string _currentCancellationText;
			private readonly INotifyDisposed _notifyDisposed;

			public SynchronisationDialog(Activity activity, ProgressDialog dialog, INotifyDisposed notifyDisposed = null)
			{
				if (activity == null)
					throw new ArgumentNullException("activity");
				if (dialog == null)
					throw new ArgumentNullException("dialog");

				_currentCancellationText = "";
				_currentMessage = "";
				_activity = activity;
				_dialog = dialog;
				_notifyDisposed = notifyDisposed ?? NullNotifyDisposed.Instance;
			}

			public void Dispose()
			{
				_dialog.Dismiss();
				_notifyDisposed.NotifyDisposed();
			}

			public void UpdateMessage(string format, params object[] args)
			{
				// The format string is used twice: once for logging and once for the dialog text.
				Log.Info(m => m(format, args));

				_currentMessage = string.Format(format, args);

				_activity.RunOnUiThread(() => {
					// For example, message "Uploading 3" and cancellation text "\nCancelling" show
					// as two lines.
					_dialog.SetMessage(string.Format("{0}{1}", _currentMessage, _currentCancellationText));
				});
			}

			public void SetCancelRequestedMessage(string cancellingText)
			{
				// The cancel button is disabled before the text is appended. The stored message is
				// passed through "{0}" so any braces in it are not parsed again as format items.
				SetCancelButtonEnabled(false);
				_currentCancellationText = string.Format("\n{0}", cancellingText);
				UpdateMessage("{0}", _currentMessage);
			}

			private void SetCancelButtonEnabled(bool enabled)
			{
				// The button is looked up on the calling thread, and only the Enabled change is
				// posted to the UI thread.
				var cancelButton = _dialog.GetButton((int) DialogButtonType.Neutral);
				if (enabled)
				{
					_activity.RunOnUiThread(() => {
						cancelButton.Enabled = true;
					});
				}
				else
				{
					_activity.RunOnUiThread(() => {
						cancelButton.Enabled = false;
					});
				}
			}
		}

		/// <summary>
		/// Gives the presenter a narrow interface for adding items to the Android options menu.
		/// </summary>
		public class WrappedMenu : IWrappedMenu
		{
			private readonly IMenu _menu;

			public WrappedMenu(IMenu menu)
			{
				if (menu == null)
					throw new ArgumentNullException("menu");

				_menu = menu;
			}

			public void AddItem(string name, Func<bool> func)
			{
				AddItem(name, false, func);
			}

			public void AddItem(string name, bool asButton, Func<bool> func, bool isSyncButton = false)
			{
				var item = _menu.Add(name);

				// Button items always show in the action bar, and only sync buttons get the sync
				// icon. Other items keep the default placement.
				if (asButton)
				{
					if (isSyncButton)
					{
						item.SetIcon(Resource.Drawable.ic_sync);
					}

					item.SetShowAsAction(ShowAsAction.Always);
				}

				// MenuItemClickListener receives func, which is what the item runs on click.
				item.SetOnMenuItemClickListener(new MenuItemClickListener(func));
			}
		}
	}
}
