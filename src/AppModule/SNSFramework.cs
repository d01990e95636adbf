/*
 * Collects each address, credential and file path the SNS engine uses. The constructor reads each
 * one once from appSettings and falls back to a default when the key is absent or empty.
 * FacebookLoginPageUrl builds the login dialog address from three of these values each time it is
 * read, so it reflects later changes to them.
 */
namespace BelnoRaAppModule
{
    using System;
    using System.Configuration;
    using System.IO;

    /// <summary>
    /// The SNS engine's settings, read from the program's config file (appSettings) and defaulting
    /// to the public services.
    /// </summary>
    public class SNSFramework : Talretec.Controls.Framework
    {
        public SNSFramework()
        {
            // By default the account file lives under the user's roaming application data folder.
            AccountFilePath = GetSetting("AccountFilePath", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelnoRa", "SNSAccount.xml"));
            TwitterApiUrl = GetSetting("TwitterApiUrl", "https://api.twitter.com/");
            TwitterHomepageUrl = GetSetting("TwitterHomepageUrl", "https://twitter.com/");
            // The consumer key and secret feed the OAuth signature built in TwitterAuthorization.
            TwitterConsumerKey = GetSetting("TwitterConsumerKey", string.Empty);
            TwitterConsumerSecret = GetSetting("TwitterConsumerSecret", string.Empty);
            FacebookLoginUrl = GetSetting("FacebookLoginUrl", "https://www.facebook.com/dialog/oauth");
            // GetFacebookLoginResult treats an address as the return page only when it starts with
            // this value.
            FacebookRedirectUrl = GetSetting("FacebookRedirectUrl", "https://www.facebook.com/connect/login_success.html");
            FacebookGraphUrl = GetSetting("FacebookGraphUrl", "https://graph.facebook.com/");
            FacebookAppId = GetSetting("FacebookAppId", string.Empty);
            NetfficeUrl = GetSetting("NetfficeUrl", "https://www.netffice.com/");
            // The escaped long address is appended directly to this value, so the value ends with
            // the parameter name and '='.
            ShortUrlServiceUrl = GetSetting("ShortUrlServiceUrl", "https://is.gd/create.php?format=simple&url=");
        }

        public string AccountFilePath { get; set; }
        public string TwitterApiUrl { get; set; }
        public string TwitterHomepageUrl { get; set; }
        public string TwitterConsumerKey { get; set; }
        public string TwitterConsumerSecret { get; set; }
        public string FacebookLoginUrl { get; set; }
        public string FacebookRedirectUrl { get; set; }
        public string FacebookGraphUrl { get; set; }
        public string FacebookAppId { get; set; }
        public string NetfficeUrl { get; set; }
        /// <summary>
        /// The shortener's address, to which the escaped long URL is appended.
        /// </summary>
        public string ShortUrlServiceUrl { get; set; }

        /// <summary>
        /// The login dialog with the application id and the page it returns to with the token.
        /// </summary>
        public string FacebookLoginPageUrl
        {
            get
            {
                // response_type=token makes the token come back in the return page's fragment,
                // which GetFacebookLoginResult reads; the app id and return address are escaped,
                // but the base address is not.
                return string.Format("{0}?client_id={1}&redirect_uri={2}&response_type=token&display=popup&scope=publish_actions",
                    FacebookLoginUrl, Uri.EscapeDataString(FacebookAppId), Uri.EscapeDataString(FacebookRedirectUrl));
            }
        }

        private static string GetSetting(string key, string defaultValue)
        {
            // A key set to an empty value falls back to the default, just like a missing key.
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
