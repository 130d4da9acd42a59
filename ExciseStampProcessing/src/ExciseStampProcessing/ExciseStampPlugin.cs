using pRRO.StampsModels;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;

namespace ExciseStampProcessing
{
    /// <summary>
    /// Created by the front program at start: opens the stamps database in the configs folder and
    /// puts the stamp handlers on the order screen's scans and on cheque printing.
    /// </summary>
    public class ExciseStampPlugin : IFrontPlugin
    {
        private readonly OrderBarcodeScannedHandler onBarcodeScanned = (barcode, order, os, vm) => ExciseStampProcessor.OnStampScan(barcode, order, os, vm);

        public ExciseStampPlugin()
        {
            StampContext.InitConnection(PluginContext.Integration.GetConfigsDirectoryPath(), null, null, 0);
            PluginContext.Notifications.OrderBarcodeScanned += onBarcodeScanned;
            PluginContext.Notifications.ChequePrinting += OnChequePrinting;
        }

        private static void OnChequePrinting(ChequeTask chequeTask, string fn)
        {
            ExciseStampProcessor.ProccessExciseStumps(chequeTask, fn).Wait();
            if (SaleReplacement.IsWorkNow(fn))
                SaleReplacement.ReplaceSales(chequeTask, SaleReplacement.GetDefaultTax(fn));
        }

        public void Dispose()
        {
            PluginContext.Notifications.OrderBarcodeScanned -= onBarcodeScanned;
            PluginContext.Notifications.ChequePrinting -= OnChequePrinting;
        }
    }
}
