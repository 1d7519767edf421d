// Stand-in for the Android host: the Java.Lang types the app calls (Android cannot be had here).
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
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
}
