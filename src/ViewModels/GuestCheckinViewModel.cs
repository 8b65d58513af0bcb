/*
 * Exposes GuestCheckinModel's inputs and actions to a WPF view. Getters fall back to null or false
 * when no model is attached, setters and commands forward to the model, and the lookup command is
 * enabled only while a phone or card number is entered.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using System;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    class GuestCheckinViewModel : BaseViewModel
    {
        public new GuestCheckinModel Model => base.Model as GuestCheckinModel;

        public string Phone { get => Model?.Phone; set => Model.Phone = value; }
        public string CardNumber { get => Model?.CardNumber; set => Model.CardNumber = value; }
        public bool IsPhoneEnabled { get => Model?.IsPhoneEnabled ?? false; set => Model.IsPhoneEnabled = value; }
        public bool IsCardNumberEnabled { get => Model?.IsCardNumberEnabled ?? false; set => Model.IsCardNumberEnabled = value; }

        public RelayCommand ShowPhoneKeyboardCommand => new RelayCommand(_ => { Model?.ShowPhoneKeyboard(); });
        public RelayCommand ShowCardNumberKeyboardCommand => new RelayCommand(_ => { Model?.ShowCardNumberKeyboard(); });
        public RelayCommand ClosePopUpCommand => new RelayCommand(_ => { Model?.ClosePopUp(); });
        public RelayCommand ClearingInputCommand => new RelayCommand(_ => { Model?.ClearingInputs(); });
        public RelayCommand GoToBackPopUpCommand => new RelayCommand(_ => { Model?.GoToBackPopUp(); });
        /// <summary>
        /// IsNullOrWhiteSpace matches the model's own blank test, so spaces alone never enable the
        /// lookup.
        /// </summary>
        public RelayCommand GoToUserInfoCommand => new RelayCommand(_ => { Model?.GoToUserInfo(); }, _ => (!String.IsNullOrWhiteSpace(Phone) || !String.IsNullOrWhiteSpace(CardNumber)));

        public GuestCheckinViewModel() : base()
        {
            // Keeps a model already set on the base; otherwise it creates a parameterless one with
            // an empty order id and null services.
            base.Model = base.Model ?? new GuestCheckinModel();
        }
    }
}
