namespace BelnoRaAppModule
{
    /// <summary>
    /// One registered account. Its strings are never null. TokenKey and TokenSecret hold the
    /// Twitter request token between getting the PIN page and the authorization, then the access
    /// token.
    /// </summary>
    public class SNSAccountProxy
    {
        public SNSAccountProxy()
        {
            AccountPassword = string.Empty;
            NetfficeId = string.Empty;
            NetfficePw = string.Empty;
            Clear();
        }

        public int SNSType { get; set; }
        public string AccountName { get; set; }
        public string AccountPassword { get; set; }
        public bool AutoLogin { get; set; }
        public bool IsDefault { get; set; }
        public string PinNumber { get; set; }
        public string TokenKey { get; set; }
        public string TokenSecret { get; set; }
        public string AccessToken { get; set; }
        public string NetfficeId { get; set; }
        public string NetfficePw { get; set; }

        /// <summary>
        /// Drops what was gathered from a service: the name it gave, the PIN and the tokens.
        /// </summary>
        public void Clear()
        {
            AccountName = string.Empty;
            PinNumber = string.Empty;
            TokenKey = string.Empty;
            TokenSecret = string.Empty;
            AccessToken = string.Empty;
        }
    }
}
