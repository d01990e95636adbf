/*
 * Turns the embedded browser's navigation during the Facebook login dialog into login outcomes,
 * and posts messages and pictures through the Graph API. GetFacebookLoginResult is called with
 * each page address. It reports a token only when the address starts with the configured return
 * address and has access_token in its fragment. GetFacebookLoginLoadError handles pages that fail
 * to load. FacebookFeed and FacebookPublish send through Send, and GetFacebookResult reduces the
 * HTTP status and any Graph error object to one of the FacebookResult codes, paired with Graph's
 * message. GetFacebookMe is the shared lookup behind both the account name and the homepage link.
 */
namespace BelnoRaAppModule
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Facebook: the login dialog's result, read from the embedded browser's address, and the
    /// Graph API. Graph answers become the codes that Facebook.Upload switches on.
    /// </summary>
    public partial class SNSEngineProxy
    {
        /// <summary>
        /// Public result codes that GetFacebookResult pairs with Graph's message; callers compare
        /// against these numbers, so renumbering changes what they see.
        /// </summary>
        public const int FacebookResultOk = 0;
        public const int FacebookResultInvalidFile = 1;
        public const int FacebookResultPasswordChanged = 3;
        public const int FacebookResultSessionInvalid = 4;
        public const int FacebookResultDuplicate = 5;
        public const int FacebookResultRequestLimit = 6;
        public const int FacebookResultFailure = 7;
        public const int FacebookResultNoConnection = 8;
        public const int FacebookResultHttpError = 9;
        public const int FacebookResultAppRemoved = 10;

        /// <summary>
        /// Values for showDialogResult: StayOpen keeps the dialog showing for the next navigation,
        /// while Cancel and Ok close it.
        /// </summary>
        private const int LoginResultStayOpen = -1;
        private const int LoginResultCancel = 0;
        private const int LoginResultOk = 1;
        /// <summary>
        /// Values for loginError; LoginErrorCancel shares 0 with the default, so a successful login
        /// also reports 0 here.
        /// </summary>
        private const int LoginErrorCancel = 0;
        private const int LoginErrorUnknown = 1;
        private const int LoginErrorConfirmEmail = 2;
        private const int LoginErrorNoConnection = 3;

        /// <summary>
        /// Reads a page address of the login dialog: the token in the fragment of the return page
        /// is a success; an error there is a cancel (access_denied) or another error; the e-mail
        /// confirmation checkpoint ends the login; any other page leaves the dialog open.
        /// </summary>
        public IntPtr GetFacebookLoginResult(string url, out bool isSucceedAccess, out int loginError, out int showDialogResult, out string accessToken)
        {
            // Every out value starts as "keep going, nothing found", so each early return below
            // leaves the dialog open unless a branch changes it.
            isSucceedAccess = false;
            loginError = LoginErrorCancel;
            showDialogResult = LoginResultStayOpen;
            accessToken = string.Empty;

            Uri uri;
            // An address that is not absolute, such as an empty string, returns at once with those
            // defaults.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return IntPtr.Zero;

            // This check runs before the return-page test because the checkpoint is not the return
            // page: a path containing confirmemail, in any letter case, ends the dialog with the
            // confirm-e-mail error.
            if (uri.AbsolutePath.IndexOf("confirmemail", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                loginError = LoginErrorConfirmEmail;
                showDialogResult = LoginResultCancel;
                return IntPtr.Zero;
            }

            // Only the configured return page can carry a result; any other page, the login form
            // for example, leaves all outputs at their defaults.
            if (!url.StartsWith(framework.FacebookRedirectUrl, StringComparison.OrdinalIgnoreCase))
                return IntPtr.Zero;

            // In the token flow the token comes after '#', so the fragment is parsed without its
            // leading '#'; errors arrive in the query instead.
            NameValueCollection fragment = HttpUtility.ParseQueryString(uri.Fragment.TrimStart('#'));
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            if (!string.IsNullOrEmpty(fragment["access_token"]))
            {
                accessToken = fragment["access_token"];
                isSucceedAccess = true;
                showDialogResult = LoginResultOk;
            }
            else if (query["error"] != null)
            {
                // Example: error=access_denied, the user declining, gives a cancel; any other
                // error string gives LoginErrorUnknown. A return page with neither a token nor an
                // error keeps the dialog open.
                loginError = query["error"] == "access_denied" ? LoginErrorCancel : LoginErrorUnknown;
                showDialogResult = LoginResultCancel;
            }
            // The pointer result is always IntPtr.Zero; only the out values carry information.
            return IntPtr.Zero;
        }

        /// <summary>
        /// The browser's load error (a URL moniker status code): no connection or a time-out, or
        /// another error.
        /// </summary>
        public void GetFacebookLoginLoadError(IntPtr errorCode, out int loginError)
        {
            // The status code arrives as a pointer. The unchecked cast to uint keeps its low 32
            // bits, so the 0x800C cases match even when the value was sign-extended to a negative
            // long.
            switch (unchecked((uint)errorCode.ToInt64()))
            {
                case 0x800C0002:    // INET_E_INVALID_URL
                case 0x800C0004:    // INET_E_CANNOT_CONNECT
                case 0x800C0005:    // INET_E_RESOURCE_NOT_FOUND
                case 0x800C0007:    // INET_E_DATA_NOT_AVAILABLE
                case 0x800C000B:    // INET_E_CONNECTION_TIMEOUT
                    loginError = LoginErrorNoConnection;
                    break;
                default:
                    loginError = LoginErrorUnknown;
                    break;
            }
        }

        /// <summary>
        /// The name of the token's user; "" when it cannot be read.
        /// </summary>
        public string GetFacebookAccountName(string accessToken)
        {
            // A failed request and an answer without a name both give the empty string.
            JObject me = GetFacebookMe(accessToken);
            return me == null ? string.Empty : (string)me["name"] ?? string.Empty;
        }

        public KeyValuePair<int, string> FacebookFeed(string accessToken, string message)
        {
            // Message and token go as URL-encoded form fields to me/feed; the answer is read by
            // GetFacebookResult.
            Dictionary<string, string> form = new Dictionary<string, string> { { "message", message }, { "access_token", accessToken } };
            return GetFacebookResult(Send("POST", framework.FacebookGraphUrl + "me/feed", "application/x-www-form-urlencoded", FormBody(form)));
        }

        /// <summary>
        /// Posts the picture with the message; a file that cannot be read is an invalid file.
        /// </summary>
        public KeyValuePair<int, string> FacebookPublish(string accessToken, string message, string imagePath)
        {
            string contentType;
            Dictionary<string, string> fields = new Dictionary<string, string> { { "message", message }, { "access_token", accessToken } };
            // The image is the single file part, named source; contentType carries the generated
            // boundary and must be sent with this body.
            byte[] body = MultipartBody(fields, "source", imagePath, out contentType);
            // Null means the image could not be read, so nothing is sent.
            if (body == null)
                return new KeyValuePair<int, string>(FacebookResultInvalidFile, string.Empty);

            return GetFacebookResult(Send("POST", framework.FacebookGraphUrl + "me/photos", contentType, body));
        }

        /// <summary>
        /// Opens the token's user's page in the browser.
        /// </summary>
        public void FacebookConnectToHomepage(IntPtr owner, string accessToken)
        {
            JObject me = GetFacebookMe(accessToken);
            // Nothing opens when the lookup fails or the answer has no link.
            if (me != null && me["link"] != null)
                OpenWebPage((string)me["link"]);
        }

        private JObject GetFacebookMe(string accessToken)
        {
            // The token is escaped into the query, and only the id, name and link fields are
            // requested.
            WebResult result = Send("GET", framework.FacebookGraphUrl + "me?fields=id,name,link&access_token=" + Uri.EscapeDataString(accessToken));
            // Any status other than 200, including 0 for no connection, gives null, which callers
            // treat as unreadable.
            return result.Status == 200 ? ParseJson(result.Body) : null;
        }

        private static KeyValuePair<int, string> GetFacebookResult(WebResult result)
        {
            // Status 0 comes from Send when no HTTP answer arrived at all.
            if (result.Status == 0)
                return new KeyValuePair<int, string>(FacebookResultNoConnection, string.Empty);

            // ParseJson gives an empty object for text that is not JSON, so such a body reaches
            // the status-only branch below.
            JObject error = ParseJson(result.Body)["error"] as JObject;
            if (error == null)
            {
                // With no error object, only 200 counts as success; for example, a 502 with an
                // HTML page becomes HttpError.
                int code = result.Status == 200 ? FacebookResultOk : FacebookResultHttpError;
                return new KeyValuePair<int, string>(code, string.Empty);
            }

            string message = (string)error["message"] ?? string.Empty;
            // A missing code reads as 0.
            int graphCode = (int?)error["code"] ?? 0;
            switch (graphCode)
            {
                // Code 190 is split by its subcode: 458 maps to AppRemoved, 460 to
                // PasswordChanged, and any other subcode to SessionInvalid.
                case 190:
                    int subcode = (int?)error["error_subcode"] ?? 0;
                    if (subcode == 458)
                        return new KeyValuePair<int, string>(FacebookResultAppRemoved, message);
                    if (subcode == 460)
                        return new KeyValuePair<int, string>(FacebookResultPasswordChanged, message);
                    return new KeyValuePair<int, string>(FacebookResultSessionInvalid, message);
                case 506:
                    return new KeyValuePair<int, string>(FacebookResultDuplicate, message);
                // Codes 4, 17 and 341 all map to RequestLimit.
                case 4:
                case 17:
                case 341:
                    return new KeyValuePair<int, string>(FacebookResultRequestLimit, message);
                case 324:
                    return new KeyValuePair<int, string>(FacebookResultInvalidFile, message);
                default:
                    // An error object without a code is treated as a bare HTTP error, and any
                    // other code as a generic failure; for example, code 100 gives Failure with
                    // Graph's message.
                    return new KeyValuePair<int, string>(graphCode == 0 ? FacebookResultHttpError : FacebookResultFailure, message);
            }
        }
    }
}
