/*
 * Two list adapters that draw each row from a layout resource and mark one selected row with the
 * highlight background and white text, leaving the others on the normal background with black
 * text. CodeTableArrayAdapter can also be filtered as the user types. Its nested filter matches
 * the display values of the original list, passes the matches across as Java objects, and in
 * PublishResults replaces the shown list. It then looks up the highlighted row again from the
 * remembered selected id, so the highlight stays with the item rather than its old position, and
 * asks the owning CodeTableValueView to keep the selection on screen. BooleanArrayAdapter shows
 * the keys of a fixed array of string/bool pairs and only tracks a selected position.
 */
using Android.Content;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System.Collections.Generic;
using Android.Views;
using System.Linq;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class CodeTableArrayAdapter : ArrayAdapter<CodeTableValue>
    {
        private readonly int _resourceId;
        /// <summary>
        /// The list currently shown, which filtering replaces. GetView, Count and the index lookups
        /// all read it, so every position in this adapter is a position in the filtered list.
        /// </summary>
        private List<CodeTableValue> _codeTableValues;
        /// <summary>
        /// Each filter pass starts from this list, so widening the search text brings items back.
        /// It starts out as the same list instance as _codeTableValues.
        /// </summary>
        private readonly List<CodeTableValue> _originalCodeTableValues;
        /// <summary>
        /// -1 means no row is highlighted, because no row position can equal it.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// The selected id is kept alongside the index so the selection can be found again after
        /// filtering moves items to new positions.
        /// </summary>
        private string _selectedCodeTableValueId;
        private readonly CodeTableArrayFilter _filter;
        private readonly CodeTableValueView _parent;

        static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public CodeTableArrayAdapter(Context context, int resourceId, List<CodeTableValue> codeTableValues, CodeTableValueView parent) : base(
            context, resourceId, codeTableValues)
        {
            _resourceId = resourceId;
            _codeTableValues = codeTableValues;
            _originalCodeTableValues = codeTableValues;
            _selectedIndex = -1;
            _filter = new CodeTableArrayFilter(this);
            _parent = parent;
        }

        /// <summary>
        /// Redraws the rows so the highlight moves to the new index.
        /// </summary>
        private void SetSelectedIndex(int index)
        {
            _selectedIndex = index;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Overridden so the row count follows the filtered list that GetView indexes, not the list
        /// handed to the base adapter.
        /// </summary>
        public override int Count => _codeTableValues.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when one is available. The view is inflated without attaching
            // it, because the list attaches it.
            if (convertView == null)
                convertView =
                    LayoutInflater.From(Context).Inflate(_resourceId, parent, false);

            var value = _codeTableValues[position];

            // Both colours are set on every call, because a recycled row may still carry the
            // highlight from the item it showed before.
            if (position != _selectedIndex)
            {
                convertView.SetBackgroundColor(convertView.Resources.GetColor(Resource.Color.codetable_normal));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                    .SetTextColor(convertView.Resources.GetColor(Resource.Color.black));
            }
            else
            {
                convertView.SetBackgroundColor(convertView.Resources.GetColor(Resource.Color.codetable_highlight));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                    .SetTextColor(convertView.Resources.GetColor(Resource.Color.white));
            }

            convertView.FindViewById<TextView>(Resource.Id.displayName).Text = value.DisplayValue;

            return convertView;
        }

        /// <summary>
        /// If id "X" is at position 3 in the current list, row 3 is highlighted. If "X" is not in
        /// the list, the index becomes -1, but the id is still stored, so a later filter that
        /// brings "X" back highlights it again.
        /// </summary>
        public void SetSelectedIndexForCodeTableValueId(string codeTableValueId)
        {
            var index = FindIndexForCodeTableValueId(codeTableValueId);
            SetSelectedIndex(index);

            _selectedCodeTableValueId = codeTableValueId;
        }

        /// <summary>
        /// Returns -1 for a null or empty id, or when no value in the current list has that id.
        /// Otherwise it returns the position of the first match.
        /// </summary>
        public int FindIndexForCodeTableValueId(string codeTableValueId)
        {
            if (string.IsNullOrEmpty(codeTableValueId))
                return -1;

            var codeTableValue = _codeTableValues.FirstOrDefault(x => x.CodeTableValueId == codeTableValueId);
            if (codeTableValue == null)
                return -1;
            return _codeTableValues.IndexOf(codeTableValue);
        }

        /// <summary>
        /// The id is cleared as well as the index, so that the next filter result does not restore
        /// the highlight.
        /// </summary>
        public void ClearSelectedIndex()
        {
            SetSelectedIndex(-1);
            _selectedCodeTableValueId = null;
        }

        /// <summary>
        /// Positions refer to the filtered list, so a position taken before a filter pass can point
        /// at a different item afterwards.
        /// </summary>
        public CodeTableValue GetCodeTableValueAtPosition(int position)
        {
            return _codeTableValues[position];
        }

        #region Filtering

        public override Filter Filter => _filter;

        private class CodeTableArrayFilter : Filter
        {
            private readonly CodeTableArrayAdapter _adapter;

            public CodeTableArrayFilter(CodeTableArrayAdapter adapter)
            {
                _adapter = adapter;
            }

            /// <summary>
            /// A null constraint returns results with no Values, which PublishResults logs and
            /// ignores, leaving the list as it was. Matching is a case-insensitive substring test,
            /// so "ab" keeps "Cabin". An empty constraint keeps every value, because every string
            /// contains the empty string.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var results = new FilterResults();
                var newCodeTableValues = new List<CodeTableValue>();

                if (constraint == null)
                    return results;

                if (_adapter._originalCodeTableValues != null && _adapter._originalCodeTableValues.Any())
                    newCodeTableValues.AddRange(_adapter._originalCodeTableValues.Where(value =>
                        value.DisplayValue.ToLower().Contains(constraint.ToString().ToLower())));

                // FilterResults carries Java objects, so each value is wrapped here and unwrapped
                // again in PublishResults.
                results.Values = Java.Lang.Object.FromArray(newCodeTableValues
                    .Select(r => r.ToJavaObject()).ToArray());
                results.Count = newCodeTableValues.Count;

                constraint.Dispose();

                return results;
            }

            /// <summary>
            /// Each guard logs the problem and returns without changing the shown list or the
            /// selection.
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

                // The selected id is read before the list is replaced, so it can be located in the
                // new list.
                var selectedCodeTableValueId = _adapter._selectedCodeTableValueId;

                using (var values = results.Values)
                {
                    var items = values.ToArray<Java.Lang.Object>();
                    var netObjects = new List<CodeTableValue>();

                    foreach (var item in items)
                    {
                        // Items that cannot be converted back are logged and left out, so the new
                        // list can be shorter than results.Count.
                        var netObject = item.ToNetObject<CodeTableValue>();
                        if (netObject == null)
                        {
                            Log.Error(m =>
                                m("PublishResults - Unable to cast Java.Lang.Object to CodeTableValue using ToNetObject"));
                            continue;
                        }

                        netObjects.Add(netObject);
                    }

                    _adapter._codeTableValues = netObjects.ToList();
                }

                // The index is recomputed against the new list. It becomes -1 if the selected
                // value was filtered out, and the stored id stays, so the highlight returns when
                // the value does.
                var selectedIndex = _adapter.FindIndexForCodeTableValueId(selectedCodeTableValueId);
                _adapter._selectedIndex = selectedIndex;

                _adapter.NotifyDataSetChanged();
                // This is called only after the data change has been signalled, so the view works
                // with the new positions.
                _adapter._parent.EnsureSelectedValueIsOnScreen();
                constraint.Dispose();
                results.Dispose();
            }
        }

        #endregion
    }

    /// <summary>
    /// This adapter has no filter, so positions always index the array given to the constructor.
    /// </summary>
    public class BooleanArrayAdapter : ArrayAdapter<KeyValuePair<string, bool>>
    {
        private readonly int _resourceId;
        private readonly KeyValuePair<string, bool>[] _booleanValues;
        private int _selectedIndex;

        public BooleanArrayAdapter(Context context, int resourceId, KeyValuePair<string, bool>[] booleanValues) :
            base(context, resourceId, booleanValues)
        {
            _resourceId = resourceId;
            _booleanValues = booleanValues;
            _selectedIndex = -1;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
                convertView =
                    LayoutInflater.From(Context).Inflate(_resourceId, parent, false);

            var value = _booleanValues[position];

            if (position != _selectedIndex)
            {
                convertView.SetBackgroundColor(convertView.Resources.GetColor(Resource.Color.codetable_normal));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                    .SetTextColor(convertView.Resources.GetColor(Resource.Color.black));
            }
            else
            {
                convertView.SetBackgroundColor(convertView.Resources.GetColor(Resource.Color.codetable_highlight));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                    .SetTextColor(convertView.Resources.GetColor(Resource.Color.white));
            }

            convertView.FindViewById<TextView>(Resource.Id.displayName).Text = value.Key;

            return convertView;
        }

        /// <summary>
        /// Pass -1 to clear the highlight. The rows are redrawn so the colours update.
        /// </summary>
        public void SetSelectedIndex(int index)
        {
            _selectedIndex = index;
            NotifyDataSetChanged();
        }
    }
}
