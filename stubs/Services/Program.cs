// Stand-in for the public web services that BelnoRa calls (Twitter, Facebook, Netffice and a URL
// shortener): one console program serving all of them on 127.0.0.1, in memory.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SNSServices
{
    public static class Program
    {
        /// <summary>
        /// SNSServices PORT [NETFFICE_ID:PASSWORD ...]
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length == 0 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SNSServices PORT [NETFFICE_ID:PASSWORD ...]");
                return 2;
            }

            Dictionary<string, string> netfficeAccounts = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                int colon = args[i].IndexOf(':');
                if (colon > 0)
                    netfficeAccounts[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
            }

            using (StandInServer server = new StandInServer(port, netfficeAccounts))
            {
                server.Start();
                Console.WriteLine("Serving on " + server.BaseUrl);
                Console.WriteLine("  TwitterApiUrl       " + server.BaseUrl + "twitter/   (consumer key " + TwitterService.ConsumerKey + ", secret " + TwitterService.ConsumerSecret + ")");
                Console.WriteLine("  TwitterHomepageUrl  " + server.BaseUrl + "twitter/");
                Console.WriteLine("  FacebookLoginUrl    " + server.BaseUrl + "facebook/dialog/oauth   (app id " + FacebookService.AppId + ")");
                Console.WriteLine("  FacebookRedirectUrl " + server.BaseUrl + "facebook/connect/login_success.html");
                Console.WriteLine("  FacebookGraphUrl    " + server.BaseUrl + "graph/");
                Console.WriteLine("  NetfficeUrl         " + server.BaseUrl + "netffice/");
                Console.WriteLine("  ShortUrlServiceUrl  " + server.BaseUrl + "short/create.php?format=simple&url=");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
