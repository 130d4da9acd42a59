/*
 * Drives the excise stamp plugin through an in-memory front host. The constructor writes a
 * SaleOptions.json whose sale window runs from an hour ago to an hour ahead. It then builds order
 * 12 with a beer at index 0 and a wine at index 1, registers the order and loads the plugin. Scans
 * go either through the host's barcode event or straight to the processor's add-to-name method,
 * with the dish choice queued beforehand. Results are read from external data, item names and
 * comments, the journal, notifications, popups and the stamps database.
 */
using ExciseStampProcessing;
using pRRO.StampsModels;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using System;
using System.IO;
using System.Linq;
using Xunit;
using Processor = ExciseStampProcessing.ExciseStampProcessor;

namespace Tests
{
    /// <summary>
    /// The plugin loaded by the in-memory host; PluginContext is static, so these share one
    /// collection with the other database tests.
    /// </summary>
    [Collection("Stamps")]
    [Trait("Native", "x64")]
    public class ExciseStampPluginTests : IDisposable
    {
        private const string Stamp = "ABCD123456";
        /// <summary>
        /// A new config folder per test instance, so each test starts with its own stamps.db and
        /// SaleOptions.json.
        /// </summary>
        private readonly string configs = Path.Combine(Path.GetTempPath(), "stamps-" + Guid.NewGuid());
        private readonly FrontHost host;
        private readonly Order order = new Order { Number = 12 };
        private readonly OrderItem beer, wine;

        public ExciseStampPluginTests()
        {
            Directory.CreateDirectory(configs);
            // DefaultTax 3 becomes the TaxId of replaced sales, as the foreign-name test shows.
            File.WriteAllText(Path.Combine(configs, "SaleOptions.json"),
                $"{{\"StartTime\":\"{DateTime.Now.AddHours(-1):s}\",\"StopTime\":\"{DateTime.Now.AddHours(1):s}\",\"DefaultTax\":\"3\"}}");
            host = new FrontHost(configs, "9.0.0.0");
            beer = AddItem(new Product { Name = "Пиво" }, 1);
            wine = AddItem(new Product { Name = "Вино" }, 1);
            host.Operations.Orders[order.Id] = order;
            host.LoadPlugins(typeof(ExciseStampPlugin).Assembly);
        }

        public void Dispose()
        {
            host.Dispose();
        }

        private OrderItem AddItem(Product product, decimal amount)
        {
            // Products also go into the host's table keyed by id, so lookups by product id find
            // them.
            host.Operations.Products[product.Id] = product;
            var item = new OrderItem { Product = product, Amount = amount, Guest = new Guest { Name = "Гість 1" } };
            order.ProductItems.Add(item);
            return item;
        }

        private bool ScanIntoName(string stamp, int dish)
        {
            // The answer is the dish's index in the order's item list, queued before the call that
            // asks for it.
            host.ViewManager.ChooserAnswers.Enqueue(dish);
            return Processor.OnStampScanAndAddInDishName(stamp, order, host.Operations, host.ViewManager);
        }

        private bool Scan(string stamp, int dish)
        {
            host.ViewManager.ChooserAnswers.Enqueue(dish);
            // Goes through the host's barcode event, unlike ScanIntoName, which calls the
            // processor directly.
            return host.ScanBarcode(stamp, order);
        }

        private static T[] Rows<T>(Func<StampContext, IQueryable<T>> table)
        {
            // ToArray runs the query before the context is disposed.
            using (var db = new StampContext())
            {
                return table(db).ToArray();
            }
        }

        [Fact]
        public void PluginStartCreatesTheStampsDatabase()
        {
            Assert.True(File.Exists(Path.Combine(configs, "stamps.db")));
        }

