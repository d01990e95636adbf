namespace BelnoRa.Core
{
    using System.Text.RegularExpressions;

    public static class StringFormatConverter
    {
        /// <summary>
        /// Turns the printf-style placeholders of layout text into .NET ones, in order: "%s of %d"
        /// becomes "{0} of {1}".
        /// </summary>
        public static string ToCSharpFormat(string format)
        {
            int index = 0;
            return Regex.Replace(format, "%[sd]", match => "{" + (index++) + "}");
        }
    }
}
