/*
 * Drives a touch-screen dialog that issues a new loyalty card to a guest. The operator enters a
 * phone number, requests an SMS code, types the code back, then enters a card number and registers
 * it. Property setters chain into each other: changing the phone resets the code and the cooldown,
 * and a four-digit code is checked at once against the code returned by the send call. SendSmsCode
 * starts a background worker that counts a 30-second cooldown through NumberSecondsBeforeSending,
 * which also sets the button text and CanSendSms. NewCardRegistration needs a confirmed code, then
 * binds the card to the phone's account and routes to the next view.
 */
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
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
using System.ComponentModel;
using System.Threading;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// View model bound to the new-card view; every UI-visible change goes through
    /// OnPropertyChanged from BaseModel.
    /// </summary>
    class NewCardModel : BaseModel
    {
        #region Поля

        /// <summary>
        /// Shown whenever the cooldown counter is zero; the NumberSecondsBeforeSending setter
        /// switches back to it.
        /// </summary>
        private const string SendSmsButtonDefaultText = "Отправить\nСМС код";

        /// <summary>
        /// Null means the dialog runs outside an order: GoToBack closes the window, and
        /// registration attaches no checkin data.
        /// </summary>
        public readonly Guid? _orderId;

        private readonly IViewManager _viewManager;

        private readonly IOperationService _operationService;

        /// <summary>
        /// Handed on to every view this model opens; ClosePopUp reports cancellation through it.
        /// </summary>
        private readonly Action<Exception> _onError;


        private bool _isCorrectSmsCode;

        private int _numberSecondsBeforeSending;

        private string _phone;

        private string _code;

        private string _cardNumber;

        private string _resendButtonText;

        /// <summary>
        /// Code returned by the send call. It is cleared when the phone changes, so a code sent to
        /// one number cannot confirm another.
        /// </summary>
        private string _sendedSmsCode;

        /// <summary>
        /// Holds only the latest worker; older workers compare themselves with this field and stop
        /// when they no longer match.
        /// </summary>
        private BackgroundWorker _sendCodeBackgroundWorker;

        #endregion

        #region Props

        public bool IsCorrectSmsCode
        {
            get
            {
                return _isCorrectSmsCode;
            }
            set
            {
                _isCorrectSmsCode = value;
                OnPropertyChanged(nameof(IsCorrectSmsCode));
            }
        }

        public int NumberSecondsBeforeSending
        {
            get
            {
                return _numberSecondsBeforeSending;
            }
            set
            {
                _numberSecondsBeforeSending = value;
                // For example, 12 gives "12 сек." and 0 restores the default text. CanSendSms is
                // raised here because it depends on this counter.
                ResendButtonText = _numberSecondsBeforeSending > 0 ? $"{_numberSecondsBeforeSending} сек." : SendSmsButtonDefaultText;
                OnPropertyChanged(nameof(NumberSecondsBeforeSending));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }

        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                _phone = value;
                // Zeroing the counter re-enables sending at once. Clearing Code also resets
                // IsCorrectSmsCode, so a confirmation never carries over to a new number.
                NumberSecondsBeforeSending = 0;
                _sendedSmsCode = string.Empty;
                Code = string.Empty;
                OnPropertyChanged(nameof(CanSendSms));
                OnPropertyChanged(nameof(Phone));
            }
        }

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
                // Reset on every edit, so only an exact match sets it back to true. If "1234" was
                // sent, "123" stays false with no message, "1234" confirms and ends the cooldown,
                // and "1235" shows an error. Before any send, the stored code is empty or null, so
                // no four-character input can match.
                IsCorrectSmsCode = false;
                if (_code?.Length == 4)
                {
                    if (_code == _sendedSmsCode)
                    {
                        _operationService.AddNotificationMessage("Код подтвержден", "SailPlay", TimeSpan.FromSeconds(3));
                        IsCorrectSmsCode = true;
                        // Zeroing the counter makes the worker loop end on its next tick. Sending
                        // stays disabled because the code is now confirmed.
                        NumberSecondsBeforeSending = 0;
                    }
                    else
                    {
                        _operationService.AddErrorMessage("Неверный СМС код", "SailPlay", TimeSpan.FromSeconds(3));
                        IsCorrectSmsCode = false;
                    }

                }
                OnPropertyChanged(nameof(Code));
            }
        }

        public string CardNumber
        {
            get
            {
                return _cardNumber;
            }
            set
            {
                _cardNumber = value;
                OnPropertyChanged(nameof(CardNumber));
            }
        }

        public string ResendButtonText
        {
            get
            {
                return _resendButtonText;
            }
            set
            {
                _resendButtonText = value;
                OnPropertyChanged(nameof(ResendButtonText));
            }
        }

        public bool CanSendSms
        {
            get
            {
                // For example, an 11-digit phone, a zero counter and no confirmation give true. A
                // null phone makes the length comparison false.
                return _numberSecondsBeforeSending == 0 && !IsCorrectSmsCode && _phone?.Length >= 10;
            }
        }

        #endregion

        #region Код


        public NewCardModel() { }
        public NewCardModel(Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;

            _numberSecondsBeforeSending = 0;
            _phone = string.Empty;
            _code = string.Empty;
            _cardNumber = string.Empty;

            _resendButtonText = SendSmsButtonDefaultText;
        }

        public void ClosePopUp()
        {
            try
            {
                // Closing is reported to the caller as a cancellation first. The finally block
                // still closes the session if the callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        public void ShowPhoneKeyboard()
        {
            try
            {
                // The plus sign is stripped before editing, and input is limited to 12 characters.
                // Assigning Phone resets the code and cooldown even if the number is unchanged.
                Phone = KeyboardHelper.ShowKeyboard(
                _viewManager, ViewModel.Window, "Введите номер телефона", Phone.Replace("+", string.Empty), 12);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        public void ShowSmsCodeKeyboard()
        {
            try
            {

                // The four-character limit matches the length check in the Code setter, so the
                // assignment validates the code immediately.
                Code = KeyboardHelper.ShowKeyboard(
                _viewManager, ViewModel.Window, "Введите код из СМС", Code, 4);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        public void ShowCardNumberKeyboard()
        {
            try
            {
                CardNumber = KeyboardHelper.ShowKeyboard(
                _viewManager, ViewModel.Window, "Введите номер карты", CardNumber, 10);

            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        public void ClearingInput()
        {
            // Going through the Phone setter also clears the code, its confirmation and the
            // cooldown.
            Phone = string.Empty;
        }

        public void GoToBack()
        {
            // Without an order there is no action selector to return to, so the window simply
            // closes.
            if (!_orderId.HasValue)
            {
                ViewModel.Window.Close();
                return;
            }
            PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId.Value, _viewManager, _operationService, _onError));
        }

        public void NewCardRegistration()
        {
            try
            {
                if (!IsCorrectSmsCode)
                {
                    _operationService.AddErrorMessage("Необходимо подтвердить номер телефона СМС кодом", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                // An account must already exist for the phone before a card can be bound to it.
                var userInfo = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, $"{_phone}"), 1).Data;
                if (userInfo == null || userInfo.Status != ResponceStatus.Success)
                {
                    _operationService.AddErrorMessage($"Не найден аккаунт для номера {_phone}. Необходимо зарегистрировать гостя.", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                // Creates a separate user identified only by the card number. Any failure here is
                // reported as the card number being taken.
                var createUser = PluginContext.UserClient.CreateUser(
                    new Dictionary<UserIdParam, object>() { { UserIdParam.UserGuid, _cardNumber } }).Data;

                if (createUser == null || createUser.Status != ResponceStatus.Success)
                {
                    _operationService.AddErrorMessage($"Номер карты {_cardNumber} уже занят.", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                // Merges the card user, found by its UserGuid, into the account found by phone.
                // This binds the card to the existing guest.
                var mergeUser = PluginContext.UserClient.MergeUsers(
                    new KeyValuePair<FromUserParam, object>(FromUserParam.UserGuid, _cardNumber),
                    new KeyValuePair<ToUserParam, object>(ToUserParam.Phone, _phone)).Data;

                if (mergeUser == null || mergeUser.Status != ResponceStatus.Success)
                {
                    _operationService.AddErrorMessage("Не удалось зарегистрировать новую карту гостя", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                // Without an order, the merge result is what the name check below reads.
                userInfo = mergeUser;
                _operationService.AddNotificationMessage("Новая карта зарегистрирована", "SailPlayPlugin", TimeSpan.FromSeconds(3));


                if (_orderId.HasValue)
                {
                    var order = _operationService.GetOrderById(_orderId.Value);

                    // Re-fetched after the merge so that points and names reflect the merged
                    // account.
                    userInfo = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, $"{_phone}"), 1).Data;
                    if (userInfo == null || userInfo.Status != ResponceStatus.Success)
                    {
                        _operationService.AddErrorMessage("Не удалось получить информацию о госте", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                        return;
                    }

                    // SMS verification is marked as not needed because the phone was already
                    // confirmed in this dialog.
                    order.SetCheckinData(
                            new CheckinData()
                            {
                                IsNeedSmsVerification = false,
                                UserPhone = _phone,
                                OriginId = userInfo.OriginUserId,
                                TotalPoints = userInfo.Points.Confirmed,

                                FirstName = userInfo.FirstName,
                                MiddleName = userInfo.MiddleName

                            }, _operationService);
                }

                // A guest with first, last and middle names goes on to order guest info. Otherwise
                // the profile view opens so the missing names can be filled in.
                if (!string.IsNullOrWhiteSpace(userInfo.FirstName) && !string.IsNullOrWhiteSpace(userInfo.LastName) && !string.IsNullOrWhiteSpace(userInfo.MiddleName))
                {
                    // Without an order there is no guest info to show, so the session ends.
                    if (!_orderId.HasValue)
                    {
                        PluginContext.ViewSession.Close();
                        return;
                    }
                    PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId.Value, _viewManager, _operationService, _onError));
                }
                else
                {
                    // Receives the nullable order id as is, so this path also runs outside an
                    // order.
                    PluginContext.ViewSession.ShowView(() => GuestProfileView.Generator(_phone, _orderId, _viewManager, _operationService, _onError));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // Shown for 10 seconds instead of 3 and includes the exception message.
                _operationService.AddErrorMessage($"Неудалось выдать новую карту. {ex.Message}", "SailPlayPlugin", TimeSpan.FromSeconds(10));
            }
        }

        public void SendSmsCode()
        {
            try
            {
                // The code is stored and the cooldown started only on a successful response. A
                // failed send leaves the button available.
                var response = PluginContext.SenderClient.SendSmsCode(_phone).Data;
                if (response != null && response.Status == ResponceStatus.Success)
                {
                    _operationService.AddNotificationMessage("Смс код отправлен", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    _sendedSmsCode = response.SmsCode;

                    // Each successful send creates a new worker. Replacing the field makes any
                    // earlier worker exit at its next one-second tick.
                    _sendCodeBackgroundWorker = new BackgroundWorker();
                    _sendCodeBackgroundWorker.DoWork += SendCodeBackgroundWorkerAction;
                    _sendCodeBackgroundWorker.RunWorkerAsync();
                }
                else
                {
                    _operationService.AddErrorMessage("Смс код не был отправлен", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                _operationService.AddErrorMessage("Смс код не был отправлен", "SailPlayPlugin", TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Runs on the worker thread, so the property setters raise change notifications from that
        /// thread.
        /// </summary>
        public void SendCodeBackgroundWorkerAction(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Starts the cooldown. One decrement per second brings 30 to 0 after about 30
                // seconds, which restores the default button text.
                NumberSecondsBeforeSending = 30;

                while (NumberSecondsBeforeSending > 0 || e.Cancel)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    // A worker replaced by a newer code's worker leaves the counter to it.
                    if (sender != _sendCodeBackgroundWorker)
                    {
                        return;
                    }
                    // Math.Max keeps the counter at zero if the Code or Phone setter has already
                    // zeroed it in the meantime.
                    NumberSecondsBeforeSending = Math.Max(NumberSecondsBeforeSending - 1, 0);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        #endregion

        #region Очистка памяти

        protected override void Dispose(bool disposing)
        {
            // Освобождаем управляемые ресурсы
            if (disposing)
            {
                // Disposes the current worker, the only one this field still references.
                _sendCodeBackgroundWorker?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