        [Fact]
        public void ScannedStampIsKeptInTheChosenDishsExternalData()
        {
            // The "qr " prefix is not kept: the stored stamp is the bare text. Index 1 picks the
            // wine.
            Assert.True(Scan("qr " + Stamp, 1));
            // A thirteen-digit code is not taken as a stamp: the handler returns false and nothing
            // is stored.
            Assert.False(Scan("4820000000017", 0));

            // The entry is JSON under the item id's string form, holding the item name, guest name
            // and stamps.
            var entry = Newtonsoft.Json.JsonConvert.DeserializeObject<ExciseStampsEntry>(order.ExternalData[wine.Id.ToString()]);
            Assert.Equal(("Вино", "Гість 1"), (entry.ItemName, entry.GuestName));
            Assert.Equal(new[] { Stamp }, entry.ExciseStamps);
            Assert.Single(order.ExternalData);
            Assert.Contains(host.Operations.JournalEvents, e => e.Contains(Stamp));
        }

        [Fact]
        public void StampScannedIntoTheDishNameReaddsTheItem()
        {
            // Index 0 picks the beer; the processor removes it and appends a copy named with the
            // stamp.
            Assert.True(ScanIntoName(Stamp, 0));

            Assert.DoesNotContain(beer, order.ProductItems);
            var renewed = order.ProductItems.Last();
            Assert.Equal("Пиво АКЦЗМ: " + Stamp, renewed.ProductCustomName);
            // The comment starts with two hashes here and three when the original item was already
            // printed, as a later test shows.
            Assert.StartsWith("## АКЦЗМ: " + Stamp, renewed.Comment.Comment);
            Assert.Equal((beer.Product, 1m, beer.Guest), (renewed.Product, renewed.Amount, renewed.Guest));
            // The database row takes the order's Number, 12, as text.
            Assert.Equal("12", Assert.Single(Rows(db => db.ScannedInOrderMarks)).SyrveOrderNumber);
        }

        [Fact]
        public void ChequeCarriesTheStampsAndClosesThemWithTheRegistersNumber()
        {
            // The wine gets its stamp through external data and the beer through its name, so the
            // cheque must read both sources.
            Scan(Stamp, 1);
            ScanIntoName("ЖЖЖЖ000001", 0);

            var sales = host.PrintCheque(order, "FN-1").Sales;

            var wineSale = sales.Single(s => s.ProductId == ((Product)wine.Product).Id);
            // Each stamp goes into CommodityMark followed by a semicolon, and also into
            // MarkingCodes.
            Assert.Equal(Stamp + ";", wineSale.CommodityMark);
            Assert.Equal(new[] { Stamp }, wineSale.UkraineChequeSaleData.MarkingCodes);
            var beerSale = sales.Single(s => s.ProductId == ((Product)beer.Product).Id);
            // The beer sale's name loses the stamp suffix that the renamed item carried.
            Assert.Equal(("Пиво", "ЖЖЖЖ000001;"), (beerSale.Name, beerSale.CommodityMark));
            var closed = Rows(db => db.ClosedInOrderMarks);
            // Ordinal order puts Latin A (U+0041) before Cyrillic Ж (U+0416), so the expected
            // sequence does not depend on culture.
            Assert.Equal(new[] { Stamp, "ЖЖЖЖ000001" }, closed.Select(m => m.StampId).OrderBy(s => s, StringComparer.Ordinal));
            // Printing closes each stamp with the register's fiscal number and the order number.
            Assert.All(closed, m => Assert.Equal(("FN-1", "12"), (m.FiscalCashregisterNumber, m.SyrveOrderNumber)));
        }

        [Fact]
        public void StampsLongerThanTheNameLimitStillGoIntoTheName()
        {
            // Each pass renames the wine again with stamps ABCD123450 to ABCD123456. The renamed
            // item is appended after the beer, so index 1 keeps pointing at it.
            for (int i = 0; i < 7; i++)
                ScanIntoName("ABCD12345" + i, 1);

            Assert.Empty(host.ViewManager.ErrorPopups);
            // The newest stamp comes first and the name no longer starts with the dish name.
            // Still, all seven stamps remain and no error popup appears.
            Assert.StartsWith(" АКЦЗМ: ABCD123456, ABCD123455, ", order.ProductItems.Last().ProductCustomName);
            Assert.Equal(7, order.ProductItems.Last().ProductCustomName.Split(", ").Length);
        }

