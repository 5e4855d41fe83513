// Stand-in for the application server, which can't be had here: listens on 127.0.0.1 at the port
// given as the first argument until the process is stopped.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new AppServerHost(new AppService(), int.Parse(args[0]));
            host.Start();
            Console.WriteLine("Stand-in application server listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
