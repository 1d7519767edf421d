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

        protected void StopServer()
        {
            Server.Dispose();
            Server = null;
        }

        public void Dispose()
        {
            Server?.Dispose();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }
}
