namespace BelnoRa.Define
{
    using BelnoRaAppModule;

    public static class SNSDef
    {
        public enum SNSType
        {
            None = 0,
            Twitter = 1,
            Facebook = 2,
        }

        /// <summary>
        /// What a tweet call returns.
        /// </summary>
        public enum TwitterResult
        {
            TWITTER_OK = 0,
            TWITTER_FAIL = 1,
            TWITTER_AUTHENTICATION_FAIL = 2,
            TWITTER_DUPLICATE_STATUS = 3,
        }
    }

    /// <summary>
    /// The -A: value of the host's command.
    /// </summary>
    public enum ActionType
    {
        ActionNull = 0,
        ActionManage = 1,
        ActionPost = 2,
    }

    /// <summary>
    /// The host application of the suite, the -T: value of its command.
    /// </summary>
    public enum AppType
    {
        AppNone = 0,
        AppWordProcessor = 1,
        AppSpreadsheet = 2,
        AppPresentation = 3,
    }

    public static class TwitterDef
    {
        public static string HomepageUrl
        {
            get { return new SNSFramework().TwitterHomepageUrl; }
        }
    }

    public static class FacebookDef
    {
        /// <summary>
        /// The login dialog's address with its query; callers append more parameters with '&amp;'.
        /// </summary>
        public static string LoginUrl
        {
            get { return new SNSFramework().FacebookLoginPageUrl; }
        }
    }
}
