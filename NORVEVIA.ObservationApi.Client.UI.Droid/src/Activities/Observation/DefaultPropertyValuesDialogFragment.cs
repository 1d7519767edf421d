using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// Dialog with the default property values that new subitems get. While it is open the
    /// presenter has the user's defaults container selected, so a value edited here (a tap on a
    /// row opens the property's editor) goes to the defaults. Only Save closes it, through the
    /// presenter, which keeps it open while a value has errors and selects the previous item again.
    /// </summary>
    public class DefaultPropertyValuesDialogFragment : DialogFragment, IDefaultPropertyValuesView
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private const string ArgsContextId = "Args.ContextId";
        private const string ArgsUserId = "Args.UserId";
        private const string ArgsSheetId = "Args.SheetId";

        private TextView _txtExplainDefaults;
        private RecyclerView _rvProperties;
        private Button _btnSave;
        private DefaultPropertyValuesRecyclerAdapter _adapter;

        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        public string UserId { get { return Arguments.GetString(ArgsUserId); } }

        private string SheetId { get { return Arguments.GetString(ArgsSheetId); } }

        /// <summary>
        /// Resolved from the host activity on each use, so it is only valid while the fragment is
        /// attached.
        /// </summary>
        private IObservationPresenterBase Presenter
        {
            get
            {
                var hasObservationPresenter = Activity as IHasObservationPresenter;
                if (hasObservationPresenter == null)
                {
                    throw new ApplicationException("DefaultPropertyValuesDialogFragment can only be used within an activity that implements IHasObservationPresenter");
                }
                return hasObservationPresenter.ObservationPresenterBase;
            }
        }

        public static DialogFragment NewInstance(string contextId, string userId, string sheetId)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            bundle.PutString(ArgsUserId, userId);
            bundle.PutString(ArgsSheetId, sheetId);
            return new DefaultPropertyValuesDialogFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(DialogFragment.StyleNoTitle, Theme);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.DefaultPropertyValuesDialog, container, false);

            _txtExplainDefaults = view.FindViewById<TextView>(Resource.Id.txtExplainDefaults);

            _rvProperties = view.FindViewById<RecyclerView>(Resource.Id.rvProperties);
            _rvProperties.SetLayoutManager(new LinearLayoutManager(Activity));
            _adapter = new DefaultPropertyValuesRecyclerAdapter();
            _adapter.PropertyClicked += OnPropertyClicked;
            _rvProperties.SetAdapter(_adapter);

            _btnSave = view.FindViewById<Button>(Resource.Id.btnSave);
            _btnSave.Click += OnBtnSaveClick;

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Selects the defaults container and answers with SetHeaderInfoText and
            // SetPropertiesAndValues.
            Presenter.OnCreateDefaultPropertyValuesView(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Back or a touch outside would leave the defaults container selected; only Save
            // closes the dialog.
            Dialog.SetCancelable(false);
            Dialog.SetCanceledOnTouchOutside(false);
        }

        public void SetPropertiesAndValues(SheetPropertyView[] properties, IDictionary<string, string> propertyDisplayValues)
        {
            _adapter.SetPropertiesAndValues(properties, propertyDisplayValues);
        }

        public void SetHeaderInfoText(string headerText)
        {
            _txtExplainDefaults.Text = headerText;
        }

        public void CloseDialog()
        {
            Dismiss();
        }

        private void OnPropertyClicked(SheetPropertyView property)
        {
            Log.Debug(m => m("OnPropertyClicked - property '{0}'", property.PropertyId));

            // The editor closes with the presenter's OnDefaultPropertyDialogCancelled, which
            // reloads this list.
            PropertyDialogFragment.NewInstanceForDefaultValue(ContextId, UserId, SheetId, property.PropertyId)
                .Show(Activity.SupportFragmentManager, PropertyDialogFragment.TagPropertyDialog);
        }

        private void OnBtnSaveClick(object sender, EventArgs e)
        {
            // The presenter calls CloseDialog when no default value has errors; otherwise it
            // shows the errors and the dialog stays open.
            Presenter.CloseDefaultPropertyValuesViewIfAllowed(this);
        }

        public override void OnDestroyView()
        {
            _btnSave.Click -= OnBtnSaveClick;
            _adapter.PropertyClicked -= OnPropertyClicked;
            base.OnDestroyView();
        }
    }
}
