/*
 * Drives the guest registration window. The operator enters a phone number, requests an SMS code,
 * types the four-digit code and optionally a card number, then registers the guest in SailPlay.
 * SendSmsCode keeps the code returned by the sender and starts a BackgroundWorker that counts 30
 * seconds down through NumberSecondsBeforeSending, which also drives the resend button text and
 * CanSendSms. The Code setter compares each full entry with the stored code, and any assignment to
 * Phone wipes the code state and ends the countdown. Registration picks one of four cases from
 * whether the phone already exists and whether a card was entered, writes check-in data to the
 * order if there is one, then opens the guest profile view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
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

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Окно регистрации гостя
    /// </summary>
    internal class GuestRegistrationModel : BaseModel
    {
        #region properties

        /// <summary>
        /// Shown on the send button whenever no countdown is running; the line break splits it over
        /// two lines.
        /// </summary>
        private const string SendSmsButtonDefaultText = "Отправить\nСМС код";

        /// <summary>
        /// Set only by the Code setter; true means the entered code matched the one that was sent.
        /// </summary>
        private bool   _isCorrectSmsCode;        // Код введен корректно
        private int    _numberSecondsBeforeSending; // Количество секунд, после которых можно будет отправить сообщение
        private string _phone;                  // Номер телефона гостя
        private string _code;                   // Код из смс
        private string _cardNumber;             // Номер карты
        private string _resendButtonText;       // Текст кнопки отправки смс
        /// <summary>
        /// Code returned by the SMS sender. Code is compared with it, and it is cleared whenever
        /// Phone is assigned, so a code never carries over to another number.
        /// </summary>
        private string _sendedSmsCode;
        /// <summary>
        /// Null when registering outside an order; then GoToBack closes the window and Registration
        /// skips the check-in step.
        /// </summary>
        public readonly Guid? _orderId;
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;
        private readonly Action<Exception> _onError;

        /// <summary>
        /// Worker running the current countdown. SendSmsCode replaces it for each sent code, and an
        /// older worker's loop sees it is no longer the one held here and stops.
        /// </summary>
        private BackgroundWorker _sendCodeBackgroundWorker;  // Фоновый поток для обратного отсчета

        /// <summary>
        /// Флаг корректности кода
        /// </summary>
        public bool IsCorrectSmsCode
        {
            get => _isCorrectSmsCode;
            set
            {
                _isCorrectSmsCode = value;
                OnPropertyChanged(nameof(IsCorrectSmsCode));
            }
        }

        /// <summary>
        /// Количество секунд, после которых можно будет отправить сообщение
        /// </summary>
        public int NumberSecondsBeforeSending
        {
            get => _numberSecondsBeforeSending;
            set
            {
                _numberSecondsBeforeSending = value;
                // Each change refreshes the button text: 30 shows "30 сек." and 0 restores the
                // default text. CanSendSms is re-raised as well.
                ResendButtonText = _numberSecondsBeforeSending > 0
                    ? $"{_numberSecondsBeforeSending} сек."
                    : SendSmsButtonDefaultText;

                OnPropertyChanged(nameof(NumberSecondsBeforeSending));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }

        /// <summary>
        /// Номер телефона гостя
        /// </summary>
        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                // Any assignment, even of the same number, ends the countdown, forgets the sent
                // code and clears Code, which also resets IsCorrectSmsCode. The guest must then
                // request and confirm a new code.
                NumberSecondsBeforeSending = 0;
                _sendedSmsCode = string.Empty;
                Code = string.Empty;

                OnPropertyChanged(nameof(CanSendSms));
                OnPropertyChanged(nameof(Phone));
            }
        }

        /// <summary>
        /// Код из смс
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                // Cleared first so a partial or edited code never stays confirmed.
                IsCorrectSmsCode = false;

                // Only a full four-character entry is compared; shorter input stays unconfirmed
                // without any message.
                if (_code?.Length == 4)
                {
                    if (_code == _sendedSmsCode)
                    {
                        _operationService.AddNotificationMessage(
                            "Код подтвержден",
                            "SailPlay",
                            TimeSpan.FromSeconds(3)
                        );

                        IsCorrectSmsCode = true;
                        // Ending the countdown restores the button text and re-raises CanSendSms,
                        // which now reads false because the code is confirmed.
                        NumberSecondsBeforeSending = 0;
                    }
                    else
                    {
                        // A wrong full-length code shows an error but keeps the entry, so the
                        // operator can edit it.
                        _operationService.AddErrorMessage(
                            "Неверный СМС код",
                            "SailPlay",
                            TimeSpan.FromSeconds(3)
                        );

                        IsCorrectSmsCode = false;
                    }
                }

                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// Номер карты
        /// </summary>
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                _cardNumber = value;
                OnPropertyChanged(nameof(CardNumber));
            }
        }


        /// <summary>
        /// Текст кнопки отправки кода из смс
        /// </summary>
        public string ResendButtonText
        {
            get => _resendButtonText;
            set
            {
                _resendButtonText = value;
                OnPropertyChanged(nameof(ResendButtonText));
            }
        }

        /// <summary>
        /// Доступна ли отправка кода из смс
        /// </summary>
        public bool CanSendSms
        {
            // Sending needs no running countdown, an unconfirmed code and a phone of at least ten
            // characters. A null phone gives false, because the lifted comparison with null is
            // false.
            get => _numberSecondsBeforeSending == 0 && !IsCorrectSmsCode && _phone?.Length >= 10;
        }

        #endregion

        #region methods

        /// <summary>
        /// Leaves the order id, services and callback unset.
        /// </summary>
        public GuestRegistrationModel()
        {
            // Constructor
        }

        public GuestRegistrationModel(
            Guid? orderId,
            IViewManager viewManager,
            IOperationService operationService,
            Action<Exception> onError
        )
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;

            // Backing fields are set directly, so the Phone and Code setters' reset logic and
            // change notifications do not run here.
            this._numberSecondsBeforeSending = 0;
            this._phone = string.Empty;
            this._code = string.Empty;
            this._cardNumber = string.Empty;
            this._resendButtonText = SendSmsButtonDefaultText;
        }

        /// <summary>
        /// Закрыть окно регистрации гостя
        /// </summary>
        public void ClosePopUp()
        {
            try
            {
                // Reports cancellation to the caller; the finally block closes the session even if
                // the callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Отобразить клавиатуру для ввода номера телефона
        /// </summary>
        public void ShowPhoneKeyboard()
        {
            try
            {
                // A plus sign is stripped from the starting text and input is capped at 12
                // characters. The result goes through the Phone setter and so always resets the
                // SMS state.
                Phone = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    this.ViewModel.Window,
                    "Введите номер телефона",
                    Phone.Replace("+", ""),
                    12
                );
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Отобразить клавиатуру для ввода смс кода
        /// </summary>
        public void ShowSmsCodeKeyboard()
        {
            try
            {
                // Limited to four characters, the same length at which the Code setter checks the
                // entry.
                Code = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    this.ViewModel.Window,
                    "Введите код из СМС",
                    Code,
                    4
                );
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Отобразить клавиатуру для ввода номера карты
        /// </summary>
        public void ShowCardNumberKeyboard()
        {
            try
            {
                // Card numbers are capped at ten characters; a blank value means no card in
                // Registration.
                CardNumber = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    this.ViewModel.Window,
                    "Введите номер карты",
                    CardNumber,
                    10
                );
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Очистить поле ввода телефона
        /// </summary>
        public void ClearingInput() => Phone = string.Empty;

        /// <summary>
        /// Перейти назад
        /// </summary>
        public void GoToBack()
        {
            // Without an order the window itself is closed; with one, the view session returns to
            // the action selector for that order.
            if (!_orderId.HasValue)
            {
                this.ViewModel.Window.Close();
            }
            else
            {
                PluginContext.ViewSession.ShowView(() =>
                    ActionSelectorView.Generator((Guid) _orderId, _viewManager, _operationService, _onError)
                );
            }
        }

        /// <summary>
        /// Зарегистрировать гостя
        /// </summary>
        public void Registration()
        {
            try
            {
                // A successful lookup by phone means the guest already exists. Any other status,
                // including a missing payload, counts as a new guest.
                var userInfo = PluginContext.UserClient.GetUserInfo(
                    new(UserIdParam.phone, _phone),
                    1
                ).Data;

                bool isUserExists = userInfo is {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success};
                bool isCardNumberEmpty = string.IsNullOrWhiteSpace(CardNumber);

                // Случай 1: клиент отсутствует и номер карты не введен
                if (!isUserExists && isCardNumberEmpty)
                {
                    // Creates an account keyed only by phone.
                    UserData createUserResult = PluginContext.UserClient.CreateUser(new()
                    {
                        {UserIdParam.phone, _phone}
                    }).Data;

                    if (createUserResult is not {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success})
                    {
                        _operationService.AddErrorMessage(
                            "Не удалось создать аккаунт для гостя",
                            "SailPlayPlugin",
                            TimeSpan.FromSeconds(3)
                        );
                        return;
                    }

                    _operationService.AddNotificationMessage(
                        "Гость успешно зарегистрирован",
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );
                }

                // Случай 2: клиента нет в базе и вводится карта клиента
                else if (!isUserExists && !isCardNumberEmpty)
                {
                    // Creates one account holding both phone and card; any non-success status is
                    // reported as the card number being taken.
                    UserData createResult = PluginContext.UserClient.CreateUser(new()
                    {
                        {UserIdParam.phone, _phone},
                        {UserIdParam.card, _cardNumber}
                    }).Data;
                    if (createResult.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
                    {
                        _operationService.AddNotificationMessage(
                            "Гость успешно зарегистрирован",
                            "SailPlayPlugin",
                            TimeSpan.FromSeconds(3)
                        );
                    }
                    else
                    {
                        _operationService.AddErrorMessage(
                            "Аккаунт не был создан, номер карты уже занят.",
                            "SailPlayPlugin",
                            TimeSpan.FromSeconds(3)
                        );
                        return;
                    }
                }
                
                // Случай 3: существует клиент с таким номером и вводится новая карта
                else if (isUserExists && !isCardNumberEmpty)
                {
                    // The card is first created as its own account, then merged into the existing
                    // phone account below.
                    UserData createResult = PluginContext.UserClient.CreateUser(new()
                    {
                        {UserIdParam.card, _cardNumber}
                    }).Data;

                    if (createResult is not {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success})
                    {
                        _operationService.AddErrorMessage(
                            "Аккаунт не был создан, номер карты уже занят",
                            "SailPlayPlugin",
                            TimeSpan.FromSeconds(3)
                        );
                        return;
                    }

                    // Слияние карты и клиента
                    var mergeResult = PluginContext.UserClient.MergeUsers(
                        new(FromUserParam.card, _cardNumber),
                        new(ToUserParam.phone, _phone)
                    ).Data;

                    // The merge goes from the card account to the phone account. A failure stops
                    // before any check-in or navigation.
                    if (mergeResult is not {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success})
                    {
                        _operationService.AddErrorMessage(
                            "Не удалось зарегистрировать новую карту гостя",
                            "SailPlayPlugin",
                            TimeSpan.FromSeconds(3)
                        );
                        return;
                    }

                    _operationService.AddNotificationMessage(
                        "Новая карта зарегистрирована",
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );
                }
                
                // Случай 4: клиент с таким номером существует, номер карты не введен
                else
                {
                    // An existing phone with no card cannot be registered again. The operator is
                    // asked to enter a card, which leads to case 3 on the next attempt.
                    Log.Error(
                        "Невозможно создать аккаунт для номера {Phone}, так как номер уже занят. Введите, пожалуйста, номер карты.",
                        _phone
                    );
                    _operationService.AddErrorMessage(
                        $"Невозможно создать аккаунт для номера '{_phone}', так как номер уже занят. Введите, пожалуйста, номер карты.",
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );
                    return;
                }

                // Each successful case reaches here. With an order, the guest is read again to get
                // the origin id and points for the check-in data.
                if (_orderId != null)
                {
                    var order = _operationService.GetOrderById((Guid)_orderId);
                    var getUserInfoResult = PluginContext.UserClient.GetUserInfo(
                        new KeyValuePair<UserIdParam, object>(UserIdParam.phone, _phone),
                        1).Data;

                    if (getUserInfoResult is not
                        {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success})
                    {
                        _operationService.AddErrorMessage(
                            "Не удалось зарегистрировать новую карту гостя",
                            "SailPlayPlugin",
                            TimeSpan.FromSeconds(3)
                        );

                        return;
                    }

                    // Writes the guest onto the order with SMS verification off; missing points
                    // count as zero.
                    order.SetCheckinData(new CheckinData()
                    {
                        IsNeedSmsVerification = false,
                        UserPhone             = _phone,
                        OriginId              = getUserInfoResult.OriginUserId,
                        TotalPoints           = getUserInfoResult.Points?.Confirmed ?? 0,
                        FirstName             = getUserInfoResult.FirstName,
                        MiddleName            = getUserInfoResult.MiddleName
                    }, _operationService);
                }

                // Registration ends on the profile page for the same phone, whether or not an
                // order is attached.
                PluginContext.ViewSession.ShowView(() => GuestProfileView.Generator(
                    _phone, 
                    _orderId, 
                    _viewManager, 
                    _operationService, 
                    _onError
                ));
            }
            catch (Exception e)
            {
                // Any exception from the client calls is logged and shown with its message for ten
                // seconds, and the window stays open.
                Log.Error(e, e.Message);

                _operationService.AddErrorMessage(
                    "Аккаунт не был создан. " + e.Message,
                    "SailPlayPlugin",
                    TimeSpan.FromSeconds(10)
                );
            }
        }

        /// <summary>
        /// Отправить код из смс
        /// </summary>
        public void SendSmsCode()
        {
            try
            {
                var result = PluginContext.SenderClient.SendSmsCode(_phone);
                // Data may be null; the null-conditional treats that as a failed send.
                if (result.Data?.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
                {
                    _operationService.AddNotificationMessage(
                        "Смс код отправлен",
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );

                    // The returned code is kept for local comparison in the Code setter, and a new
                    // worker is started for the resend countdown.
                    _sendedSmsCode = result.Data.SmsCode;
                    _sendCodeBackgroundWorker = new();
                    _sendCodeBackgroundWorker.DoWork += SendCodeBackgroundWorkerAction;
                    _sendCodeBackgroundWorker.RunWorkerAsync();
                }
                else
                {
                    _operationService.AddErrorMessage(
                        "Смс код не был отправлен",
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                _operationService.AddErrorMessage(
                    "Смс код не был отправлен",
                    "SailPlayPlugin",
                    TimeSpan.FromSeconds(3)
                );
            }
        }

        /// <summary>
        /// Отсчет после которого нужно будет отправить код из смс
        /// </summary>
        public void SendCodeBackgroundWorkerAction(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Starting at 30 disables sending and shows the seconds on the button at once.
                NumberSecondsBeforeSending = 30;

                // DoWorkEventArgs.Cancel is false unless set, and nothing here sets it, so in
                // practice the counter ends the loop, or a newer code's worker that replaced this
                // one takes the counter over.
                while (NumberSecondsBeforeSending > 0 || e.Cancel)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    // A newer send has replaced the worker field, so this worker leaves the
                    // counter to the new one and exits; otherwise the counter would drop twice per
                    // second.
                    if (sender != _sendCodeBackgroundWorker)
                    {
                        return;
                    }
                    // Clamped at zero because Phone or a confirmed Code can reset the counter to 0
                    // during the sleep. Starting from 30, the loop runs about thirty one-second
                    // ticks.
                    NumberSecondsBeforeSending = Math.Max(NumberSecondsBeforeSending - 1, 0);
                }
            }
            catch (Exception exception)
            {
                // An error ends the countdown; it is only logged.
                Log.Error(exception, exception.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the latest worker is held, so only it is disposed here.
                _sendCodeBackgroundWorker?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
