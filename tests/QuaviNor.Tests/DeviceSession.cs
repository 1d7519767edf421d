/*
 * Runs the device program under dotnet as a child process with all three standard streams
 * redirected, and talks to it one command at a time. Each command line written to standard input
 * is answered by screen lines on standard output, ending in a "----" line, and ReadScreen gathers
 * those lines into Screen. Standard error is collected on another thread, so an early end of
 * output can report what the program wrote there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The device program run as a person runs it: a process of its own, the app's data in a
    /// folder, commands typed on its standard input and the screen read back after each.
    /// </summary>
    public sealed class DeviceSession : IDisposable
    {
        private const string EndOfScreen = "----";
        private readonly Process _process;
        private readonly StringBuilder _errors = new StringBuilder();

        public DeviceSession(string dataFolder, params string[] options)
        {
            // This is the test binaries' path relative to the test project folder. It is reused
            // under stubs/Device so that the device build for the same configuration and framework
            // subfolders is the one started.
            var configurationFolder = Path.GetRelativePath(Path.Combine(Root, "tests", "QuaviNor.Tests"), AppContext.BaseDirectory);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Root, "stubs", "Device", configurationFolder, "Device.dll"));
            start.ArgumentList.Add(dataFolder);
            foreach (var option in options)
                start.ArgumentList.Add(option);
            _process = Process.Start(start);
            // Error lines arrive on a thread other than the one reading output, hence the lock,
            // which ReadScreen also takes before reading the buffer.
            _process.ErrorDataReceived += (sender, e) => { lock (_errors) _errors.AppendLine(e.Data); };
            _process.BeginErrorReadLine();
            Screen = ReadScreen();
        }

        public static string Root
        {
            get
            {
                var folder = AppContext.BaseDirectory;
                // Climbs parent folders from the binaries folder. If no solution file is found on
                // the way, GetDirectoryName reaches null at the root and Path.Combine throws.
                while (!File.Exists(Path.Combine(folder, "QuaviNor.sln")))
                    folder = Path.GetDirectoryName(folder);
                return folder;
            }
        }

        /// <summary>
        /// The screen after the last command.
        /// </summary>
        public string Screen { get; private set; }

        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
            Screen = ReadScreen();
            return Screen;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.WriteLine("quit");
                if (!_process.WaitForExit(10000))
                    _process.Kill(true);
            }
            _process.Dispose();
        }

        private string ReadScreen()
        {
            var screen = new StringBuilder();
            string line;
            // A null line means output closed before the next marker. Lines starting with "> " are
            // left out of the screen.
            while ((line = _process.StandardOutput.ReadLine()) != EndOfScreen)
            {
                if (line == null)
                {
                    lock (_errors)
                        throw new InvalidOperationException("The device program ended:\n" + screen + _errors);
                }
                if (!line.StartsWith("> "))
                    screen.Append(line).Append('\n');
            }
            return screen.ToString();
        }
    }
}
