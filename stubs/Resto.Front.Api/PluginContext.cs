// Stand-in for the point-of-sale front program's plugin API: only the types and members that
// the excise stamp plugin uses, written from its calls.
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api
{
    /// <summary>
    /// What the front program gives its plugins; set by the host before it creates them.
    /// </summary>
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static IIntegrationService Integration { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
    }

    /// <summary>
    /// A class of a plugin assembly that the front program creates at start and disposes at stop.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    public interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetApplicationVersion();
    }

    /// <summary>
    /// Says whether the handler took the barcode scanned on the order screen.
    /// </summary>
    public delegate bool OrderBarcodeScannedHandler(string barcode, IOrder order, IOperationService os, IViewManager vm);

    public interface INotificationService
    {
        event OrderBarcodeScannedHandler OrderBarcodeScanned;
        event ChequePrintingHandler ChequePrinting;
    }

    public interface ICredentials
    {
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession session);
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IProduct GetProductById(Guid productId);
        IReadOnlyList<IRemovalType> GetActiveRemovalTypes();
        void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials);
        void PrintOrderItems(ICredentials credentials, IOrder order, IReadOnlyList<IOrderCookingItem> items);
        void AddNotificationMessage(string message, string source, TimeSpan? showTime);
    }
}