        [Fact]
        public void ChequeStampFailureReachesTheHost()
        {
            // The wine's external data is written by hand with keys other than the plugin's own
            // entry fields.
            order.ExternalData[wine.Id.ToString()] = "{\"Товар\":\"Вино\",\"Штрихкоди\":[],\"Марки\":[\"" + Stamp + "\"]}";

            // The plugin's failure during cheque printing reaches the host wrapped in
            // AggregateException, with ArgumentOutOfRangeException inside.
            var failure = Assert.Throws<AggregateException>(() => host.PrintCheque(order, "FN-1"));
            Assert.IsType<ArgumentOutOfRangeException>(failure.InnerException);
        }

        [Fact]
        public void OrderStampsAreShownAndCleared()
        {
            // With no stamps, the description is a fixed message; after a scan it lists each item
            // name with its stamps.
            Assert.Equal("Акцизні марки відсутні у замовленні", Processor.GetItemsExciseStampsDescriptionInOrder(order).Trim());
            Scan(Stamp, 1);
            Assert.Equal("Вино - " + Stamp, Processor.GetItemsExciseStampsDescriptionInOrder(order).Trim());

            // Index 1 selects the wine, whose stamp is then removed from external data and the
            // removal journaled.
            host.ViewManager.ChooserAnswers.Enqueue(1);
            Processor.ClearExciseStampsToItem(order, host.Operations, host.ViewManager);
            Assert.Empty(order.ExternalData);
            Assert.Contains(host.Operations.JournalEvents, e => e.StartsWith("Видалення акцизної марки " + Stamp));
        }

        [Fact]
        public void StampsAndBarcodesAreReadFromASale()
        {
            var marked = new ChequeSale { CommodityMark = "A;B", CommodityCode = "1;2" };
            var coded = new ChequeSale();
            coded.UkraineChequeSaleData.MarkingCodes.Add("C");
            coded.UkraineChequeSaleData.ContainerBarcode = "3";

            // CommodityMark and CommodityCode are split on semicolons. Without them, MarkingCodes
            // and ContainerBarcode are used instead, and with neither, both readers return null.
            Assert.Equal(new[] { "A", "B" }, Processor.GetStampsFromSaleItem(marked));
            Assert.Equal(new[] { "1", "2" }, Processor.GetBaarcodeFromItemSale(marked));
            Assert.Equal(new[] { "C" }, Processor.GetStampsFromSaleItem(coded));
            Assert.Equal(new[] { "3" }, Processor.GetBaarcodeFromItemSale(coded));
            Assert.Null(Processor.GetStampsFromSaleItem(new ChequeSale()));
            Assert.Null(Processor.GetBaarcodeFromItemSale(new ChequeSale()));
        }

        [Fact]
        public void SalesWithAForeignNameAreReplacedInTheWindow()
        {
            ((Product)wine.Product).ForeignName = "Wine";
            // The wine's foreign name makes its sale a replacement inside the SaleOptions window
            // set up in the constructor.
            Scan(Stamp, 1);
            var sales = host.PrintCheque(order, "FN-1").Sales;

            Assert.True(SaleReplacement.IsWorkNow("FN-1"));
            var wineSale = sales.Single(s => s.Name == "Wine");
            // The replaced sale takes the foreign name and DefaultTax 3, an empty TaricCode and no
            // stamps. The beer, which has no foreign name, keeps a null TaxId.
            Assert.Equal(("3", "", null), (wineSale.TaxId, wineSale.TaricCode, wineSale.CommodityMark));
            Assert.Empty(wineSale.UkraineChequeSaleData.MarkingCodes);
            Assert.Null(sales.Single(s => s.Name == "Пиво").TaxId);
        }

