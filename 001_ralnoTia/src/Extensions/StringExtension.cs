/*
 * String helpers that trim text to a maximum length and strip surrogate pairs.
 */
using System.Text.RegularExpressions;

namespace ralnoTia.Extensions
{
    public static class StringExtension
    {
        public static string CutString(this string str, int length) 
        {
            // Null or empty input gives "", and "abcdef" cut to 3 gives "abc".
            if (string.IsNullOrEmpty(str) == false)
            {
                if (str.Length > length)
                {
                    return str.Substring(0, length);
                }
                else
                {
                    return str;
                }
            }
            else
                return "";
        }
        public static string ClearUnicode(this string input)
        {
            // Removes high-low surrogate pairs, which are the characters outside the Basic
            // Multilingual Plane; unpaired surrogates remain.
            string pattern = @"[\uD800-\uDBFF][\uDC00-\uDFFF]";
            var result = Regex.Replace(input, pattern, "");
            return result;
        }
    }
}
