// Stand-in for a MongoDB server, which can't be had here: it speaks MongoDB's wire protocol on
// 127.0.0.1 and keeps its databases in memory, for what this project's calls send.
using System;
using System.Threading;

namespace MongoServer
{
    public static class Program
    {
        /// <summary>
        /// Usage: MongoServer &lt;port&gt;. Runs until it is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: MongoServer <port>");
                return 2;
            }
            var server = new Server(port);
            Console.WriteLine($"MongoServer listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
