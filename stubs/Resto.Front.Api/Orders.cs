// Stand-in for the front program's order types (see PluginContext.cs).
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyDictionary<string, string> ExternalData { get; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        bool Deleted { get; }
    }

    public interface IOrderCookingItem : IOrderRootItem
    {
    }

    public interface IOrderProductItem : IOrderCookingItem
    {
        IProduct Product { get; }
        IOrderGuest Guest { get; }
        decimal Amount { get; }
        OrderItemStatus Status { get; }
        IOrderItemComment Comment { get; }
        string ProductCustomName { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderModifierItem
    {
        decimal Amount { get; }
        IProduct Product { get; }
        IProductGroup ProductGroup { get; }
    }

    public interface IOrderItemComment
    {
        string Comment { get; }
    }

    public interface IOrderGuest
    {
        string Name { get; }
    }

    public interface IProduct
    {
        string Name { get; }
        string ForeignName { get; }
    }

    public interface IProductGroup
    {
    }

    public enum OrderItemStatus
    {
        WaitingCooking,
        Printed
    }

    public interface IRemovalType
    {
        string Name { get; }
        WriteoffType WriteoffType { get; }
    }

    public enum WriteoffType
    {
        None
    }

    public class WriteoffOptions
    {
        public static WriteoffOptions WithoutWriteoff(IRemovalType removalType)
        {
            return new WriteoffOptions();
        }
    }
}

namespace Resto.Front.Api.Extensions
{
    using Resto.Front.Api.Data.Orders;

    public static class OrderExtensions
    {
        /// <summary>
        /// The order's external data under that key, or null when there is none.
        /// </summary>
        public static string TryGetOrderExternalDataByKey(this IOrder order, string key)
        {
            return order.ExternalData.TryGetValue(key, out string value) ? value : null;
        }
    }
}
