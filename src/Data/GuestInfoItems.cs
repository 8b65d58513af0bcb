using System;

namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// A menu product shown on the guest info screen.
    /// </summary>
    public class Product
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class MarketingAction
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class OrderHistory
    {
        public DateTime Date { get; set; }
        public decimal Sum { get; set; }
        /// <summary>
        /// The purchase's products in one line.
        /// </summary>
        public string Products { get; set; }
    }

    public class PointsHistory
    {
        public DateTime Date { get; set; }
        public int Points { get; set; }
        public string Description { get; set; }
    }

    public class PrivilegeItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
