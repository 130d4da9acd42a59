/*
 * Plays the front program for the excise stamp plugin. It copies SaleOptions.json and
 * DirectorPin.txt into a fresh temporary configs folder and builds a two-item order in a
 * FrontHost. It loads the plugins, feeds each command-line argument to them as a scan, and prints
 * the order's stamps and the cheque's sales. Finally it lists the marks closed in StampContext's
 * database.
 */
using ExciseStampProcessing;
using pRRO.StampsModels;
using Resto.Front.Api.InMemory;
using System;
using System.IO;
using System.Linq;
using Processor = ExciseStampProcessing.ExciseStampProcessor;

namespace Example
{
    /// <summary>
    /// Does the front program's part for the excise stamp plugin: an order of two dishes, the
    /// scans given on the command line and the cheque's printing.
    /// </summary>
    public static class StampsScenario
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Example stamps <scanned text>...");
                return 2;
            }

            // The GUID-named folder keeps each run's configs and stamps database apart from
            // earlier runs.
            string configs = Path.Combine(Path.GetTempPath(), "stamps-" + Guid.NewGuid());
            Directory.CreateDirectory(configs);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "SaleOptions.json"), Path.Combine(configs, "SaleOptions.json"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "DirectorPin.txt"), Path.Combine(configs, "DirectorPin.txt"));
            Console.WriteLine("configs folder: " + configs);

            using (var host = new FrontHost(configs, "9.0.0.0"))
            {
                var beer = new Product { Name = "Пиво світле 0,5" };
                var wine = new Product { Name = "Вино біле 0,75" };
                var order = new Order { Number = 1 };
                order.ProductItems.Add(new OrderItem { Product = beer, Amount = 1, Guest = new Guest { Name = "Гість 1" } });
                order.ProductItems.Add(new OrderItem { Product = wine, Amount = 1, Guest = new Guest { Name = "Гість 1" } });
                // The products and the order go into the host's operations before the plugins
                // load, so the plugin's lookups by id can find them.
                host.Operations.Products[beer.Id] = beer;
                host.Operations.Products[wine.Id] = wine;
                host.Operations.Orders[order.Id] = order;

                // Loading creates ExciseStampPlugin, whose constructor opens the stamps database
                // and subscribes to scans and cheque printing.
                host.LoadPlugins(typeof(ExciseStampPlugin).Assembly);
                foreach (string scanned in args)
                {
                    // One chooser answer of 0 is queued per scan, so a chooser popup raised during
                    // that scan picks its first entry instead of getting -1.
                    host.ViewManager.ChooserAnswers.Enqueue(0);
                    Console.WriteLine($"scan '{scanned}': " + (host.ScanBarcode(scanned, order) ? "taken by the plugin" : "not taken"));
                }
                Console.Write("order's stamps:\n" + Processor.GetItemsExciseStampsDescriptionInOrder(order));

                var cheque = host.PrintCheque(order, "4000123456");
                foreach (var sale in cheque.Sales)
                    Console.WriteLine($"sale {sale.Name}: CommodityMark={sale.CommodityMark} MarkingCodes={string.Join(",", sale.UkraineChequeSaleData.MarkingCodes)}");
            }

            // A new StampContext reads what the plugin wrote, after the host and its plugins have
            // been disposed.
            using (var db = new StampContext())
            {
                foreach (var mark in db.ClosedInOrderMarks.ToList())
                    Console.WriteLine($"closed in stamps.db: {mark.StampId} order {mark.SyrveOrderNumber} register {mark.FiscalCashregisterNumber}");
            }
            return 0;
        }
    }
}
