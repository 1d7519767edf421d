/*
 * Edits a decimal property in a text field. Each keystroke is checked by PresenterBase, and the
 * result marks the field with an error background and a coloured hint. The value is committed to
 * TempPropertyValue only when the field loses focus or the keyboard's Done action fires. A comma
 * is accepted as the decimal separator: it is turned into a dot before validation and before
 * parsing with the invariant culture. InitializePropertyValue does the reverse for display, so a
 * culture that uses a comma sees its own separator.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class DecimalView : PropertyValueViewBase
    {
        private readonly Drawable _defaultBackground;
        /// <summary>
        /// The edit field. Its hide-keyboard action is routed to PresenterBase.HideKeyboard.
        /// </summary>
        private readonly EditTextHideKeyboardAction _editTextView;

        public DecimalView(Context context, string contextId, string propertyId, string userId, string sheetId) : base(
            context, contextId, propertyId, userId, sheetId)
        {
            var mainView = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyDecimalView, this, true);

            _editTextView = mainView.FindViewById<EditTextHideKeyboardAction>(Resource.Id.propertyDecimal);
            _editTextView.FocusChange += OnEditTextViewFocusChange;
            _editTextView.TextChanged += OnEditTextViewTextChanged;
            _editTextView.Touch += editTextView_Touch;
            _editTextView.EditorAction += OnEditTextViewEditorAction;
            _editTextView.ContentDescription = $"decimalEditText-{propertyId}";
            _editTextView.OnHideKeyboardAction += () => PresenterBase.HideKeyboard();
           
            // Saved before any error drawable is applied, so the text-changed handler can restore
            // the normal background.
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
                    // Tells the pager callback that a field was touched. The event is then passed
                    // to OnTouchEvent so the field still gets its normal touch handling.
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
                // Marks the action as not consumed, so the editor's default Done handling still
                // runs after the commit.
                e.Handled = false;
            }
        }

        private void OnEditTextViewFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Only losing focus commits. Gaining focus does nothing.
            if (e.HasFocus) return;
            UpdatePropertyValue();
            ObservationPresenter?.RefreshPropertyListItem(PropertyId);
        }

        private void OnEditTextViewTextChanged(object sender, TextChangedEventArgs e)
        {
            // These checks throw instead of failing silently when the view is used before
            // construction has wired it up.
            if (MainView == null) { throw new ApplicationException("MainView cannot be null"); }
            var editText = sender as EditText;
            var notificationTextView = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);

            if (editText == null) { throw new ApplicationException("event sender is not an edit text control"); }
            if (PresenterBase == null) { throw new ApplicationException("ObservationPresenter cannot be null"); }
            if (notificationTextView == null) { throw new ApplicationException("notificationTextView cannot be null"); }

            var textBoxValueString = editText.Text;
            // Makes "3,5" and "3.5" validate the same way: both reach the validator as "3.5".
            if(textBoxValueString.Contains(","))
            {
                textBoxValueString = textBoxValueString.Replace(',', '.');
            }

            // With no property value loaded yet, there is nothing to validate against, so the
            // display is left unchanged.
            if (TempPropertyValue == null) return;

            string constraintsHint;
            var result = PresenterBase.PropertyValueChanged(TempPropertyValue, textBoxValueString, out constraintsHint);

            if (!result)
            {
                editText.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.red));
                notificationTextView.Text = constraintsHint;
            }
            else
            {
                editText.SetBackgroundDrawable(_defaultBackground);
                notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                notificationTextView.Text = constraintsHint;
            }
        }

        protected override void InitializePropertyValue()
        {
            if (HasCurrentValue)
            {
                var decimalValue = GetCurrentValue<DecimalValue>();
                // Formats with the invariant culture (3.5 becomes "3.5"). When the current
                // culture's separator is a comma, the dot is swapped, giving "3,5".
                _editTextView.Text = Convert.ToString(decimalValue.Decimal, CultureInfo.InvariantCulture);
                if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
                {
                    _editTextView.Text = _editTextView.Text.Replace('.', ',');
                }
            }
            else
            {
                _editTextView.Text = string.Empty;
            }

            // The hint is replaced only when there is a non-empty constraint text. Otherwise the
            // layout's own hint stays.
            var constraintsHint = PresenterBase.GetConstraintsHintText(PropertyId);
            if (constraintsHint != "")
            {
                _editTextView.Hint = constraintsHint;
            }
        }

        public override View RequestsFocusInDialogView => _editTextView;

        protected override void UpdatePropertyValueImpl()
        {
            var editText = MainView.FindViewById<EditText>(Resource.Id.propertyDecimal);

            if (editText == null) { throw new ApplicationException("edit text control not found"); }

            string strDec = editText.Text;
            // Because commas become dots, a value typed with a grouping comma, such as "1,234.5",
            // turns into "1.234.5". That fails to parse and is cleared.
            if (strDec.Contains(","))
            {
                strDec = strDec.Replace(',', '.');
            }

            // NumberStyles.Any also accepts surrounding whitespace, a sign, an exponent and a
            // currency symbol. For example, " 2.5e1 " parses as 25.
            if (decimal.TryParse(strDec, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decimalValue))
            {
                TempPropertyValue.UpdateCurrentValue(new DecimalValue { Decimal = decimalValue });
                return;
            }

            // Unparseable text is wiped from the field and the stored value is cleared. Setting
            // the text also raises TextChanged, so the empty value is validated again.
            editText.Text = string.Empty;
            TempPropertyValue.ClearCurrentValue();
        }
    }
}
