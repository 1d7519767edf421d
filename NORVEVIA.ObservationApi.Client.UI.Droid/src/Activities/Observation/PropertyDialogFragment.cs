using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// Edits one property value of the selected item in a dialog: the value view that the
    /// context's IGetViewType chooses for the property type, with the property's photos below it.
    /// A cell follows PropertyFragment's rules for its item's level: a read-only value shows as
    /// text, and the photos only where they are available.
    /// Used for a cell of the overview grid (the overview presenter decides on closing whether the
    /// value is saved or the dialog must stay open) and for a default value in the defaults dialog
    /// (closing reloads that dialog's list; no photos). Shown with the tag "PropertyDialog", which
    /// PropertyPhotoView looks up to refresh the photo indicator.
    /// </summary>
    public class PropertyDialogFragment : DialogFragment
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public const string TagPropertyDialog = "PropertyDialog";

        private const string ArgsContextId = "Args.ContextId";
        private const string ArgsUserId = "Args.UserId";
        private const string ArgsSheetId = "Args.SheetId";
        private const string ArgsPropertyId = "Args.PropertyId";
        private const string ArgsRowPosition = "Args.RowPosition";
        private const string ArgsIsDefaultValue = "Args.IsDefaultValue";

        private ImageView _photoIndicator;
        private Button _btnOk;
        private PropertyValueViewBase _propertyValueView;
        private PropertyPhotoView _propertyPhotoView;

        /// <summary>
        /// Set once the presenter has accepted the close, so the dismissal that follows does not
        /// ask again.
        /// </summary>
        private bool _closeAccepted;

        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        private string UserId { get { return Arguments.GetString(ArgsUserId); } }

        private string SheetId { get { return Arguments.GetString(ArgsSheetId); } }

        public string PropertyId { get { return Arguments.GetString(ArgsPropertyId); } }

        /// <summary>
        /// The grid row of the edited cell; not used for a default value.
        /// </summary>
        public int RowPosition { get { return Arguments.GetInt(ArgsRowPosition); } }

        private bool IsDefaultValue { get { return Arguments.GetBoolean(ArgsIsDefaultValue); } }

        /// <summary>
        /// Null for a read-only value.
        /// </summary>
        public IPropertyValueView PropertyValueView { get { return _propertyValueView; } }

        /// <summary>
        /// Null for a default value, which is edited without photos, and where photos are not
        /// available.
        /// </summary>
        public IPropertyPhotoView PropertyPhotoView { get { return _propertyPhotoView; } }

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
                    throw new ApplicationException("PropertyDialogFragment can only be used within an activity that implements IHasObservationPresenter");
                }
                return hasObservationPresenter.ObservationPresenterBase;
            }
        }

        /// <summary>
        /// The dialog for a cell of the overview grid; rowPosition is the cell's row, which the
        /// overview presenter refreshes after a successful close.
        /// </summary>
        public static PropertyDialogFragment NewInstance(string contextId, string userId, string sheetId, string propertyId, int rowPosition)
        {
            return CreateInstance(contextId, userId, sheetId, propertyId, rowPosition, false);
        }

        /// <summary>
        /// The dialog for a default value; the defaults container must be the selected item.
        /// </summary>
        public static PropertyDialogFragment NewInstanceForDefaultValue(string contextId, string userId, string sheetId, string propertyId)
        {
            return CreateInstance(contextId, userId, sheetId, propertyId, -1, true);
        }

        private static PropertyDialogFragment CreateInstance(string contextId, string userId, string sheetId, string propertyId, int rowPosition, bool isDefaultValue)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            bundle.PutString(ArgsUserId, userId);
            bundle.PutString(ArgsSheetId, sheetId);
            bundle.PutString(ArgsPropertyId, propertyId);
            bundle.PutInt(ArgsRowPosition, rowPosition);
            bundle.PutBoolean(ArgsIsDefaultValue, isDefaultValue);
            return new PropertyDialogFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(DialogFragment.StyleNoTitle, Theme);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.PropertyViewFragmentDialog, container, false);

            var property = Presenter.GetProperty(PropertyId);
            if (property == null)
            {
                throw new ApplicationException(string.Format("PropertyDialogFragment - property '{0}' not found", PropertyId));
            }

            view.FindViewById<TextView>(Resource.Id.propertyLabel).Text = Presenter.GetPropertyName(property);

            // Defaults apply to new subitems, so they follow the subitem level, as in the core.
            var propertyType = IsDefaultValue || !Presenter.IsCurrentItemParentItem() ? PropertyFragmentPropertyType.SubitemProperty : PropertyFragmentPropertyType.ItemProperty;
            var isReadOnly = PropertyFragment.IsReadOnly(property, propertyType);
            if (isReadOnly)
            {
                var txtReadOnlyText = view.FindViewById<TextView>(Resource.Id.txtReadOnlyText);
                txtReadOnlyText.Text = PropertyFragment.GetReadOnlyText(Presenter, PropertyId);
                txtReadOnlyText.Visibility = ViewStates.Visible;
            }
            else
            {
                // The value view gets the activity as its context, because it finds its presenter
                // there. Every value view has the constructor (context, contextId, propertyId,
                // userId, sheetId).
                var context = ObservationApiContextManager.Instance.GetContext(ContextId);
                var viewType = context.GetViewType.GetViewTypeForPropertyTypeId(property.PropertyTypeId);
                _propertyValueView = (PropertyValueViewBase)Activator.CreateInstance(viewType, Activity, ContextId, PropertyId, UserId, SheetId);
                view.FindViewById<ViewGroup>(Resource.Id.propertyValue).AddView(_propertyValueView);
            }

            _photoIndicator = view.FindViewById<ImageView>(Resource.Id.photoIndicatorViewProperty);
            var photoLayout = view.FindViewById<ViewGroup>(Resource.Id.photoLayout);
            if (IsDefaultValue || !PropertyFragment.ArePhotosAvailable(property, propertyType))
            {
                _photoIndicator.Visibility = ViewStates.Gone;
                photoLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                var observationRoundId = Presenter.GetPropertyObservationRoundId(PropertyId);
                _propertyPhotoView = new PropertyPhotoView(Activity, ContextId, UserId, SheetId, PropertyId, observationRoundId, isReadOnly);
                photoLayout.AddView(_propertyPhotoView);
            }

            _btnOk = view.FindViewById<Button>(Resource.Id.btnOk);
            _btnOk.Click += OnBtnOkClick;

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Binds the editor to the selected item's value; the caller has selected the item (or
            // the defaults container) before showing the dialog.
            _propertyValueView?.InitializeForItemId();

            if (_propertyPhotoView != null)
            {
                _propertyPhotoView.CurrentItemChanged();
                UpdateHasPhotoIndicator();
            }

            // Text editors take the focus with the keyboard shown; list and date editors ask for
            // none.
            var focusView = _propertyValueView?.RequestsFocusInDialogView;
            if (focusView != null)
            {
                focusView.RequestFocus();
                Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            }
        }

        /// <summary>
        /// Shows whether the edited value has photos; PropertyPhotoView calls this after its
        /// photos were reloaded.
        /// </summary>
        public void UpdateHasPhotoIndicator()
        {
            if (_propertyPhotoView == null)
            {
                return;
            }

            var hasPhoto = Presenter.GetPhotosForProperty(PropertyId).Any();
            _photoIndicator.SetImageResource(hasPhoto ? Resource.Drawable.obsapi_photo_indicator : Resource.Drawable.obsapi_photo_indicator_grey);
        }

        private void OnBtnOkClick(object sender, EventArgs e)
        {
            // When the presenter refuses (a value error), it shows the message and the dialog
            // stays open.
            if (TryClose())
            {
                Dismiss();
            }
        }

        /// <summary>
        /// Commits the editor's value and asks whether the dialog may close. Back or a touch
        /// outside closes the dialog anyway; after a refusal the overview presenter's message then
        /// reopens it.
        /// </summary>
        private bool TryClose()
        {
            if (_closeAccepted)
            {
                return true;
            }

            _propertyValueView?.UpdatePropertyValue();

            if (IsDefaultValue)
            {
                // Reloads the defaults dialog's list, so it shows the edited value.
                Presenter.OnDefaultPropertyDialogCancelled();
                _closeAccepted = true;
            }
            else
            {
                var overviewPresenter = Presenter as IObservationOverviewPresenter;
                if (overviewPresenter == null)
                {
                    throw new ApplicationException("PropertyDialogFragment for a grid cell needs the observation overview presenter");
                }
                _closeAccepted = overviewPresenter.OnPropertyDialogClosed(RowPosition, PropertyId);
            }

            Log.Debug(m => m("TryClose - property '{0}', close accepted: {1}", PropertyId, _closeAccepted));
            return _closeAccepted;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            // The presenter is asked before the fragment is removed, while the host is still
            // known.
            TryClose();
            _btnOk.Click -= OnBtnOkClick;
            base.OnDismiss(dialog);
        }
    }
}
