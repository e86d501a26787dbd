namespace uServe.Utils
{
    public static class StringHelper
    {
        /// <summary>Puts a text on one line: each line break becomes a space.</summary>
        public static string RemoveEOL(string text)
        {
            return text?.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
