using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// The key an item is sorted by: the typed value of one property, or whether it has photos.
    /// Text compares without regard to case.
    /// </summary>
    public class SortValue : IComparable<SortValue>, IComparable
    {
        private readonly IComparable _value;

        public SortValue(IComparable value)
        {
            _value = value;
        }

        public int CompareTo(SortValue other)
        {
            if (other == null)
                return 1;
            var text = _value as string;
            if (text != null)
                return StringComparer.CurrentCultureIgnoreCase.Compare(text, other._value as string);
            return _value.CompareTo(other._value);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as SortValue);
        }

        public override string ToString()
        {
            return Convert.ToString(_value);
        }
    }
}
