/*
 * Declares the app's two activity entry points and its log factory. A launcher splash screen and a
 * link-handling activity both report the same context id, which the application class uses when it
 * builds and registers its observation API context. The log factory sends each named logger's
 * output to three places at once: the Android log, files on disk and a database log.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Norvevia.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApi.Client.UI;
using NORVEVIA.ObservationApi.Client.UI.Droid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bootstrapper;
using Java.IO;
using Environment = System.Environment;
using File = Java.IO.File;

namespace QuaviNor.Droid
{
    /// <summary>
    /// MainLauncher makes this the activity that starts from the launcher icon.
    /// </summary>
    [Activity(Label = "E-Brida Field 4.*", MainLauncher = true, Theme = "@style/Theme.SplashScreen")]
    public class SplashScreenActivity : SplashScreenActivityBase
    {
        /// <summary>
        /// Returns the same constant the application class passes to its context at registration,
        /// so the two ids stay in step.
        /// </summary>
        protected override string ContextId
        {
            get { return QuaviNor.DalmeliaFieldContextId; }
        }
    }

    /// <summary>
    /// This activity is not a launcher. The intent filter lets a browser or another app open it for
    /// VIEW intents whose URI uses http with host "ebridafield", with any path.
    /// </summary>
    [Activity(Label = "E-Brida Field 4.*", Theme = "@style/Theme.SplashScreen")]
    [IntentFilter(new[] { Intent.ActionView },
        DataScheme = "http",
        DataHost = "ebridafield",
        Categories = new[]
                     {
                         Intent.CategoryDefault,
                         Intent.CategoryBrowsable,
                     })]
    public class AppLinkActivity : AppLinkActivityBase
    {
        protected override string ContextId
        {
            get { return QuaviNor.DalmeliaFieldContextId; }
        }
    }

   

    /// <summary>
    /// Logger factory whose loggers write to the Android log, to a file folder beneath a given
    /// directory, and to the database log.
    /// </summary>
    public class DalmeLiaLogFactory : LogFactoryWithCache
    {
        private readonly IFileSystem _fileSystem;
        private readonly string _publicDirectory;

        /// <summary>
        /// Both arguments are required; null throws before any state is set.
        /// </summary>
        public DalmeLiaLogFactory(IFileSystem fileSystem, string publicDirectory)
        {
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
            if (publicDirectory == null)
                throw new ArgumentNullException("publicDirectory");

            _fileSystem = fileSystem;
            _publicDirectory = publicDirectory;
        }

        protected override ILogger CreateLogger(string name)
        {
            // File logs go into a "logging" subfolder of the directory passed in; for example,
            // "/x" becomes "/x/logging".
            string fileSystemLogDirectory = Path.Combine(_publicDirectory, "logging");
            var androidLogger = new AndroidLogger(name, "DalmeLiaFieldApp");
            var fileSystemLogger = new FileSystemLogger(_fileSystem, name, fileSystemLogDirectory);
            var dbLogger = new DbLogger(name);
            // The three sinks are combined into one logger, so every message built under this name
            // reaches all three.
            return new AggregateLogger(androidLogger, fileSystemLogger, dbLogger);
        }
    }
}
