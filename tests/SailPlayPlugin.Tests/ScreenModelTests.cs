/*
 * Drives the screen models for checkin, guest profile, registration, new card and promo code
 * without a window, against the in-memory host with the plugin loaded and the stub SailPlay
 * clients. The models are built from an order id (or null) and the host passed twice, and the
 * checks read back model properties, data kept on the order and the error texts the host recorded.
 * The SMS tests read the code from what the stub sender prints and wait in real time for the
 * models' send countdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Awesome.Iiko.SailPlayClients.Enums;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Models;
using Xunit;

namespace SailPlayPlugin.Tests
{
    /// <summary>
    /// The screens' logic that runs without a window.
    /// </summary>
    public class ScreenModelTests
    {
        [Fact]
        public void CheckinIsPrefilledFromTheOrderPhoneBeforeCard()
        {
            var host = TestHost.Start();
            var byPhone = host.CreateOrder("1001").SetCheckinData(new CheckinData { UserPhone = "+790011122334", OriginId = "1000001" }, host);
            var byCard = host.CreateOrder("1001").SetCheckinData(new CheckinData { OriginId = "1000001" }, host);

            var phoneModel = new GuestCheckinModel(byPhone.Id, host, host, null);
            var cardModel = new GuestCheckinModel(byCard.Id, host, host, null);

            // The phone '+790011122334' is shown as 79001112233, without the plus and the twelfth
            // digit; with a phone present the card field stays empty and locked, and with only a
            // card the card is filled and the phone locked.
            Assert.Equal(("79001112233", "", false), (phoneModel.Phone, phoneModel.CardNumber, phoneModel.IsCardNumberEnabled));
            Assert.Equal(("", "1000001", false), (cardModel.Phone, cardModel.CardNumber, cardModel.IsPhoneEnabled));
        }

        [Fact]
        public void ProfileIsLoadedFromTheGuest()
        {
            var host = TestHost.Start();

            var model = new GuestProfileModel("79001112233", null, host, host, null);

            Assert.Equal(("Иван", "Смирнов", "Петрович", "05031990", Gender.male), (model.FirstName, model.LastName, model.MiddleName, model.BirthDate, model.Gender));
            // BirthDate holds the typed form ddMMyyyy, while CorrectBirthDate gives yyyy-MM-dd,
            // the form the stub UserClient parses on update.
            Assert.Equal("1990-03-05", model.CorrectBirthDate);
        }

        [Fact]
        public void BirthDateMustBeARealDayBeforeToday()
        {
            var model = new GuestProfileModel();
            bool IsValid(string birthDate)
            {
                model.BirthDate = birthDate;
                return model.IsValidDate;
            }

            // 29 February 2000 exists because 2000 is a leap year; seven digits, 30 February,
            // tomorrow and today itself are rejected, so a valid date lies strictly before today.
            Assert.True(IsValid("29022000"));
            Assert.False(IsValid("0503199"));
            Assert.False(IsValid("30022000"));
            Assert.False(IsValid(DateTime.Today.AddDays(1).ToString("ddMMyyyy")));
            Assert.False(IsValid(DateTime.Today.ToString("ddMMyyyy")));
        }

        [Fact]
        public void SmsCodeIsCheckedAndResetByANewPhone()
        {
            var host = TestHost.Start();
            var model = new GuestRegistrationModel(null, host, host, null) { Phone = "79007778899" };
            var console = new StringWriter();
            var standardOutput = Console.Out;
            // The stub sender prints the code to the console, so output is captured here and
            // restored in finally even if sending throws, keeping later output on the real
            // console.
            Console.SetOut(console);
            try
            {
                model.SendSmsCode();
            }
            finally
            {
                Console.SetOut(standardOutput);
            }
            // Taking every digit printed and removing the phone's digits leaves the four-digit
            // code.
            var sentCode = new string(console.ToString().Where(char.IsDigit).ToArray()).Replace(model.Phone, "");
            // Waits up to a second for the countdown to start before checking that sending is
            // blocked.
            SpinWait.SpinUntil(() => model.NumberSecondsBeforeSending > 0, 1000);
            Assert.False(model.CanSendSms);

            // Picks a wrong code that surely differs from the sent one, whatever that was.
            model.Code = sentCode == "0000" ? "1111" : "0000";
            Assert.False(model.IsCorrectSmsCode);
            Assert.Equal("Неверный СМС код", host.Errors.Last());
            model.Code = sentCode;
            Assert.True(model.IsCorrectSmsCode);

            // A new phone must clear the entered code, allow sending again and make the old code
            // wrong; these checks come after 1.1 seconds of waiting.
            model.Phone = "79007778800";
            Thread.Sleep(1100);
            Assert.Equal("", model.Code);
            Assert.True(model.CanSendSms);
            model.Code = sentCode;
            Assert.False(model.IsCorrectSmsCode);
        }

        [Fact]
        public void NewCardSmsCanBeSentAgainAfterANewPhone()
        {
            var host = TestHost.Start();
            var model = new NewCardModel(null, host, host, null) { Phone = "79001112233" };

            model.SendSmsCode();
            SpinWait.SpinUntil(() => model.NumberSecondsBeforeSending > 0, 1000);
            Assert.False(model.CanSendSms);

            // As on registration, a new phone lifts the sending block, checked after 1.1 seconds.
            model.Phone = "79007778800";
            Thread.Sleep(1100);
            Assert.True(model.CanSendSms);
        }

        [Fact]
        public void PromocodePopUpKeepsOnlyACodeThatAnActionKnows()
        {
            var host = TestHost.Start();
            var order = host.CreateOrder("1001");
            var model = new OrderPromocodeModel(order.Id, host, host, null) { Promocode = "NOSUCHCODE" };

            model.ApplyPromocode();
            Assert.False(model.IsPromoCodeApplied);
            // The rejection is the first error on this fresh host, and no code is then kept on the
            // order.
            Assert.Equal("Промокод 'NOSUCHCODE' не может быть применен к заказу", host.Errors.Single());
            Assert.Null(order.GetPromocode());

            model.Promocode = "sale10";
            model.ApplyPromocode();
            Assert.True(model.IsPromoCodeApplied);
            // The lowercase 'sale10' is accepted and kept on the order as typed.
            Assert.Equal("sale10", order.GetPromocode());
        }
    }
}
