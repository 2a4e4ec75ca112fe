/*
 * String helpers for hashing, shortening, capitalizing and checking email syntax.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Elvilia.Extensions
{
    public static class StringExtensions
    {
        public static string ToHexDigest(this string src)
        {
            var md5 = MD5.Create();
            var encoder = new UTF8Encoding();

            var sb = new StringBuilder();
            // Each MD5 byte becomes two uppercase hex digits, giving a 32-character string.
            foreach (byte b in md5.ComputeHash(encoder.GetBytes(src)))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        public static string Truncate(this string src, int maxLength)
        {
            if (src.Length <= maxLength) return src;
            // The three dots count toward maxLength, so "abcdefgh" with 6 gives "abc...". A
            // maxLength under 3 makes the Substring length negative and throws.
            return src.Substring(0, maxLength - 3) + "...";
        }

        public static string ToUpperFirst(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                // Null input also returns an empty string rather than null.
                return string.Empty;
            }
            char[] chars = s.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }

        public static bool IsValidEmailAddress(this string s)
        {
            var regex = new Regex(@"^(?!\.)(?:""(?:[^""\r\\]|\\[""\r\\])*""|(?:[-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)+)(?<!\.)@[a-z0-9](?:[\w\.-]*[a-z0-9])?\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase);
            // Null or whitespace-only input is rejected before the regex runs.
            return !String.IsNullOrWhiteSpace(s) && regex.IsMatch(s);
        }
    }
}
