/*
 * Tests the stamp database context and the string extensions that recognise excise stamps and
 * barcodes. Each StampContextTests instance points StampContext at a new temporary folder through
 * InitConnection, so every test starts on an empty store. Load reads one stamp with its marks. The
 * tests check that only a stamp's first document scan sets its incoming mark, that payments and
 * order scans add rows, and that the text helpers find or reject stamps and barcodes.
 */
using ExciseStampProcessing;
using pRRO.StampsModels;
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs test classes in the same collection one at a time. This matters because
    /// InitConnection sets what every later parameterless StampContext connects to.
    /// </summary>
    [Collection("Stamps")]
    [Trait("Native", "x64")]
    public class StampContextTests
    {
        public StampContextTests()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            StampContext.InitConnection(folder, null, null, 0);
        }

        /// <summary>
        /// The context is disposed on return, so the three mark collections are included eagerly
        /// here rather than read afterwards. Returns null when no stamp has that id.
        /// </summary>
        private static Stamp Load(string id)
        {
            using (var db = new StampContext())
            {
                return db.Stamps.Include(s => s.IncomingMark).Include(s => s.ClosedInOrderMarks).Include(s => s.ScannedInOrderMarks).FirstOrDefault(s => s.Id == id);
            }
        }

        [Fact]
        public async Task StampScannedInDocumentIsRegisteredOnce()
        {
            using (var db = new StampContext())
            {
                await db.OnStampScannedInDocument("АБВГ123456", DocumentType.Invoice, "4820000000017", "INV-1");
                // A second scan of the same stamp with another barcode and invoice: the assertions
                // expect the first barcode and INV-1 to stay.
                await db.OnStampScannedInDocument("АБВГ123456", DocumentType.Invoice, "4820000000024", "INV-2");
                // Paying for the stamp in an order before its first document scan still lets INV-3
                // become its incoming mark, but no barcode is stored.
                await db.OnStampPayment("ABCD654321", "order", "5", "FN1");
                await db.OnStampScannedInDocument("ABCD654321", DocumentType.Invoice, "4820000000031", "INV-3");
                // The overload without a barcode, used here for a preparation document.
                await db.OnStampScannedInDocument("ЖЖЖЖ000001", DocumentType.Preparation, "INV-4");
            }

            var first = Load("АБВГ123456");
            Assert.Equal(("4820000000017", "INV-1"), (first.Barcode, first.IncomingMark.InvoiceNumber));
            Assert.NotNull(first.FirstIncomeDate);
            var closedFirst = Load("ABCD654321");
            Assert.Equal("INV-3", closedFirst.IncomingMark.InvoiceNumber);
            Assert.Null(closedFirst.Barcode);
            Assert.Equal("INV-4", Load("ЖЖЖЖ000001").IncomingMark.InvoiceNumber);
        }

        [Fact]
        public async Task PaymentsAndScansAddRows()
        {
            using (var db = new StampContext())
            {
                await db.OnStampPayment("ABCD000001", "order-1", "7", "FN1");
                await db.OnStampPayment("ABCD000001", "order-2", "8", "FN1");
                // Empty and null entries go into the same call as a real id. The assertions then
                // check only ABCD000002 and find one closed mark with FN2.
                await db.OnStampsPayment(new[] { "ABCD000002", "", null }, "order-3", "9", "FN2");
                await db.OnStampScannedInOrder("ABCD000003", "order-4", "10");
                // Each order scan of the same stamp adds its own row, giving the count of 2 below.
                await db.OnStampScannedInOrder("ABCD000003", "order-5", "11");
            }

            var twice = Load("ABCD000001").ClosedInOrderMarks;
            Assert.Equal(new[] { "order-1", "order-2" }, twice.Select(m => m.SyrveOrderId).OrderBy(x => x));
            Assert.All(twice, m => Assert.Equal("FN1", m.FiscalCashregisterNumber));
            Assert.Equal("FN2", Assert.Single(Load("ABCD000002").ClosedInOrderMarks).FiscalCashregisterNumber);
            Assert.Equal(2, Load("ABCD000003").ScannedInOrderMarks.Count);
            using (var db = new StampContext())
            {
                // Matches ABCD000001 and ABCD000002 only. A count of 2 shows that paying for
                // ABCD000001 twice kept a single stamp row with two marks.
                Assert.Equal(2, db.Stamps.Count(s => s.Id.StartsWith("ABCD00000") && s.Id != "ABCD000003"));
            }
        }
    }

    public class ExciseStampTextTests
    {
        [Fact]
        public void AccountingKeepsIncomingAndScannedStamps()
        {
            IExciseStampAccounting accounting = new ExciseStampAccounting();
            accounting.AddIncomingStamp("ABCD000001");
            accounting.StampScanned("ABCD000002");

            // MinValue to MaxValue covers any recorded time. A stamp added as incoming is not
            // reported as scanned.
            Assert.Contains("ABCD000001", accounting.IncomingStamps(DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal(new[] { "ABCD000002" }, accounting.ScannedStamps(DateTime.MinValue, DateTime.MaxValue));
            Assert.True(accounting.IsStampScanned("ABCD000002"));
            Assert.False(accounting.IsStampScanned("ABCD000001"));
        }

        /// <summary>
        /// Cases: the inner space is dropped ("12АБВГ 123456" gives "12АБВГ123456"), trailing
        /// letters after the digits are cut off, Cyrillic letters are accepted, and "ABC123456"
        /// gives "" with IsExciseStamp false.
        /// </summary>
        [Theory]
        [InlineData("qr 12АБВГ 123456", "12АБВГ123456")]
        [InlineData("ABCD123456", "ABCD123456")]
        [InlineData("ЄєІі654321xyz", "ЄєІі654321")]
        [InlineData("ABC123456", "")]
        public void ExciseStampIsFoundInScannedText(string text, string stamp)
        {
            Assert.Equal(stamp != "", text.IsExciseStamp());
            Assert.Equal(stamp, text.FindExciseStamp());
        }

        /// <summary>
        /// The digits must end the text. 13 and 8 digit codes after "//" or a space are found, 7
        /// digits are rejected, and any text after the digits rejects the match.
        /// </summary>
        [Theory]
        [InlineData("//4820000000017", "4820000000017")]
        [InlineData("code 12345678", "12345678")]
        [InlineData("1234567", "")]
        [InlineData("4820000000017 x", "")]
        public void BarcodeIsFoundAtTheEnd(string text, string barcode)
        {
            Assert.Equal(barcode != "", text.IsBarCode());
            Assert.Equal(barcode, text.FindBarCode());
        }

        [Fact]
        public void BlankTextIsNeitherStampNorBarcode()
        {
            // For blank or null input the Find methods return null, unlike the no-match cases
            // above, which expect "".
            Assert.False(" ".IsExciseStamp());
            Assert.Null(" ".FindExciseStamp());
            Assert.False("".IsBarCode());
            Assert.Null(((string)null).FindBarCode());
        }
    }
}
