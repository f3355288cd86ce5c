// Stand-in for an outside RFC 3161 time-stamp authority (TSA) server, written for eSign's tests and runs.
// Starts TsaServer on the port given as first argument (default 8318) and runs until stdin closes or Ctrl+C.
using System;
using System.Threading;

namespace TimeStampAuthority
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8318;
            using (var server = new TsaServer(port))
            {
                server.Start();
                Console.WriteLine(server.Url);
                Console.Out.Flush();

                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                var stdinWatcher = new Thread(() =>
                {
                    try
                    {
                        while (Console.In.ReadLine() != null)
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }
                    stop.Set();
                }) { IsBackground = true };
                stdinWatcher.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
