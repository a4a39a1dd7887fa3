using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DraraRex.Tests
{
    /// <summary>Starts the relay stand-in (stubs/relay, built with the tests) and stops it after them.</summary>
    public sealed class RelayFixture : IDisposable
    {
        private readonly Process relay;

        public RelayFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "relay", "bin", "relay.dll")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            relay = new Process();
            relay.StartInfo = new ProcessStartInfo("dotnet", "\"" + Path.Combine(dir, "stubs", "relay", "bin", "relay.dll") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            ManualResetEventSlim listening = new ManualResetEventSlim();
            relay.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("Relay listening")) listening.Set();
            };
            relay.Start();
            relay.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("The relay stand-in did not start");
        }

        public void Dispose()
        {
            relay.Kill();
            relay.WaitForExit();
        }
    }
}
