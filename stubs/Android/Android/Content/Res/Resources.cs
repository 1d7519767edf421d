// Stand-in for the Android host: the app's resources, read from the values XML files its
// assemblies ship (strings, colours, string arrays) and named drawables (see ResourceTable).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private static readonly Resources Shared = new Resources();

        private Resources()
        {
        }

        public static Resources System => Shared;

        public DisplayMetrics DisplayMetrics => new DisplayMetrics { Density = Device.Density, WidthPixels = Device.ScreenWidth, HeightPixels = Device.ScreenHeight };

        public string GetString(int id)
        {
            return ResolveString(ValueOf(id, "string").Value);
        }

        public string[] GetTextArray(int id)
        {
            return ValueOf(id, "array").Elements("item").Select(e => ResolveString(e.Value)).ToArray();
        }

        public Color GetColor(int id)
        {
            return ParseColor(ValueOf(id, "color").Value.Trim());
        }

        /// <summary>
        /// A drawable known by its resource name (drawable or colour).
        /// </summary>
        public Drawable GetDrawable(int id)
        {
            var entry = ResourceTable.Lookup(id) ?? throw new NotFoundException($"Resource ID #0x{id:x}");
            return new Drawable(entry.Kind + "/" + entry.Name);
        }

        /// <summary>
        /// A literal, or the value of a "@string/x" reference.
        /// </summary>
        internal static string Text(string value)
        {
            return value != null && value.StartsWith("@string/", StringComparison.Ordinal) ? ResolveString(value) : value;
        }

        internal static string ResolveString(string text)
        {
            if (text.StartsWith("@string/", StringComparison.Ordinal))
                return ResolveString(ValueOf(ResourceTable.GetIdOfReference(text), "string").Value);
            return text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        private static Color ParseColor(string text)
        {
            if (text.StartsWith("@color/", StringComparison.Ordinal))
                return ParseColor(ValueOf(ResourceTable.GetIdOfReference(text), "color").Value.Trim());
            var hex = text.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            return new Color(unchecked((int)uint.Parse(hex, NumberStyles.HexNumber)));
        }

        private static XElement ValueOf(int id, string kind)
        {
            var entry = ResourceTable.Lookup(id);
            if (entry == null || entry.Value.Kind != kind)
                throw new NotFoundException($"{kind} resource ID #0x{id:x}");
            return ResourceTable.GetValue(kind, entry.Value.Name)
                ?? throw new NotFoundException($"No values XML of the app has {kind} '{entry.Value.Name}'");
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// The id of a resource by name and kind ("drawable", "string", ...), or 0 when no
        /// Resource designer of the app has it; the package is the app's own.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return ResourceTable.FindId(defType, name);
        }
    }
}
