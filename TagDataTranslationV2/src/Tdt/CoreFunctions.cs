using System;
using System.Text;

namespace TagDataTranslationV2.Tdt
{
    /// <summary>
    /// A global class containing commonly used core functions.
    /// </summary>
    internal static class CoreFunctions
    {
        /// <summary>
        /// URN encodes the string input.
        /// </summary>
        /// <param name="input">The string to be encoded</param>
        /// <returns>The encoded string</returns>
        public static string UrnEncode(string input)
        {
            StringBuilder builder = new(input);
            // "%" is escaped first, so the "%" in escapes added later is not escaped a second
            // time.
            builder.Replace("%", "%25");
            builder.Replace("\"", "%22");
            builder.Replace("&", "%26");
            builder.Replace("/", "%2F");
            builder.Replace("<", "%3C");
            builder.Replace(">", "%3E");
            builder.Replace("?", "%3F");

            return builder.ToString();
        }

        /// <summary>
        /// URN decodes the string input.
        /// </summary>
        /// <param name="input">The string to be decoded</param>
        /// <returns>The decoded string</returns>
        public static string UrnDecode(string input)
        {
            StringBuilder builder = new(input);
            // Decoding runs in reverse order and restores "%25" last, so "%253F" decodes to "%3F"
            // and not to "?".
            builder.Replace("%3F", "?");
            builder.Replace("%3E", ">");
            builder.Replace("%3C", "<");
            builder.Replace("%2F", "/");
            builder.Replace("%26", "&");
            builder.Replace("%22", "\"");
            // This step must stay last. If it ran earlier, an escaped literal such as "%2526"
            // would be decoded twice.
            builder.Replace("%25", "%");

            return builder.ToString();
        }

        /// <summary>
        /// URL encodes the string.
        /// </summary>
        /// <param name="input">The string to be encoded</param>
        /// <returns>The encoded string</returns>
        public static string UrlEncode(string input)
        {
            StringBuilder builder = new(input);
            // As with UrnEncode, "%" must be escaped before any other character, or the escapes
            // themselves would be encoded again.
            builder.Replace("%", "%25");
            builder.Replace("!", "%21");
            builder.Replace("&", "%26");
            builder.Replace("'", "%27");
            builder.Replace("(", "%28");
            builder.Replace(")", "%29");
            builder.Replace("*", "%2A");
            builder.Replace("+", "%2B");
            builder.Replace(",", "%2C");
            builder.Replace("/", "%2F");
            builder.Replace(":", "%3A");
            builder.Replace(";", "%3B");
            builder.Replace("<", "%3C");
            builder.Replace("=", "%3D");
            builder.Replace(">", "%3E");
            builder.Replace("?", "%3F");
            builder.Replace("#", "%23");

            return builder.ToString();
        }

        /// <summary>
        /// URL decodes the input.
        /// </summary>
        /// <param name="input">The string to be decoded</param>
        /// <returns>The decoded string</returns>
        public static string UrlDecode(string input)
        {
            StringBuilder builder = new(input);
            builder.Replace("%23", "#");
            builder.Replace("%3F", "?");
            builder.Replace("%3E", ">");
            builder.Replace("%3D", "=");
            builder.Replace("%3C", "<");
            builder.Replace("%3B", ";");
            builder.Replace("%3A", ":");
            builder.Replace("%2F", "/");
            builder.Replace("%2C", ",");
            builder.Replace("%2B", "+");
            builder.Replace("%2A", "*");
            builder.Replace("%29", ")");
            builder.Replace("%28", "(");
            builder.Replace("%27", "'");
            builder.Replace("%26", "&");
            builder.Replace("%21", "!");
            // "%25" is decoded last so that percent signs produced here are never read as the
            // start of another escape.
            builder.Replace("%25", "%");

            return builder.ToString();
        }

        /// <summary>
        /// Calculates the check digit for a GS1 barcode.
        /// </summary>
        /// <param name="input">The GS1 barcode string</param>
        /// <returns>The check digit</returns>
        public static string GS1Checksum(string input)
        {
            int total = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // Digits are read from the right, and the rightmost digit gets weight 3. A
                // character that is not a digit throws.
                int digit = int.Parse(input.Substring(input.Length - 1 - i, 1), System.Globalization.NumberStyles.Integer);
                total += (i % 2 == 0) ? (digit * 3) : digit;
            }

            // The check digit brings the weighted total up to a multiple of ten. For
            // "629104150021", the total is 77 and the digit is 3. Empty input gives "0".
            int checkDigit = (total % 10 == 0) ? 0 : (10 - (total % 10));

            return checkDigit.ToString();
        }
    }
}
