/*
 * Splits a list into consecutive chunks of at most maxSize items, each a new list copied from the
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class ListExtensions
    {
        public static List<List<T>> Split<T>(this List<T> source, int maxSize)
        {
            // For 10 items and maxSize 4 this gives 3 parts; an empty list gives none, and maxSize
            // 0 throws on the decimal division.
            int numberOfParts = (int)Math.Ceiling((decimal)source.Count / (decimal) maxSize);
            return new List<List<T>>(Enumerable.Repeat((object)null, numberOfParts)
                .Select((_, index) =>
                        {
                            int start = index * maxSize;
                            // Only the last part can be shorter, here 10 − 8 = 2 items.
                            int length = Math.Min(maxSize, source.Count - start);
                            return source.GetRange(start, length);
                        }));
        }
    }
}
