/*
 * Checks reading and writing of the cheque XML model. TX elements read through
 * TryDeserializeString come back with their TXSM sums divided by a hundred, and writing multiplies
 * them again. The extension methods scale decimals by format and parse fixed-width dates. The
 * constructor pins the culture because several asserts compare decimal.ToString output.
 */
using ChequeXmlModel;
using ChequeXmlModel.Extensions;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace Tests
{
    public class ChequeXmlModelTests
    {
        /// <summary>
        /// Two taxes with sums 1250 and 333, which read as 12.50 and 3.33.
        /// </summary>
        private const string Cheque = "<ChequeXmlModel><E><TX TX=\"1\" TXSM=\"1250\"/><TX TX=\"2\" TXSM=\"333\"/></E></ChequeXmlModel>";

        public ChequeXmlModelTests()
        {
            // xUnit builds a new instance per test, so this runs before each one; without it 12.50
            // could print with a comma under some cultures.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void TaxElementsAreReadWithScaledSums()
        {
            Assert.True(Cheque.TryDeserializeString(out var model));
            Assert.Equal(new[] { 1, 2 }, model.Total.E.ConvertAll(t => t.Code));
            Assert.Equal(new[] { 12.50m, 3.33m }, model.Total.E.ConvertAll(t => t.Sum));
            // The decimal keeps two places (1250 / 100 gives 12.50, not 12.5), which only the
            // string form exposes.
            Assert.Equal("12.50", model.Total.E[0].Sum.ToString());

            // A second read must not add a Microsoft.GeneratedCode assembly, so repeated reads do
            // not generate a new serializer assembly each time.
            int generated = GeneratedAssemblies();
            Cheque.TryDeserializeString(out _);
            Assert.Equal(generated, GeneratedAssemblies());
        }

        private static int GeneratedAssemblies()
        {
            // XmlSerializer emits its dynamic serialization assemblies under this name, so the
            // count grows when a new one is generated.
            return AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetName().Name == "Microsoft.GeneratedCode");
        }

        [Fact]
        public void PlainDeserializeLeavesTaxesUnread()
        {
            // The non-try DeserializeString leaves E empty for the same text, so only the
            // TryDeserializeString path fills in the TX elements.
            Assert.Empty(Cheque.DeserializeString().Total.E);
        }

        [Fact]
        public void WrittenModelReadsBackEqual()
        {
            Cheque.TryDeserializeString(out var model);
            var writer = new StringWriter();
            new XmlSerializer(typeof(ChequeXmlModel.ChequeXmlModel)).Serialize(writer, model);

            // Writing scales 12.50 back up to 1250, the same TXSM value the input carried.
            Assert.Contains("TXSM=\"1250\"", writer.ToString());
            var back = writer.ToString().DeserializeString<ChequeXmlModel.ChequeXmlModel>();
            // Reading the written text with the generic DeserializeString gives the original code
            // and sum pairs.
            Assert.Equal(new[] { (1, 12.50m), (2, 3.33m) }, back.Total.E.ConvertAll(t => (t.Code, t.Sum)));
        }

        [Fact]
        public void MalformedXmlGivesFalseNullModelAndMessage()
        {
            string logged = null;
            // An unclosed element makes the try form return false with a null model, and the
            // callback receives the failure text.
            Assert.False("<ChequeXmlModel><E>".TryDeserializeString(out var model, m => logged = m));
            Assert.Null(model);
            Assert.Contains("error in XML document", logged);
        }

        [Theory]
        [InlineData("1250", DataFormatInXml.DecimalMultipliedByHundred, "12.50")]
        [InlineData("1500", DataFormatInXml.DecimalMultipliedByThousand, "1.500")]
        [InlineData("0", DataFormatInXml.DecimalMultipliedByHundred, "0.00")]
        [InlineData("12.3", DataFormatInXml.DecimalAsIs, "12.30")]
        public void DecimalIsReadScaledByItsFormat(string xml, DataFormatInXml format, string expected)
        {
            // Reading divides by the format's factor. "1250" / 100 gives 12.50, and "1500" / 1000
            // gives 1.500 with three places. DecimalAsIs still yields two places, so "12.3"
            // becomes 12.30.
            Assert.Equal(expected, xml.ToDecimalXmlFormat(format).ToString());
        }

        [Theory]
        [InlineData("12.345", DataFormatInXml.DecimalMultipliedByHundred, "1234")]
        [InlineData("1.5", DataFormatInXml.DecimalMultipliedByThousand, "1500")]
        [InlineData("12.345", DataFormatInXml.DecimalAsIs, "12.34")]
        [InlineData("0", DataFormatInXml.DecimalMultipliedByHundred, "0")]
        [InlineData("12.50", DataFormatInXml.NoSpecialConvert, "12.50")]
        public void DecimalIsWrittenScaledByItsFormat(string value, DataFormatInXml format, string expected)
        {
            // Writing multiplies by the factor: 12.345 × 100 is 1234.5, written as 1234, not 1235.
            // DecimalAsIs likewise gives 12.34, and NoSpecialConvert writes the value unchanged.
            Assert.Equal(expected, decimal.Parse(value).ToStringXmlFormat(format));
        }

        [Fact]
        public void DatesAreParsedAndWrittenExactly()
        {
            var date = new DateTime(2026, 12, 13, 15, 4, 5);
            // Full dates take exactly fourteen digits (yyyyMMddHHmmss) and short dates eight. A
            // 12-digit or 7-digit text throws FormatException instead of being padded.
            Assert.Equal(date, "20261213150405".ToDateTimeXmlFormat());
            Assert.Equal(date.Date, "20261213".ToDateOnlyXmlFormat());
            Assert.Equal("20261213150405", date.ToDateTimeStringXmlFormat());
            Assert.Equal("20261213", date.ToShortDateStringXmlFormat());
            Assert.Throws<FormatException>(() => "202612131504".ToDateTimeXmlFormat());
            Assert.Throws<FormatException>(() => "2026121".ToDateOnlyXmlFormat());
        }

        [Fact]
        public void UnknownChildElementIsRejected()
        {
            var reader = XmlReader.Create(new StringReader("<TX TX=\"1\"><Other/></TX>"));
            reader.MoveToContent();
            // A child element the Tax parser does not know makes ParseCurrentNodeAndSetProperies
            // throw NotImplementedException rather than skip it.
            Assert.Throws<NotImplementedException>(() => XmlSerializeHelper.ParseCurrentNodeAndSetProperies(reader, new Tax()));
        }
    }
}
