// Stand-in for Facebook's login dialog and the Graph API calls BelnoRa makes, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace SNSServices
{
    public class FacebookService
    {
        public const string AppId = "standin-app-id";

        private class User
        {
            public string Id;
            public string Name;
            public string Password;
            public List<string> Posts = new List<string>();
        }

        private class Token
        {
            public User User;
            public bool Revoked;
        }

        private readonly string baseUrl;
        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();

        public FacebookService(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// The login dialog, the page it returns to, and the users' pages.
        /// </summary>
        public void HandleDialog(Request request, HttpListenerResponse response)
        {
            string path = string.Join("/", request.Segments.Skip(1));
            if (path == "dialog/oauth")
            {
                Login(request, response);
                return;
            }
            if (path == "connect/login_success.html")
            {
                StandInServer.Html(response, "Success", "<p>Success</p>");
                return;
            }

            User user = users.Values.FirstOrDefault(u => u.Id == path);
            if (user == null)
                StandInServer.Text(response, 404, "Not found");
            else
                StandInServer.Html(response, user.Name, "<h1>" + HttpUtility.HtmlEncode(user.Name) + "</h1>"
                    + string.Concat(user.Posts.AsEnumerable().Reverse().Select(p => "<p>" + HttpUtility.HtmlEncode(p) + "</p>")));
        }

        /// <summary>
        /// GET shows the form; POST logs in (a new name registers with its password) and returns to
        /// redirect_uri with the token in the fragment, or with error=access_denied on Cancel.
        /// </summary>
        private void Login(Request request, HttpListenerResponse response)
        {
            string redirect = request.Value("redirect_uri") ?? string.Empty;
            Uri redirectUri;
            if (!Uri.TryCreate(redirect, UriKind.Absolute, out redirectUri))
            {
                StandInServer.Text(response, 400, "Invalid redirect_uri");
                return;
            }
            if (request.Value("client_id") != AppId)
            {
                StandInServer.Redirect(response, redirect + "?error=invalid_client&error_description=" + Uri.EscapeDataString("Invalid app ID"));
                return;
            }

            string message = string.Empty;
            if (request.Method == "POST")
            {
                if (request.Form["cancel"] != null)
                {
                    StandInServer.Redirect(response, redirect + "?error=access_denied&error_code=200&error_description=Permissions+error&error_reason=user_denied");
                    return;
                }

                string name = request.Form["email"] ?? string.Empty;
                string password = request.Form["pass"] ?? string.Empty;
                User user;
                // Any name not yet known is registered with the password typed, so every new name
                // logs in. Real Facebook only logs in existing accounts.
                if (name.Length > 0 && password.Length > 0 && !users.TryGetValue(name, out user))
                    users[name] = new User { Id = (100000 + users.Count).ToString(), Name = name, Password = password };
                if (users.TryGetValue(name, out user) && user.Password == password)
                {
                    string token = Guid.NewGuid().ToString("N");
                    tokens[token] = new Token { User = user };
                    // The expires_in value is sent but never enforced here. The token stays valid
                    // until DELETE me/permissions revokes it, whereas a real Facebook token stops
                    // working once it expires.
                    StandInServer.Redirect(response, redirect + "#access_token=" + token + "&expires_in=5183999");
                    return;
                }
                message = "<p>The name or password is wrong.</p>";
            }

            StandInServer.Html(response, "Log in to Facebook", message + "<form method=\"post\" action=\"oauth\">"
                + "<input type=\"hidden\" name=\"client_id\" value=\"" + AppId + "\">"
                + "<input type=\"hidden\" name=\"redirect_uri\" value=\"" + HttpUtility.HtmlAttributeEncode(redirect) + "\">"
                + "<p>Name <input name=\"email\"></p><p>Password <input type=\"password\" name=\"pass\"></p>"
                + "<p><input type=\"submit\" name=\"login\" value=\"Log in\"> <input type=\"submit\" name=\"cancel\" value=\"Cancel\"></p></form>");
        }

        /// <summary>
        /// Graph: GET me, POST me/feed, POST me/photos, DELETE me/permissions.
        /// </summary>
        public void HandleGraph(Request request, HttpListenerResponse response)
        {
            Token token;
            if (!tokens.TryGetValue(request.Value("access_token") ?? string.Empty, out token))
            {
                Error(response, 190, 0, "Invalid OAuth access token.");
                return;
            }
            if (token.Revoked)
            {
                Error(response, 190, 458, "The user has not authorized application " + AppId + ".");
                return;
            }

            User user = token.User;
            switch (request.Method + " " + string.Join("/", request.Segments.Skip(1)))
            {
                case "GET me":
                    StandInServer.Json(response, 200, new { id = user.Id, name = user.Name, link = baseUrl + user.Id });
                    break;
                case "POST me/feed":
                    Post(response, user, request.Form["message"], null);
                    break;
                case "POST me/photos":
                    KeyValuePair<string, byte[]> source;
                    request.Files.TryGetValue("source", out source);
                    Post(response, user, request.Form["message"], source.Value ?? new byte[0]);
                    break;
                case "DELETE me/permissions":
                    foreach (Token revoked in tokens.Values.Where(t => t.User == user))
                        revoked.Revoked = true;
                    StandInServer.Json(response, 200, new { success = true });
                    break;
                default:
                    Error(response, 100, 0, "Unsupported request.");
                    break;
            }
        }

        private void Post(HttpListenerResponse response, User user, string message, byte[] picture)
        {
            if (picture != null && !IsImage(picture))
            {
                Error(response, 324, 0, "Requires upload file");
                return;
            }
            if (picture == null && string.IsNullOrEmpty(message))
            {
                Error(response, 100, 0, "The message is empty.");
                return;
            }
            if (!string.IsNullOrEmpty(message) && user.Posts.LastOrDefault() == message)
            {
                Error(response, 506, 0, "Duplicate status message");
                return;
            }

            // Only the message is kept and the picture bytes are dropped. The user's page
            // therefore shows a photo post as its text alone, or as an empty paragraph, unlike
            // Facebook, which shows the photo.
            user.Posts.Add(message ?? string.Empty);
            StandInServer.Json(response, 200, new { id = user.Id + "_" + user.Posts.Count });
        }

        /// <summary>
        /// PNG, JPEG, GIF or BMP, by their first bytes.
        /// </summary>
        private static bool IsImage(byte[] data)
        {
            Func<byte[], bool> startsWith = magic => data.Length >= magic.Length && magic.Select((b, i) => data[i] == b).All(x => x);
            return startsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47 }) || startsWith(new byte[] { 0xFF, 0xD8, 0xFF })
                || startsWith(new byte[] { 0x47, 0x49, 0x46, 0x38 }) || startsWith(new byte[] { 0x42, 0x4D });
        }

        private static void Error(HttpListenerResponse response, int code, int subcode, string message)
        {
            StandInServer.Json(response, code == 190 ? 401 : 400, new { error = new { message = message, type = "OAuthException", code = code, error_subcode = subcode } });
        }
    }
}
