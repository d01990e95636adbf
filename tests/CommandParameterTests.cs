/*
 * Tests how CommandParameter.setData reads a command line of -X:value tokens into typed fields.
 */
using BelnoRa.Define;
using BelnoRa.Util;
using Xunit;

namespace BelnoRa.Tests
{
    public class CommandParameterTests
    {
        [Fact]
        public void ParsesTheHostsCommandBlock()
        {
            CommandParameter param = new CommandParameter();
            // The test expects a value to run up to the next token, so the lone dash inside the
            // message and the colons in the C:\\ paths stay. It also expects -H:4660 to come back
            // as a handle of 4660.
            param.setData("BelnoRa.exe -A:2 -S:1 -M:hello there - world -I:C:\\pic.png -D:C:\\doc.txt -T:1 -H:4660");

            Assert.Equal(ActionType.ActionPost, param.ActionType);
            Assert.Equal(SNSDef.SNSType.Twitter, param.SNSType);
            Assert.Equal("hello there - world", param.Message);
            Assert.Equal("C:\\pic.png", param.Image);
            Assert.Equal("C:\\doc.txt", param.Document);
            Assert.Equal(AppType.AppWordProcessor, param.AppId);
            Assert.Equal(4660, param.Handle.ToInt32());
        }

        [Fact]
        public void NonNumericNetworkAndActionFallBack()
        {
            CommandParameter param = new CommandParameter();
            // Values that are not numbers are expected to give None and ActionNull rather than
            // throw.
            param.setData("-S:twitter -A:x");

            Assert.Equal(SNSDef.SNSType.None, param.SNSType);
            Assert.Equal(ActionType.ActionNull, param.ActionType);
        }

        [Fact]
        public void TextWithoutTokensSetsNothing()
        {
            CommandParameter param = new CommandParameter();
            param.setData("no tokens here");

            Assert.Null(param.Message);
            Assert.Equal(ActionType.ActionNull, param.ActionType);
        }
    }
}
