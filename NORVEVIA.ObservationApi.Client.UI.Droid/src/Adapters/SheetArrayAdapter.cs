/*
 * Fills the sheet overview list. Each row shows a sheet's display name and description from the
 * presenter, and the description line is hidden when it is empty. While action mode is on, each
 * row also shows a checkbox whose state comes from SheetOverviewActivity. Filtering splits the
 * search text into words and keeps the sheets where every word appears in the display name or the
 * description. PublishResults then swaps in the new array, and positions used for checkboxes and
 * selected sheets refer to this filtered array. Until IsActive is set to true, rows show empty
 * text.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class SheetArrayAdapter : ArrayAdapter<Sheet>
    {
        /// <summary>
        /// The array currently shown, which filtering replaces. Row positions index into it.
        /// </summary>
        private Sheet[] _filteredSheets;
        /// <summary>
        /// Each filter pass starts from this array.
        /// </summary>
        private readonly Sheet[] _originalSheets;
        private readonly ISheetOverviewPresenter _presenter;
        private bool _isActive;
        private readonly SheetArrayFilter _filter;

        /// <summary>
        /// GetView reads this flag, but setting it does not redraw the rows by itself.
        /// </summary>
        public bool ActionModeActive { get; set; }

        /// <summary>
        /// Evaluated on each access. It throws if the adapter's context is not a
        /// SheetOverviewActivity, and it is used only in action mode and by GetSelectedSheets.
        /// </summary>
        private SheetOverviewActivity SheetOverviewActivity => Context as SheetOverviewActivity
                                                               ?? throw new ApplicationException(
                                                                   $"Context should be of type {nameof(SheetOverviewActivity)}");

        public SheetArrayAdapter(Context context, Sheet[] sheets, ISheetOverviewPresenter presenter) : base(context,
            Resource.Layout.SheetOverviewListItemView, sheets)
        {
            _filteredSheets = sheets;
            _originalSheets = sheets;
            _presenter = presenter;
            _filter = new SheetArrayFilter(this);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
                convertView =
                    LayoutInflater.From(Context)
                        .Inflate(Resource.Layout.SheetOverviewListItemView, parent, false);

            var sheet = _filteredSheets[position];
            var displayName = convertView.FindViewById<TextView>(Resource.Id.sheetListItemDisplayName);
            var description = convertView.FindViewById<TextView>(Resource.Id.sheetListItemDescription);
            var checkBox = convertView.FindViewById<CheckBox>(Resource.Id.checkBox);

            // Visibility is set in both branches because recycled rows keep the state of the item
            // they showed before.
            if (ActionModeActive)
            {
                checkBox.Visibility = ViewStates.Visible;
                checkBox.Checked = SheetOverviewActivity.IsSheetChecked(position);
            }
            else
            {
                checkBox.Visibility = ViewStates.Gone;
            }

            string displayNameValue;
            string descriptionValue;
            // While inactive, the presenter is not asked for text, so the name is blank and the
            // description line is hidden.
            if (IsActive)
            {
                displayNameValue = _presenter.GetSheetDisplayName(sheet);
                descriptionValue = _presenter.GetSheetDescription(sheet);
            }
            else
            {
                displayNameValue = string.Empty;
                descriptionValue = string.Empty;
            }

            displayName.Text = displayNameValue;

            // A null or empty description hides the line instead of leaving a blank gap.
            if (string.IsNullOrEmpty(descriptionValue))
            {
                description.Visibility = ViewStates.Gone;
            }
            else
            {
                description.Visibility = ViewStates.Visible;
                description.Text = descriptionValue;
            }

            return convertView;
        }

        /// <summary>
        /// Only setting the flag to true redraws the rows. Setting it to false leaves the current
        /// text until the next redraw.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                if (value)
                    NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Follows the filtered array, so the row count matches what GetView indexes.
        /// </summary>
        public override int Count => _filteredSheets.Count();

        public override Filter Filter => _filter;

        public Sheet GetItem(int position)
        {
            return _filteredSheets[position];
        }

        /// <summary>
        /// Each checked position from the activity is used as an index into the current filtered
        /// array, and the result is copied into a list.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Sheet> GetSelectedSheets()
        {
            return SheetOverviewActivity.GetCheckedSheetPositions().Select(position => _filteredSheets[position])
                .ToList();
        }

        #region Filtering

        private class SheetArrayFilter : Filter
        {
            private readonly SheetArrayAdapter _adapter;

            public SheetArrayFilter(SheetArrayAdapter adapter)
            {
                _adapter = adapter;
            }

            /// <summary>
            /// A null constraint returns results with no Values, which PublishResults ignores. For
            /// "foo bar", a sheet is kept when "foo" and "bar" each appear, case-insensitively, in
            /// its display name or its description. An empty word, for example from a double space,
            /// matches every sheet.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var results = new FilterResults();
                var matchingSheets = new System.Collections.Generic.List<Sheet>();

                if (constraint == null)
                    return results;

                if (_adapter._originalSheets != null && _adapter._originalSheets.Any())
                {
                    string[] searchTexts = (constraint.ToString() ?? "").Trim().Split(' ');

                    matchingSheets.AddRange(_adapter._originalSheets.Where(sheet =>
                        searchTexts.All(searchText => MatchFunc(sheet, searchText))));
                }

                results.Values = Java.Lang.Object.FromArray(matchingSheets
                    .Select(r => r.ToJavaObject()).ToArray());
                results.Count = matchingSheets.Count;

                constraint.Dispose();

                return results;
            }

            /// <summary>
            /// A word matches if it appears in either the display name or the description, so the
            /// words of one search can match in different fields.
            /// </summary>
            private bool MatchFunc(Sheet sheet, string text)
            {
                var presenter = _adapter._presenter;
                var displayName = presenter.GetSheetDisplayName(sheet);
                var description = presenter.GetSheetDescription(sheet);
                return displayName.ToLower().Contains(text.ToLower()) ||
                       description.ToLower().Contains(text.ToLower());
            }

            /// <summary>
            /// Each guard logs the problem and returns, leaving the shown sheets unchanged.
            /// </summary>
            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                if (constraint == null)
                {
                    Log.Error(m => m("PublishResults - constraint is null"));
                    return;
                }

                if (results == null)
                {
                    Log.Error(m => m("PublishResults - results is null"));
                    return;
                }

                if (results.Values == null)
                {
                    Log.Error(m => m("PublishResults - results.Values is null"));
                    return;
                }

                if (_adapter == null)
                {
                    Log.Error(m => m("PublishResults - _adapter is null"));
                    return;
                }

                using (var values = results.Values)
                {
                    var items = values.ToArray<Java.Lang.Object>();
                    var netObjects = new System.Collections.Generic.List<Sheet>();

                    foreach (var item in items)
                    {
                        // Sheets that cannot be converted back are logged and left out of the new
                        // array.
                        var netObject = item.ToNetObject<Sheet>();
                        if (netObject == null)
                        {
                            Log.Error(m =>m("PublishResults - Unable to cast Java.Lang.Object to Sheet using ToNetObject"));
                            continue;
                        }
                        
                        netObjects.Add(netObject);
                    }
                    
                    _adapter._filteredSheets = netObjects.ToArray();
                }

                // The data-change signal makes the list redraw with the new array and its new
                // count.
                _adapter.NotifyDataSetChanged();
                constraint.Dispose();
                results.Dispose();
            }
        }
        #endregion
        /// <summary>
        /// The nested filter class also uses this shared logger for its error messages.
        /// </summary>
        static readonly ILogger Log = LogManager.GetCurrentClassLogger();

    }
}
