// Stand-in for the Android host: small utility types of Android.Util.
using System.Collections.Generic;
using System.Linq;

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    /// <summary>
    /// The attributes of a view's XML element, handed to views made by the layout inflater.
    /// </summary>
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public class SparseBooleanArray : Java.Lang.Object
    {
        private readonly SortedDictionary<int, bool> _values = new SortedDictionary<int, bool>();

        public bool Get(int key)
        {
            return _values.TryGetValue(key, out var value) && value;
        }

        public void Put(int key, bool value)
        {
            _values[key] = value;
        }

        public void Clear()
        {
            _values.Clear();
        }

        public int Size()
        {
            return _values.Count;
        }

        public int KeyAt(int index)
        {
            return _values.Keys.ElementAt(index);
        }
    }
}
