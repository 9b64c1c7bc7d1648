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

        /// <summary>Waits until the stand-in has printed the line.</summary>
        public void WaitFor(string line)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (lines)
                    if (lines.Contains(line))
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
            return racio;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
