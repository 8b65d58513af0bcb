/*
 * Drives the dialog that confirms a phone number by SMS. SendSmsCode asks the sender client to
 * send a code to _phone and keeps the code the response returns. It then starts a background
 * worker that counts a 30-second resend countdown, which the button caption shows. When the typed
 * code reaches four characters it is compared with the kept code; a match sets IsCorrectSmsCode
 * and stops the countdown. Ok and Cancel end the dialog through the window's DialogResult.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Awesome.Iiko.SailPlayClients.Enums;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// SMS verification dialog: confirms the guest's phone by a code sent to it before points are written off.
    /// </summary>
    class SmsKeyboardModel : BaseModel
    {
        private const string SendSmsButtonDefaultText = "Отправить\nСМС код";

        private readonly string _phone;
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;

        private bool _isCorrectSmsCode;
        private int _numberSecondsBeforeSending;
        private string _code = string.Empty;
        private string _resendButtonText = SendSmsButtonDefaultText;
        /// <summary>
        /// Stays null until a successful send, so before that no typed code can match it.
        /// </summary>
        private string _sendedSmsCode;
        private WindowState _windowState = WindowState.Normal;
        /// <summary>
        /// Holds only the latest worker. Earlier workers compare themselves against this field to
        /// know they were replaced.
        /// </summary>
        private BackgroundWorker _sendCodeBackgroundWorker;

        public bool IsCorrectSmsCode
        {
            get => _isCorrectSmsCode;
            set
            {
                _isCorrectSmsCode = value;
                OnPropertyChanged(nameof(IsCorrectSmsCode));
            }
        }

        public int NumberSecondsBeforeSending
        {
            get => _numberSecondsBeforeSending;
            set
            {
                _numberSecondsBeforeSending = value;
                // For example, 30 shows "30 сек.", and 0 brings back the default two-line caption.
                ResendButtonText = _numberSecondsBeforeSending > 0 ? $"{_numberSecondsBeforeSending} сек." : SendSmsButtonDefaultText;
                OnPropertyChanged(nameof(NumberSecondsBeforeSending));
            }
        }

        /// <summary>
        /// The code entered; four digits are checked against the code sent.
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                // Every edit clears confirmation first, so changing a confirmed code unconfirms
                // it.
                IsCorrectSmsCode = false;
                // Only exactly four characters are checked. A shorter or longer code, or null,
                // gives no message and stays unconfirmed.
                if (_code?.Length == 4)
                {
                    if (_code == _sendedSmsCode)
                    {
                        _operationService.AddNotificationMessage("Код подтвержден", "SailPlay", TimeSpan.FromSeconds(3));
                        IsCorrectSmsCode = true;
                        // Setting 0 makes the worker's loop end after its current sleep and
                        // restores the default caption.
                        NumberSecondsBeforeSending = 0;
                    }
                    else
                    {
                        _operationService.AddErrorMessage("Неверный СМС код", "SailPlay", TimeSpan.FromSeconds(3));
                    }
                }
                OnPropertyChanged(nameof(Code));
            }
        }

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
        /// The dialog window's state, bound to the window.
        /// </summary>
        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged(nameof(WindowState));
            }
        }

        public SmsKeyboardModel()
        {
        }

        public SmsKeyboardModel(string phone, IViewManager viewManager, IOperationService operationService)
        {
            _phone = phone;
            _viewManager = viewManager;
            _operationService = operationService;
        }

        public void SendSmsCode()
        {
            try
            {
                var response = PluginContext.SenderClient.SendSmsCode(_phone).Data;
                // A null response or a non-Success status shows the error and returns, keeping the
                // previous code and worker.
                if (response?.Status != ResponceStatus.Success)
                {
                    _operationService.AddErrorMessage("Смс код не был отправлен", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                _operationService.AddNotificationMessage("Смс код отправлен", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                _sendedSmsCode = response.SmsCode;
                // Any earlier worker is replaced but not stopped here. It returns on its own after
                // its next one-second sleep.
                _sendCodeBackgroundWorker = new BackgroundWorker();
                _sendCodeBackgroundWorker.DoWork += SendCodeBackgroundWorkerAction;
                _sendCodeBackgroundWorker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                _operationService.AddErrorMessage("Смс код не был отправлен", "SailPlayPlugin", TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Takes the SMS code on the host's keyboard.
        /// </summary>
        public void ShowSmsCodeKeyboard()
        {
            try
            {
                // The four-character cap matches the length that Code checks.
                Code = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, "Введите код из СМС", Code, 4);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// In WPF, setting DialogResult on a window opened with ShowDialog closes it and hands that
        /// value to the caller.
        /// </summary>
        public void Ok() => ViewModel.Window.DialogResult = true;

        public void Cancel() => ViewModel.Window.DialogResult = false;

        private void SendCodeBackgroundWorkerAction(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker's thread. From 30 it ticks 29, 28 and so on down to 0, one step
            // per second, so it lasts about 30 seconds.
            NumberSecondsBeforeSending = 30;
            while (NumberSecondsBeforeSending > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
                // A worker replaced by a newer code's worker leaves the counter to it.
                if (sender != _sendCodeBackgroundWorker)
                {
                    return;
                }
                // Math.Max keeps the count at 0 if Code has already set it to 0 from another
                // thread.
                NumberSecondsBeforeSending = Math.Max(NumberSecondsBeforeSending - 1, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the current worker is disposed.
                _sendCodeBackgroundWorker?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
