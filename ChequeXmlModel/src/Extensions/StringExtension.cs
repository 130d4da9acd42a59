/*
 * Reads cheque XML into ChequeXmlModel objects with XmlSerializer, in a throwing form and in a Try
 * form that reports failure through a bool and an optional logger. It also parses the digit-only
 * date strings and the scaled integer strings of attributes back into DateTime and decimal. These
 * parsers are the inverse of the DateTimeExtension and DecimalExtension formatters, so a value
 * written as "1234" with DecimalMultipliedByHundred reads back as 12.34.
 */
using System;
using System.Globalization;

namespace ChequeXmlModel.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// This cache is filled on the first call to TryDeserializeString and reused on every later
        /// call in the process. The overrides built on later calls are therefore not used.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer chequeSerializer;

        /// <summary>
        /// A new serializer is built on each call and has no overrides, so the E member of
        /// ChequeTotal keeps its default mapping, unlike in TryDeserializeString.
        /// </summary>
        public static ChequeXmlModel DeserializeString(this string input)
        {
            System.Xml.Serialization.XmlSerializer serializer =
                new System.Xml.Serialization.XmlSerializer(typeof(ChequeXmlModel));

            using (System.IO.StringReader reader = new System.IO.StringReader(input))
            {
                return (ChequeXmlModel)serializer.Deserialize(reader);
            }
        }

        public static T DeserializeString<T>(this string input)
        {
            System.Xml.Serialization.XmlSerializer serializer =
                   new System.Xml.Serialization.XmlSerializer(typeof(T));

            using (System.IO.StringReader reader = new System.IO.StringReader(input))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Any exception, whether malformed XML or a failed conversion, is caught. The method then
        /// sets chequeModel to null, passes the message to logger if one is given, and returns
        /// false.
        /// </summary>
        public static bool TryDeserializeString(this string input, out ChequeXmlModel chequeModel, Action<string> logger = null)
        {
            try
            {
                // This override reads the E member of ChequeTotal from elements named TX and
                // creates Tax instances for them.
                var attributesTaxSE = new System.Xml.Serialization.XmlAttributes();
                attributesTaxSE.XmlElements.Add(new System.Xml.Serialization.XmlElementAttribute()
                    { ElementName = "TX", Type = typeof(Tax) });

                var xAttributes = new System.Xml.Serialization.XmlAttributeOverrides();
                xAttributes.Add(typeof(ChequeTotal), "E", attributesTaxSE);
                
                // Built once: each serializer with overrides generates an assembly that is never unloaded.
                System.Xml.Serialization.XmlSerializer serializer =
                    chequeSerializer ??= new System.Xml.Serialization.XmlSerializer(typeof(ChequeXmlModel), xAttributes);

                using (System.IO.StringReader reader = new System.IO.StringReader(input))
                {
                    chequeModel = (ChequeXmlModel)serializer.Deserialize(reader);
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger?.Invoke(ex.Message);
                chequeModel = null;
                return false;
            }
        }

        public static DateTime ToDateTimeXmlFormat(this string dateTimeString)
        {
            // ParseExact throws FormatException unless the text is exactly 14 digits in this
            // order, for example "20240131235959".
            return DateTime.ParseExact(dateTimeString, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateOnlyXmlFormat(this string dateString)
        {
            return DateTime.ParseExact(dateString, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static decimal ToDecimalXmlFormat(this string integer, DataFormatInXml conversionType)
        {
            // decimal.Parse uses the current culture and throws on empty or non-numeric text.
            decimal value = decimal.Parse(integer);
            // A zero value skips scaling and falls through to the final return, so "0" gives 0.00.
            if (value != 0)
            {
                if (conversionType == DataFormatInXml.DecimalMultipliedByHundred)
                {
                    // For example, "1234" gives 1234 / 100.00 = 12.34. Adding 0.00m and then
                    // rounding keeps at least two decimal places.
                    return Math.Round((value / 100.00m) + 0.00m, 2);
                }
                if (conversionType == DataFormatInXml.DecimalMultipliedByThousand)
                {
                    return Math.Round((value / 1000.000m) + 0.000m, 3);
                }
            }

            // For formats other than the two scaled ones, the parsed value is returned unscaled.
            // Adding 0.00m raises its scale, so "5" becomes 5.00.
            return value + 0.00m;
        }

    }
}
