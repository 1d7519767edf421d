// Stand-in for the Android host: text types of Android.Text.
using System;
using System.Collections.Generic;
using Java.Lang;

namespace Android.Text
{
    public interface IInputFilter
    {
    }

    /// <summary>
    /// Only keeps the limit; Android's filter also cuts typed text beyond it, while this one
    /// filters nothing.
    /// </summary>
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationFilter = 0xB0,
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 0x21,
    }

    public class SpannableString : Java.Lang.Object, ICharSequence
    {
        private readonly string _text;

        public SpannableString(string source)
        {
            _text = source;
        }

        public List<(Java.Lang.Object What, int Start, int End)> Spans { get; } = new List<(Java.Lang.Object, int, int)>();

        /// <summary>
        /// The flags are ignored and the range is not checked, whereas Android throws on a range
        /// outside the text.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            Spans.Add((what, start, end));
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            Start,
            Middle,
            End,
            Marquee,
        }
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style)
        {
            Style = style;
        }

        public Android.Graphics.TypefaceStyle Style { get; }
    }
}
