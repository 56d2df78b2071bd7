// Stand-in for the product's own SOAP server (see StandInServer.cs): the console start.
using System;

namespace ServerStandIn
{
    public static class Program
    {
        /// <summary>StandInServer.exe &lt;port&gt; &lt;users file&gt; &lt;policy folder&gt; [&lt;envelopes file&gt; [&lt;sender url&gt;]]; up until standard input ends.</summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 3 || args.Length > 5 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: StandInServer.exe <port> <users file> <policy folder> [<envelopes file> [<sender url>]]");
                return 2;
            }
            using (var server = new StandInServer(port, args[1], args[2], args.Length > 3 ? args[3] : null, args.Length > 4 ? args[4] : null))
            {
                server.Start();
                Console.WriteLine("Stand-in server on " + server.Url + " (end standard input to stop)");
                while (Console.In.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}
