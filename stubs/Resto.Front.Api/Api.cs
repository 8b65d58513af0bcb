// Stand-in for the host program's plugin API (Resto.Front.Api): only the members that the plugin calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The plugin's start class; the host creates it with itself as the only argument and disposes it on unload.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IFrontHost
    {
        IOperationService Operations { get; }

        /// <summary>
        /// The handler runs before the payment screen opens for an order; an exception it throws cancels going to payment.
        /// </summary>
        IDisposable RegisterBeforePaymentHandler(Action<IOrder, IViewManager> handler);

        IDisposable AddPluginMenuItem(string caption, Action<IViewManager> handler);
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        IReadOnlyList<IProduct> GetActiveProducts();
        void AddOrderItem(IOrder order, IProduct product, decimal amount, decimal price);
        /// <summary>
        /// Sets the order's one discount of that name; a sum of zero removes it.
        /// </summary>
        void SetOrderDiscount(IOrder order, string name, decimal sum);
        /// <summary>
        /// Keeps a value on the order under the key; null removes it.
        /// </summary>
        void SetOrderData(IOrder order, string key, string value);
        void AddErrorMessage(string message, string title, TimeSpan duration);
        void AddNotificationMessage(string message, string title, TimeSpan duration);
    }

    public interface IOrder
    {
        Guid Id { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IDiscount> Discounts { get; }
        /// <summary>
        /// Sum of the items before discounts.
        /// </summary>
        decimal Sum { get; }
        string GetData(string key);
    }

    public interface IOrderItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
    }

    public interface IProduct
    {
        string Code { get; }
        string Name { get; }
        decimal Price { get; }
    }

    public interface IDiscount
    {
        string Name { get; }
        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>
        /// Shows the host's on-screen keyboard and answers with the text entered, at most maxLength characters.
        /// </summary>
        string ShowKeyboard(string title, string text, int maxLength);
    }
}
