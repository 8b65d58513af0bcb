/*
 * Backs the window that applies a promo code to an order when no guest is attached. The operator
 * types the code on the host keyboard. ApplyPromocode passes it to an order extension, and the
 * result sets IsPromoCodeApplied, which also switches the button caption. Each action looks the
 * order up again by _orderId through the operation service. GoToPaymentEditor runs the order steps
 * and closes the window, GoToBackPopUp shows the action selector in the same view session, and
 * ClosePopUp reports a cancel through onError.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Promo code pop-up for an order without a guest.
    /// </summary>
    class OrderPromocodeModel : BaseModel
    {
        private const string ApplyButtonText = "Применить";
        private const string AppliedButtonText = "Промокод применен";

        private readonly Guid _orderId;
        private readonly IViewManager _viewManager;
        private readonly IOperationService _operationService;
        private readonly Action<Exception> _onError;

        private string _promocode = string.Empty;
        private bool _isPromoCodeApplied;
        /// <summary>
        /// Starts on the apply caption to match _isPromoCodeApplied being false.
        /// </summary>
        private string _promocodeButtonText = ApplyButtonText;

        public string Promocode
        {
            get => _promocode;
            set
            {
                _promocode = value;
                OnPropertyChanged(nameof(Promocode));
            }
        }

        public bool IsPromoCodeApplied
        {
            get => _isPromoCodeApplied;
            set
            {
                _isPromoCodeApplied = value;
                // The caption changes on every write, including the false written by
                // ClearingInput.
                PromocodeButtonText = value ? AppliedButtonText : ApplyButtonText;
                OnPropertyChanged(nameof(IsPromoCodeApplied));
            }
        }

        public string PromocodeButtonText
        {
            get => _promocodeButtonText;
            set
            {
                _promocodeButtonText = value;
                OnPropertyChanged(nameof(PromocodeButtonText));
            }
        }

        /// <summary>
        /// Leaves the order id, services and callback unset. The view's Generator uses the full
        /// constructor instead.
        /// </summary>
        public OrderPromocodeModel()
        {
        }

        public OrderPromocodeModel(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;
        }

        public void ShowPromocodeKeyboard()
        {
            try
            {
                // Input is capped at 20 characters and starts from the current code. If the
                // keyboard throws, Promocode keeps its old value and the error is only logged.
                Promocode = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, "Введите промокод", Promocode, 20);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Empties the code and takes an applied one off the order.
        /// </summary>
        public void ClearingInput()
        {
            Promocode = string.Empty;
            IsPromoCodeApplied = false;
            // There is no try/catch here, so if the lookup or ClearPromocodeData throws, the
            // fields are already cleared and the exception goes to the caller.
            _operationService.GetOrderById(_orderId).ClearPromocodeData(_operationService);
        }

        public void ApplyPromocode()
        {
            try
            {
                // If the lookup or apply throws, IsPromoCodeApplied and the caption keep their
                // previous values.
                IsPromoCodeApplied = _operationService.GetOrderById(_orderId).ApplyPromocode(Promocode, _operationService);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Pays with the promo code and no guest.
        /// </summary>
        public void GoToPaymentEditor()
        {
            try
            {
                // Passes null check-in data and a SailPlay discount of 0 because there is no
                // guest. Each call is made on what the previous one returns, so the steps run in
                // this order.
                _operationService.GetOrderById(_orderId)
                    .SetCheckinData(null, _operationService)
                    .MarketingActionCalc(_operationService)
                    .ProcessingAddingGiftsToOrder(_operationService)
                    .AddSailPlayDiscount(0, _operationService);

                // Runs only when the whole chain succeeded.
                Dispose();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
            finally
            {
                // Closes the window whether the chain succeeded or not, on its dispatcher's
                // thread. onError is not invoked here.
                ViewModel.Window.Dispatcher.Invoke(() => { ViewModel.Window.Close(); });
            }
        }

        public void GoToBackPopUp()
        {
            // Passes the same order id and callback so the next screen can still report to this
            // session.
            PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId, _viewManager, _operationService, _onError));
        }

        public void ClosePopUp()
        {
            try
            {
                // In Plugin, a reported exception makes the before-payment handler throw it. The
                // finally step closes the session even if the callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }
    }
}
