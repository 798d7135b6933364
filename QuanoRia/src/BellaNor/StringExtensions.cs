namespace BellaNor
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text without the suffix when it ends with it, else the text unchanged.
        /// </summary>
        public static string RemoveFromEnd(this string text, string suffix)
        {
            return text.EndsWith(suffix) ? text.Substring(0, text.Length - suffix.Length) : text;
        }
    }
}
