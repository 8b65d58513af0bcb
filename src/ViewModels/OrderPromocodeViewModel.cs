/*
 * Binds the promo code screen to OrderPromocodeModel, forwarding the code, its applied state and
 * the button text, and enables commands according to that state.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using System;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    class OrderPromocodeViewModel : BaseViewModel
    {
        public new OrderPromocodeModel Model => base.Model as OrderPromocodeModel;

        public string Promocode { get => Model?.Promocode; set => Model.Promocode = value; }
        public bool IsPromoCodeApplied { get => Model?.IsPromoCodeApplied ?? false; set => Model.IsPromoCodeApplied = value; }
        public string PromocodeButtonText { get => Model?.PromocodeButtonText; set => Model.PromocodeButtonText = value; }

        /// <summary>
        /// Clear and Apply need a non-empty code; IsNullOrEmpty lets a whitespace-only code
        /// through, unlike the check-in screen's blank test.
        /// </summary>
        public RelayCommand ClearingInputCommand => new RelayCommand(obj => { Model?.ClearingInput(); }, obj => { return (!String.IsNullOrEmpty(Promocode)); });
        public RelayCommand ApplyPromocodeCommand => new RelayCommand(obj => { Model?.ApplyPromocode(); }, obj => { return (!String.IsNullOrEmpty(Promocode)); });
        public RelayCommand ShowPromocodeKeyboardCommand => new RelayCommand(obj => { Model?.ShowPromocodeKeyboard(); });
        public RelayCommand BackCommand => new RelayCommand(obj => { Model?.GoToBackPopUp(); });
        public RelayCommand CloseCommand => new RelayCommand(obj => { Model?.ClosePopUp(); });
        /// <summary>
        /// Payment is enabled only after the model reports the code as applied.
        /// </summary>
        public RelayCommand PayCommand => new RelayCommand(_ => { Model?.GoToPaymentEditor(); }, obj => { return IsPromoCodeApplied; });

        public OrderPromocodeViewModel() : base()
        {
            // Keeps an existing base model; otherwise it creates a parameterless one.
            base.Model = base.Model ?? new OrderPromocodeModel();
        }
    }
}
