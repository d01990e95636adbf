/*
 * Tests the Facebook login, posting and error codes of SNSEngineProxy against the services of a
 * StandInFixture that xUnit shares across all tests of the class. A login is driven as a browser
 * would drive it: fetch the login page, post the form, then pass the redirect address to
 * GetFacebookLoginResult. That call gives whether the login succeeded, an error code, a dialog
 * result and a token. The token then feeds FacebookFeed and FacebookPublish, whose Key is the
 * result code the tests check.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BelnoRaAppModule;
using Xunit;

namespace BelnoRa.Tests
{
    public class FacebookTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture services;

        public FacebookTests(StandInFixture services)
        {
            this.services = services;
        }

        /// <summary>
        /// Fills in the login form that the dialog's address shows and returns the address the
        /// browser is sent to.
        /// </summary>
        private string SubmitLogin(string name, string button, string loginUrl = null)
        {
            // The login page address already carries a query, hence the &. The page must hold a
            // password field before the form is posted.
            string page = StandInFixture.Read(StandInFixture.Browse((loginUrl ?? services.Framework.FacebookLoginPageUrl) + "&locale=en_US"));
            Assert.Contains("name=\"pass\"", page);

            // The pressed button is sent as a field whose name and value are both the button's
            // name, so login and cancel differ only in this field.
            HttpWebResponse response = StandInFixture.Browse(services.Framework.FacebookLoginUrl, new Dictionary<string, string>
            {
                { "client_id", services.Framework.FacebookAppId }, { "redirect_uri", services.Framework.FacebookRedirectUrl },
                { "email", name }, { "pass", "pw" }, { button, button },
            });
            // The result is the redirect's Location header, not a followed page.
            using (response)
                return response.Headers["Location"];
        }

        private string LogIn(string name)
        {
            bool succeeded;
            int loginError, showDialogResult;
            string token;
            services.Engine.GetFacebookLoginResult(SubmitLogin(name, "login"), out succeeded, out loginError, out showDialogResult, out token);
            return token;
        }

        [Fact]
        public void LogsInReadsTheNameAndPosts()
        {
            bool succeeded;
            int loginError, showDialogResult;
            string token;
            services.Engine.GetFacebookLoginResult(SubmitLogin("Frank", "login"), out succeeded, out loginError, out showDialogResult, out token);

            Assert.True(succeeded);
            // A successful login is expected to close the dialog with result 1.
            Assert.Equal(1, showDialogResult);
            Assert.NotEmpty(token);
            Assert.Equal("Frank", services.Engine.GetFacebookAccountName(token));
            Assert.Equal(0, services.Engine.FacebookFeed(token, "Hello Facebook").Key);
        }

        [Theory]
        [InlineData("cancel", 0, 0)]
        [InlineData("wrong-app", 0, 1)]
        public void LoginErrorsEndTheDialog(string how, int expectedResult, int expectedError)
        {
            // With another app id in the login page address, the page itself redirects at once and
            // no form is posted. That address is expected to end the dialog with error 1, while a
            // cancel ends it with error 0.
            string loginUrl = how == "wrong-app" ? services.Framework.FacebookLoginPageUrl.Replace(services.Framework.FacebookAppId, "other-app") : null;
            string location = how == "wrong-app"
                ? StandInFixture.Browse(loginUrl).Headers["Location"]
                : SubmitLogin("Grace", "cancel");

            bool succeeded;
            int loginError, showDialogResult;
            string token;
            services.Engine.GetFacebookLoginResult(location, out succeeded, out loginError, out showDialogResult, out token);

            Assert.False(succeeded);
            Assert.Equal(expectedResult, showDialogResult);
            Assert.Equal(expectedError, loginError);
            Assert.Equal(string.Empty, token);
        }

        [Fact]
        public void ConfirmEmailEndsAndOtherPagesStayOpen()
        {
            bool succeeded;
            int loginError, showDialogResult;
            string token;
            // A confirm-email address ends the dialog with error 2, while the login page itself
            // gives -1, which leaves the dialog open.
            services.Engine.GetFacebookLoginResult("https://www.facebook.com/confirmemail.php?next=x", out succeeded, out loginError, out showDialogResult, out token);
            Assert.Equal(0, showDialogResult);
            Assert.Equal(2, loginError);

            services.Engine.GetFacebookLoginResult(services.Framework.FacebookLoginPageUrl + "&locale=en_US", out succeeded, out loginError, out showDialogResult, out token);
            Assert.Equal(-1, showDialogResult);
            Assert.False(succeeded);
        }

        [Fact]
        public void DuplicatePostIsCodeFive()
        {
            string token = LogIn("Heidi");

            Assert.Equal(0, services.Engine.FacebookFeed(token, "twice").Key);
            // The same text posted twice by one account gives 0 and then 5.
            Assert.Equal(5, services.Engine.FacebookFeed(token, "twice").Key);
        }

        /// <summary>
        /// A Graph error code that has no code of its own is the generic failure with Graph's
        /// message, never passed on, where it could read as one of the codes above.
        /// </summary>
        [Fact]
        public void OtherGraphErrorIsGenericFailureWithMessage()
        {
            // An empty message is the Graph error that this test provokes, and the Value carries
            // Graph's own text.
            KeyValuePair<int, string> result = services.Engine.FacebookFeed(LogIn("Kate"), string.Empty);

            Assert.Equal(7, result.Key);
            Assert.Equal("The message is empty.", result.Value);
        }

        [Fact]
        public void PhotoPostsAndNonImageIsInvalidFile()
        {
            string token = LogIn("Ivan");

            // TempFile(true) gives the image that posts with 0. The non-image file and a missing
            // path both give 1.
            Assert.Equal(0, services.Engine.FacebookPublish(token, "a photo", StandInFixture.TempFile(true)).Key);
            Assert.Equal(1, services.Engine.FacebookPublish(token, "not a photo", StandInFixture.TempFile(false)).Key);
            Assert.Equal(1, services.Engine.FacebookPublish(token, "no file", "/no/such/file.png").Key);
        }

        [Fact]
        public void RevokedAppIsCodeTenAndUnknownTokenCodeFour()
        {
            string token = LogIn("Judy");
            // Deleting the token's permissions through the Graph address revokes the app, so the
            // same token is then expected to give 10. A token never issued gives 4 and an empty
            // account name.
            HttpWebRequest revoke = (HttpWebRequest)WebRequest.Create(services.Framework.FacebookGraphUrl + "me/permissions?access_token=" + token);
            revoke.Method = "DELETE";
            revoke.GetResponse().Dispose();

            KeyValuePair<int, string> revoked = services.Engine.FacebookFeed(token, "after revoke");
            Assert.Equal(10, revoked.Key);
            Assert.Equal(4, services.Engine.FacebookFeed("unknown-token", "hi").Key);
            Assert.Equal(string.Empty, services.Engine.GetFacebookAccountName("unknown-token"));
        }

        [Fact]
        public void NoServiceIsCodeEight()
        {
            // The engine is pointed at loopback port 9, where the test expects no service to
            // answer, so a post gives 8.
            SNSEngineProxy offline = new SNSEngineProxy(StandInFixture.Settings("http://127.0.0.1:9/"));

            Assert.Equal(8, offline.FacebookFeed("token", "hi").Key);
        }

        [Theory]
        [InlineData(unchecked((int)0x800C0004), 3)]
        [InlineData(unchecked((int)0x800C0008), 1)]
        public void LoadErrorsMapToNoConnectionOrUnknown(int statusCode, int expected)
        {
            int loginError;
            services.Engine.GetFacebookLoginLoadError((IntPtr)statusCode, out loginError);

            Assert.Equal(expected, loginError);
        }
    }
}
