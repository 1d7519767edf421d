/*
 * Lets the user pick one of several items that matched a scanned barcode. GetInstance stores the
 * context id and barcode in Arguments and keeps the item list in a field. OnCreateView shows the
 * item count and barcode as the title, and OnActivityCreated binds the list to a recycler adapter
 * with no row selected. A tap passes the item to the host's presenter, which can close the dialog
 * through CloseDialog, and each dismissal notifies the host activity if it implements
 * IItemSelectionDialogDismissListener.
 */
using Android.OS;
using Android.App;
using Android.Support.V4.App;
using Android.Views;
using Android.Support.V7.Widget;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Android.Content;
using System;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class ItemSelectionDialogFragment : DialogFragment, IItemSelectionDialog
    {
        private RecyclerView _itemsRecyclerView;
        private List<ListViewSheetItem> _items;
        private LinearLayoutManager _itemsLayoutManager;

        private const string ArgsContextId = "ArgsContextId";
        private const string ArgsBarcode = "ArgsBarcode";
        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }
        private string Barcode { get { return Arguments.GetString(ArgsBarcode); } }

        private ListViewSheetItemRecyclerViewAdapter _itemsRecyclerAdapter;

        public static ItemSelectionDialogFragment GetInstance(List<ListViewSheetItem> items, string contextId, string barcode)
        {
            var args = new Bundle();
            args.PutString(ArgsContextId, contextId);
            args.PutString(ArgsBarcode, barcode);
            // _items is kept only in a field, not in Arguments, so it is gone if the system
            // recreates the fragment. OnCreate then closes the recreated dialog.
            return new ItemSelectionDialogFragment() { _items = items, Arguments = args };
        }

        /// <summary>
        /// Resolved from the hosting activity at each use; a host without IHasObservationPresenter
        /// throws here.
        /// </summary>
        private IObservationPresenterBase Presenter
        {
            get
            {
                var hasObservationPresenter = Activity as IHasObservationPresenter;
                if (hasObservationPresenter == null)
                {
                    throw new ApplicationException("AddSubitemsDialogFragment can only be used within an activity that implements IHasObservationPresenter");
                }
                return hasObservationPresenter.ObservationPresenterBase;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ItemSelectionDialogView, container, false);
            _itemsRecyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvItems);

            var txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var parms = txtTitle.LayoutParameters as LinearLayout.LayoutParams;
                if (parms != null)
                {
                    parms.SetMargins(0, 0, 0, 0);
                    txtTitle.LayoutParameters = parms;
                }
            }
            // Two items and the barcode "123" give the title "2 items found for barcode '123'".
            var title = string.Format("{0} items found for barcode '{1}'", _items.Count, Barcode);
            txtTitle.Text = title;
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            _itemsLayoutManager = new LinearLayoutManager(Activity);
            _itemsRecyclerView.SetLayoutManager(_itemsLayoutManager);
            // The adapter receives the same list instance held in _items, together with the
            // presenter and the activity.
            _itemsRecyclerAdapter = new ListViewSheetItemRecyclerViewAdapter(_items, Presenter, Activity);
            // An index of -1 matches no position, so the list opens with nothing marked.
            _itemsRecyclerAdapter.SelectedItemIndex = -1;
            _itemsRecyclerAdapter.ListViewSheetItemClicked += OnListViewSheetItemClicked;
            _itemsRecyclerView.SetAdapter(_itemsRecyclerAdapter);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(DialogFragment.StyleNoTitle, Theme);
            // The empty list keeps later code that reads _items from meeting null while the
            // recreated dialog closes.
            if (_items == null)
            {
                _items = new List<ListViewSheetItem>();
                Dismiss();
            }
        }

        /// <summary>
        /// Unlike the subitem dialog, this one closes on a back press or a touch outside.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            Dialog.SetCancelable(true);
            Dialog.SetCanceledOnTouchOutside(true);
        }

        /// <summary>
        /// The position is not used; the presenter receives this dialog so it can close it through
        /// CloseDialog.
        /// </summary>
        private void OnListViewSheetItemClicked(ListViewSheetItem item, int position)
        {
            Presenter.HandleSelectedItemFromDialog(this, item);
        }

        public void CloseDialog()
        {
            Dismiss();
        }

        /// <summary>
        /// The host is told before the base handling runs.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            var dismissListener = Activity as IItemSelectionDialogDismissListener;
            if (dismissListener != null)
            {
                dismissListener.OnItemSelectionDialogDismissed();
            }
            base.OnDismiss(dialog);
        }
    }
}
