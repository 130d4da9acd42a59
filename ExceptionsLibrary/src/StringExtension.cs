/*
 * Extracts hashes from a bad-previous-hash error string. For "ERROR_BAD_HASH_PREV store X chk Y",
 * where X and Y are each 64 lowercase hex digits, the first method returns X and the second
 * returns Y. Blank input returns null, and input that does not match returns an empty string.
 */
using System;
using System.Text.RegularExpressions;

namespace ExceptionsLibrary
{
    public static class StringExtension
    {
        public static string FindNewHashInErrorString(this string inputString)
        {
            if (String.IsNullOrWhiteSpace(inputString)) return null;
            // Uppercase hex does not match, because RegexOptions.None keeps the match
            // case-sensitive.
            Match match = Regex.Match(inputString, @"ERROR_BAD_HASH_PREV\s*store\s*([a-f0-9]{64})", RegexOptions.None);
            return match.Groups[1].ToString().Replace(" ", "");
        }

        public static string FindOldHashInErrorString(this string inputString)
        {
            if (String.IsNullOrWhiteSpace(inputString)) return null;
            // This pattern also needs the store hash before chk. So for a message with only the
            // store part, this method returns an empty string while FindNewHashInErrorString still
            // succeeds.
            Match match = Regex.Match(inputString, @"ERROR_BAD_HASH_PREV\s*store\s*[a-f0-9]{64}\s*chk\s*([a-f0-9]{64})", RegexOptions.None);
            return match.Groups[1].ToString().Replace(" ", "");
        }
    }
}
