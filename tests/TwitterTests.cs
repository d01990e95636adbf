/*
 * Drives the Twitter flow of SNSEngineProxy against the shared StandInFixture server. A PIN is
 * obtained the way a person would get it: the test requests the authorize page and posts its login
 * form. The engine then exchanges the PIN for tokens and tweets with them. Further tests cover a
 * wrong PIN, a duplicate status, an unknown token, a tweet with a picture or with a missing file,
 * and a base URL where no service answers. Each test uses its own screen name because one server
 * and one engine serve every test in the class.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BelnoRa.Define;
using BelnoRaAppModule;
using Xunit;

namespace BelnoRa.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one StandInFixture for the whole class and dispose it after
    /// the last test.
    /// </summary>
    public class TwitterTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture services;

        public TwitterTests(StandInFixture services)
        {
            this.services = services;
        }

        /// <summary>
        /// Gets the PIN page, authorizes there as screenName and reads the PIN, as a person would.
        /// </summary>
        private SNSAccountProxy AccountWithPin(string screenName)
        {
            SNSAccountProxy account = new SNSAccountProxy();
            string pinUrl = services.Engine.TwitterOpenWebPageToGetPin(account);
            Assert.StartsWith(services.BaseUrl + "twitter/oauth/authorize?oauth_token=", pinUrl);

            string form = StandInFixture.Read(StandInFixture.Browse(pinUrl));
            // The token is scraped from the form's hidden input; if the pattern misses, Value is
            // empty and the post carries an empty token.
            string token = Regex.Match(form, "name=\"oauth_token\" value=\"([^\"]+)\"").Groups[1].Value;
            string page = StandInFixture.Read(StandInFixture.Browse(services.BaseUrl + "twitter/oauth/authorize",
                new Dictionary<string, string> { { "oauth_token", token }, { "screen_name", screenName }, { "password", "secret" } }));
            // The PIN is the digits inside the kbd element of the page returned after the post; no
            // match leaves PinNumber empty.
            account.PinNumber = Regex.Match(page, @"<kbd>(\d+)</kbd>").Groups[1].Value;
            return account;
        }

        private SNSAccountProxy RegisteredAccount(string screenName)
        {
            SNSAccountProxy account = AccountWithPin(screenName);
            // The assertion makes sure callers start from an account whose TokenKey and
            // TokenSecret were set by a successful authorization.
            Assert.True(services.Engine.TwitterOAuthor(account));
            return account;
        }

        [Fact]
        public void RegistersWithThePinAndTweets()
        {
            SNSAccountProxy account = AccountWithPin("alice");
            Assert.Equal(7, account.PinNumber.Length);

            Assert.True(services.Engine.TwitterOAuthor(account));
            Assert.Equal("alice", account.AccountName);

            // The text holds an ampersand and a percent sign; the homepage check expects the
            // ampersand HTML-escaped and the percent sign unchanged.
            Assert.Equal((int)SNSDef.TwitterResult.TWITTER_OK, services.Engine.TwitterTweet(account.TokenKey, account.TokenSecret, "Hello & welcome, 100% sure!"));
            Assert.Contains("Hello &amp; welcome, 100% sure!", StandInFixture.Read(StandInFixture.Browse(services.Framework.TwitterHomepageUrl + "alice")));
        }

        [Fact]
        public void WrongPinIsRefused()
        {
            SNSAccountProxy account = AccountWithPin("bob");
            // Choosing whichever of two fixed PINs differs from the issued one guarantees a wrong
            // PIN.
            account.PinNumber = account.PinNumber == "1234567" ? "7654321" : "1234567";

            Assert.False(services.Engine.TwitterOAuthor(account));
            // After a refused PIN the account name is expected to stay empty.
            Assert.Equal(string.Empty, account.AccountName);
        }

        [Fact]
        public void DuplicateStatusIsReported()
        {
            SNSAccountProxy account = RegisteredAccount("carol");

            Assert.Equal((int)SNSDef.TwitterResult.TWITTER_OK, services.Engine.TwitterTweet(account.TokenKey, account.TokenSecret, "same"));
            // The same text sent again for the same account is expected to be reported as a
            // duplicate.
            Assert.Equal((int)SNSDef.TwitterResult.TWITTER_DUPLICATE_STATUS, services.Engine.TwitterTweet(account.TokenKey, account.TokenSecret, "same"));
        }

        [Fact]
        public void UnknownTokenFailsAuthentication()
        {
            // These tokens were never issued by the server.
            Assert.Equal((int)SNSDef.TwitterResult.TWITTER_AUTHENTICATION_FAIL, services.Engine.TwitterTweet("unknown", "unknown", "hi"));
        }

        [Fact]
        public void TweetsWithAPicture()
        {
            SNSAccountProxy account = RegisteredAccount("erin");

            Assert.Equal((int)SNSDef.TwitterResult.TWITTER_OK,
                services.Engine.TwitterTweetWithImage(account.TokenKey, account.TokenSecret, "with picture", StandInFixture.TempFile(true)));
            // A path with no file behind it yields TWITTER_FAIL rather than an exception.
            Assert.Equal((int)SNSDef.TwitterResult.TWITTER_FAIL,
                services.Engine.TwitterTweetWithImage(account.TokenKey, account.TokenSecret, "missing picture", "/no/such/picture.png"));
        }

        [Fact]
        public void NoServiceGivesNoPinPageAndAFailure()
        {
            // A fresh engine points at a local port where nothing is expected to answer; the
            // failure surfaces as an empty PIN URL and TWITTER_FAIL, not as an exception.
            SNSEngineProxy offline = new SNSEngineProxy(StandInFixture.Settings("http://127.0.0.1:9/"));

            Assert.Equal(string.Empty, offline.TwitterOpenWebPageToGetPin(new SNSAccountProxy()));
            Assert.Equal((int)SNSDef.TwitterResult.TWITTER_FAIL, offline.TwitterTweet("key", "secret", "hi"));
        }
    }
}
