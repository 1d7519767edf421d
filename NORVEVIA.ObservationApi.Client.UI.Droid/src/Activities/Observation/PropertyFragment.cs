/*
 * Builds one property page from the ids and level flags stored in the Arguments bundle.
 * OnCreateView fetches the property through the host activity's presenter and uses the static
 * IsReadOnly and ArePhotosAvailable checks to choose the parts: a read-only text, or a value
 * editor created by reflection, and optionally a photo view. OnViewCreated then runs UpdateView,
 * which binds those parts to the presenter's current item. The view fields are set in OnCreateView
 * and cleared in OnDestroyView, and the public update methods act only on the parts that exist.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Fragment = Android.Support.V4.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// One property page of the observation screen: the property's name, the editor for its value
    /// (the view the context's IGetViewType gives for the property type) and its photos. A
    /// property that is read-only at its level (item or subitem, from the property type flags)
    /// shows its value as text. The fragment works only inside an activity that implements
    /// IHasObservationPresenter and IHasPictureUtility.
    /// </summary>
    public class PropertyFragment : Fragment, IPropertyView
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keys into the Arguments bundle. The page's identity lives there rather than in fields,
        /// so the getters below can read it back after Android recreates the fragment.
        /// </summary>
        private const string ArgsContextId = "ArgsContextId";
        private const string ArgsUserId = "ArgsUserId";
        private const string ArgsSheetId = "ArgsSheetId";
        private const string ArgsPropertyId = "ArgsPropertyId";
        private const string ArgsObservationRoundId = "ArgsObservationRoundId";
        private const string ArgsPropertyType = "ArgsPropertyType";

        /// <summary>
        /// Kept here because the callback can be set before OnCreateView creates the value editor,
        /// which receives it there.
        /// </summary>
        private IObservationViewPagerCallback _viewPagerCallback;
        private PropertyValueViewBase _propertyValueView;
        private PropertyPhotoView _propertyPhotoView;
        private TextView _txtReadOnlyText;
        private ImageView _photoIndicatorView;

        /// <summary>
        /// Use this factory rather than the constructor: every id getter reads Arguments, which
        /// only this method sets. propertyType is a PropertyFragmentPropertyType value.
        /// </summary>
        public static PropertyFragment NewInstance(string contextId, string userId, string sheetId, string propertyId, string observationRoundId, int propertyType)
        {
            var args = new Bundle();
            args.PutString(ArgsContextId, contextId);
            args.PutString(ArgsUserId, userId);
            args.PutString(ArgsSheetId, sheetId);
            args.PutString(ArgsPropertyId, propertyId);
            args.PutString(ArgsObservationRoundId, observationRoundId);
            args.PutInt(ArgsPropertyType, propertyType);

            return new PropertyFragment { Arguments = args };
        }

        public string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        public string UserId { get { return Arguments.GetString(ArgsUserId); } }

        public string SheetId { get { return Arguments.GetString(ArgsSheetId); } }

        public string PropertyId { get { return Arguments.GetString(ArgsPropertyId); } }

        public string ObservationRoundId { get { return Arguments.GetString(ArgsObservationRoundId); } }

        /// <summary>
        /// PropertyFragmentPropertyType flags: the level (item, subitem or both) the property is
        /// shown for.
        /// </summary>
        public int PropertyType { get { return Arguments.GetInt(ArgsPropertyType); } }

        /// <summary>
        /// Set by the pager adapter each time it hands out the fragment; the value editor reports
        /// its text field taps to it.
        /// </summary>
        public IObservationViewPagerCallback ViewPagerCallback
        {
            get { return _viewPagerCallback; }
            set
            {
                _viewPagerCallback = value;
                // The editor is missing before OnCreateView and for a read-only property. In the
                // first case OnCreateView passes on the stored value later.
                if (_propertyValueView != null)
                {
                    _propertyValueView.ViewPagerCallback = value;
                }
            }
        }

        /// <summary>
        /// Null for a read-only property.
        /// </summary>
        public IPropertyValueView PropertyValueView { get { return _propertyValueView; } }

        /// <summary>
        /// Looked up from Activity on every access. While the fragment is detached, Activity is
        /// null, so the cast fails and this throws as well.
        /// </summary>
        private IObservationPresenterBase Presenter
        {
            get
            {
                var iHasObservationPresenter = Activity as IHasObservationPresenter;
                if (iHasObservationPresenter == null)
                {
                    throw new ApplicationException("PropertyFragment should be used inside an activity that implements IHasObservationPresenter");
                }
                return iHasObservationPresenter.ObservationPresenterBase;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var property = Presenter.GetProperty(PropertyId);
            // The read-only decision depends on both the property's flags and the level this page
            // is shown for (see IsReadOnly).
            var isReadOnly = IsReadOnly(property, PropertyType);

            View view;
            if (isReadOnly)
            {
                view = inflater.Inflate(Resource.Layout.ReadOnlyPropertyView, container, false);
                // The two layouts use different ids for the name label.
                view.FindViewById<TextView>(Resource.Id.txtPropertyName).Text = Presenter.GetPropertyName(property);
                _txtReadOnlyText = view.FindViewById<TextView>(Resource.Id.txtReadOnlyText);
            }
            else
            {
                view = inflater.Inflate(Resource.Layout.PropertyView, container, false);
                view.FindViewById<TextView>(Resource.Id.propertyLabel).Text = Presenter.GetPropertyName(property);

                // Every value view has the constructor (context, contextId, propertyId, userId,
                // sheetId).
                var context = ObservationApiContextManager.Instance.GetContext(ContextId);
                var viewType = context.GetViewType.GetViewTypeForPropertyTypeId(property.PropertyTypeId);
                // CreateInstance matches the constructor by the runtime types of these five
                // arguments. The cast assumes the configured view type derives from
                // PropertyValueViewBase.
                _propertyValueView = (PropertyValueViewBase)Activator.CreateInstance(viewType, Activity, ContextId, PropertyId, UserId, SheetId);
                // Hands on a callback that may have been set before the editor existed.
                _propertyValueView.ViewPagerCallback = _viewPagerCallback;
                view.FindViewById<ViewGroup>(Resource.Id.propertyValue).AddView(_propertyValueView);
            }

            _photoIndicatorView = view.FindViewById<ImageView>(Resource.Id.photoIndicatorViewProperty);
            var photoLayout = view.FindViewById<ViewGroup>(Resource.Id.photoLayout);

            if (ArePhotosAvailable(property, PropertyType))
            {
                // Receives the same isReadOnly flag as the value part, so the photos follow the
                // page's read-only state.
                _propertyPhotoView = new PropertyPhotoView(Activity, ContextId, UserId, SheetId, PropertyId, ObservationRoundId, isReadOnly);
                photoLayout.AddView(_propertyPhotoView);
            }
            else
            {
                // With no photo view, _propertyPhotoView stays null, and UpdateHasPhotoIndicator
                // and UpdateView skip photo work.
                photoLayout.Visibility = ViewStates.Gone;
                _photoIndicatorView.Visibility = ViewStates.Gone;
            }

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Runs only once the layout exists, so the first display already shows the current
            // item's value and photos.
            UpdateView();
        }

        public override void OnDestroyView()
        {
            // Drops every reference into the destroyed layout. The ViewPagerCallback setter and
            // UpdatePropertyValue then see no editor and skip it.
            _propertyValueView = null;
            _propertyPhotoView = null;
            _txtReadOnlyText = null;
            _photoIndicatorView = null;

            base.OnDestroyView();
        }

        /// <summary>
        /// Binds the page to the current item: its value for this property and its photos. With
        /// no current item the value editor keeps what it shows.
        /// </summary>
        public void UpdateView()
        {
            if (_propertyValueView != null)
            {
                // A null editor means OnCreateView took the read-only branch, which is the branch
                // that sets _txtReadOnlyText.
                _propertyValueView.InitializeForItemId();
            }
            else
            {
                _txtReadOnlyText.Text = GetReadOnlyText(Presenter, PropertyId);
            }

            if (_propertyPhotoView != null)
            {
                _propertyPhotoView.CurrentItemChanged();
            }

            UpdateHasPhotoIndicator();
        }

        /// <summary>
        /// The indicator shows whether the current item has photos for this property.
        /// </summary>
        public void UpdateHasPhotoIndicator()
        {
            if (_propertyPhotoView == null)
            {
                return;
            }

            // Any photo for this property gives the normal indicator drawable, and none gives the
            // grey one.
            var hasPhoto = Presenter.GetPhotosForProperty(PropertyId).Any();
            _photoIndicatorView.SetImageResource(hasPhoto ? Resource.Drawable.obsapi_photo_indicator : Resource.Drawable.obsapi_photo_indicator_grey);
        }

        /// <summary>
        /// Whether this page's value editor holds the given (focused) view.
        /// </summary>
        public bool IsEditing(View focusedView)
        {
            // Compares by reference with the view the editor exposes as RequestsFocusInDialogView.
            // It is false on a read-only page or with no focused view.
            return focusedView != null && _propertyValueView != null && _propertyValueView.RequestsFocusInDialogView == focusedView;
        }

        internal static bool IsReadOnly(SheetPropertyView property, int propertyType)
        {
            // `== true` counts a null flag as false. For example, with IsReadOnlyItems null, an
            // item page is editable.
            var isReadOnlyForItems = property.IsReadOnlyItems == true;
            var isReadOnlyForSubitems = property.IsReadOnlySubitems == true;

            switch (propertyType)
            {
                case PropertyFragmentPropertyType.ItemProperty:
                    return isReadOnlyForItems;
                case PropertyFragmentPropertyType.SubitemProperty:
                    return isReadOnlyForSubitems;
                default:
                    // A page shown for both levels is read-only only when both flags are true. For
                    // example, items true and subitems null gives an editable page.
                    return isReadOnlyForItems && isReadOnlyForSubitems;
            }
        }

        internal static bool ArePhotosAvailable(SheetPropertyView property, int propertyType)
        {
            var photosAvailableForItems = property.PhotosAvailableItems == true;
            var photosAvailableForSubitems = property.PhotosAvailableSubitems == true;

            switch (propertyType)
            {
                case PropertyFragmentPropertyType.ItemProperty:
                    return photosAvailableForItems;
                case PropertyFragmentPropertyType.SubitemProperty:
                    return photosAvailableForSubitems;
                default:
                    // Unlike IsReadOnly, either level is enough here. For example, items null and
                    // subitems true still shows photos.
                    return photosAvailableForItems || photosAvailableForSubitems;
            }
        }

        /// <summary>
        /// The current item's value as text; a code table value shows its display value.
        /// </summary>
        internal static string GetReadOnlyText(IObservationPresenterBase presenter, string propertyId)
        {
            var currentItemId = presenter.CurrentItemId;
            // With no current item there is nothing to show, so the text is cleared.
            if (currentItemId == null)
            {
                return string.Empty;
            }

            TempPropertyValue tempPropertyValue;
            // An unknown value and a null value both show as empty text.
            if (!presenter.TryGetPropertyValue(currentItemId, propertyId, out tempPropertyValue) || tempPropertyValue.PropertyValue.Value == null)
            {
                return string.Empty;
            }

            var value = tempPropertyValue.PropertyValue.Value;
            var codeTableValue = value as CodeTableValueValue;
            if (codeTableValue != null)
            {
                // A code table value stores only an id, so the property's constraints give the
                // code table, and its entry for that id gives the display text.
                var constraints = presenter.GetProperty(propertyId).Constraints as CodeTableValueConstraints;
                if (constraints == null)
                {
                    // Logs the missing constraints and shows nothing, so the page does not fail.
                    Log.Warn(m => m("GetReadOnlyText - no code table constraints for property '{0}'", propertyId));
                    return string.Empty;
                }

                var displayValue = presenter.GetCodeTableValues(constraints.CodeTableId)
                    .FirstOrDefault(c => c.CodeTableValueId == codeTableValue.CodeTableValueId);
                // An id missing from the table also gives empty text.
                return displayValue != null ? displayValue.DisplayValue : string.Empty;
            }

            // Every other value type is shown through its own string form.
            return value.ToValueString();
        }

        #region IPropertyView

        public void UpdatePropertyValue()
        {
            if (_propertyValueView != null)
            {
                // On a read-only page this does nothing. UpdateView, not this method, refreshes
                // the read-only text.
                _propertyValueView.UpdatePropertyValue();
            }
        }

        public void ShowErrorMessageToUser(string message)
        {
            // Titled with the property's name. The OK button only closes the alert.
            new AlertDialog.Builder(Activity)
                .SetTitle(Presenter.GetPropertyName(Presenter.GetProperty(PropertyId)))
                .SetMessage(message)
                .SetPositiveButton("OK", (sender, args) => { })
                .Show();
        }

        #endregion
    }
}
