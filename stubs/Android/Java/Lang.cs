// Stand-in for the Android host: the Java.Lang types the app calls (Android cannot be had here).
using System;
using System.Threading;

namespace Java.Lang
{
    public interface ICharSequence : IDisposable
    {
    }

    public class Object : IDisposable
    {
        private static long _lastHandle;

        public Object()
        {
            Handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
        }

        /// <summary>
        /// The given handle and ownership are ignored and a fresh number is taken, unlike
        /// Xamarin.Android, which wraps that handle.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        /// <summary>
        /// A number of its own for each object, as the Java peer's handle would be.
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// Does nothing here, while in Xamarin.Android it releases the Java peer.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Wraps an array as one Java object (a Java array).
        /// </summary>
        public static Object FromArray<T>(T[] array)
        {
            return new JavaArray(array);
        }

        public T[] ToArray<T>()
        {
            var array = ((JavaArray)this).Items;
            var result = new T[array.Length];
            for (int i = 0; i < array.Length; i++)
                result[i] = (T)array[i];
            return result;
        }

        /// <summary>
        /// A boxed Java float (the animators hand their values out this way).
        /// </summary>
        public static explicit operator float(Object value)
        {
            return ((Float)value).Value;
        }

        private class JavaArray : Object
        {
            public JavaArray(Array items)
            {
                Items = new object[items.Length];
                items.CopyTo(Items, 0);
            }

            public object[] Items { get; }
        }
    }

    public class Float : Object
    {
        public Float(float value)
        {
            Value = value;
        }

        public float Value { get; }
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message, System.Exception inner = null) : base(message, inner)
        {
        }

        public static Throwable FromException(System.Exception e)
        {
            return e as Throwable ?? new Throwable(e.Message, e);
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message, System.Exception inner = null) : base(message, inner)
        {
        }
    }

    public static class Thread
    {
        public static void Sleep(long milliseconds)
        {
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(milliseconds));
        }
    }
}

namespace Java.Lang.Ref
{
    public class WeakReference : Object
    {
        private readonly System.WeakReference _target;

        public WeakReference(object referent)
        {
            _target = new System.WeakReference(referent);
        }

        public object Get()
        {
            return _target.Target;
        }
    }
}
