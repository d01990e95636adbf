/*
 * Checks two text helpers: when SNSUtil adds a line break, and how StringFormatConverter rewrites
 * printf placeholders.
 */
using BelnoRa.Core;
using BelnoRa.Util;
using Xunit;

namespace BelnoRa.Tests
{
    public class TextRuleTests
    {
        [Theory]
        [InlineData("", false)]
        [InlineData("text", true)]
        [InlineData("text\r\n", false)]
        public void LineBreakGoesOnlyAfterTextThatLacksOne(string text, bool expected)
        {
            Assert.Equal(expected, SNSUtil.NeedToInsertEndLine(text));
        }

        [Fact]
        public void PrintfPlaceholdersBecomeNumberedOnes()
        {
            // %s and %d are numbered in order, while a lone trailing % stays as it is.
            Assert.Equal("{0} has {1} items, 100%", StringFormatConverter.ToCSharpFormat("%s has %d items, 100%"));
        }
    }
}
