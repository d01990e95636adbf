/*
 * Signs Twitter requests with OAuth 1.0a and runs the PIN sign-in and the posting calls. Sign-in
 * needs two calls, in order, on the same account object. First, TwitterOpenWebPageToGetPin stores
 * a request token in TokenKey and TokenSecret, and the user copies the PIN from the returned page
 * into PinNumber. Then TwitterOAuthor trades the token and PIN for the access token, overwriting
 * those two fields. Posting and profile calls take the access token pair directly. Each request
 * builds its Authorization header with TwitterAuthorization and goes through Send, and
 * GetTwitterResult turns the answer into a TwitterResult value returned as an int.
 */
namespace BelnoRaAppModule
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using BelnoRa.Define;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Twitter through OAuth 1.0a (HMAC-SHA1) with the PIN (out-of-band) flow.
    /// </summary>
    public partial class SNSEngineProxy
    {
        /// <summary>
        /// Error code looked for in the answer's errors array; a match gives
        /// TWITTER_DUPLICATE_STATUS.
        /// </summary>
        private const int TwitterErrorDuplicateStatus = 187;

        /// <summary>
        /// Gets a request token, kept on the account, and returns the address of the page that
        /// shows the PIN; "" when no token is given.
        /// </summary>
        public string TwitterOpenWebPageToGetPin(SNSAccountProxy account)
        {
            string url = framework.TwitterApiUrl + "oauth/request_token";
            // oob selects the out-of-band flow, in which the PIN is shown to the user instead of
            // being sent to a callback address.
            Dictionary<string, string> oauth = new Dictionary<string, string> { { "oauth_callback", "oob" } };
            // No token exists yet, so the header is signed with an empty token and token secret;
            // the body is empty but present, so a content type is still sent.
            WebResult result = Send("POST", url, "application/x-www-form-urlencoded", new byte[0],
                TwitterAuthorization("POST", url, oauth, new Dictionary<string, string>(), string.Empty, string.Empty));

            // This answer is form-encoded rather than JSON; a failed request leaves Body empty and
            // so yields no token.
            NameValueCollection token = HttpUtility.ParseQueryString(result.Body);
            if (result.Status != 200 || string.IsNullOrEmpty(token["oauth_token"]))
                return string.Empty;

            // The token is kept on the account because TwitterOAuthor signs with this pair, so the
            // account must not be cleared between the two calls.
            account.TokenKey = token["oauth_token"];
            account.TokenSecret = token["oauth_token_secret"] ?? string.Empty;
            // The token is escaped into the authorize address that the caller opens for the user.
            return framework.TwitterApiUrl + "oauth/authorize?oauth_token=" + Uri.EscapeDataString(account.TokenKey);
        }

        /// <summary>
        /// Trades the request token and the PIN for the access token, and names the account after
        /// the user's screen name.
        /// </summary>
        public bool TwitterOAuthor(SNSAccountProxy account)
        {
            string url = framework.TwitterApiUrl + "oauth/access_token";
            // The PIN goes as oauth_verifier inside the signed header, not in the body.
            Dictionary<string, string> oauth = new Dictionary<string, string> { { "oauth_verifier", account.PinNumber } };
            WebResult result = Send("POST", url, "application/x-www-form-urlencoded", new byte[0],
                TwitterAuthorization("POST", url, oauth, new Dictionary<string, string>(), account.TokenKey, account.TokenSecret));

            NameValueCollection token = HttpUtility.ParseQueryString(result.Body);
            // On failure the account keeps its request token unchanged.
            if (result.Status != 200 || string.IsNullOrEmpty(token["oauth_token"]))
                return false;

            // On success the request token is replaced by the access token, which the tweet calls
            // take.
            account.TokenKey = token["oauth_token"];
            account.TokenSecret = token["oauth_token_secret"] ?? string.Empty;
            account.AccountName = token["screen_name"] ?? string.Empty;
            return true;
        }

        public int TwitterTweet(string tokenKey, string tokenSecret, string message)
        {
            string url = framework.TwitterApiUrl + "1.1/statuses/update.json";
            Dictionary<string, string> form = new Dictionary<string, string> { { "status", message } };
            // The status field is sent in the body and also passed as form so that it is covered
            // by the signature, as OAuth requires for form-encoded bodies.
            WebResult result = Send("POST", url, "application/x-www-form-urlencoded", FormBody(form),
                TwitterAuthorization("POST", url, new Dictionary<string, string>(), form, tokenKey, tokenSecret));
            return (int)GetTwitterResult(result);
        }

        /// <summary>
        /// A multipart post: only the OAuth parameters are signed.
        /// </summary>
        public int TwitterTweetWithImage(string tokenKey, string tokenSecret, string message, string imagePath)
        {
            string url = framework.TwitterApiUrl + "1.1/statuses/update_with_media.json";
            string contentType;
            byte[] body = MultipartBody(new Dictionary<string, string> { { "status", message } }, "media[]", imagePath, out contentType);
            if (body == null)
                return (int)SNSDef.TwitterResult.TWITTER_FAIL;

            // Multipart fields are left out of the signature, so both parameter sets here are
            // empty.
            WebResult result = Send("POST", url, contentType, body,
                TwitterAuthorization("POST", url, new Dictionary<string, string>(), new Dictionary<string, string>(), tokenKey, tokenSecret));
            return (int)GetTwitterResult(result);
        }

        /// <summary>
        /// Opens the user's page, found by the screen name of the token's user; the home page when
        /// it cannot be read.
        /// </summary>
        public void TwitterOpenWebPage(string tokenKey, string tokenSecret)
        {
            string url = framework.TwitterApiUrl + "1.1/account/verify_credentials.json";
            // The named argument skips content type and body, so the GET is sent with no body.
            WebResult result = Send("GET", url, authorization:
                TwitterAuthorization("GET", url, new Dictionary<string, string>(), new Dictionary<string, string>(), tokenKey, tokenSecret));

            string screenName = string.Empty;
            // When the lookup fails the screen name stays empty, and the bare home page opens.
            if (result.Status == 200)
                screenName = (string)ParseJson(result.Body)["screen_name"] ?? string.Empty;

            OpenWebPage(framework.TwitterHomepageUrl + screenName);
        }

        private static SNSDef.TwitterResult GetTwitterResult(WebResult result)
        {
            // 200 and 401 are decided by status alone, before the body is read.
            if (result.Status == 200)
                return SNSDef.TwitterResult.TWITTER_OK;
            if (result.Status == 401)
                return SNSDef.TwitterResult.TWITTER_AUTHENTICATION_FAIL;

            // Any other answer, including status 0, is searched for the duplicate code; a body
            // that is not JSON parses as an empty object and ends as TWITTER_FAIL.
            JArray errors = ParseJson(result.Body)["errors"] as JArray;
            if (errors != null && errors.Any(error => (int?)error["code"] == TwitterErrorDuplicateStatus))
                return SNSDef.TwitterResult.TWITTER_DUPLICATE_STATUS;

            return SNSDef.TwitterResult.TWITTER_FAIL;
        }

        /// <summary>
        /// The OAuth header: the signature covers the OAuth parameters, the query and the form
        /// fields, sorted and percent-encoded, keyed by the consumer secret and the token secret.
        /// </summary>
        private string TwitterAuthorization(string method, string url, Dictionary<string, string> oauth, Dictionary<string, string> form, string token, string tokenSecret)
        {
            // Fills the standard OAuth fields into the caller's dictionary. The same dictionary
            // later receives the signature and becomes the header, so each request passes a fresh
            // one.
            oauth["oauth_consumer_key"] = framework.TwitterConsumerKey;
            // A random nonce and the current Unix time in seconds give each signature a unique
            // base.
            oauth["oauth_nonce"] = Guid.NewGuid().ToString("N");
            oauth["oauth_signature_method"] = "HMAC-SHA1";
            oauth["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            oauth["oauth_version"] = "1.0";
            // With no token yet, oauth_token is left out entirely rather than sent empty.
            if (!string.IsNullOrEmpty(token))
                oauth["oauth_token"] = token;

            Uri uri = new Uri(url);
            // OAuth fields, form fields and the address's query parameters are signed together; a
            // key that appears twice keeps both copies.
            List<KeyValuePair<string, string>> parameters = oauth.Concat(form).ToList();
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            foreach (string key in query.AllKeys)
                parameters.Add(new KeyValuePair<string, string>(key, query[key]));

            // Each key and value is percent-encoded first, then sorted ordinally by encoded key
            // and then by value; for example, a status of "a b" becomes status=a%20b, and
            // oauth_nonce sorts before oauth_timestamp.
            string parameterString = string.Join("&", parameters
                .Select(p => new KeyValuePair<string, string>(Uri.EscapeDataString(p.Key), Uri.EscapeDataString(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            // The base address drops the query, since its values are already in the parameter
            // string.
            string baseUrl = uri.GetLeftPart(UriPartial.Path);
            // The parameter string is escaped again as a whole, so its '=' and '&' become %3D and
            // %26.
            string signatureBase = method + "&" + Uri.EscapeDataString(baseUrl) + "&" + Uri.EscapeDataString(parameterString);
            // The key is the escaped consumer secret and token secret joined by '&'; with no token
            // secret it still ends in '&'.
            string signingKey = Uri.EscapeDataString(framework.TwitterConsumerSecret) + "&" + Uri.EscapeDataString(tokenSecret ?? string.Empty);
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(signingKey)))
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));

            // The header lists only the oauth dictionary, which now includes the signature; form
            // fields are signed but not repeated here.
            return "OAuth " + string.Join(", ", oauth.Select(p => Uri.EscapeDataString(p.Key) + "=\"" + Uri.EscapeDataString(p.Value) + "\""));
        }
    }
}
