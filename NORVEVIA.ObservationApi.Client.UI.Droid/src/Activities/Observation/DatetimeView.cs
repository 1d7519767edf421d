/*
 * Shows a date property as a read-only text field that opens a date picker when tapped. The chosen
 * date is written straight into TempPropertyValue, shown as a short date, and checked by
 * PresenterBase. A clear button removes the value. _currentDateTime holds the date the picker
 * starts from. The pick and clear handlers keep it in step with the stored value.
 * _dateDialogCancelled lets the date-set callback tell a real pick from a Cancel press.
 */
using System;
using Android.Content;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class DatetimeView : PropertyValueViewBase
    {
        private readonly Drawable _defaultBackground;
        /// <summary>
        /// Null means there is no date. The click handler, the pick callback, the clear button and
        /// InitializePropertyValue all set this field.
        /// </summary>
        private DateTime? _currentDateTime;
        /// <summary>
        /// Set to false each time the dialog opens and to true by its Cancel button.
        /// DateSetCallback ignores any date it receives while this flag is true.
        /// </summary>
        private bool _dateDialogCancelled;

        public DatetimeView(Context context, string contextId, string propertyId, string userId, string sheetId) : base(context, contextId, propertyId, userId, sheetId)
        {
            var mainView = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyDatetimeView, this, true);

            var datetimeView = mainView.FindViewById<EditText>(Resource.Id.datetimeValue);
            datetimeView.Click += _dateTimeValueView_Click;
            datetimeView.ContentDescription = $"dateEditText-{propertyId}";

            _currentDateTime = null;

            // Saved before any error drawable is applied, so UpdateTextbox can restore the field's
            // normal look once the value is valid again.
            _defaultBackground = mainView.FindViewById<EditText>(Resource.Id.datetimeValue).Background;

            InitializeButtons(mainView);


            // UpdateTextbox looks up controls through MainView, so it must not run before this
            // assignment.
            MainView = mainView;
        }

        private void _dateTimeValueView_Click(object sender, EventArgs e)
        {
            PresenterBase.HideKeyboard();
            if (_currentDateTime == null)
            {
                // The seed is stored in the field, so a cancelled first open still leaves today as
                // the start date for later opens.
                _currentDateTime = DateTime.Today;
            }
          
            // Android date pickers count months from 0 and DateTime counts from 1. For example,
            // March (Month 3) is passed to the picker as 2.
            var dialog = new DatePickerDialog(Context, DateSetCallback, _currentDateTime.Value.Year, _currentDateTime.Value.Month - 1, _currentDateTime.Value.Day);
            dialog.SetCancelable(false); //only way to cancel dialog is to press buttons
            _dateDialogCancelled = false;
            // Without this flag, a date delivered to DateSetCallback after Cancel would be taken
            // as a pick.
            dialog.SetButton2("Cancel", DateDialogCancelled);
            dialog.Show();
        }

        private void DateDialogCancelled(object sender, DialogClickEventArgs dialogClickEventArgs)
        {
            _dateDialogCancelled = true;
        }

        private void DateSetCallback(object sender, DatePickerDialog.DateSetEventArgs dateSetEventArgs)
        {
            if(!_dateDialogCancelled)
            {
                _currentDateTime = dateSetEventArgs.Date;
                // The value is committed at the moment of the pick and not in
                // UpdatePropertyValueImpl. This is why that method is empty.
                TempPropertyValue.UpdateCurrentValue(new DatetimeValue { Datetime = _currentDateTime.Value });
                UpdateTextbox(_currentDateTime);
                ObservationPresenter?.RefreshPropertyListItem(PropertyId);
            }
        }

        private void InitializeButtons(View propertyDatetimeView)
        {
            var buttonClear = propertyDatetimeView.FindViewById<Button>(Resource.Id.datetimeClear);
            buttonClear.Click += ClearDatetimeButtonOnClick;
        }

        private void ClearDatetimeButtonOnClick(object sender, EventArgs eventArgs)
        {
            // Clears the stored value first, so the validation in UpdateTextbox sees the emptied
            // property.
            TempPropertyValue.ClearCurrentValue();
            UpdateTextbox(null);
            _currentDateTime = null;
            ObservationPresenter?.RefreshPropertyListItem(PropertyId);
        }

        protected override void InitializePropertyValue()
        {
            if (HasCurrentValue)
            {
                var datetimeValue = GetCurrentValue<DatetimeValue>();
                UpdateTextbox(datetimeValue.Datetime);
                _currentDateTime = datetimeValue.Datetime;
                return;
            }

            UpdateTextbox(null);
            _currentDateTime = null;
        }

        public override View RequestsFocusInDialogView => null;

        /// <summary>
        /// Left empty on purpose: DateSetCallback and ClearDatetimeButtonOnClick already write to
        /// TempPropertyValue directly.
        /// </summary>
        protected override void UpdatePropertyValueImpl()
        {
        }

        private void UpdateTextbox(DateTime? dateTime)
        {
            var datetimeControl = MainView.FindViewById<TextView>(Resource.Id.datetimeValue);
            // A null date shows an empty string. Otherwise the date is shown in the current
            // culture's short date format.
            datetimeControl.Text = dateTime != null ? dateTime.Value.ToShortDateString() : String.Empty;

            string constraintsHint;

            var notificationTextView = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);
            // The validator receives the formatted text, not the DateTime, so the check sees
            // exactly what is on screen.
            var result = PresenterBase.PropertyValueChanged(TempPropertyValue, datetimeControl.Text, out constraintsHint);

            // On failure, the field gets the error background and the hint turns red. On success,
            // the saved background and normal colour come back. The hint text is shown in both
            // cases.
            if (!result)
            {
                datetimeControl.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.red));
                notificationTextView.Text = constraintsHint;
            }
            else
            {
                datetimeControl.SetBackgroundDrawable(_defaultBackground);
                notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                notificationTextView.Text = constraintsHint;
            }
        }
    }
}
