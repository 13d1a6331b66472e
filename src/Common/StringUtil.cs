using System;

namespace RD06.Configure
{
    /// <summary>
    /// String helper
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Find the text between the first start and the first end after it
        /// </summary>
        /// <param name="str">text</param>
        /// <param name="start">start mark</param>
        /// <param name="end">end mark</param>
        /// <param name="isTrim">trim the white space around the text</param>
        /// <returns>text found, "" when a mark is missing</returns>
        public static string Find(this string str, string start, string end, bool isTrim = true)
        {
            string value = str.Find2(start, end);
            return isTrim ? value.Trim() : value;
        }
        /// <summary>
        /// Find the text between the first start and the first end after it, as read
        /// </summary>
        /// <param name="str">text</param>
        /// <param name="start">start mark</param>
        /// <param name="end">end mark</param>
        /// <returns>text found, "" when a mark is missing</returns>
        public static string Find2(this string str, string start, string end)
        {
            int iStart = str.IndexOf(start, StringComparison.Ordinal);
            if (iStart < 0)
            {
                return "";
            }
            iStart += start.Length;
            int iEnd = str.IndexOf(end, iStart, StringComparison.Ordinal);
            if (iEnd < 0)
            {
                return "";
            }
            return str.Substring(iStart, iEnd - iStart);
        }
    }
}
