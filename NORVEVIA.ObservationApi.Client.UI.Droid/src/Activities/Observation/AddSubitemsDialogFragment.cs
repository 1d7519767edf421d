/*
 * Shows a non-cancelable dialog for adding or editing a subitem under a parent item, with the host
 * activity's observation presenter doing the computing, validating and saving. GetInstance packs
 * the parent and the optional existing subitem into the Arguments bundle, and the private
 * properties read those values back, so they are available again after the fragment is recreated.
 * OnCreateView builds the form and the title. OnActivityCreated then asks the presenter for the
 * display-value prefix and the maximum length, and lets it add default property rows through
 * AddDefaultPropertyValue. OK trims and validates through the presenter, then either closes the
 * dialog or shows a toast, while Scan reads a barcode into the label field.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using Android.Widget;
using Android.Text;
using Android.Support.V4.Content;
using System.Threading.Tasks;
using ZXing.Mobile;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class AddSubitemsDialogFragment : DialogFragment, IAddSubitemView
    {
        private TextView _txtParentDisplayValue;
        private EditText _etxtDisplayValue;
        private EditText _etxtLabelId;
        private Button _btnScan;
        private Button _btnCancel;
        private Button _btnOk;
        private TextView _txtTitle;
        private LinearLayout _llSubItemScrollViewContent;
        private const string ArgsContextId = "Args.ContextId";
        private const string ArgsParentItemId = "Args.ParentItemId";
        private const string ArgsParentDisplayValue = "Args.ParentDisplayValue";
        private const string ArgsItemId = "Args.ItemId";
        private const string ArgsDisplayValue = "Args.DisplayValue";
        private const string ArgsBarcode = "Args.Barcode";
        private const string ArgsDescription = "Args.Description";
        /// <summary>
        /// These interface members expose the bundle values and the current form contents, and the
        /// presenter reads them through this view when it validates and closes.
        /// </summary>
        string IAddSubitemView.ParentItemId { get { return ParentItemId; } }
        string IAddSubitemView.ItemId { get { return  ItemId; } }

        private string ContextId
        {
            get { return Arguments.GetString(ArgsContextId); }
        }
        private string ParentItemId
        {
            get { return Arguments.GetString(ArgsParentItemId); }
        }
        private string InitialParentDisplayValue
        {
            get { return Arguments.GetString(ArgsParentDisplayValue); }
        }
        private string ItemId
        {
            get { return Arguments.GetString(ArgsItemId); }
        }
        private string InitialDisplayValue
        {
            get { return Arguments.GetString(ArgsDisplayValue); }
        }
        private string InitialDescription
        {
            get { return Arguments.GetString(ArgsDescription); }
        }
        private string InitialBarcode
        {
            get { return Arguments.GetString(ArgsBarcode); }
        }
        /// <summary>
        /// Resolved from the hosting activity on each access; an activity that does not implement
        /// IHasObservationPresenter makes every presenter call in this dialog throw.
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

        string IAddSubitemView.DisplayValue { get { return _etxtDisplayValue.Text; } }
        /// <summary>
        /// The full display value is the presenter's prefix for the parent followed by the typed
        /// text, so a prefix "P1-" and the typed text "A" give "P1-A".
        /// </summary>
        string IAddSubitemView.CalculatedDisplayValue { get { return string.Format("{0}{1}",
                    Presenter.GetSubitemDisplayValuePrefix(InitialParentDisplayValue), _etxtDisplayValue.Text); } }
        /// <summary>
        /// An empty label field is reported as null rather than as an empty string, so an empty
        /// barcode and an absent one look the same to the presenter.
        /// </summary>
        string IAddSubitemView.Barcode
        {
            get { return string.IsNullOrEmpty(_etxtLabelId.Text) ? null : _etxtLabelId.Text; }
        }
        /// <summary>
        /// The subitem description is reported as null in every case.
        /// </summary>
        string IAddSubitemView.SubitemDescription { get { return null; } }

        /// <summary>
        /// parentItem is required, while item is optional. When item is null only the context and
        /// parent values are stored, so ItemId reads as null and the dialog opens in add mode with
        /// empty fields. The presenter is used only to compute the stored display value of an
        /// existing item.
        /// </summary>
        public static AddSubitemsDialogFragment GetInstance(string contextId, Core.Models.Item parentItem, Core.Models.Item item,
            IObservationPresenterBase presenter)
        {
            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }
            var frag = new AddSubitemsDialogFragment();
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            bundle.PutString(ArgsParentItemId, parentItem.ItemId);
            bundle.PutString(ArgsParentDisplayValue, parentItem.DisplayValue);
            if (item != null)
            {
                // The value placed in the text box is the presenter's computed subitem display
                // value, not item.DisplayValue as stored.
                var calculatedDisplayValue = presenter.GetSubitemDisplayValue(parentItem, item);
                // An item without an id leaves ItemId unset, which keeps the title in add mode.
                if (!string.IsNullOrEmpty(item.ItemId))
                {
                    bundle.PutString(ArgsItemId, item.ItemId);
                }
                bundle.PutString(ArgsDisplayValue, calculatedDisplayValue);
                bundle.PutString(ArgsBarcode, item.Barcode);
                bundle.PutString(ArgsDescription, item.Description);
            }
            frag.Arguments = bundle;
            return frag;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.AddSubitemDialogView, container, false);
            _txtParentDisplayValue = view.FindViewById<TextView>(Resource.Id.txtParentDisplayValue);
            var context = Core.ObservationApiContextManager.Instance.GetContext(ContextId);
            _txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            // The mode follows from ItemId: null or empty gives "Add" and anything else gives
            // "Edit", producing for example "Edit subitem in Parent" with the translated word
            // lower-cased.
            var addOrEdit = string.IsNullOrEmpty(ItemId) ? "Add" : "Edit";
            var title = string.Format("{0} {1} in {2}",
                addOrEdit, context.Translator.Translate("subitem", false).ToLower(), InitialParentDisplayValue);
            _txtTitle.Text = title;
            _etxtDisplayValue = view.FindViewById<EditText>(Resource.Id.etxtDisplayValue);
            // Losing focus trims the display value, so surrounding spaces typed into the box are
            // dropped even before OK trims it again.
            _etxtDisplayValue.FocusChange += EtxtDisplayValueFocusChange;
            _etxtDisplayValue.Text = InitialDisplayValue;
            var txtSubitemId = view.FindViewById<TextView>(Resource.Id.txtSubitemId);
            txtSubitemId.Text = string.Format("{0} id", context.Translator.Translate("subitem", true));
            _etxtLabelId = view.FindViewById<EditText>(Resource.Id.etxtLabelId);
            _etxtLabelId.Text = InitialBarcode;
            _btnScan = view.FindViewById<Button>(Resource.Id.btnScan);
            _btnScan.Click += OnBtnScanClick;
            _btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);
            _btnCancel.Click += OnBtnCancelClick;
            _btnOk = view.FindViewById<Button>(Resource.Id.btnOk);
            _btnOk.Click += OnBtnOkClick;
            // On Lollipop and later the title's margins are reset to zero, while older versions
            // keep the margins from the layout.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var parms = _txtTitle.LayoutParameters as LinearLayout.LayoutParams;
                if (parms != null)
                {
                    parms.SetMargins(0, 0, 0, 0);
                    _txtTitle.LayoutParameters = parms;
                }
            }
            // This container must be found here, before OnActivityCreated, because the presenter
            // fills it through AddDefaultPropertyValue.
            _llSubItemScrollViewContent = view.FindViewById<LinearLayout>(Resource.Id.llSubItemScrollViewContent);
            return view;
        }

        /// <summary>
        /// Each call adds one new name and value row below the earlier ones in the scrolling
        /// content.
        /// </summary>
        public void AddDefaultPropertyValue(string propertyName, string value)
        {
            var defaultPropertyValueDisplayItemView = new DefaultPropertyValueDisplayItemView(this.Context);
            defaultPropertyValueDisplayItemView.SetDefaultPropertyNameText(propertyName);
            defaultPropertyValueDisplayItemView.SetDefaultPropertyValueText(value);
            _llSubItemScrollViewContent.AddView(defaultPropertyValueDisplayItemView);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // The prefix is shown as a fixed label beside the edit box and is also used to size
            // the length limit below.
            var itemDisplayValuePrefix = Presenter.GetSubitemDisplayValuePrefix(InitialParentDisplayValue);
            _txtParentDisplayValue.Text = itemDisplayValuePrefix;
            var maxLength = Presenter.GetItemDisplayValueMaxLength();

            if (maxLength.HasValue && maxLength.HasValue)
            {
                // The edit box gets only the room left after the prefix, but never less than its
                // current text, so an initial value is not cut. With a maximum of 20 and the
                // prefix "P1-" (3 characters), 17 remain; a stored value of 19 characters raises
                // the limit to 19. A prefix longer than the maximum gives negative room, which the
                // text length lifts to zero or more.
                int displayValueMaxLength = maxLength.Value - itemDisplayValuePrefix.Length;
                int displayValueLength = _etxtDisplayValue.Text.Length;
                _etxtDisplayValue.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(Math.Max(displayValueMaxLength, displayValueLength))
                });
            }
            // Runs after the view exists, so AddDefaultPropertyValue finds its container ready.
            Presenter.ShowDefaultPropertyValuesOnAddSubitemView(this);
            // Opens the soft keyboard together with the dialog.
            Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(DialogFragment.StyleNoTitle, Theme);
        }

        /// <summary>
        /// Back presses and touches outside do not close this dialog; only Cancel or a successful
        /// OK close it.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            Dialog.SetCancelable(false);
        }

        private void EtxtDisplayValueFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                TrimDisplayValue();
            }
        }

        private void TrimDisplayValue()
        {
            _etxtDisplayValue.Text = _etxtDisplayValue.Text.Trim();
        }

        private void OnBtnCancelClick(object sender, EventArgs e)
        {
            Dismiss();
        }

        private void OnBtnOkClick(object sender, EventArgs e)
        {
            // Trimming first means that the validation and the values the presenter reads on close
            // both see the trimmed text.
            TrimDisplayValue();
            var result = Presenter.ValidateSubitem(this);
            if (result.IsValid)
            {
                Presenter.OnCloseAddSubitemView(this);
                Dismiss();
                return;
            }

            // A failed validation keeps the dialog open and shows the presenter's message near the
            // top of the screen, 10 pixels down.
            var toast =
                Toast.MakeText(Activity, result.ValidationMessage, ToastLength.Short);
            toast.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal, 0, 10);
            toast.Show();
        }

        private void OnBtnScanClick(object sender, EventArgs e)
        {
            // The scan runs off the UI thread as a fire-and-forget async void call, so its result
            // reaches the form only through RunOnUiThread.
            Task.Run(() => ScanForLabelId());
        }

        private async void ScanForLabelId()
        {
            // Initialize the scanner first so it can track the current context
            MobileBarcodeScanner.Initialize(Activity.Application);

            var scanner = new MobileBarcodeScanner();

            // A null result leaves the label field unchanged.
            var result = await scanner.Scan();

            if (result != null)
            {
                string labelId = result.Text.Trim();
                // The field may be changed only on the UI thread, and this code runs on a pool
                // thread, so the update is posted back to the UI thread.
                Activity.RunOnUiThread(() => _etxtLabelId.Text = labelId);
            }
        }
    }
}
