/*
 * Recognises excise stamp codes and barcodes in scanned text and extracts them using regular
 * expressions.
 */
using System.Text.RegularExpressions;
using System;

namespace ExciseStampProcessing
{
    public static class StringExtension
    {
        public static bool IsExciseStamp(this string inputString)
        {
            if (string.IsNullOrWhiteSpace(inputString)) { return false; }
            // Four Latin or Cyrillic letters, including І and Є, then an optional space and six
            // digits, found anywhere in the text and possibly preceded by digits and spaces.
            Match qrExciseStamp = Regex.Match(inputString, @"\d*\d*\s*([а-яА-ЯІіЄєa-zA-Z]){4}\s?(\d){6}");
            if (!qrExciseStamp.Success) { return false; }
            return true;

        }

		public static string FindExciseStamp(this string inputString)
		{
			if (string.IsNullOrWhiteSpace(inputString)) { return null; }
			Match qrExciseStamp = Regex.Match(inputString, @"\d*\d*\s*([а-яА-ЯІіЄєa-zA-Z]){4}\s?(\d){6}");
			// Spaces are removed from the match, so "12 ABCD 123456" gives "12ABCD123456". With no
			// match, the result is an empty string.
			return qrExciseStamp.Value.Replace(" ","");
			

		}

		public static bool IsBarCode(this string inputString)
		{
			if (string.IsNullOrWhiteSpace(inputString) || inputString.Length < 4) { return false; }
			Match barCode = Regex.Match(inputString, @"/*\d{8,14}$");
			if (!barCode.Success) { return false; }
			else
			{
				return true;
			}
		}

		public static string FindBarCode(this string inputString)
		{
			if (string.IsNullOrWhiteSpace(inputString)) { return null; }
			Match barCode = Regex.Match(inputString, @"/*\d{8,14}$");
			// Takes the 8 to 14 digits that end the text and drops any slashes, so a run of 16
			// trailing digits yields its last 14.
			return barCode.Value.Replace("/","");
		
		}


	}



}
