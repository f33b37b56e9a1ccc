/*
 * Doubles every single quote, double quote and closing bracket in a string, so a'b]c becomes
 * a''b]]c; null and empty input come back unchanged.
 */
using System;

namespace WcfFrimsLibrary
{
    public class Escape
    {
        public static string Done(string strIn)
        {
            if (string.IsNullOrEmpty(strIn))
                return strIn;

            string newString = strIn;

            // The IndexOf tests only skip needless Replace calls; the result is the same as
            // replacing unconditionally.
            if (newString.IndexOf("'") > -1)
            {
                newString = newString.Replace("'", "''");
            }
            if (newString.IndexOf("\"") > -1)
            {
                newString = newString.Replace("\"", "\"\"");
            }
            if (newString.IndexOf("]") > -1)
            {
                newString = newString.Replace("]", "]]");
            }

            return newString;

        }
    }
}