        [Fact]
        public void StampAlreadySoldIsRefusedWhenBannedAndAskedAboutWhenWarned()
        {
            Scan(Stamp, 1);
            host.PrintCheque(order, "FN-1");
            // Clearing external data lets the same stamp be scanned again, while the database
            // still knows it was sold.
            order.ExternalData.Clear();

            // With the ban on, a sold stamp is refused with one error popup, yet the call still
            // returns true: the scan counts as handled.
            Assert.True(Processor.OnStampScan(Stamp, order, host.Operations, host.ViewManager, replyStampBan: true));
            Assert.Contains("уже продавалась", Assert.Single(host.ViewManager.ErrorPopups));

            // Through the host, a sold stamp is asked about instead; answering no stores nothing.
            host.ViewManager.YesNoAnswers.Enqueue(false);
            Assert.True(host.ScanBarcode(Stamp, order));
            Assert.Empty(order.ExternalData);

            // Answering yes goes on to the chooser, where index 0 takes the beer.
            host.ViewManager.YesNoAnswers.Enqueue(true);
            Scan(Stamp, 0);
            Assert.True(order.ExternalData.ContainsKey(beer.Id.ToString()));
        }

        [Fact]
        public void CancelledChooserSavesNothing()
        {
            // No chooser answer is queued, so neither path gets a dish; both still return true and
            // each adds the same notification.
            Assert.True(host.ScanBarcode(Stamp, order));
            Assert.True(Processor.OnStampScanAndAddInDishName(Stamp, order, host.Operations, host.ViewManager));

            Assert.Empty(order.ExternalData);
            Assert.Equal(new[] { beer, wine }, order.ProductItems);
            Assert.Empty(Rows(db => db.ScannedInOrderMarks));
            Assert.Equal(2, host.Operations.NotificationMessages.Count(m => m == "Марку не збережено, страву не було вибрано"));
        }

        [Fact]
        public void EmptyOrderTakesNoStamp()
        {
            // With no items, both paths return true and store nothing; between them they give one
            // notification and one error popup.
            order.ProductItems.Clear();

            Assert.True(host.ScanBarcode(Stamp, order));
            Assert.True(Processor.OnStampScanAndAddInDishName(Stamp, order, host.Operations, host.ViewManager));
            Assert.Empty(order.ExternalData);
            Assert.Single(host.Operations.NotificationMessages);
            Assert.Single(host.ViewManager.ErrorPopups);
        }

        [Fact]
        public void PrintedItemIsDeletedAsPrintedAndItsReplacementPrinted()
        {
            // A printed item is marked Deleted instead of being removed from the list.
            beer.Status = OrderItemStatus.Printed;

            ScanIntoName(Stamp, 0);

            Assert.True(beer.Deleted);
            var renewed = order.ProductItems.Last();
            Assert.StartsWith("### АКЦЗМ: " + Stamp, renewed.Comment.Comment);
            // Only the replacement item is sent to print.
            Assert.Equal(new[] { renewed }, host.Operations.PrintedItems);
        }

        [Fact]
        public void OlderFrontAddsOneItemPerWholeUnit()
        {
            beer.Amount = 2.5m;
            // currentFrontVersion is static, so it is restored in finally for later tests in the
            // collection.
            Version current = Processor.currentFrontVersion;
            Processor.currentFrontVersion = new Version("8.0.0.0");
            try
            {
                ScanIntoName(Stamp, 0);
            }
            finally
            {
                Processor.currentFrontVersion = current;
            }

            // On the older version, 2.5 is split into 1, 1 and 0.5, each named with the stamp.
            // Skip(1) passes over the wine, left at index 0 once the beer was removed.
            Assert.Equal(new[] { 1m, 1m, 0.5m }, order.ProductItems.Skip(1).Select(i => i.Amount));
            Assert.All(order.ProductItems.Skip(1), i => Assert.Equal("Пиво АКЦЗМ: " + Stamp, i.ProductCustomName));
        }
    }
}
