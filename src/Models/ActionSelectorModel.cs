/*
 * Lets the operator pick the next step for one order: the registration, new-card, check-in or
 * promo code screen, or going straight on to payment. Each screen is built lazily from a factory
 * handed to the plugin's view session. Every factory gets the same order id, view manager,
 * operation service and error callback, so the next screen keeps working on this order. The
 * payment path resets promo code and check-in data before recalculating the order. Both the
 * payment and cancel paths dispose the model and close the window.
 */
using Awesome.Iiko.SailPlayClients;
using Awesome.Iiko.SailPlayClients.Logics;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;
using System;
using System.Windows;

namespace SailPlayPlugin.App.Wpf.Models
{
    public class ActionSelectorModel : BaseModel
    {
        /// <summary>
        /// The other three fields are not readonly so Dispose can null them; the order id stays
        /// set.
        /// </summary>
        private readonly Guid _orderId;
        private IViewManager _viewManager;
        private IOperationService _operationService;
        private Action<Exception> _onError;

        /// <summary>
        /// Leaves the order id as Guid.Empty and the services and callback null.
        /// </summary>
        public ActionSelectorModel() : base()
        {

        }

        public ActionSelectorModel(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) : this()
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;
        }

        public void GoToRegistrationPopUp()
        {
            try
            {
                // An exception while showing the view is logged and swallowed; the three sibling
                // methods below do the same.
                PluginContext.ViewSession.ShowView(() => GuestRegistrationView.Generator(_orderId, _viewManager, _operationService, _onError));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void GoToNewCardPopUp()
        {
            try
            {
                PluginContext.ViewSession.ShowView(() => NewCardView.Generator(_orderId, _viewManager, _operationService, _onError));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void GoToCheckInPopUp()
        {
            try
            {
                PluginContext.ViewSession.ShowView(() => GuestCheckinView.Generator(_orderId, _viewManager, _operationService, _onError));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void GoToPromocodePopUp()
        {
            try
            {
                PluginContext.ViewSession.ShowView(() => OrderPromocodeView.Generator(_orderId, _viewManager, _operationService, _onError));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void GoToPaymentEditor()
        {
            try
            {
                // The first chain clears the promo code and sets check-in data to null; only after
                // that does the second run the marketing calculation, gift processing and a
                // SailPlay discount of 0 on the same order.
                var order = PluginContext.Operations.GetOrderById(_orderId);
                order
                    .ClearPromocodeData(_operationService)
                    .SetCheckinData(null, _operationService);
                order
                    .MarketingActionCalc(_operationService)
                    .ProcessingAddingGiftsToOrder(_operationService)
                    .AddSailPlayDiscount(0, _operationService);

                Dispose();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
            finally
            {
                // Being in finally, the window closes even if the recalculation threw; Invoke runs
                // the close on the window's dispatcher thread.
                ViewModel.Window.Dispatcher.Invoke(() => { ViewModel.Window.Close(); });
            }
        }

        public void ClosePopUp()
        {
            try
            {
                // Cancellation reaches the caller as an OperationCanceledException. With no catch,
                // an exception from the callback or Dispose still propagates, but only after the
                // finally block has closed the window.
                _onError?.Invoke(new OperationCanceledException());
                Dispose();
            }
            finally
            {
                ViewModel.Window.Dispatcher.Invoke(() => { ViewModel.Window.Close(); });
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the references are dropped; nothing is closed or disposed on the services
            // themselves.
            _viewManager = null;
            _operationService = null;
            _onError = null;

            base.Dispose(disposing);
        }
    }
}
