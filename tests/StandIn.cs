using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Runs the app server stand-in of stubs/ in its own process on a free loopback port.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "admin", Password = "secret";
        public readonly string Port;
        private Process process;
        private AppServerProxy shared;

        public StandIn()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " " + User + " " + Password) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
        }

        public void Stop()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            if (shared != null)
                shared.Dispose();
            Stop();
        }

        /// <summary>
        /// One logged-in proxy for the tests that share this server: Mono's listener can drop a
        /// connection that arrives while another session is closing.
        /// </summary>
        public AppServerProxy Shared
        {
            get { return shared ?? (shared = LoggedIn()); }
        }

        public AppServerProxy LoggedIn()
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("127.0.0.1", Port);
            object data;
            string error;
            proxy.ProgramLogin(new object[] { User, Password }, out data, out error);
            return proxy;
        }
    }
}
