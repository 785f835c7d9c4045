// Starts the portal server stand-in (Server.cs) from the command line.
using System;
using System.IO;
using System.Threading;

namespace WebUiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            string build = "1";
            string root = Path.Combine(AppContext.BaseDirectory, "www");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--build") build = args[++i];
            }

            using (var server = new Server(root, port, build))
            {
                server.Start();
                Console.WriteLine("Serving " + Path.GetFullPath(root) + " on http://127.0.0.1:" + port + "/ (build " + build + ")");
                var line = Console.In.ReadLine();
                if (line == null)
                    Thread.Sleep(Timeout.Infinite); // stdin closed at once: not interactive, keep running
                while (line != null && line.Trim() != "quit")
                    line = Console.In.ReadLine();
            }
        }
    }
}
