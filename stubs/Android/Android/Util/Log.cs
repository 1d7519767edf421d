// Stand-in for the Android host: logcat, kept as lines in memory (Android cannot be had here).
using System;
using System.Collections.Generic;
using Java.Lang;

namespace Android.Util
{
    public static class Log
    {
        public static readonly List<string> Lines = new List<string>();

        private static int Write(string level, string tag, Throwable tr, string msg)
        {
            lock (Lines)
            {
                Lines.Add($"{level}/{tag}: {msg}{(tr == null ? "" : System.Environment.NewLine + tr)}");
            }
            // Android returns the number of bytes written; this stub always returns 0.
            return 0;
        }

        public static int Info(string tag, string msg) => Write("I", tag, null, msg);
        public static int Info(string tag, Throwable tr, string msg) => Write("I", tag, tr, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, null, msg);
        public static int Warn(string tag, Throwable tr, string msg) => Write("W", tag, tr, msg);
        public static int Error(string tag, string msg) => Write("E", tag, null, msg);
        public static int Error(string tag, Throwable tr, string msg) => Write("E", tag, tr, msg);
        public static int Wtf(string tag, string msg) => Write("F", tag, null, msg);
        public static int Wtf(string tag, Throwable tr, string msg) => Write("F", tag, tr, msg);
    }
}
