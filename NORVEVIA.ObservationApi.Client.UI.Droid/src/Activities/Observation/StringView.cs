/*
 * Edits a free-text property. Every text change is validated through PresenterBase, and the
 * outcome is shown as field styling and a hint line. The text is committed to TempPropertyValue
 * when the field loses focus or the keyboard's Done action fires. An empty field clears the stored
 * value instead of storing an empty string.
 */
using System;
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
    public class StringView : PropertyValueViewBase
    {
        private Drawable _defaultBackground;
        private EditTextHideKeyboardAction _editTextView;

        public StringView(Context context, string contextId, string propertyId, string userId, string sheetId) : base(
            context, contextId, propertyId, userId, sheetId)
        {
            var mainView = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyStringView, this, true);

            _editTextView = mainView.FindViewById<EditTextHideKeyboardAction>(Resource.Id.propertyString);
            // Sets a plain-text input class, so the keyboard offers ordinary text entry.
            _editTextView.SetRawInputType(InputTypes.ClassText);
            _editTextView.FocusChange += OnEditTextViewFocusChange;
            _editTextView.TextChanged += OnEditTextViewTextChanged;
            _editTextView.Touch += editTextView_Touch;
            _editTextView.EditorAction += OnEditTextViewEditorAction;
            _editTextView.OnHideKeyboardAction += () => PresenterBase.HideKeyboard();
            _editTextView.ContentDescription = $"stringEditText-{propertyId}";

            // Kept so the normal background can be put back after an invalid value is corrected.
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
                    // Notifies the pager callback about the touched field. The event is then given
                    // to OnTouchEvent so the field handles the touch as usual.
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
                // Not consuming the action lets the editor's default Done behaviour follow the
                // commit.
                e.Handled = false;
            }
        }

        private void OnEditTextViewFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Nothing happens when focus arrives. Losing focus commits the text and refreshes this
            // property's list row.
            if (e.HasFocus) return;
            UpdatePropertyValue();
            ObservationPresenter?.RefreshPropertyListItem(PropertyId);
        }

        private void OnEditTextViewTextChanged(object sender, TextChangedEventArgs e)
        {
            var editText = sender as EditText;

            // Throws if the handler runs before the view is wired up or if it is attached to
            // something that is not an EditText.
            if (MainView == null) { throw new ApplicationException("MainView cannot be null"); }
            var notificationTextView = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);

            if (editText == null) { throw new ApplicationException("event sender is not an edit text control"); }
            if (PresenterBase == null) { throw new ApplicationException("ObservationPresenter cannot be null"); }
            if (notificationTextView == null) { throw new ApplicationException("notificationTextView cannot be null"); }

            // No validation is possible until a property value exists.
            if (TempPropertyValue == null) return;
            string constraintsHint;
            // The text is passed through unchanged. The validator decides validity and returns the
            // hint text that is shown in both cases.
            var result = PresenterBase.PropertyValueChanged(TempPropertyValue, editText.Text, out constraintsHint);

            // Invalid text gets the error background and a red hint. Valid text gets the saved
            // background and the normal hint colour.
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
                var stringValue = GetCurrentValue<StringValue>();
                // Writing Text raises TextChanged, so the loaded value is validated as soon as it
                // is shown.
                _editTextView.Text = stringValue.String;
                return;
            }

            _editTextView.Text = string.Empty;
        }

        public override View RequestsFocusInDialogView => _editTextView;

        protected override void UpdatePropertyValueImpl()
        {
            var editText = MainView.FindViewById<EditText>(Resource.Id.propertyString);

            if (editText == null) { throw new ApplicationException("event sender is not an edit text control"); }
            // Only null or empty text clears the value. Whitespace-only text such as "  " is
            // stored as it is.
            if (!string.IsNullOrEmpty(editText.Text))
            {
                TempPropertyValue.UpdateCurrentValue(new StringValue { String = editText.Text });
                return;
            }

            TempPropertyValue.ClearCurrentValue();
        }
    }
}
