/*
 * Collects a guest's phone or card number for an order and looks the guest up through the SailPlay
 * user client. On success it stores the result on the order as check-in data and shows the guest
 * info screen. The two inputs exclude each other: setting either one disables the other, and only
 * a blank keyboard result or ClearingInputs enables both again. The constructor pre-fills
 * whichever identifier the order already holds. A failed lookup or empty input shows a
 * three-second error and leaves the operator on this screen.
 */
using Awesome.Iiko.SailPlayClients;
using Awesome.Iiko.SailPlayClients.Params;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;
using System;
using System.Collections.Generic;

namespace SailPlayPlugin.App.Wpf.Models
{
    class GuestCheckinModel : BaseModel
    {
        private string _phone = String.Empty;
        public string Phone
        {
            get => _phone;
            set
            {
                // The value must not be null, since Replace is called on it. A number longer than
                // 11 digits that starts with 79 is cut to 11, so 790011122334 becomes 79001112233.
                // The length check also guarantees that indexes 0 and 1 exist.
                _phone = value.Replace("+", "");

                if (_phone.Length > 11 && _phone[0] == '7' && _phone[1] == '9')
                {
                    _phone = _phone.Substring(0, 11);
                }

                // Any assignment, even an empty one, disables the card input, so code that clears
                // the phone must enable the card input again afterwards.
                IsCardNumberEnabled = false;
                OnPropertyChanged(nameof(Phone));
            }
        }

        private string _cardNumber = String.Empty;
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                _cardNumber = value;
                // The card number is stored as given, with no normalisation, and it locks the
                // phone input.
                IsPhoneEnabled = false;
                OnPropertyChanged(nameof(CardNumber));
            }
        }

        private bool _isPhoneEnabled = true;
        public bool IsPhoneEnabled
        {
            get => _isPhoneEnabled;
            set
            {
                _isPhoneEnabled = value;
                OnPropertyChanged(nameof(IsPhoneEnabled));
            }
        }

        private bool _isCardNumberEnabled = true;
        public bool IsCardNumberEnabled
        {
            get => _isCardNumberEnabled;
            set
            {
                _isCardNumberEnabled = value;
                OnPropertyChanged(nameof(IsCardNumberEnabled));
            }
        }

        private readonly Guid _orderId;
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;
        private readonly Action<Exception> _onError;

        public GuestCheckinModel() : base()
        {

        }

        public GuestCheckinModel(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) : this()
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;

            // Pre-fills from check-in data already on the order. The phone takes precedence over
            // OriginId, and assigning through the properties also disables the other input.
            var checkinData = _operationService.GetOrderById(_orderId).GetCheckinData();
            if (checkinData != null)
            {
                if (!String.IsNullOrWhiteSpace(checkinData.UserPhone))
                {
                    Phone = checkinData.UserPhone;
                }
                else if (!String.IsNullOrWhiteSpace(checkinData.OriginId))
                {
                    CardNumber = checkinData.OriginId;
                }
            }
        }

        public void ShowPhoneKeyboard()
        {
            try
            {
                // The keyboard result goes through the Phone setter, so the + removal, truncation
                // and card lock all apply. A blank result enables both inputs again so either can
                // be chosen.
                Phone = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_phone_number_title"), Phone.Replace("+", ""), 12);
                if (String.IsNullOrWhiteSpace(Phone))
                {
                    IsPhoneEnabled = true;
                    IsCardNumberEnabled = true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void ShowCardNumberKeyboard()
        {
            try
            {
                // Same flow as the phone keyboard, except the card number is stored unchanged.
                CardNumber = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_card_number_title"), CardNumber, 10);
                if (String.IsNullOrWhiteSpace(CardNumber))
                {
                    IsPhoneEnabled = true;
                    IsCardNumberEnabled = true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void ClearingInputs()
        {
            // Order matters: each setter disables the other input, so after these two lines both
            // inputs are disabled, and the next two lines enable them again.
            Phone = String.Empty;
            CardNumber = String.Empty;
            IsPhoneEnabled = true;
            IsCardNumberEnabled = true;
        }

        public void GoToBackPopUp()
        {
            // There is no try/catch here, so a failure while showing the selector propagates to
            // the command.
            PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId, _viewManager, _operationService, _onError));
        }

        public void ClosePopUp()
        {
            try
            {
                // The finally block ends the view session even if the cancellation callback
                // throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        public void GoToUserInfo()
        {
            var order = _operationService.GetOrderById(_orderId);

            // The phone takes precedence; the card number is used only when the phone is blank.
            if (!String.IsNullOrWhiteSpace(Phone))
            {
                var responseUserInfo = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, Phone), 1).Data;
                // A null payload or any status other than Success counts as failure: the error
                // names the phone, and the method returns without touching the order.
                if (responseUserInfo == null || responseUserInfo.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
                {
                    _operationService.AddErrorMessage(String.Format(CultureHelper.GetCultureString("string_failed_get_user_phone_number_info"), Phone),
                        "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                // For a phone check-in, the SMS verification flag comes from the plugin config and
                // OriginId comes from the lookup.
                order.SetCheckinData(new CheckinData() { IsNeedSmsVerification = PluginContext.Config.IsEnabledPhoneCheckinSmsVerefication, UserPhone = Phone, OriginId = responseUserInfo.OriginUserId, TotalPoints = responseUserInfo.Points.Confirmed, FirstName = responseUserInfo.FirstName, MiddleName = responseUserInfo.MiddleName }, _operationService);
            }

            else if (!String.IsNullOrWhiteSpace(CardNumber))
            {
                var responseUserInfo = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.CardNumber, CardNumber), 1).Data;
                if (responseUserInfo == null || responseUserInfo.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
                {
                    _operationService.AddErrorMessage(String.Format(CultureHelper.GetCultureString("string_failed_get_user_card_number_info"), CardNumber),
                        "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                // For a card check-in, SMS verification is always off, the card number becomes
                // OriginId and the phone comes from the lookup.
                order.SetCheckinData(new CheckinData() { IsNeedSmsVerification = false, UserPhone = responseUserInfo.Phone, OriginId = CardNumber, TotalPoints = responseUserInfo.Points.Confirmed, FirstName = responseUserInfo.FirstName, MiddleName = responseUserInfo.MiddleName }, _operationService);

            }
            else
            {
                // Without a phone or card nobody is checked in, so the screen stays open.
                _operationService.AddErrorMessage(CultureHelper.GetCultureString("string_you_must_enter_phone_or_card_number"),
                    "SailPlayPlugin", TimeSpan.FromSeconds(3));
                return;
            }

            // Reached only after a successful lookup.
            PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId, _viewManager, _operationService, _onError));
        }
    }
}
