// Stand-in for the front program: its operations on the orders it holds in memory. An edit
// session records each change and SubmitChanges applies them in the order they were made.
using Resto.Front.Api.Data.JournalEvents;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.InMemory
{
    /// <summary>
    /// Sign-in stand-in: whoever gives a pin gets credentials.
    /// </summary>
    public class Credentials : ICredentials
    {
    }

    public class RemovalType : IRemovalType
    {
        public string Name { get; set; }
        public WriteoffType WriteoffType { get; set; }
    }

    public class InMemoryOperations : IOperationService
    {
        public Dictionary<Guid, Product> Products { get; } = new Dictionary<Guid, Product>();
        public Dictionary<Guid, Order> Orders { get; } = new Dictionary<Guid, Order>();
        public List<string> JournalEvents { get; } = new List<string>();
        public List<string> NotificationMessages { get; } = new List<string>();
        public List<IOrderCookingItem> PrintedItems { get; } = new List<IOrderCookingItem>();

        public ICredentials AuthenticateByPin(string pin)
        {
            return new Credentials();
        }

        public IEditSession CreateEditSession()
        {
            return new EditSession(this);
        }

        /// <summary>
        /// The recorded changes are applied without checking the credentials or any order rule,
        /// while the front program refuses a breaking change with ConstraintViolationException.
        /// </summary>
        public void SubmitChanges(ICredentials credentials, IEditSession session)
        {
            ((EditSession)session).Apply();
        }

        public IOrder GetOrderById(Guid orderId)
        {
            return Orders[orderId];
        }

        public IOrder TryGetOrderById(Guid orderId)
        {
            return Orders.TryGetValue(orderId, out Order order) ? order : null;
        }

        public IProduct GetProductById(Guid productId)
        {
            return Products.TryGetValue(productId, out Product product) ? product : null;
        }

        public IReadOnlyList<IRemovalType> GetActiveRemovalTypes()
        {
            // This returns one fixed removal type, while the front program returns those set up in
            // its settings.
            return new[] { new RemovalType { Name = "Без списання", WriteoffType = WriteoffType.None } };
        }

        public void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials)
        {
            ((Order)order).ExternalData.Remove(key);
        }

        public void PrintOrderItems(ICredentials credentials, IOrder order, IReadOnlyList<IOrderCookingItem> items)
        {
            // The items are only recorded, while the front program sends them to be printed.
            PrintedItems.AddRange(items);
        }

        public void AddNotificationMessage(string message, string source, TimeSpan? showTime)
        {
            NotificationMessages.Add(message);
        }
    }

    public class EditSession : IEditSession
    {
        private class NewItem : INewOrderProductItemStub
        {
            public OrderItem Item;
        }

        private readonly InMemoryOperations operations;
        private readonly List<Action> changes = new List<Action>();

        public EditSession(InMemoryOperations operations)
        {
            this.operations = operations;
        }

        public void Apply()
        {
            changes.ForEach(change => change());
            changes.Clear();
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order)
        {
            changes.Add(() => ((Order)order).ExternalData[key] = value);
        }

        public void DeleteOrderItem(IOrder order, IOrderRootItem item)
        {
            changes.Add(() => ((Order)order).ProductItems.Remove((OrderItem)item));
        }

        public void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrder order, IReadOnlyList<IOrderRootItem> items)
        {
            changes.Add(() => items.Cast<OrderItem>().ToList().ForEach(item => item.Deleted = true));
        }

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuest guest)
        {
            var stub = new NewItem { Item = new OrderItem { Amount = amount, Product = product, Guest = guest } };
            changes.Add(() => ((Order)order).ProductItems.Add(stub.Item));
            return stub;
        }

        public void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrder order, INewOrderProductItemStub productItem)
        {
            changes.Add(() => ((NewItem)productItem).Item.Modifiers.Add(new Modifier { Amount = amount, Product = product, ProductGroup = productGroup }));
        }

        public void ChangeOrderItemComment(string comment, IOrder order, INewOrderProductItemStub item)
        {
            changes.Add(() => ((NewItem)item).Item.Comment = new ItemComment { Comment = comment });
        }

        public void SetProductItemCustomName(string customName, IOrder order, INewOrderProductItemStub item)
        {
            changes.Add(() => ((NewItem)item).Item.ProductCustomName = customName);
        }

        public void CreateJournalEvent(string source, Severity severity, string text, IOrder order)
        {
            // Only the text is kept, while the front program's journal event also carries the
            // source, severity and order.
            changes.Add(() => operations.JournalEvents.Add(text));
        }
    }
}
