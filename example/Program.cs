/*
 * Runs the plugin against an in-memory host. It builds a menu and an order of three of its
 * products, then loads the plugin only for the step into payment. Afterwards it prints the order's
 * items, its discounts and the checked-in guest, all read from the same order object the plugin
 * worked on.
 */
using System;
using Resto.Front.Api;
using SailPlayPlugin.App;
using SailPlayPlugin.App.Extensions;

namespace SailPlayPlugin.Example
{
    /// <summary>
    /// The host's part: a menu and an order, the plugin loaded, going to payment, the order printed after.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var host = new InMemoryHost();
            host.AddMenuProduct("1001", "Капучино", 150);
            host.AddMenuProduct("1002", "Латте", 170);
            host.AddMenuProduct("1003", "Круассан", 120);
            host.AddMenuProduct("1004", "Чизкейк", 250);
            host.AddMenuProduct("1005", "Американо", 120);
            // The order holds the products with codes 1001, 1002 and 1004. Codes 1003 and 1005 are
            // on the menu but not in the order.
            var order = host.CreateOrder("1001", "1002", "1004");

            // The plugin is disposed when this block ends, so the printing below reads the order
            // as the plugin left it.
            using (host.LoadPlugin<Plugin>())
            {
                // GoToPayment answers true to go on to payment and false when it is cancelled.
                Console.WriteLine(host.GoToPayment(order.Id) ? "Переход к оплате" : "Оплата отменена");
            }

            foreach (var item in order.Items)
                Console.WriteLine($"{item.Product.Name} x{item.Amount} по {item.Price}");
            foreach (var discount in order.Discounts)
                Console.WriteLine($"Скидка {discount.Name}: {discount.Sum}");
            // This is null when no guest was checked in to the order, which is why the printout
            // has its own branch for that case.
            var checkinData = order.GetCheckinData();
            Console.WriteLine(checkinData == null ? "Гость не выбран" : $"Гость: {checkinData.UserPhone} {checkinData.FirstName}, баллов {checkinData.TotalPoints}");
        }
    }
}
