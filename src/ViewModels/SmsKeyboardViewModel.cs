/*
 * Binds the SMS code entry window to SmsKeyboardModel and decides which buttons are enabled from
 * the resend countdown and whether the code has been confirmed.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using System.Windows;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    class SmsKeyboardViewModel : BaseViewModel
    {
        public new SmsKeyboardModel Model => base.Model as SmsKeyboardModel;

        public int NumberSecondsBeforeSending { get => Model?.NumberSecondsBeforeSending ?? 0; set => Model.NumberSecondsBeforeSending = value; }
        public bool IsCorrectSmsCode { get => Model?.IsCorrectSmsCode ?? false; set => Model.IsCorrectSmsCode = value; }
        public string ResendButtonText { get => Model?.ResendButtonText; set => Model.ResendButtonText = value; }
        public string Code { get => Model?.Code; set => Model.Code = value; }
        public WindowState WindowState { get => Model?.WindowState ?? WindowState.Normal; set => Model.WindowState = value; }

        /// <summary>
        /// Resending is allowed only when the countdown is 0 and the code is not yet confirmed;
        /// with 30 seconds left the button stays disabled.
        /// </summary>
        public RelayCommand SendCodeButtonCommand => new RelayCommand(_ => { Model?.SendSmsCode(); }, _ => { return (NumberSecondsBeforeSending == 0 && !IsCorrectSmsCode); });
        public RelayCommand ShowSmsCodeKeyboardCommand => new RelayCommand(_ => { Model?.ShowSmsCodeKeyboard(); });
        /// <summary>
        /// Cancel and OK test IsCorrectSmsCode in opposite ways, so exactly one of them is enabled
        /// at any time.
        /// </summary>
        public RelayCommand CancelCommand => new RelayCommand(_ => { Model?.Cancel(); }, _ => !IsCorrectSmsCode);
        public RelayCommand OkCommand => new RelayCommand(_ => { Model?.Ok(); }, _ => IsCorrectSmsCode);

        public SmsKeyboardViewModel() : base()
        {
            base.Model = base.Model ?? new SmsKeyboardModel();
        }
    }
}
