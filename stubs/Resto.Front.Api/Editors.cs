// Stand-in for the front program's order editing types (see PluginContext.cs).
using Resto.Front.Api.Data.JournalEvents;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors.Stubs;
using System.Collections.Generic;

namespace Resto.Front.Api.Editors
{
    /// <summary>
    /// Collects changes to orders; nothing changes until IOperationService.SubmitChanges.
    /// </summary>
    public interface IEditSession
    {
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
        void DeleteOrderItem(IOrder order, IOrderRootItem item);
        void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrder order, IReadOnlyList<IOrderRootItem> items);
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuest guest);
        void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrder order, INewOrderProductItemStub productItem);
        void ChangeOrderItemComment(string comment, IOrder order, INewOrderProductItemStub item);
        void SetProductItemCustomName(string customName, IOrder order, INewOrderProductItemStub item);
        void CreateJournalEvent(string source, Severity severity, string text, IOrder order);
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>
    /// An order item added in an edit session, before the session is submitted.
    /// </summary>
    public interface INewOrderProductItemStub
    {
    }
}

namespace Resto.Front.Api.Data.JournalEvents
{
    public enum Severity
    {
        Info
    }
}

namespace Resto.Front.Api.Exceptions
{
    using System;

    /// <summary>
    /// The front program refused a change that breaks one of its rules.
    /// </summary>
    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message)
            : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>
        /// The index of the chosen item, or -1 when nothing is chosen.
        /// </summary>
        int ShowChooserPopup(string title, List<string> items);
        bool ShowYesNoPopup(string title, string text);
        void ShowErrorPopup(string text);
    }
}
