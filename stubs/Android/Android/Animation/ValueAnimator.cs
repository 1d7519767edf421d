// Stand-in for the Android host: the value animator. There is no frame clock here, so Start
// steps through the key values at once, ending on the last one.
using System;

namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object
    {
        private readonly float[] _values;

        private ValueAnimator(float[] values)
        {
            _values = values;
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public long Duration { get; private set; }

        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfFloat(params float[] values)
        {
            return new ValueAnimator(values);
        }

        public ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void Start()
        {
            foreach (var value in _values)
            {
                AnimatedValue = new Java.Lang.Float(value);
                Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
            }
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }
}
