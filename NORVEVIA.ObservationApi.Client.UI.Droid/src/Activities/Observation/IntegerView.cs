/*
 * Edits an integer property in a text field. Every text change is validated through PresenterBase,
 * and the result is shown as an error background and a hint line. The parsed value is written to
 * TempPropertyValue only when the field loses focus or the keyboard's Done action fires. Text that
 * will not parse is cleared from both the field and the property. The notification view is looked
 * up once in the constructor and reused by the validation step.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class IntegerView : PropertyValueViewBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly Drawable _defaultBackground;
        private readonly EditTextHideKeyboardAction _editTextView;
        private readonly TextView _notificationTextView;

        public IntegerView(Context context, string contextId, string propertyId, string userId, string sheetId) : base(
            context, contextId, propertyId, userId, sheetId)
        {
            // Logs the native Handle, so debug output can link constructor and initialize calls to
            // the same view instance.
            Log.Debug(m => m("IntegerView ctor: {0}", Handle));

            var mainView = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyIntegerView, this, true);

            _editTextView = mainView.FindViewById<EditTextHideKeyboardAction>(Resource.Id.propertyInteger);
            _editTextView.FocusChange += OnEditTextViewFocusChange;
            _editTextView.TextChanged += OnEditTextViewTextChanged;
            _editTextView.Touch += editTextView_Touch;
            _editTextView.EditorAction += OnEditTextViewEditorAction;
            _editTextView.OnHideKeyboardAction += () => PresenterBase.HideKeyboard();
            _editTextView.ContentDescription = $"integerEditText-{propertyId}";

            // Cached here, unlike the decimal and string views, which look it up on every text
            // change.
            _notificationTextView = mainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);
            // Saved before any error styling, so ValidateNewValue can restore the field's normal
            // background.
            _defaultBackground = _editTextView.Background;
            MainView = mainView;
        }

        private void editTextView_Touch(object sender, TouchEventArgs e)
        {
            var editText = sender as EditText;
            if (editText != null)
            {
                if (ViewPagerCallback != null)
                {
                    // Reports the touched field to the pager callback. OnTouchEvent then hands the
                    // event back so the field still reacts to the touch itself.
                    ViewPagerCallback.EditTextFieldClicked(null, editText);
                }
                editText.OnTouchEvent(e.Event);
            }
        }

        private void OnEditTextViewEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                UpdatePropertyValue();
                ObservationPresenter?.RefreshPropertyListItem(PropertyId);
                PresenterBase.HideKeyboard();
                // Leaving Handled false lets the default Done action continue after the value is
                // committed and the keyboard is hidden.
                e.Handled = false;
            }
        }

        private void OnEditTextViewFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                return;
            }

            // Commits when focus leaves the field, then asks the list to redraw this property's
            // row.
            UpdatePropertyValue();
            ObservationPresenter?.RefreshPropertyListItem(PropertyId);
        }

        private void OnEditTextViewTextChanged(object sender, TextChangedEventArgs e)
        {
            // Fails loudly if the handler fires before the view, its presenter or the notification
            // view are in place.
            if (MainView == null) throw new ApplicationException("MainView cannot be null");
            if (!(sender is EditText)) { throw new ApplicationException("event sender is not an edit text control"); }
            if (PresenterBase == null) { throw new ApplicationException("ObservationPresenter cannot be null"); }
            if (_notificationTextView == null) { throw new ApplicationException("notificationTextView cannot be null"); }

            // No property value has been loaded yet, so validation is skipped.
            if (TempPropertyValue == null) { return; }
            ValidateNewValue();
        }
        
        private void ValidateNewValue()
        {
            string constraintsHint;
            // Validates the raw text without any separator changes. The validator's result decides
            // the styling, and its hint text is shown either way.
            var result = PresenterBase.PropertyValueChanged(TempPropertyValue, _editTextView.Text, out constraintsHint);

            if (!result)
            {
                _editTextView.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                _notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.red));
                _notificationTextView.Text = constraintsHint;
            }
            else
            {
                _editTextView.SetBackgroundDrawable(_defaultBackground);
                _notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                _notificationTextView.Text = constraintsHint;
            }
        }

        protected override void InitializePropertyValue()
        {
            Log.Debug(m => m("InitializePropertyValue: {0}", Handle));

            // Returns with a warning instead of throwing if initialization runs before the
            // constructor has set MainView.
            if (MainView == null)
            {
                Log.Warn(m => m("MainView not set: {0}", Handle));
                return;
            }

            var propertyValueEditText = MainView.FindViewById<EditText>(Resource.Id.propertyInteger);
            if (HasCurrentValue)
            {
                var integerValue = GetCurrentValue<IntegerValue>();
                // Writing Text raises TextChanged, so the loaded value is validated and styled
                // immediately.
                propertyValueEditText.Text = Convert.ToString(integerValue.Integer);
            }
            else
            {
                propertyValueEditText.Text = string.Empty;
            }

            var constraintsHint = PresenterBase.GetConstraintsHintText(PropertyId);
            // Keeps the layout's default hint unless a non-empty constraint text is available.
            if (constraintsHint != "")
            {
                propertyValueEditText.Hint = constraintsHint;
            }
        }

        public override View RequestsFocusInDialogView => _editTextView;

        protected override void UpdatePropertyValueImpl()
        {
            var editText = MainView.FindViewById<EditText>(Resource.Id.propertyInteger);

            if (editText == null) { throw new ApplicationException("edit text control not found"); }

            // int.TryParse accepts an optional sign and surrounding whitespace. "12.0" fails, and
            // so does "3000000000" because it is outside the Int32 range. Either way the field and
            // the stored value are cleared.
            if (int.TryParse(editText.Text, out int intValue))
            {
                TempPropertyValue.UpdateCurrentValue(new IntegerValue { Integer = intValue });
                return;
            }

            // Clearing the text raises TextChanged, so the empty field is validated again.
            editText.Text = string.Empty;
            TempPropertyValue.ClearCurrentValue();
        }
    }
}
