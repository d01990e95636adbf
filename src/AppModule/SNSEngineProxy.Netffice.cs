namespace BelnoRaAppModule
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Netffice, the suite's document service (login and upload), and the URL shortener.
    /// </summary>
    public partial class SNSEngineProxy
    {
        public bool NetfficeAccountCheck(string id, string password)
        {
            Dictionary<string, string> form = new Dictionary<string, string> { { "id", id }, { "password", password } };
            return Send("POST", framework.NetfficeUrl + "api/login", "application/x-www-form-urlencoded", FormBody(form)).Status == 200;
        }

        /// <summary>
        /// Uploads the document and returns its address; "" when it cannot be uploaded.
        /// </summary>
        public string GetNetfficeUploadedDocumentUrl(string id, string password, string documentPath)
        {
            if (string.IsNullOrEmpty(documentPath))
                return string.Empty;

            string contentType;
            byte[] body = MultipartBody(new Dictionary<string, string> { { "id", id }, { "password", password } }, "file", documentPath, out contentType);
            if (body == null)
                return string.Empty;

            WebResult result = Send("POST", framework.NetfficeUrl + "api/upload", contentType, body);
            return result.Status == 200 ? (string)ParseJson(result.Body)["url"] ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// The shortener's short form of the address; the address itself when it gives none.
        /// </summary>
        public string GetShortUrl(string url)
        {
            WebResult result = Send("GET", framework.ShortUrlServiceUrl + Uri.EscapeDataString(url));
            string shortUrl = result.Body.Trim();
            return result.Status == 200 && Uri.IsWellFormedUriString(shortUrl, UriKind.Absolute) ? shortUrl : url;
        }

        /// <summary>
        /// The message with each http or https address replaced by its short form.
        /// </summary>
        public string GetMessageWithShortUrl(string message, int snsType)
        {
            return Regex.Replace(message, @"https?://[^\s]+", match => GetShortUrl(match.Value));
        }
    }
}
