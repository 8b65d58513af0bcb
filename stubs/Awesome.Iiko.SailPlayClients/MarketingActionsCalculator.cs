// In-memory replacement of the SailPlay loyalty service and its client library (the real ones can't be had here): called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.ResponceContent;

namespace Awesome.Iiko.SailPlayClients.Logics
{
    public static class MarketingActionsCalculator
    {
        public static CalculationResult Calculate(IEnumerable<MarketingActionInfo> actions, IEnumerable<CalculationItem> items, UserData user, string promocode)
        {
            var sum = items.Sum(i => i.Amount * i.Price);
            var code = (promocode ?? "").Trim();
            var result = new CalculationResult();
            foreach (var a in actions)
            {
                if (!string.IsNullOrEmpty(a.Promocode) && !string.Equals(a.Promocode.Trim(), code, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.IsNullOrEmpty(a.Tag) && user?.Tags?.Contains(a.Tag) != true) continue;
                if (a.MinOrderSum > 0 && a.MinOrderSum > sum) continue;
                result.Actions.Add(a);
                result.Discount += sum * a.DiscountPercent / 100 + a.DiscountSum;
                if (!string.IsNullOrEmpty(a.GiftProductCode)) result.GiftProductCodes.Add(a.GiftProductCode);
            }
            result.Discount = Math.Min(result.Discount, sum);
            return result;
        }
    }
}
