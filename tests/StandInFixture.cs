/*
 * Starts a StandInServer on a free loopback port, builds SNSFramework settings whose service URLs
 * all sit under its base URL, and wraps them in an SNSEngineProxy that tests share. Static helpers
 * let tests act like a browser: Browse sends a GET, or a form POST when fields are given, without
 * following redirects, and it returns error responses instead of throwing. Read drains and closes
 * a response, TempFile writes a throwaway file with a picture or text extension, and Dispose shuts
 * the server down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using BelnoRaAppModule;
using SNSServices;

namespace BelnoRa.Tests
{
    /// <summary>
    /// The stand-in services on a free loopback port, and an engine whose settings point at them.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        private readonly StandInServer server;

        public StandInFixture()
        {
            // Binding to port 0 lets the operating system choose an unused port; the probe is
            // stopped at once so StandInServer can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The dictionary seeds the server with a single credential, for the user named writer.
            server = new StandInServer(port, new Dictionary<string, string> { { "writer", "netpw" } });
            server.Start();
            // Every URL in Settings is this base plus a relative path such as "twitter/", so the
            // concatenations rely on it ending in a slash.
            BaseUrl = server.BaseUrl;
            Framework = Settings(BaseUrl);
            Engine = new SNSEngineProxy(Framework);
        }

        public string BaseUrl { get; private set; }
        public SNSFramework Framework { get; private set; }
        public SNSEngineProxy Engine { get; private set; }

        public static SNSFramework Settings(string baseUrl)
        {
            // A fresh GUID gives each call its own account file in the temp folder, so engines
            // built from separate Settings calls do not share stored accounts; keys come from the
            // TwitterService and FacebookService constants.
            return new SNSFramework
            {
                AccountFilePath = Path.Combine(Path.GetTempPath(), "belnora-tests-" + Guid.NewGuid().ToString("N") + ".xml"),
                TwitterApiUrl = baseUrl + "twitter/",
                TwitterHomepageUrl = baseUrl + "twitter/",
                TwitterConsumerKey = TwitterService.ConsumerKey,
                TwitterConsumerSecret = TwitterService.ConsumerSecret,
                FacebookLoginUrl = baseUrl + "facebook/dialog/oauth",
                FacebookRedirectUrl = baseUrl + "facebook/connect/login_success.html",
                FacebookGraphUrl = baseUrl + "graph/",
                FacebookAppId = FacebookService.AppId,
                NetfficeUrl = baseUrl + "netffice/",
                ShortUrlServiceUrl = baseUrl + "short/create.php?format=simple&url=",
            };
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// What a browser gets for a request: the status, the page and where it is sent on.
        /// </summary>
        public static HttpWebResponse Browse(string url, IDictionary<string, string> form = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are left unfollowed so a test can see the redirect status and Location
            // header itself.
            request.AllowAutoRedirect = false;
            // A null form means a plain GET; any dictionary, even an empty one, makes a POST, with
            // an empty body in that case.
            if (form != null)
            {
                // Keys and values are encoded separately, then joined with "=" and "&"; for
                // example, a field a with value "x y" becomes a=x+y.
                List<string> pairs = new List<string>();
                foreach (KeyValuePair<string, string> field in form)
                    pairs.Add(HttpUtility.UrlEncode(field.Key) + "=" + HttpUtility.UrlEncode(field.Value));
                byte[] body = Encoding.UTF8.GetBytes(string.Join("&", pairs));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        public static string Read(HttpWebResponse response)
        {
            // The response is disposed here, so callers must not use it after Read.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A picture file (PNG) and a file that is no picture.
        /// </summary>
        public static string TempFile(bool picture)
        {
            // The GUID name keeps files from separate calls apart; the extension follows the
            // picture flag.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + (picture ? ".png" : ".txt"));
            File.WriteAllBytes(path, picture
                ? new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 }
                : Encoding.UTF8.GetBytes("plain text, no picture"));
            return path;
        }
    }
}
