using System;

namespace MELSALIO.OIP.Common.Core.Text
{
    public static class StringExtensions
    {
        public static string RemoveODataParameter(this string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Removes every "(...)" group; for example, "Orders(1)/Items(2)" becomes
                // "Orders/Items". The loop stops when '(' is missing or is the first character, or
                // no ')' follows it.
                for (int iBegin = str.IndexOf('('), iEnd = str.IndexOf(')', iBegin + 1); (iBegin > 0) && (iEnd > 0); iBegin = str.IndexOf('('), iEnd = str.IndexOf(')', iBegin + 1))
                {
                    str = str.Remove(iBegin, iEnd - iBegin + 1);
                }
            }

            return str;
        }

        public static bool IsEqualUriPath(this string str, string other)
        {
            if (str == other)
                return true;

            // Only one trailing slash is ignored, so "a/b/" equals "a/b". The comparison stays
            // case-sensitive.
            if (!string.IsNullOrEmpty(other) && other.EndsWith("/"))
            {
                other = other.Remove(other.Length - 1);
            }
            if (!string.IsNullOrEmpty(str) && str.EndsWith("/"))
            {
                str = str.Remove(str.Length - 1);
            }

            // Comparison
            return str == other;
        }
    }
}
