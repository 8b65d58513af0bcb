/*
 * Code-behind of the promo code window. Generator joins it with OrderPromocodeViewModel and a
 * fully built OrderPromocodeModel.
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
    /// Window applying a promo code to the order.
    /// </summary>
    public partial class OrderPromocodeView : Window
    {
        public OrderPromocodeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is the path that sets the order id and services which the model's parameterless
        /// constructor leaves unset.
        /// </summary>
        public static Window Generator(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) =>
            BaseViewModel.Join(new OrderPromocodeView(), new OrderPromocodeViewModel(), new OrderPromocodeModel(orderId, viewManager, operationService, onError));
    }
}
