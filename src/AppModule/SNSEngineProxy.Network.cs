namespace BelnoRaAppModule
{
    using System;
    using System.Collections.Generic;

    public partial class SNSEngineProxy
    {
        public string TwitterOpenWebPageToGetPin(SNSAccountProxy account) { throw new NotImplementedException(); }
        public bool TwitterOAuthor(SNSAccountProxy account) { throw new NotImplementedException(); }
        public int TwitterTweet(string tokenKey, string tokenSecret, string message) { throw new NotImplementedException(); }
        public int TwitterTweetWithImage(string tokenKey, string tokenSecret, string message, string imagePath) { throw new NotImplementedException(); }
        public void TwitterOpenWebPage(string tokenKey, string tokenSecret) { throw new NotImplementedException(); }
        public void OpenWebPage(string url) { throw new NotImplementedException(); }
        public IntPtr GetFacebookLoginResult(string url, out bool isSucceedAccess, out int loginError, out int showDialogResult, out string accessToken) { throw new NotImplementedException(); }
        public void GetFacebookLoginLoadError(IntPtr errorCode, out int loginError) { throw new NotImplementedException(); }
        public string GetFacebookAccountName(string accessToken) { throw new NotImplementedException(); }
        public KeyValuePair<int, string> FacebookFeed(string accessToken, string message) { throw new NotImplementedException(); }
        public KeyValuePair<int, string> FacebookPublish(string accessToken, string message, string imagePath) { throw new NotImplementedException(); }
        public void FacebookConnectToHomepage(IntPtr owner, string accessToken) { throw new NotImplementedException(); }
        public bool NetfficeAccountCheck(string id, string password) { throw new NotImplementedException(); }
        public string GetNetfficeUploadedDocumentUrl(string id, string password, string documentPath) { throw new NotImplementedException(); }
        public string GetShortUrl(string url) { throw new NotImplementedException(); }
        public string GetMessageWithShortUrl(string message, int snsType) { throw new NotImplementedException(); }
    }
}
