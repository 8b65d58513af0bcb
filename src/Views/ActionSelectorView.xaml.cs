/*
 * Code-behind of the start window. Generator builds the window, its view model and a model holding
 * the order and session callback.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using SailPlayPlugin.App.Wpf.ViewModels;
using System;
using System.Windows;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Start window choosing registration, new card, check-in, promo code or payment.
    /// </summary>
    public partial class ActionSelectorView : Window
    {
        public ActionSelectorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called by ViewSession.ShowView and by Plugin's before-payment handler. onError reaches
        /// the model so a cancel can stop payment.
        /// </summary>
        public static Window Generator(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) =>
            BaseViewModel.Join(new ActionSelectorView(), new ActionSelectorViewModel(), new ActionSelectorModel(orderId, viewManager, operationService, onError));
    }
}
