/*
 * A test fixture that starts python3's http.server on a free loopback port, serving the server
 * folder beside the tests. It waits until the server accepts connections and kills it on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KabuTalk.Tests
{
    /// <summary>
    /// stubs/server を python3 -m http.server で 127.0.0.1 の空きポートに立て、終わりに止める
    /// </summary>
    public class StubServer : IDisposable
    {
        private readonly Process process;

        public string Url { get; }

        public StubServer()
        {
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            process = Process.Start(new ProcessStartInfo("python3",
                "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server") + "\"")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Output and error are redirected and read asynchronously, so the server's log lines
            // are consumed.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            // Tries to connect up to 100 times, 100 ms apart, about 10 seconds in all, before
            // giving up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // The first successful connection ends the constructor.
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("stub server did not start");
        }

        /// <summary>127.0.0.1 で何も待ち受けていないポートの URL</summary>
        public static string DeadUrl()
        {
            // Points at a port that was just released, so nothing is expected to answer there.
            return "http://127.0.0.1:" + FreePort() + "/kabutalk/version.xml";
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a free port. The port is read back and the listener
            // stopped.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.Dispose();
        }
    }
}
