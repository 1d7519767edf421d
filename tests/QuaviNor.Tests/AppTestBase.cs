using System;
using System.IO;

namespace QuaviNor.Tests
{
    /// <summary>
    /// A device with a data folder of its own, and the replacement server, for tests that use the
    /// app as a person does.
    /// </summary>
    public abstract class AppTestBase : IDisposable
    {
        protected AppTestBase()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "quavinor-device", Guid.NewGuid().ToString("N"));
            Server = new TestServer();
            ServerUri = Server.Uri;
        }

        /// <summary>
        /// The server's address, which stays the app's setting when the server is stopped.
        /// </summary>
        protected string ServerUri { get; }

        protected string DataFolder { get; }

        protected TestServer Server { get; private set; }

        protected string AppLink => $"http://ebridafield/?url={ServerUri}&key={TestServer.ApiKey}&name=Test";

        protected DeviceSession StartDevice()
        {
            return new DeviceSession(DataFolder, "--pref", "log_manager_uri=" + ServerUri + "/");
        }

        /// <summary>
        /// Configures the app through its link and signs alice in; the sheet overview is open.
        /// </summary>
        protected DeviceSession SignedIn()
        {
            var device = StartDevice();
            device.Do("open " + AppLink);
            device.Do("dialog OK");
            device.Do("type loginUsernameEdit alice");
            device.Do("type loginPasswordEdit alice-pw");
            device.Do("tap loginButton");
            if (device.Screen.Contains("activity TipsActivity"))
                device.Do("back");
            return device;
        }

        /// <summary>
        /// Signed in and synchronised, with the observation screen of the North field open.
        /// </summary>
        protected DeviceSession NorthField()
        {
            var device = SignedIn();
            device.Do("menu Synchronize");
            device.Do("row sheetListView 0");
            return device;
        }

        protected void StopServer()
        {
            Server.Dispose();
            Server = null;
        }

        /// <summary>
        /// Starts the server again at the same address, from the shipped seed with its text
        /// changed as given (a new start forgets what was posted), answering after delay ms.
        /// </summary>
        protected void RestartServer(string seedText = null, string replacement = null, int delay = 0)
        {
            Server?.Dispose();
            string seed = null;
            if (seedText != null)
            {
                seed = Path.Combine(DataFolder, "seed.json");
                File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")).Replace(seedText, replacement));
            }
            Server = new TestServer(ServerUri, seed, delay);
        }

        public void Dispose()
        {
            Server?.Dispose();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }
}
