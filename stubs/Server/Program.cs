// Stand-in for the app's web API server: the program. `mono Server.exe [port]` (default 5080) serves on
// http://127.0.0.1:PORT/ until it is stopped (Ctrl+C or a signal).
using System;
using System.Threading;

namespace StandIn.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (StandInServer server = StandInServer.Start(port))
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Stand-in server listening on " + server.Uri);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
