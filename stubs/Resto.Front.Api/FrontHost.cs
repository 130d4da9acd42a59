// Stand-in for the front program: an in-memory host that gives its plugins the PluginContext,
// creates them and raises the notifications they subscribe to.
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Resto.Front.Api.InMemory
{
    public class FrontHost : IIntegrationService, INotificationService, IDisposable
    {
        private readonly string configsDirectory;
        private readonly string applicationVersion;
        private readonly List<IFrontPlugin> plugins = new List<IFrontPlugin>();

        public FrontHost(string configsDirectory, string applicationVersion)
        {
            this.configsDirectory = configsDirectory;
            this.applicationVersion = applicationVersion;
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = Operations;
            PluginContext.Integration = this;
            PluginContext.Notifications = this;
        }

        public InMemoryOperations Operations { get; } = new InMemoryOperations();
        public ViewManager ViewManager { get; } = new ViewManager();

        public event OrderBarcodeScannedHandler OrderBarcodeScanned;
        public event ChequePrintingHandler ChequePrinting;

        public string GetConfigsDirectoryPath()
        {
            return configsDirectory;
        }

        public string GetApplicationVersion()
        {
            return applicationVersion;
        }

        /// <summary>
        /// Creates every public class of the assembly that is a plugin.
        /// </summary>
        public void LoadPlugins(Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IFrontPlugin).IsAssignableFrom(t)))
                plugins.Add((IFrontPlugin)Activator.CreateInstance(type));
        }

        /// <summary>
        /// A barcode scanned on the order screen; true when a plugin took it.
        /// </summary>
        public bool ScanBarcode(string barcode, Order order)
        {
            bool taken = false;
            foreach (OrderBarcodeScannedHandler handler in OrderBarcodeScanned?.GetInvocationList() ?? new Delegate[0])
                taken |= handler(barcode, order, Operations, ViewManager);
            return taken;
        }

        /// <summary>
        /// Builds the cheque of the order's items that are not deleted and lets the plugins change
        /// it before the register with that fiscal number prints it.
        /// </summary>
        public ChequeTask PrintCheque(Order order, string fiscalNumber)
        {
            var chequeTask = new ChequeTask { OrderId = order.Id, OrderNumber = order.Number };
            foreach (OrderItem item in order.ProductItems.Where(i => !i.Deleted))
            {
                chequeTask.Sales.Add(new ChequeSale
                {
                    ProductId = ((Product)item.Product).Id,
                    Name = item.ProductCustomName ?? item.Product.Name,
                    Amount = item.Amount,
                    Comment = item.Comment?.Comment,
                    GuestName = item.Guest?.Name
                });
            }
            ChequePrinting?.Invoke(chequeTask, fiscalNumber);
            return chequeTask;
        }

        public void Dispose()
        {
            plugins.ForEach(plugin => plugin.Dispose());
            plugins.Clear();
        }
    }

    public class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine("INFO  " + message);
        public void Warn(string message) => Console.WriteLine("WARN  " + message);
        public void Error(string message) => Console.WriteLine("ERROR " + message);
    }

    /// <summary>
    /// Answers the popups with what the host's caller queued: -1 and false when nothing is queued.
    /// </summary>
    public class ViewManager : IViewManager
    {
        public Queue<int> ChooserAnswers { get; } = new Queue<int>();
        public Queue<bool> YesNoAnswers { get; } = new Queue<bool>();
        public List<string> ErrorPopups { get; } = new List<string>();

        public int ShowChooserPopup(string title, List<string> items)
        {
            return ChooserAnswers.Count > 0 ? ChooserAnswers.Dequeue() : -1;
        }

        public bool ShowYesNoPopup(string title, string text)
        {
            return YesNoAnswers.Count > 0 && YesNoAnswers.Dequeue();
        }

        public void ShowErrorPopup(string text)
        {
            ErrorPopups.Add(text);
        }
    }
}
