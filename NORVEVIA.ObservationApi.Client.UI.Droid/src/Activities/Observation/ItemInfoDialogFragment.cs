/*
 * Shows a dialog without a title bar that lists one item's display value and extra information.
 * NewInstance stores the context and item ids in Arguments, where the ContextId and ItemId
 * properties read them. OnCreateView inflates the layout and attaches an empty recycler adapter.
 * OnViewCreated then asks the host's observation presenter for the item's display data and fills
 * the label and the adapter, so the host must implement IHasObservationPresenter.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class ItemInfoDialogFragment : DialogFragment, IItemExtraInfoView
    {
        private const string ParameterContextId = "Parameter.ContextId";
        private const string ParameterItemId = "Parameter.ItemId";
        private TextView _txtDisplayValue;

        private RecyclerViewNoAnimations _recyclerView;
        private LinearLayoutManager _linearLayoutManager;
        private ItemExtraInfoValuesRecyclerAdapter _itemExtraInfoValuesRecyclerAdapter;

        /// <summary>
        /// Looked up through Context, so the fragment must be attached; a host without
        /// IHasObservationPresenter throws here.
        /// </summary>
        private IObservationPresenterBase Presenter
        {
            get
            {
                var hasObservationPresenter = Context as IHasObservationPresenter;
                if (hasObservationPresenter != null)
                {
                    return hasObservationPresenter.ObservationPresenterBase;
                }
                throw new ApplicationException("ItemInfoDialogFragment should be used in an activity that implements IHasObservationPresenter");
            }
        }

        public static ItemInfoDialogFragment NewInstance(string contextId, string itemId)
        {
            var frag = new ItemInfoDialogFragment();
            var bundle = new Bundle();
            bundle.PutString(ParameterContextId, contextId);
            bundle.PutString(ParameterItemId, itemId);
            frag.Arguments = bundle;
            return frag;
        }

        public string ContextId => Arguments.GetString(ParameterContextId);

        public string ItemId => Arguments.GetString(ParameterItemId);

        /// <summary>
        /// Only builds the views and an empty adapter; the data arrive in OnViewCreated.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ItemInfoDialog, container, false);
            _txtDisplayValue = view.FindViewById<TextView>(Resource.Id.txtDisplayValue);
            _recyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.recyclerViewExtraInfoValues);
            _linearLayoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_linearLayoutManager);
            _itemExtraInfoValuesRecyclerAdapter = new ItemExtraInfoValuesRecyclerAdapter();
            _recyclerView.SetAdapter(_itemExtraInfoValuesRecyclerAdapter);
            return view;
        }

        /// <summary>
        /// Runs after OnCreateView, so the label and the adapter already exist. The data are
        /// fetched again, keyed by the stored ItemId, each time the view is built.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var itemExtraInfo = Presenter.GetItemExtraInfoDisplayData(ItemId);
            _txtDisplayValue.Text = itemExtraInfo.DisplayValue;
            _itemExtraInfoValuesRecyclerAdapter.SetExtraInfoValueViews(itemExtraInfo.ExtraInfoValues);

            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// The title bar is removed when the dialog is created, before its content is set.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            return dialog;
        }
    }
}
