using System;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class SearchUtility
    {
        /// <summary>
        /// The first item after current, wrapping round to the start and ending with current
        /// itself, whose text contains the search term, ignoring case; null when none does.
        /// </summary>
        public T FindNextStringWithMatch<T>(IList<T> items, T current, string searchTerm, Func<T, string> selector) where T : class
        {
            var start = current == null ? -1 : items.IndexOf(current);
            for (var offset = 1; offset <= items.Count; offset++)
            {
                var item = items[(start + offset + items.Count) % items.Count];
                var text = selector(item);
                if (text != null && text.IndexOf(searchTerm, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return item;
            }
            return null;
        }
    }
}
