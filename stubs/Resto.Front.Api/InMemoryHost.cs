// Stand-in for the host program (the point-of-sale front) behind its plugin API: a menu, orders, the messages
// it was asked to show and a keyboard that asks on the console. Used by the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// Plays the host for a plugin run: a menu, orders kept by id, the before-payment handlers and
    /// plugin menu items the plugin registers, and the error and notification texts it shows, kept
    /// in Errors and Notifications for tests to check. The object is its own operation service and
    /// view manager, so the plugin reaches the same state through Operations and through the view
    /// manager its handlers get. LoadPlugin passes the host to the plugin's constructor;
    /// GoToPayment runs the handlers in the order they were added and stops at the first exception,
    /// answering false. Disposing a registration removes it.
    /// </summary>
    public class InMemoryHost : IFrontHost, IOperationService, IViewManager
    {
        private readonly List<Product> _menu = new List<Product>();
        private readonly Dictionary<Guid, Order> _orders = new Dictionary<Guid, Order>();
        private readonly List<Action<IOrder, IViewManager>> _beforePaymentHandlers = new List<Action<IOrder, IViewManager>>();
        private readonly Dictionary<string, Action<IViewManager>> _menuItems = new Dictionary<string, Action<IViewManager>>();

        public List<string> Errors { get; } = new List<string>();
        public List<string> Notifications { get; } = new List<string>();
        public IOperationService Operations => this;

        public void AddMenuProduct(string code, string name, decimal price) => _menu.Add(new Product(code, name, price));

        public IOrder CreateOrder(params string[] productCodes)
        {
            var order = new Order();
            _orders.Add(order.Id, order);
            foreach (var code in productCodes)
            {
                var product = _menu.First(p => p.Code == code);
                AddOrderItem(order, product, 1, product.Price);
            }
            return order;
        }

        public T LoadPlugin<T>() where T : IFrontPlugin => (T)Activator.CreateInstance(typeof(T), this);

        /// <summary>
        /// Runs the plugins' handlers before the payment screen; answers false when one of them cancels.
        /// </summary>
        public bool GoToPayment(Guid orderId)
        {
            try
            {
                foreach (var handler in _beforePaymentHandlers)
                {
                    handler(_orders[orderId], this);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Переход к оплате отменен: {e.GetType().Name}");
                return false;
            }
        }

        public void OpenPluginMenuItem(string caption) => _menuItems[caption](this);

        public IDisposable RegisterBeforePaymentHandler(Action<IOrder, IViewManager> handler)
        {
            _beforePaymentHandlers.Add(handler);
            return new Subscription(() => _beforePaymentHandlers.Remove(handler));
        }

        public IDisposable AddPluginMenuItem(string caption, Action<IViewManager> handler)
        {
            _menuItems.Add(caption, handler);
            return new Subscription(() => _menuItems.Remove(caption));
        }

        public IOrder GetOrderById(Guid orderId) => _orders[orderId];

        public IReadOnlyList<IProduct> GetActiveProducts() => _menu;

        public void AddOrderItem(IOrder order, IProduct product, decimal amount, decimal price) =>
            _orders[order.Id].ItemList.Add(new OrderItem(product, amount, price));

        public void SetOrderDiscount(IOrder order, string name, decimal sum)
        {
            var discounts = _orders[order.Id].DiscountList;
            discounts.RemoveAll(d => d.Name == name);
            if (sum != 0)
            {
                discounts.Add(new Discount(name, sum));
            }
        }

        public void SetOrderData(IOrder order, string key, string value)
        {
            if (value == null)
                _orders[order.Id].Data.Remove(key);
            else
                _orders[order.Id].Data[key] = value;
        }

        public void AddErrorMessage(string message, string title, TimeSpan duration)
        {
            Errors.Add(message);
            Console.WriteLine($"[{title}] Ошибка: {message}");
        }

        public void AddNotificationMessage(string message, string title, TimeSpan duration)
        {
            Notifications.Add(message);
            Console.WriteLine($"[{title}] {message}");
        }

        /// <summary>
        /// Asks on the console; an empty line clears the text, the end of input keeps it.
        /// </summary>
        public string ShowKeyboard(string title, string text, int maxLength)
        {
            Console.Write($"{title} [{text}]: ");
            var line = Console.ReadLine() ?? text;
            return line.Length > maxLength ? line.Substring(0, maxLength) : line;
        }

        private class Order : IOrder
        {
            public readonly List<OrderItem> ItemList = new List<OrderItem>();
            public readonly List<Discount> DiscountList = new List<Discount>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public Guid Id { get; } = Guid.NewGuid();
            public IReadOnlyList<IOrderItem> Items => ItemList;
            public IReadOnlyList<IDiscount> Discounts => DiscountList;
            public decimal Sum => ItemList.Sum(i => i.Amount * i.Price);
            public string GetData(string key) => Data.TryGetValue(key, out var value) ? value : null;
        }

        private class Product : IProduct
        {
            public Product(string code, string name, decimal price) { Code = code; Name = name; Price = price; }
            public string Code { get; }
            public string Name { get; }
            public decimal Price { get; }
        }

        private class OrderItem : IOrderItem
        {
            public OrderItem(IProduct product, decimal amount, decimal price) { Product = product; Amount = amount; Price = price; }
            public IProduct Product { get; }
            public decimal Amount { get; }
            public decimal Price { get; }
        }

        private class Discount : IDiscount
        {
            public Discount(string name, decimal sum) { Name = name; Sum = sum; }
            public string Name { get; }
            public decimal Sum { get; }
        }

        private class Subscription : IDisposable
        {
            private readonly Action _unsubscribe;
            public Subscription(Action unsubscribe) => _unsubscribe = unsubscribe;
            public void Dispose() => _unsubscribe();
        }
    }
}
