using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KNmRacioBD;

namespace KNmRacioBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/AppServer under Mono) on a free loopback port
    /// and keeps the lines it prints.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly int Port;
        private readonly List<string> lines = new List<string>();
        private Process process;
        private int logins;

        public StandIn()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "KNmRacioBD.slnx")))
                dir = Path.GetDirectoryName(dir);
            string exe = Directory.GetFiles(Path.Combine(dir, "stubs", "AppServer", "bin"), "AppServer.exe", SearchOption.AllDirectories).First();
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + Port);
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            lock (lines) lines.Clear();
            logins = 0;
            process = Process.Start(info);
            Process started = process;
            new Thread(() =>
            {
                string line;
                while ((line = started.StandardOutput.ReadLine()) != null)
                    lock (lines) lines.Add(line);
            }) { IsBackground = true }.Start();
            WaitFor("listening on net.tcp://127.0.0.1:" + Port + "/IKNmRacioWCF");
        }

        /// <summary>Waits until the stand-in has printed the line at least the given number of times.</summary>
        public void WaitFor(string line, int times = 1)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (lines)
                    if (lines.Count(l => l == line) >= times)
                        return;
                Thread.Sleep(100);
            }
            throw new TimeoutException("the stand-in did not print: " + line);
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>A KNmRacio set to this server and logged in, as a COM caller does.</summary>
        public KNmRacio Login()
        {
            KNmRacio racio = new KNmRacio();
            racio.Set_Appserver("127.0.0.1", Port.ToString());
            object dataOut;
            string error;
            racio.ProgramLogin(new object[] { "admin", "clave" }, out dataOut, out error);
            logins++;
            return racio;
        }

        /// <summary>
        /// Disposes a session from Login and waits until the stand-in has ended it, so that the
        /// next session's connection is not ignored.
        /// </summary>
        public void Logout(KNmRacio racio)
        {
            racio.Dispose();
            WaitFor("fin de sesion", logins);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
