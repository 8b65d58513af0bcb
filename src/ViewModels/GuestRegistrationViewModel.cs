/*
 * Binds the guest registration screen to GuestRegistrationModel. Phone, SMS code, card number, the
 * resend caption and countdown, and the confirmation flag pass through to the model. Two commands
 * are gated: sending needs CanSendSms, and registering needs a confirmed SMS code.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    /// <summary>
    /// View model for registering a new guest confirmed by an SMS code.
    /// </summary>
    class GuestRegistrationViewModel : BaseViewModel
    {
        public new GuestRegistrationModel Model => base.Model as GuestRegistrationModel;

        /// <summary>
        /// Reads fall back to null, 0 or false without a model. Writes go straight to Model and
        /// need one to be set.
        /// </summary>
        public string Phone { get => Model?.Phone; set => Model.Phone = value; }
        public string Code { get => Model?.Code; set => Model.Code = value; }
        public string CardNumber { get => Model?.CardNumber; set => Model.CardNumber = value; }
        public string ResendButtonText { get => Model?.ResendButtonText; set => Model.ResendButtonText = value; }
        public int NumberSecondsBeforeSending { get => Model?.NumberSecondsBeforeSending ?? 0; set => Model.NumberSecondsBeforeSending = value; }
        public bool IsCorrectSmsCode { get => Model?.IsCorrectSmsCode ?? false; set => Model.IsCorrectSmsCode = value; }
        /// <summary>
        /// Read-only, and false when there is no model.
        /// </summary>
        public bool CanSendSms => Model?.CanSendSms ?? false;

        public RelayCommand ShowPhoneKeyboardCommand => new RelayCommand(_ => { Model?.ShowPhoneKeyboard(); });
        public RelayCommand ShowSmsCodeKeyboardCommand => new RelayCommand(_ => { Model?.ShowSmsCodeKeyboard(); });
        public RelayCommand ShowCardNumberKeyboardCommand => new RelayCommand(_ => { Model?.ShowCardNumberKeyboard(); });
        public RelayCommand ClearingInputCommand => new RelayCommand(_ => { Model?.ClearingInput(); });
        /// <summary>
        /// The can-execute check reads CanSendSms, so the send button is disabled while the model
        /// refuses sending.
        /// </summary>
        public RelayCommand SendSmsCodeCommand => new RelayCommand(_ => { Model?.SendSmsCode(); }, _ => CanSendSms);
        /// <summary>
        /// Registration is enabled only once the typed SMS code has matched.
        /// </summary>
        public RelayCommand RegistrationCommand => new RelayCommand(_ => { Model?.Registration(); }, _ => IsCorrectSmsCode);
        public RelayCommand BackCommand => new RelayCommand(_ => { Model?.GoToBack(); });
        public RelayCommand CloseCommand => new RelayCommand(_ => { Model?.ClosePopUp(); });

        public GuestRegistrationViewModel() : base()
        {
            // Keeps a model the base constructor set, otherwise creates a parameterless one.
            base.Model = base.Model ?? new GuestRegistrationModel();
        }
    }
}
