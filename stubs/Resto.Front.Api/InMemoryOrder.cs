// Stand-in for the front program: the orders and products the in-memory host holds.
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.InMemory
{
    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string ForeignName { get; set; }
    }

    public class Guest : IOrderGuest
    {
        public string Name { get; set; }
    }

    public class ItemComment : IOrderItemComment
    {
        public string Comment { get; set; }
    }

    public class Modifier : IOrderModifierItem
    {
        public decimal Amount { get; set; }
        public IProduct Product { get; set; }
        public IProductGroup ProductGroup { get; set; }
    }

    public class OrderItem : IOrderProductItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public IOrderGuest Guest { get; set; }
        public decimal Amount { get; set; }
        public OrderItemStatus Status { get; set; }
        public IOrderItemComment Comment { get; set; }
        public string ProductCustomName { get; set; }
        public List<IOrderModifierItem> Modifiers { get; } = new List<IOrderModifierItem>();
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => Modifiers;
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public List<OrderItem> ProductItems { get; } = new List<OrderItem>();
        public IReadOnlyList<IOrderRootItem> Items => ProductItems;
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
        IReadOnlyDictionary<string, string> IOrder.ExternalData => ExternalData;
    }
}
