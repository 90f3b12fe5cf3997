using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PelreLin.EvlaRia.Tests.Web
{
    /// <summary>
    /// Runs the stand-in server (stubs/StandInServer, copied beside the tests) as a process on a free
    /// loopback port over the given data folder; Dispose stops it.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process process;
        private bool disposed;

        public StandInServer(string dataFolder)
        {
            var port = FreePort();
            BaseUrl = $"http://127.0.0.1:{port}/";
            // CodeBase, not Location: the test runner may shadow-copy the test assembly alone.
            var exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandInServer).Assembly.CodeBase).LocalPath), "EvlaRia.StandInServer.exe");
            var mono = Type.GetType("Mono.Runtime") != null;
            process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? $"\"{exe}\" " : string.Empty) + $"{port} \"{dataFolder}\"")
            {
                UseShellExecute = false
            });
            using (var client = new WebClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        if (client.DownloadString(BaseUrl + "health") == "Healthy")
                        {
                            return;
                        }
                    }
                    catch (WebException)
                    {
                    }
                    Thread.Sleep(200);
                }
            }
            Dispose();
            throw new InvalidOperationException("The stand-in server did not start: " + exe);
        }

        /// <summary>
        /// "http://127.0.0.1:&lt;port&gt;/", ending in a slash as the clients need.
        /// </summary>
        public string BaseUrl { get; }

        /// <summary>
        /// A loopback port nothing listens on (also usable as a "server down" address).
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process.Dispose();
        }
    }
}
