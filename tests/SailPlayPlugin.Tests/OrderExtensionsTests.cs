/*
 * Checks the order extension methods against the in-memory host with the plugin loaded: checkin
 * data kept on the order, the promo code, marketing-action discounts and gifts, and points written
 * off into the one discount.
 */
using System.Linq;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Models;
using Xunit;

namespace SailPlayPlugin.Tests
{
    public class OrderExtensionsTests
    {
        [Fact]
        public void CheckinDataIsKeptOnTheOrderAndRemoved()
        {
            var host = TestHost.Start();
            var order = host.CreateOrder("1001")
                .SetCheckinData(new CheckinData { UserPhone = "79001112233", OriginId = "1000001", TotalPoints = 500, IsNeedSmsVerification = true }, host);

            var checkinData = order.GetCheckinData();
            Assert.Equal(("79001112233", "1000001", 500, true), (checkinData.UserPhone, checkinData.OriginId, checkinData.TotalPoints, checkinData.IsNeedSmsVerification));
            // With null, SetCheckinData removes the kept data, and the order it returns then gives
            // null from GetCheckinData.
            Assert.Null(order.SetCheckinData(null, host).GetCheckinData());
        }

        // Order 1001 + 1002 = 320: the promo code takes 10 %, the student's tag 50 from 300, the VIP tag gives a croissant.
        [Theory]
        [InlineData(null, null, 0, "")]
        [InlineData(null, "SALE10", 32, "")]
        [InlineData("79004445566", null, 50, "")]
        [InlineData("79001112233", null, 0, "1003")]
        public void PaymentGetsTheActionsDiscountAndGifts(string phone, string promocode, decimal discount, string gifts)
        {
            var host = TestHost.Start();
            var order = host.CreateOrder("1001", "1002");
            if (phone != null)
                order = order.SetCheckinData(new CheckinData { UserPhone = phone }, host);
            if (promocode != null)
                Assert.True(order.ApplyPromocode(promocode, host));

            order = order.MarketingActionCalc(host).ProcessingAddingGiftsToOrder(host).AddSailPlayDiscount(0, host);
            // The chain runs a second time over the same order, so a discount or gift that stacked
            // on recalculation would break the expected values.
            order = order.MarketingActionCalc(host).ProcessingAddingGiftsToOrder(host).AddSailPlayDiscount(0, host);

            Assert.Equal(discount, order.Discounts.Sum(d => d.Sum));
            // Gifts are told apart from bought items by a price of zero; with none, the joined
            // codes are an empty string.
            Assert.Equal(gifts, string.Join(",", order.Items.Where(i => i.Price == 0).Select(i => i.Product.Code)));
        }

        [Fact]
        public void PointsWrittenOffAddToTheDiscountUpToTheOrderSum()
        {
            var host = TestHost.Start();
            var order = host.CreateOrder("1001", "1002")
                .SetCheckinData(new CheckinData { UserPhone = "79004445566" }, host)
                .MarketingActionCalc(host);

            // With the action's 50 already on the order, writing off 100 points gives one discount
            // of 150 rather than a second entry.
            Assert.Equal(150, order.AddSailPlayDiscount(100, host).Discounts.Single().Sum);
            // Writing off 300 would make 350, but the discount stops at the order sum of 320.
            Assert.Equal(320, order.AddSailPlayDiscount(300, host).Discounts.Single().Sum);
        }
    }
}
