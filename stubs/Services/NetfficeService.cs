// Stand-in for Netffice, the suite's document service (login, upload, the uploaded documents), and
// for a URL shortener, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace SNSServices
{
    public class NetfficeService
    {
        private readonly string baseUrl;
        private readonly IDictionary<string, string> accounts;
        private readonly List<KeyValuePair<string, byte[]>> documents = new List<KeyValuePair<string, byte[]>>();
        private readonly List<string> longUrls = new List<string>();

        /// <summary>
        /// accounts: Netffice id → password, the only logins it accepts.
        /// </summary>
        public NetfficeService(string baseUrl, IDictionary<string, string> accounts)
        {
            this.baseUrl = baseUrl;
            this.accounts = accounts;
        }

        /// <summary>
        /// POST api/login (id, password); POST api/upload (id, password, file) answers the
        /// document's address; GET doc/N/NAME serves the document.
        /// </summary>
        public void Handle(Request request, HttpListenerResponse response)
        {
            string action = request.Method + " " + request.Segment(1) + "/" + request.Segment(2);
            if (action == "GET doc/" + request.Segment(2))
            {
                int index;
                if (!int.TryParse(request.Segment(2), out index) || index < 0 || index >= documents.Count)
                {
                    StandInServer.Text(response, 404, "No such document");
                    return;
                }
                response.ContentType = "application/octet-stream";
                response.OutputStream.Write(documents[index].Value, 0, documents[index].Value.Length);
                return;
            }

            string password;
            bool loggedIn = accounts.TryGetValue(request.Form["id"] ?? string.Empty, out password) && password == request.Form["password"];
            if (action != "POST api/login" && action != "POST api/upload")
            {
                StandInServer.Text(response, 404, "Not found");
            }
            else if (!loggedIn)
            {
                StandInServer.Json(response, 401, new { error = "The id or password is wrong." });
            }
            else if (action == "POST api/login")
            {
                StandInServer.Json(response, 200, new { id = request.Form["id"] });
            }
            else if (!request.Files.ContainsKey("file"))
            {
                StandInServer.Json(response, 400, new { error = "No file." });
            }
            else
            {
                documents.Add(request.Files["file"]);
                StandInServer.Json(response, 200, new { url = baseUrl + "netffice/doc/" + (documents.Count - 1) + "/" + Uri.EscapeDataString(request.Files["file"].Key) });
            }
        }

        /// <summary>
        /// GET create.php?format=simple&amp;url=LONG answers the short address (the same one for the
        /// same address); GET CODE redirects to the long address.
        /// </summary>
        public void HandleShortener(Request request, HttpListenerResponse response)
        {
            if (request.Segment(1) == "create.php")
            {
                Uri uri;
                string longUrl = request.Query["url"] ?? string.Empty;
                if (!Uri.TryCreate(longUrl, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                {
                    StandInServer.Text(response, 400, "Error: Please enter a valid URL to shorten");
                    return;
                }
                if (!longUrls.Contains(longUrl))
                    longUrls.Add(longUrl);
                StandInServer.Text(response, 200, baseUrl + "short/" + Convert.ToString(longUrls.IndexOf(longUrl) + 1000, 16));
                return;
            }

            int code;
            if (!int.TryParse(request.Segment(1), System.Globalization.NumberStyles.AllowHexSpecifier, null, out code) || code < 1000 || code - 1000 >= longUrls.Count)
                StandInServer.Text(response, 404, "No such short URL");
            else
                StandInServer.Redirect(response, longUrls[code - 1000], 301);
        }
    }
}
