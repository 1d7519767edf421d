/*
 * Lets the user pick one entry from the code table tied to a property, with text filtering when
 * the table is long. The constructor reads the property's CodeTableValueConstraints through the
 * presenter and loads that table into a CodeTableArrayAdapter. It then either wires up the search
 * field and clear button or removes the search row. InitializePropertyValue syncs the adapter
 * selection with the stored value and scrolls it into view. A tap toggles the selection in the
 * temporary property value, validates it through the presenter and shows the outcome. The adapter
 * is looked up again from the list in MainView each time rather than kept in a field.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Object = Java.Lang.Object;
using Math = System.Math;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class CodeTableValueView : PropertyValueViewBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null when the search row is removed, so code that uses it checks for null first.
        /// </summary>
        private readonly EditTextHideKeyboardAction _searchEditText;

		public CodeTableValueView(Context context, string contextId, string propertyId, string userId, string sheetId)
            : base(context, contextId, propertyId, userId, sheetId)
        {
            
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.PropertyListView, this, true);

            // The list is materialised once; it both fills the adapter and decides whether search
            // is offered.
            var codeTableValues = GetCodeTableValues().ToList();

            #region ListView

            
            var listView = view.FindViewById<ListView>(Resource.Id.itemList);
            listView.Adapter = new CodeTableArrayAdapter(Context, Resource.Layout.PropertyListItemView, codeTableValues, this);
            listView.ItemClick += ListViewOnItemClick;

            #endregion

            #region Search

            

            // Search is offered only when the count strictly exceeds the threshold. With a
            // threshold of 10, ten values get no search field and eleven do.
            if (codeTableValues.Count > PresenterBase.PropertyCountShowSearch)
            {
                _searchEditText = view.FindViewById<EditTextHideKeyboardAction>(Resource.Id.etxtSearch);
                _searchEditText.TextChanged += SearchEditTextOnTextChanged;
                _searchEditText.Touch += SearchEditTextOnTouch;
                _searchEditText.OnHideKeyboardAction += () => PresenterBase.HideKeyboard();
                _searchEditText.EditorAction += SearchEditTextOnEditorAction;

                var clearSearch = view.FindViewById<Button>(Resource.Id.btnSearchClear);
                clearSearch.Click += ClearSearchButtonOnClick;
            }
            else
            {
                var searchContainer = view.FindViewById<LinearLayout>(Resource.Id.llSearch);
                var mainContainer = view.FindViewById<LinearLayout>(Resource.Id.llPropertyListView);
                mainContainer.RemoveView(searchContainer);
            }
	        #endregion

            // GetCodeTableArrayAdapter and EnsureSelectedValueIsOnScreen find the list through
            // MainView, so it must be set before InitializePropertyValue or any handler runs.
            MainView = view;
        }

        protected override void InitializePropertyValue()
        {
            var adapter = GetCodeTableArrayAdapter();

            if (HasCurrentValue)
            {
                var value = GetCurrentValue<CodeTableValueValue>();
                adapter.SetSelectedIndexForCodeTableValueId(value.CodeTableValueId);
            }
            else
            {
                adapter.ClearSelectedIndex();
            }
            // Scrolling happens after the selection update, so the row just highlighted is the one
            // brought on screen.
            EnsureSelectedValueIsOnScreen();
        }

        /// <summary>
        /// Scrolls to the stored value's row, or to the top when there is no value.
        /// </summary>
        internal void EnsureSelectedValueIsOnScreen()
        {
            var currentCodeTableListView = MainView.FindViewById<ListView>(Resource.Id.itemList);

            var currentCodeTableAdapter = currentCodeTableListView.Adapter as CodeTableArrayAdapter;
            // Returns quietly when the list holds some other adapter, unlike
            // GetCodeTableArrayAdapter, which throws.
            if (currentCodeTableAdapter == null)
                return;

            var index = 0;
            if (HasCurrentValue)
            {
                var value = GetCurrentValue<CodeTableValueValue>();
                // Any negative index from the adapter becomes 0, so the list then scrolls to the
                // top instead.
                index = Math.Max(currentCodeTableAdapter.FindIndexForCodeTableValueId(value.CodeTableValueId), 0);
            }
            currentCodeTableListView.SmoothScrollToPosition(index);
        }

        /// <summary>
        /// Throws ApplicationException when the list has no CodeTableArrayAdapter, so every caller
        /// can use the result without a null check.
        /// </summary>
        private CodeTableArrayAdapter GetCodeTableArrayAdapter()
        {
            var adapter = MainView.FindViewById<ListView>(Resource.Id.itemList).Adapter as CodeTableArrayAdapter;
            if (adapter == null)
                throw new ApplicationException("code table adapter not set");
            return adapter;
        }

        public override View RequestsFocusInDialogView
        {
            get { return null; }
        }

        protected override void UpdatePropertyValueImpl()
        {
        }

        /// <summary>
        /// Throws ApplicationException when the property has no constraints or constraints of
        /// another type, so a misconfigured property fails while the view is being built.
        /// </summary>
        private CodeTableValue[] GetCodeTableValues()
        {
            var presenter = PresenterBase;
            var property = presenter.GetProperty(PropertyId);
            if (property.Constraints == null)
                throw new ApplicationException(
                    string.Format("constraint not found for CodeTableValue [property: '{0}']",
                        PropertyId));
            var codeTableConstraints = property.Constraints as CodeTableValueConstraints;
            if (codeTableConstraints == null)
                throw new ApplicationException(
                    string.Format("invalid contraint type found for CodeTableValue: '{0}'", property.Constraints.GetType()));

            // The CodeTableId from the constraints chooses which table the presenter returns.
            return presenter.GetCodeTableValues(codeTableConstraints.CodeTableId);
        }

        /// <summary>
        /// Handles the list view's OnItemClick event. Either sets the current value on the property value, or clears it.
        /// </summary>
        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            PresenterBase.HideKeyboard();

            var codeTableArrayAdapter = GetCodeTableArrayAdapter();
            

            // The tapped position is resolved through the adapter rather than through the list
            // loaded in the constructor.
            var selectedCodeTableValueId = codeTableArrayAdapter.GetCodeTableValueAtPosition(e.Position).CodeTableValueId;

            string codeTableValueIdForValidation;
            //if a codetable value is already selected, deselect it and clear current value
            if (HasCurrentValue && GetCurrentValue<CodeTableValueValue>().CodeTableValueId == selectedCodeTableValueId)
            {
                TempPropertyValue.ClearCurrentValue();
                codeTableArrayAdapter.ClearSelectedIndex();
                // An empty string is what validation receives for no value.
                codeTableValueIdForValidation = "";
            }
            else //select value and update current value
            {
                TempPropertyValue.UpdateCurrentValue(new CodeTableValueValue { CodeTableValueId = selectedCodeTableValueId});
                codeTableArrayAdapter.SetSelectedIndexForCodeTableValueId(selectedCodeTableValueId);
                // Validation receives the code table value id, not a display text.
                codeTableValueIdForValidation = codeTableArrayAdapter.GetCodeTableValueAtPosition(e.Position).CodeTableValueId;
            }

            //validate temp value
            string validationErrors;

            var notificationText = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);
            var listView = MainView.FindViewById<ListView>(Resource.Id.itemList);

            // A false result means validation failed. Both branches show validationErrors; only
            // the colour and the list background differ.
            if (PresenterBase.PropertyValueChanged(TempPropertyValue, codeTableValueIdForValidation, out validationErrors) == false)
            {
                listView.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                notificationText.SetTextColor(Resources.GetColor(Resource.Color.red));
                notificationText.Text = validationErrors;
            }
            else
            {
                listView.SetBackgroundDrawable(null);
                notificationText.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                notificationText.Text = validationErrors;
            }
            // The refresh is skipped when there is no observation presenter.
            ObservationPresenter?.RefreshPropertyListItem(PropertyId);
        }

		private void SearchEditTextOnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Each text change re-filters the adapter with the field's whole current text.
			GetCodeTableArrayAdapter().Filter.InvokeFilter(_searchEditText.Text);
		}

        private void SearchEditTextOnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only the Search action hides the keyboard. Handled is set to false so the event
            // still gets its default processing.
            if(e.ActionId == ImeAction.Search)
            {
                PresenterBase.HideKeyboard();
                e.Handled = false;
            }
        }

		private void ClearSearchButtonOnClick(object sender, EventArgs eventArgs)
		{
			ClearSearch();
		}

		/// <summary>
		/// Clearing the text raises TextChanged, which re-runs the filter with an empty string and
		/// so restores the full list.
		/// </summary>
		private void ClearSearch()
		{
            // Without a search field, because the table was short, there is nothing to clear.
            if (_searchEditText == null)
                return;
		    _searchEditText.Text = "";
            PresenterBase.HideKeyboard();
		}

        /// <summary>
        /// Reports the tapped field to the view pager callback when one is set. Subscribing to
        /// Touch takes over the field's touch handling, so the event is then passed to OnTouchEvent
        /// by hand to keep focus and cursor placement working.
        /// </summary>
        private void SearchEditTextOnTouch(object sender, TouchEventArgs e)
        {
            var editText = sender as EditText;
            
            if (editText != null)
            {
                if (ViewPagerCallback != null)
                {
                    ViewPagerCallback.EditTextFieldClicked(null, editText);
                }
                editText.OnTouchEvent(e.Event);
            }
        }

    }
}
