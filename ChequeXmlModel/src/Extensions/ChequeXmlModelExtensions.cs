/*
 * Turns DateTime and decimal values into the strings written to XML attributes. Dates become
 * digit-only yyyyMMddHHmmss or yyyyMMdd text. Decimals are formatted by the DataFormatInXml value:
 * scaled to a whole number by 100 or 1000, rounded to two places, or written as they are.
 */
using System;

namespace ChequeXmlModel.Extensions
{
    public static class DateTimeExtension
    {
        public static string ToDateTimeStringXmlFormat(this DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMddHHmmss");
        }

        public static string ToShortDateStringXmlFormat(this DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd");
        }
    }

    public static class DecimalExtension
    {
        public static string ToStringXmlFormat(this decimal numeric, DataFormatInXml conversionType)
        {
            if (conversionType == DataFormatInXml.DecimalMultipliedByHundred)
            {
                // Math.Round uses banker's rounding here, so 12.345 becomes 1234.5 and then
                // "1234", not "1235".
                if (numeric != 0) return Math.Round(numeric*100).ToString();
                else return "0";
            }
            if (conversionType == DataFormatInXml.DecimalMultipliedByThousand) return Math.Round(numeric*1000).ToString();
            if (conversionType == DataFormatInXml.DecimalAsIs) return Math.Round(numeric, 2).ToString();
            if (conversionType == DataFormatInXml.NoSpecialConvert) return numeric.ToString();
            // ShortDate, LongDateTime and any other value reach this throw.
            throw new NotImplementedException();
        }

    }
}
