/*
 * String helpers: URL encoding with uppercase hex escapes and extra characters escaped, testing a
 * string against several prefixes, UTF-8 byte conversion, and reading a SecureString back into a
 * plain string.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Web;

namespace DalmeLio.Core.Misc
{
    public static class StringExtenders
    {
        public static string UpperCaseUrlEncode(this string s)
        {
            char[] temp = HttpUtility.UrlEncode(s).ToCharArray();
            // Uppercases the two hex digits after every percent sign, so %2f becomes %2F. The loop
            // stops two characters early so that i + 2 stays in range.
            for (int i = 0; i < temp.Length - 2; i++)
            {
                if (temp[i] == '%')
                {
                    temp[i + 1] = char.ToUpper(temp[i + 1]);
                    temp[i + 2] = char.ToUpper(temp[i + 2]);
                }
            }

            // Turns the plus sign that HttpUtility.UrlEncode writes for a space into %20, and
            // escapes colons and parentheses, so a b(c) ends up as a%20b%28c%29.
            Dictionary<string, string> valuesToReplace = new()
            {
                {"+", "%20"},
                {":", "%3A"},
                {"(", "%28"},
                {")", "%29"}
            };

            StringBuilder sb = new StringBuilder(new string(temp));
            foreach (string item in valuesToReplace.Keys)
            {
                sb.Replace(item, valuesToReplace[item]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Whether the string starts with any of the given prefixes.
        /// </summary>
        public static bool StartsWithEx(this string s, params string[] prefixes)
        {
            // A null string gives false instead of throwing. The method group binds to
            // StartsWith(string), which compares using the current culture.
            return s != null && prefixes.Any(s.StartsWith);
        }

        public static byte[] ToByteArray(this string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        public static string SecureStringToString(this SecureString value) {
            var valuePtr = IntPtr.Zero;
            try {
                valuePtr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(value);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(valuePtr);
            } finally {
                // Runs even when the conversion throws, so the unmanaged copy of the secret is
                // zeroed and freed on every path.
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
    }
}
