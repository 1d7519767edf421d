/*
 * Shows a two-row Yes/No list for editing a boolean property and writes the choice into the base
 * class's temporary property value. The constructor inflates the shared property list layout,
 * binds a BooleanArrayAdapter over a fixed two-entry array and removes the search row.
 * InitializePropertyValue copies the stored value into the adapter's selected index. A tap toggles
 * the value, has the presenter validate it, shows the result in the notification text and asks the
 * observation presenter to refresh that property's list item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class BooleanView : PropertyValueViewBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Order matters: index 0 is Yes/true and index 1 is No/false. List positions and adapter
        /// indexes map straight into this array, and each Key is the text sent for validation.
        /// </summary>
        private readonly KeyValuePair<string, bool>[] _booleanItems;
        private readonly BooleanArrayAdapter _booleanArrayAdapter;
        private readonly ListView _listView;

        public BooleanView(Context context, string contextId, string propertyId, string userId, string sheetId)
            : base(context, contextId, propertyId, userId, sheetId)
        {
            
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.PropertyListView, this, true);

            _booleanItems = new[] { new KeyValuePair<string, bool>("Yes", true), new KeyValuePair<string, bool>("No", false) };

            _booleanArrayAdapter = new BooleanArrayAdapter(Context, Resource.Layout.PropertyListItemView, _booleanItems);

            _listView = view.FindViewById<ListView>(Resource.Id.itemList);
            _listView.Adapter = _booleanArrayAdapter;
            _listView.ItemClick += ListViewOnItemClick;
                

            // Two fixed choices never need filtering, so the search row that the shared layout
            // carries is removed from its container.
            var searchContainer = view.FindViewById<LinearLayout>(Resource.Id.llSearch);
            var mainContainer = view.FindViewById<LinearLayout>(Resource.Id.llPropertyListView);
            mainContainer.RemoveView(searchContainer);

            // The click handler finds the notification text through MainView, so MainView must be
            // set before any tap.
            MainView = view;
        }

        protected override void InitializePropertyValue()
        {
            if (HasCurrentValue)
            {
                var value = GetCurrentValue<BooleanValue>();

                //get dictionary item matching current value
                var kvp = _booleanItems.Single(x => x.Value == value.Boolean);

                // Example: a stored false matches ("No", false), so index 1 is highlighted.
                _booleanArrayAdapter.SetSelectedIndex(Array.IndexOf(_booleanItems, kvp));
            }
            else
            {
                // An index of -1 highlights no row, leaving the property unanswered.
                _booleanArrayAdapter.SetSelectedIndex(-1);
            }
        }

        public override View RequestsFocusInDialogView
        {
            get { return null; }
        }

        protected override void UpdatePropertyValueImpl()
        {
        }

        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            PresenterBase.HideKeyboard();

            // The row position indexes the array directly, so tapping row 1 gives false.
            var selectedVakue = _booleanItems[e.Position].Value;

            string validationValue;

            //if a boolean value is already selected, deselect it and clear current value
            if (HasCurrentValue && GetCurrentValue<BooleanValue>().Boolean == selectedVakue ) 
            {
                TempPropertyValue.ClearCurrentValue();
                _booleanArrayAdapter.SetSelectedIndex(-1);
                // An empty string is what validation receives when there is no value.
                validationValue = "";
            }
            else //select value and update current value
            {
                TempPropertyValue.UpdateCurrentValue(new BooleanValue { Boolean = selectedVakue });
                _booleanArrayAdapter.SetSelectedIndex(e.Position);
                // Validation receives the display text, "Yes" or "No", not the bool itself.
                validationValue = _booleanItems[e.Position].Key;
            }

            //validate temp value
            string validationErrors;

            var notificationText = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);
            // A false result means validation failed. Both branches show validationErrors; only
            // the text colour and the list background differ.
            if (PresenterBase.PropertyValueChanged(TempPropertyValue, validationValue, out validationErrors) == false)
            {
                _listView.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                notificationText.SetTextColor(Resources.GetColor(Resource.Color.red));
                notificationText.Text = validationErrors;
            }
            else
            {
                _listView.SetBackgroundDrawable(null);
                notificationText.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                notificationText.Text = validationErrors;
            }
            // The refresh is skipped when no observation presenter is available.
            if (ObservationPresenter != null)
            {
                ObservationPresenter.RefreshPropertyListItem(PropertyId);
            }
            
        }
    }
}
