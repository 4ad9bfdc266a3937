using System;
using System.Linq;
using System.Windows.Forms;
using MES.InterfaceOpen;

namespace Station
{
    /// <summary>
    /// A station program's part: logs in with config\MES.ini beside it, checks the lot, passes it
    /// to the next operation and prints each answer. With --debug, MESADO's debug window shows the
    /// messages and stays up until it is closed.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Station.exe <operationId> <user> <password> <lotSN> [--debug]");
                return 2;
            }
            bool debug = args.Length > 4 && args[4] == "--debug";
            MESADO mes = new MESADO(args[0], debug);
            string message;

            bool ok = mes.Login(args[1], args[2], out message);
            Console.WriteLine("Login: " + ok + " " + message);
            if (ok)
            {
                ok = mes.CheckLot(args[3], out message);
                Console.WriteLine("CheckLot: " + ok + " " + message);
                if (ok)
                {
                    ok = mes.nextSN(args[3], Globals.ShiftID_day, out message);
                    Console.WriteLine("nextSN: " + ok + " " + message);
                }
                mes.logout();
            }
            if (debug)
                Application.Run(Application.OpenForms.OfType<frmDebugInfo>().First());
            return ok ? 0 : 1;
        }
    }
}
