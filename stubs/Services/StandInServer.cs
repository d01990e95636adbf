// Stand-in web services: the HTTP server that hands each request to the service its first path
// segment names (twitter, facebook, graph, netffice, short).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace SNSServices
{
    public class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly TwitterService twitter;
        private readonly FacebookService facebook;
        private readonly NetfficeService netffice;
        private Thread thread;

        public StandInServer(int port, IDictionary<string, string> netfficeAccounts)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            twitter = new TwitterService();
            facebook = new FacebookService(BaseUrl + "facebook/");
            netffice = new NetfficeService(BaseUrl, netfficeAccounts);
        }

        public string BaseUrl { get; private set; }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// One request at a time, so the services' state needs no locks.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    Request request = new Request(context.Request);
                    switch (request.Segment(0))
                    {
                        case "twitter": twitter.Handle(request, context.Response); break;
                        case "facebook": facebook.HandleDialog(request, context.Response); break;
                        case "graph": facebook.HandleGraph(request, context.Response); break;
                        case "netffice": netffice.Handle(request, context.Response); break;
                        case "short": netffice.HandleShortener(request, context.Response); break;
                        default: Text(context.Response, 404, "Not found"); break;
                    }
                }
                catch (Exception e)
                {
                    Text(context.Response, 500, e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        public static void Text(HttpListenerResponse response, int status, string text, string contentType = "text/plain")
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.OutputStream.Write(body, 0, body.Length);
        }

        public static void Json(HttpListenerResponse response, int status, object value)
        {
            Text(response, status, JsonConvert.SerializeObject(value), "application/json");
        }

        public static void Html(HttpListenerResponse response, string title, string body)
        {
            Text(response, 200, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(title)
                + "</title></head><body>" + body + "</body></html>", "text/html");
        }

        public static void Redirect(HttpListenerResponse response, string location, int status = 302)
        {
            response.StatusCode = status;
            response.RedirectLocation = location;
        }
    }

    /// <summary>
    /// A request with its query, its form fields (URL-encoded or multipart) and its files.
    /// </summary>
    public class Request
    {
        public Request(HttpListenerRequest request)
        {
            Method = request.HttpMethod;
            Url = request.Url;
            Authorization = request.Headers["Authorization"];
            Segments = request.Url.AbsolutePath.Trim('/').Split('/');
            Query = HttpUtility.ParseQueryString(request.Url.Query);
            Form = new NameValueCollection();
            Files = new Dictionary<string, KeyValuePair<string, byte[]>>();

            byte[] body;
            using (MemoryStream stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }
            string contentType = request.ContentType ?? string.Empty;
            IsForm = contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
            if (IsForm)
                Form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            else if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                ReadMultipart(body, contentType.Substring(contentType.IndexOf("boundary=", StringComparison.Ordinal) + 9).Trim('"'));
        }

        public string Method { get; private set; }
        public Uri Url { get; private set; }
        public string Authorization { get; private set; }
        public string[] Segments { get; private set; }
        public NameValueCollection Query { get; private set; }
        public NameValueCollection Form { get; private set; }
        public bool IsForm { get; private set; }
        /// <summary>
        /// Field name → file name and content.
        /// </summary>
        public Dictionary<string, KeyValuePair<string, byte[]>> Files { get; private set; }

        public string Segment(int index)
        {
            return index < Segments.Length ? Segments[index] : string.Empty;
        }

        /// <summary>
        /// A value from the form, else from the query.
        /// </summary>
        public string Value(string name)
        {
            return Form[name] ?? Query[name];
        }

        private void ReadMultipart(byte[] body, string boundary)
        {
            // Latin-1 keeps one char a byte, so offsets in the text are offsets in the body.
            Encoding latin1 = Encoding.GetEncoding(28591);
            string text = latin1.GetString(body);
            string delimiter = "--" + boundary;
            int start = text.IndexOf(delimiter, StringComparison.Ordinal);
            while (start >= 0)
            {
                int headerStart = start + delimiter.Length + 2;
                int next = text.IndexOf("\r\n" + delimiter, headerStart, StringComparison.Ordinal);
                int headerEnd = text.IndexOf("\r\n\r\n", headerStart, StringComparison.Ordinal);
                if (next < 0 || headerEnd < 0 || headerEnd > next)
                    break;

                string headers = text.Substring(headerStart, headerEnd - headerStart);
                byte[] content = new byte[next - headerEnd - 4];
                Array.Copy(body, headerEnd + 4, content, 0, content.Length);
                string name = HeaderParameter(headers, "name");
                string fileName = HeaderParameter(headers, "filename");
                if (fileName != null)
                    Files[name] = new KeyValuePair<string, byte[]>(Encoding.UTF8.GetString(latin1.GetBytes(fileName)), content);
                else if (name != null)
                    Form[name] = Encoding.UTF8.GetString(content);
                start = next + 2;
            }
        }

        private static string HeaderParameter(string headers, string name)
        {
            string key = " " + name + "=\"";
            int index = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                return null;
            index += key.Length;
            return headers.Substring(index, headers.IndexOf('"', index) - index);
        }
    }
}
