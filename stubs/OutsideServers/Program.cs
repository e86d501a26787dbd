// Stand-in for the outside servers the program's clients call: a console entry that runs the
// replacement server beside the program on 127.0.0.1 and prints the App.config values that point
// the clients at it. Usage: OutsideServers [port] (default 18080).
using System;
using System.Threading;

namespace OutsideServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new ReplacementServer($"http://127.0.0.1:{(args.Length > 0 ? args[0] : "18080")}/");
            server.Start();
            foreach (var setting in server.Settings)
                Console.WriteLine($"<add key=\"{setting.Key}\" value=\"{setting.Value}\" />");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
