/*
 * Starts the MesServer process from the solution's stubs folder on a free loopback port, waits for
 * its first output line, then writes an INI whose SQLServer entry names that port. Tests in the
 * "server" collection share one instance through the collection fixture, with test parallelization
 * turned off for the assembly. Login builds a MESADO from CfgPath and logs it in, and Dispose
 * kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MES.InterfaceOpen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MES.InterfaceOpen.Tests
{
    /// <summary>
    /// Starts the MES server stand-in on a free port with fresh databases and writes an INI that
    /// points at it, reached by MESADO's cfgPath constructor (relative to Application.StartupPath).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly Process _server;
        public string CfgPath { get; private set; }

        public ServerFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            // The parent folder of bin names the build configuration, so for
            // ...\bin\Debug\<framework> this gives "Debug" and the server DLL comes from the same
            // configuration.
            string configuration = Path.GetFileName(Path.GetDirectoryName(bin));
            string root = bin;
            while (!File.Exists(Path.Combine(root, "MES.InterfaceOpen.slnx"))) root = Path.GetDirectoryName(root);
            string serverDll = Path.Combine(root, "stubs", "MesServer", "bin", configuration, "net10.0", "MesServer.dll");

            // Binding port 0 lets the OS pick a free port; the listener is stopped at once so the
            // server process can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = Process.Start(new ProcessStartInfo("dotnet", "\"" + serverDll + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // The first line of standard output serves as the ready signal; null means the output
            // closed before anything was written.
            if (_server.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The MES server stand-in did not start: " + serverDll);

            string ini = Path.Combine(bin, "test-config", "MES.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            File.WriteAllText(ini, "[LoginWindow]\r\nUser=\r\n[SQLServer]\r\nServer=127.0.0.1," + port + "\r\nUserID=mes\r\nPassword=mes\r\n");
            // StartupPath + CfgPath, with as many ".." as StartupPath has folders.
            int depth = Application.StartupPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).Length;
            CfgPath = string.Concat(Enumerable.Repeat("\\..", depth)) + ini.Replace('/', '\\');
        }

        /// <summary>A MESADO for the operation, logged in as the seed's user.</summary>
        public MESADO Login(string operationId)
        {
            MESADO mes = new MESADO(operationId, CfgPath, false);
            string errmsg;
            // A failed login fails the calling test and shows the returned message.
            Assert.True(mes.Login("admin", "123456", out errmsg), errmsg);
            return mes;
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
