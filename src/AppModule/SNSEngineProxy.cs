/*
 * Supplies the shared plumbing of SNSEngineProxy: the account list kept as an XML file, opening
 * pages in the user's browser, and the HTTP helpers used by the service parts. Send performs one
 * request and turns every handled outcome into a WebResult, so callers check Status instead of
 * catching exceptions. ParseJson and the body builders likewise return an empty object or null for
 * bad input. File paths and service addresses come from the SNSFramework given to the constructor.
 */
namespace BelnoRaAppModule
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml.Serialization;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The SNS engine: the account store, and the calls to Twitter, Facebook, Netffice and the URL
    /// shortener at the addresses that SNSFramework names.
    /// </summary>
    public partial class SNSEngineProxy
    {
        private readonly SNSFramework framework;

        public SNSEngineProxy(SNSFramework framework)
        {
            this.framework = framework;
        }

        #region Accounts
        /// <summary>
        /// The stored accounts in their order; an empty list when nothing is stored.
        /// </summary>
        public List<SNSAccountProxy> GetAccountList()
        {
            // A missing file gives an empty list; a file that exists but cannot be deserialized
            // raises from the serializer.
            if (!File.Exists(framework.AccountFilePath))
                return new List<SNSAccountProxy>();

            using (FileStream stream = File.OpenRead(framework.AccountFilePath))
            {
                return (List<SNSAccountProxy>)new XmlSerializer(typeof(List<SNSAccountProxy>)).Deserialize(stream);
            }
        }

        public void SetAccountList(List<SNSAccountProxy> accountList)
        {
            // Creates the folder first, since File.Create fails without it; the full path lets a
            // relative setting resolve against the current directory.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(framework.AccountFilePath)));
            // File.Create truncates the file, so the whole list is rewritten on each save.
            using (FileStream stream = File.Create(framework.AccountFilePath))
            {
                new XmlSerializer(typeof(List<SNSAccountProxy>)).Serialize(stream, accountList);
            }
        }

        /// <summary>
        /// Replaces the stored account of the same network and name, or adds it at the end.
        /// </summary>
        public void SetAccount(SNSAccountProxy account)
        {
            // Reads the stored list so that the other accounts survive the write.
            List<SNSAccountProxy> accountList = GetAccountList();
            // Accounts match on network and exact name; for example, saving a Twitter account
            // whose name is already stored replaces the old entry in place, keeping its position
            // in the list.
            int index = accountList.FindIndex(stored => stored.SNSType == account.SNSType && stored.AccountName == account.AccountName);
            if (index >= 0)
                accountList[index] = account;
            else
                accountList.Add(account);

            SetAccountList(accountList);
        }
        #endregion

        #region Web
        /// <summary>
        /// Opens the address in the user's browser.
        /// </summary>
        public void OpenWebPage(string url)
        {
            // Process.Start hands the address to the shell, which opens it in the default browser.
            Process.Start(url);
        }

        /// <summary>
        /// A service's answer: its HTTP status (0 when no connection could be made) and its text.
        /// </summary>
        private struct WebResult
        {
            public int Status;
            public string Body;
        }

        private static WebResult Send(string method, string url, string contentType = null, byte[] body = null, string authorization = null)
        {
            // Starts as "no connection"; only a received answer replaces it.
            WebResult result = new WebResult { Status = 0, Body = string.Empty };
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // The timeout is 30000 milliseconds, so a stalled service ends after 30 seconds
                // with status 0.
                request.Timeout = 30000;
                if (authorization != null)
                    request.Headers[HttpRequestHeader.Authorization] = authorization;
                // A body is written only when one is given; GET calls pass none and so set no
                // content type.
                if (body != null)
                {
                    request.ContentType = contentType;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }

                HttpWebResponse response;
                try
                {
                    // GetResponse throws on 4xx and 5xx answers; the catch still reads those
                    // answers so that error bodies reach the callers' parsers.
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    response = e.Response as HttpWebResponse;
                    // No response object means no HTTP answer arrived, for example when the
                    // connection failed, so status stays 0.
                    if (response == null)
                        return result;
                }

                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    result.Body = reader.ReadToEnd();
                    // Status is set only after the body is read, so a failure while reading leaves
                    // 0.
                    result.Status = (int)response.StatusCode;
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is UriFormatException || e is NotSupportedException)
            {
                result.Status = 0;
            }
            return result;
        }

        /// <summary>
        /// A service's JSON answer; an empty object when the text is no JSON object.
        /// </summary>
        private static JObject ParseJson(string text)
        {
            try
            {
                // JObject.Parse also rejects JSON arrays and plain values, which likewise become
                // an empty object.
                return JObject.Parse(text);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return new JObject();
            }
        }

        private static byte[] FormBody(IDictionary<string, string> fields)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> field in fields)
                pairs.Add(Uri.EscapeDataString(field.Key) + "=" + Uri.EscapeDataString(field.Value));
            return Encoding.UTF8.GetBytes(string.Join("&", pairs));
        }

        /// <summary>
        /// A multipart/form-data body of text fields and one file; null when the file cannot be
        /// read.
        /// </summary>
        private static byte[] MultipartBody(IDictionary<string, string> fields, string fileField, string filePath, out string contentType)
        {
            // A random boundary is very unlikely to occur inside the file content.
            string boundary = "----BelnoRa" + Guid.NewGuid().ToString("N");
            contentType = "multipart/form-data; boundary=" + boundary;
            byte[] file;
            try
            {
                // The whole file is read into memory before the body is built.
                file = File.ReadAllBytes(filePath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                StringBuilder head = new StringBuilder();
                foreach (KeyValuePair<string, string> field in fields)
                    head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, field.Key, field.Value);
                // Only the file's name, not its folder, goes into filename, and the part type is
                // always application/octet-stream.
                head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, fileField, Path.GetFileName(filePath));
                byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
                // The closing boundary carries the trailing "--" that ends the multipart body.
                byte[] tailBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(file, 0, file.Length);
                stream.Write(tailBytes, 0, tailBytes.Length);
                return stream.ToArray();
            }
        }
        #endregion
    }
}
