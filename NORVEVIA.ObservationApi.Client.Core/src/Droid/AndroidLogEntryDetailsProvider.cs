/*
 * Adds a fixed set of platform details to a log entry: OS name, Android release, incremental
 * build, codename, SDK level, device and model names, and the SQLite version. All callers share
 * one instance because the constructor is private.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using NORVEVIA.ObservationApi.Client.Core.Database;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public class AndroidLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        private static readonly ILogEntryDetailsProvider InstanceImpl = new AndroidLogEntryDetailsProvider();
        public static ILogEntryDetailsProvider Instance => InstanceImpl;

        private AndroidLogEntryDetailsProvider() { }

        public void AttachDetailsTo(LogEntry logEntry)
        {
            // AddRange appends to the details the entry already has, so a second call repeats
            // every key, each with a fresh GUID; string.Format turns the SdkInt enum value into
            // text.
            logEntry.Details.AddRange(new[]
            {
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "OS", Value = "Android" },
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "OS version (Android.OS.Build.VERSION.Release)", Value = Build.VERSION.Release },
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "OS version - source control (Android.OS.Build.VERSION.Incremental)", Value = Build.VERSION.Incremental },
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "OS version - development codename (Android.OS.Build.VERSION.Codename)", Value = Build.VERSION.Codename },
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "OS version - SDK version (Android.OS.Build.VERSION.SdkInt)", Value = string.Format("{0}", Build.VERSION.SdkInt)},
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "Device (Android.OS.Build.Device)", Value = Build.Device },
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "Device (Android.OS.Build.Model)", Value = Build.Model },
                new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = "SQLite version", Value = DbContext.GetSqliteVersionString()},
            });
        }
    }
}
