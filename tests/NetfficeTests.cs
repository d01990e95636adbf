/*
 * Tests the Netffice login check, document upload and URL shortening of SNSEngineProxy against the
 * services of the shared StandInFixture.
 */
using System.IO;
using System.Net;
using BelnoRaAppModule;
using Xunit;

namespace BelnoRa.Tests
{
    public class NetfficeTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture services;

        public NetfficeTests(StandInFixture services)
        {
            this.services = services;
        }

        [Fact]
        public void ChecksTheLogin()
        {
            Assert.True(services.Engine.NetfficeAccountCheck("writer", "netpw"));
            Assert.False(services.Engine.NetfficeAccountCheck("writer", "wrong"));
        }

        [Fact]
        public void UploadedDocumentIsServedAtItsUrl()
        {
            string document = StandInFixture.TempFile(false);

            string url = services.Engine.GetNetfficeUploadedDocumentUrl("writer", "netpw", document);

            Assert.StartsWith(services.Framework.NetfficeUrl, url);
            // The returned address must lie under NetfficeUrl and serve back the uploaded file's
            // exact text.
            Assert.Equal(File.ReadAllText(document), StandInFixture.Read(StandInFixture.Browse(url)));
        }

        [Fact]
        public void UploadWithAWrongLoginOrNoFileGivesNoUrl()
        {
            // A wrong password and a missing file both give an empty string rather than an error.
            Assert.Equal(string.Empty, services.Engine.GetNetfficeUploadedDocumentUrl("writer", "wrong", StandInFixture.TempFile(false)));
            Assert.Equal(string.Empty, services.Engine.GetNetfficeUploadedDocumentUrl("writer", "netpw", "/no/such/document.txt"));
        }

        [Fact]
        public void ShortUrlRedirectsToTheLongOne()
        {
            string longUrl = "https://example.com/a/long/path?x=1&y=2";

            string shortUrl = services.Engine.GetShortUrl(longUrl);

            Assert.NotEqual(longUrl, shortUrl);
            // Shortening is expected to be stable: the same long address gives the same short one.
            // The last test relies on this to build its expected text.
            Assert.Equal(shortUrl, services.Engine.GetShortUrl(longUrl));
            // The 301 check needs Browse to return the redirect itself rather than follow it.
            using (HttpWebResponse response = StandInFixture.Browse(shortUrl))
            {
                Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
                Assert.Equal(longUrl, response.Headers["Location"]);
            }
        }

        [Fact]
        public void ReplacesEachUrlOfAMessageKeepingTheText()
        {
            string message = "See http://example.com/one and\nhttps://example.org/two?q=3 today";

            // Each address is expected to end at whitespace, including the newline, and the text
            // between addresses is kept as it was.
            string shortened = services.Engine.GetMessageWithShortUrl(message, 1);

            string first = services.Engine.GetShortUrl("http://example.com/one");
            string second = services.Engine.GetShortUrl("https://example.org/two?q=3");
            Assert.Equal("See " + first + " and\n" + second + " today", shortened);
        }
    }
}
