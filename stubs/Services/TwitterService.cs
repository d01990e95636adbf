// Stand-in for Twitter's OAuth 1.0a endpoints (PIN flow) and the REST calls BelnoRa makes, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace SNSServices
{
    public class TwitterService
    {
        public const string ConsumerKey = "standin-consumer-key";
        public const string ConsumerSecret = "standin-consumer-secret";

        private class Token
        {
            public string Secret;
            public string ScreenName;
            public string Verifier;
        }

        private readonly Random random = new Random();
        private readonly Dictionary<string, Token> requestTokens = new Dictionary<string, Token>();
        private readonly Dictionary<string, Token> accessTokens = new Dictionary<string, Token>();
        private readonly Dictionary<string, List<string>> statuses = new Dictionary<string, List<string>>();

        public void Handle(Request request, HttpListenerResponse response)
        {
            string path = string.Join("/", request.Segments.Skip(1));
            switch (request.Method + " " + path)
            {
                case "POST oauth/request_token": RequestToken(request, response); break;
                case "GET oauth/authorize": AuthorizePage(request, response); break;
                case "POST oauth/authorize": Authorize(request, response); break;
                case "POST oauth/access_token": AccessToken(request, response); break;
                case "POST 1.1/statuses/update.json": Update(request, response, false); break;
                case "POST 1.1/statuses/update_with_media.json": Update(request, response, true); break;
                case "GET 1.1/account/verify_credentials.json": VerifyCredentials(request, response); break;
                default: UserPage(path, response); break;
            }
        }

        private void RequestToken(Request request, HttpListenerResponse response)
        {
            Dictionary<string, string> oauth = Verify(request, null);
            if (oauth == null || oauth.ContainsKey("oauth_token") || !oauth.ContainsKey("oauth_callback"))
            {
                Error(response, 401, 32, "Could not authenticate you.");
                return;
            }

            string token = NewKey();
            requestTokens[token] = new Token { Secret = NewKey() };
            StandInServer.Text(response, 200, "oauth_token=" + token + "&oauth_token_secret=" + requestTokens[token].Secret + "&oauth_callback_confirmed=true");
        }

        private void AuthorizePage(Request request, HttpListenerResponse response)
        {
            string token = request.Query["oauth_token"] ?? string.Empty;
            if (!requestTokens.ContainsKey(token))
            {
                StandInServer.Html(response, "Twitter", "<p>This request token is not valid.</p>");
                return;
            }

            StandInServer.Html(response, "Authorize app", "<form method=\"post\" action=\"authorize\">"
                + "<input type=\"hidden\" name=\"oauth_token\" value=\"" + HttpUtility.HtmlAttributeEncode(token) + "\">"
                + "<p>Screen name <input name=\"screen_name\"></p><p>Password <input type=\"password\" name=\"password\"></p>"
                + "<p><input type=\"submit\" value=\"Authorize app\"></p></form>");
        }

        /// <summary>
        /// The user grants access: the page shows the PIN that the program must be given.
        /// </summary>
        private void Authorize(Request request, HttpListenerResponse response)
        {
            Token token;
            string screenName = request.Form["screen_name"];
            // The password field is never read and any non-empty screen name is taken as the user,
            // so this stub authorizes any name. Twitter signs the user in with their password
            // before it shows the PIN.
            if (!requestTokens.TryGetValue(request.Form["oauth_token"] ?? string.Empty, out token) || string.IsNullOrEmpty(screenName))
            {
                StandInServer.Html(response, "Twitter", "<p>Authorization failed.</p>");
                return;
            }

            token.ScreenName = screenName;
            token.Verifier = random.Next(1000000, 10000000).ToString();
            StandInServer.Html(response, "Authorized", "<p>You've granted access to the app as @" + HttpUtility.HtmlEncode(screenName)
                + ".</p><p>Next, return to the app and enter this PIN to complete the authorization process:</p><p><kbd>" + token.Verifier + "</kbd></p>");
        }

        private void AccessToken(Request request, HttpListenerResponse response)
        {
            Dictionary<string, string> oauth = Verify(request, requestTokens);
            Token requestToken;
            if (oauth == null || !requestTokens.TryGetValue(oauth["oauth_token"], out requestToken)
                || requestToken.Verifier == null || requestToken.Verifier != Lookup(oauth, "oauth_verifier"))
            {
                Error(response, 401, 89, "Invalid request token or verifier.");
                return;
            }

            requestTokens.Remove(oauth["oauth_token"]);
            string token = NewKey();
            accessTokens[token] = new Token { Secret = NewKey(), ScreenName = requestToken.ScreenName };
            // The user_id here is derived from the screen name's hash code. On Twitter it is the
            // account's own fixed numeric id.
            StandInServer.Text(response, 200, "oauth_token=" + token + "&oauth_token_secret=" + accessTokens[token].Secret
                + "&user_id=" + Math.Abs(requestToken.ScreenName.GetHashCode()) + "&screen_name=" + Uri.EscapeDataString(requestToken.ScreenName));
        }

        /// <summary>
        /// A status, with a picture (multipart, field media[]) when withMedia.
        /// </summary>
        private void Update(Request request, HttpListenerResponse response, bool withMedia)
        {
            Dictionary<string, string> oauth = Verify(request, accessTokens);
            if (oauth == null)
            {
                Error(response, 401, 89, "Invalid or expired token.");
                return;
            }
            KeyValuePair<string, byte[]> media;
            if (withMedia && (!request.Files.TryGetValue("media[]", out media) || media.Value.Length == 0))
            {
                Error(response, 403, 195, "Missing or invalid media parameter.");
                return;
            }
            string status = request.Value("status");
            if (string.IsNullOrEmpty(status))
            {
                Error(response, 403, 170, "Missing required parameter: status.");
                return;
            }

            string screenName = accessTokens[oauth["oauth_token"]].ScreenName;
            if (!statuses.ContainsKey(screenName))
                statuses[screenName] = new List<string>();
            // Only the user's latest status counts as a duplicate here, so posting A, then B, then
            // A again succeeds. Twitter rejects a repeat of any recent status with error 187.
            if (statuses[screenName].LastOrDefault() == status)
            {
                Error(response, 403, 187, "Status is a duplicate.");
                return;
            }

            statuses[screenName].Add(status);
            // The id is the number of statuses stored for all users together, so the first status
            // posted gets 1. The reply holds only id, text and the screen name. Twitter answers
            // with a large unique id and a full status object.
            StandInServer.Json(response, 200, new { id = statuses.Sum(s => s.Value.Count), text = status, user = new { screen_name = screenName } });
        }

        private void VerifyCredentials(Request request, HttpListenerResponse response)
        {
            Dictionary<string, string> oauth = Verify(request, accessTokens);
            if (oauth == null)
                Error(response, 401, 89, "Invalid or expired token.");
            else
                StandInServer.Json(response, 200, new { screen_name = accessTokens[oauth["oauth_token"]].ScreenName });
        }

        private void UserPage(string screenName, HttpListenerResponse response)
        {
            List<string> list;
            statuses.TryGetValue(screenName, out list);
            StandInServer.Html(response, "@" + screenName, "<h1>@" + HttpUtility.HtmlEncode(screenName) + "</h1>"
                + string.Concat((list ?? new List<string>()).AsEnumerable().Reverse().Select(s => "<p>" + HttpUtility.HtmlEncode(s) + "</p>")));
        }

        /// <summary>
        /// Checks the request's OAuth header: the consumer, the token (when tokens is given) and the
        /// HMAC-SHA1 signature over the OAuth, query and URL-encoded form parameters. Returns the
        /// OAuth parameters, or null when the request is not authentic.
        /// </summary>
        private Dictionary<string, string> Verify(Request request, Dictionary<string, Token> tokens)
        {
            if (request.Authorization == null || !request.Authorization.StartsWith("OAuth "))
                return null;

            Dictionary<string, string> oauth = new Dictionary<string, string>();
            foreach (string part in request.Authorization.Substring(6).Split(','))
            {
                string[] pair = part.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                    oauth[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1].Trim('"'));
            }

            string signature, token;
            oauth.TryGetValue("oauth_token", out token);
            Token known = null;
            // oauth_timestamp and oauth_nonce only enter the signature and are never checked, so
            // an old or repeated request still passes. Twitter rejects a timestamp that is out of
            // bounds.
            if (!oauth.TryGetValue("oauth_signature", out signature) || Lookup(oauth, "oauth_consumer_key") != ConsumerKey
                || Lookup(oauth, "oauth_signature_method") != "HMAC-SHA1"
                || (tokens != null && (token == null || !tokens.TryGetValue(token, out known))))
                return null;

            List<string[]> parameters = oauth.Where(p => p.Key != "oauth_signature").Select(p => new[] { p.Key, p.Value }).ToList();
            foreach (string key in request.Query.AllKeys)
                parameters.Add(new[] { key, request.Query[key] });
            if (request.IsForm)
                foreach (string key in request.Form.AllKeys)
                    parameters.Add(new[] { key, request.Form[key] });

            string normalized = string.Join("&", parameters.Select(p => new[] { Encode(p[0]), Encode(p[1]) })
                .OrderBy(p => p[0], StringComparer.Ordinal).ThenBy(p => p[1], StringComparer.Ordinal).Select(p => p[0] + "=" + p[1]));
            string url = request.Url.Scheme + "://" + request.Url.Authority + request.Url.AbsolutePath;
            string text = request.Method.ToUpperInvariant() + "&" + Encode(url) + "&" + Encode(normalized);
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(ConsumerSecret) + "&" + Encode(known == null ? string.Empty : known.Secret))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(text))) == signature ? oauth : null;
            }
        }

        /// <summary>
        /// RFC 3986 percent-encoding of UTF-8: all but letters, digits and "-._~".
        /// </summary>
        private static string Encode(string value)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "-._~".IndexOf(c) >= 0)
                    builder.Append(c);
                else
                    builder.Append('%').Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        private static string Lookup(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        private string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static void Error(HttpListenerResponse response, int status, int code, string message)
        {
            StandInServer.Json(response, status, new { errors = new[] { new { code = code, message = message } } });
        }
    }
}
