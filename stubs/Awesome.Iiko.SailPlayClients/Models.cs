// In-memory replacement of the SailPlay loyalty service and its client library (the real ones can't be had here): called members only.
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;

namespace Awesome.Iiko.SailPlayClients
{
    public class Responce<T> { public T Data { get; set; } }
}

namespace Awesome.Iiko.SailPlayClients.ResponceContent
{
    public class UserData
    {
        public ResponceStatus Status { get; set; }
        public string OriginUserId { get; set; } // card number
        public string Phone { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public Gender Sex { get; set; }
        public DateTime? BirthDate { get; set; }
        public UserPoints Points { get; set; }
        public List<string> Tags { get; set; }
        public List<Purchase> Purchases { get; set; }
        public List<PointsEvent> PointsEvents { get; set; }
    }

    public class SmsCodeData
    {
        public ResponceStatus Status { get; set; }
        public string SmsCode { get; set; }
    }
}

namespace Awesome.Iiko.SailPlayClients.Models
{
    public class UserPoints { public int Confirmed { get; set; } }

    public class Purchase
    {
        public DateTime Date { get; set; }
        public decimal Sum { get; set; }
        public List<PurchaseProduct> Products { get; set; }
    }

    public class PurchaseProduct
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
    }

    public class PointsEvent
    {
        public DateTime Date { get; set; }
        public int Points { get; set; } // negative for a write-off
        public string Description { get; set; }
    }

    public class Privilege
    {
        public string Tag { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class MarketingActionInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Promocode { get; set; }
        public string Tag { get; set; }
        public decimal MinOrderSum { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountSum { get; set; }
        public string GiftProductCode { get; set; }
    }

    // One order line: Amount x Price.
    public class CalculationItem
    {
        public string Code { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
    }

    public class CalculationResult
    {
        public decimal Discount { get; set; }
        public List<MarketingActionInfo> Actions { get; set; } = new List<MarketingActionInfo>();
        public List<string> GiftProductCodes { get; set; } = new List<string>();
    }
}
