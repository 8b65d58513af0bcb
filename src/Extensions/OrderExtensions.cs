using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Logics;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Resto.Front.Api;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;

namespace SailPlayPlugin.App.Extensions
{
    /// <summary>
    /// Loyalty data kept on the order and the loyalty result applied to it; each step answers with the order as it now is.
    /// </summary>
    public static class OrderExtensions
    {
        private const string CheckinDataKey = "SailPlay.CheckinData";
        private const string PromocodeKey = "SailPlay.Promocode";
        private const string MarketingActionResultKey = "SailPlay.MarketingActionResult";
        private const string SailPlayDiscountName = "SailPlay";

        public static CheckinData GetCheckinData(this IOrder order) => Read<CheckinData>(order.GetData(CheckinDataKey));

        /// <summary>
        /// Keeps the checked-in guest on the order; null removes it.
        /// </summary>
        public static IOrder SetCheckinData(this IOrder order, CheckinData checkinData, IOperationService operationService) =>
            Keep(order, CheckinDataKey, checkinData, operationService);

        /// <summary>
        /// The guest's key in the loyalty service: the phone, else the card.
        /// </summary>
        public static KeyValuePair<UserIdParam, object> GetUserId(this CheckinData checkinData) =>
            !String.IsNullOrWhiteSpace(checkinData.UserPhone)
                ? new KeyValuePair<UserIdParam, object>(UserIdParam.phone, checkinData.UserPhone)
                : new KeyValuePair<UserIdParam, object>(UserIdParam.card, checkinData.OriginId);

        public static string GetPromocode(this IOrder order) => order.GetData(PromocodeKey);

        /// <summary>
        /// Keeps the promo code on the order when the calculation applies an action for it; else shows why not.
        /// </summary>
        public static bool ApplyPromocode(this IOrder order, string promocode, IOperationService operationService)
        {
            if (!order.CalculateMarketingActions(promocode).Actions.Any(a => !String.IsNullOrEmpty(a.Promocode)))
            {
                operationService.AddErrorMessage($"Промокод '{promocode}' не может быть применен к заказу", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                return false;
            }

            operationService.SetOrderData(order, PromocodeKey, promocode);
            return true;
        }

        public static IOrder ClearPromocodeData(this IOrder order, IOperationService operationService)
        {
            operationService.SetOrderData(order, PromocodeKey, null);
            return operationService.GetOrderById(order.Id);
        }

        /// <summary>
        /// The marketing actions for the order's items with the checked-in guest, if any, and the promo code.
        /// </summary>
        public static CalculationResult CalculateMarketingActions(this IOrder order, string promocode)
        {
            var checkinData = order.GetCheckinData();
            var userInfo = checkinData == null ? null : PluginContext.UserClient.GetUserInfo(checkinData.GetUserId(), 0).Data;
            var items = order.Items.Select(i => new CalculationItem { Code = i.Product.Code, Amount = i.Amount, Price = i.Price });

            return MarketingActionsCalculator.Calculate(PluginContext.UserClient.GetMarketingActions().Data, items,
                userInfo?.Status == ResponceStatus.Success ? userInfo : null, promocode);
        }

        public static CalculationResult GetMarketingActionResult(this IOrder order) =>
            Read<CalculationResult>(order.GetData(MarketingActionResultKey));

        /// <summary>
        /// Calculates the marketing actions with the promo code kept on the order and keeps the result with it.
        /// </summary>
        public static IOrder MarketingActionCalc(this IOrder order, IOperationService operationService) =>
            Keep(order, MarketingActionResultKey, order.CalculateMarketingActions(order.GetPromocode()), operationService);

        /// <summary>
        /// Adds the calculated gifts, free of charge, that the order does not hold yet.
        /// </summary>
        public static IOrder ProcessingAddingGiftsToOrder(this IOrder order, IOperationService operationService)
        {
            var giftCodes = order.GetMarketingActionResult()?.GiftProductCodes ?? new List<string>();
            foreach (var code in giftCodes.Where(code => !order.Items.Any(i => i.Product.Code == code && i.Price == 0)))
            {
                var product = operationService.GetActiveProducts().FirstOrDefault(p => p.Code == code);
                if (product != null)
                {
                    operationService.AddOrderItem(order, product, 1, 0);
                }
            }

            return operationService.GetOrderById(order.Id);
        }

        /// <summary>
        /// Sets the order's loyalty discount: the calculated discount plus the points written off, at most the order's sum.
        /// </summary>
        public static IOrder AddSailPlayDiscount(this IOrder order, int points, IOperationService operationService)
        {
            var discount = (order.GetMarketingActionResult()?.Discount ?? 0) + points;
            operationService.SetOrderDiscount(order, SailPlayDiscountName, Math.Min(discount, order.Sum));
            return operationService.GetOrderById(order.Id);
        }

        private static T Read<T>(string xml) where T : class =>
            xml == null ? null : (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));

        private static IOrder Keep<T>(IOrder order, string key, T value, IOperationService operationService) where T : class
        {
            string xml = null;
            if (value != null)
            {
                var writer = new StringWriter();
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                xml = writer.ToString();
            }

            operationService.SetOrderData(order, key, xml);
            return operationService.GetOrderById(order.Id);
        }
    }
}
