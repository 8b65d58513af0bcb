/*
 * Code-behind of the window showing the guest's info for an order. Generator joins it with a view
 * model and a model.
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
    /// Window with the guest's info, history and privileges for the order.
    /// </summary>
    public partial class OrderGuestInfoView : Window
    {
        public OrderGuestInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order id is required here, and onError is handed to the model so it can report to
        /// the session.
        /// </summary>
        public static Window Generator(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) =>
            BaseViewModel.Join(new OrderGuestInfoView(), new OrderGuestInfoViewModel(), new OrderGuestInfoModel(orderId, viewManager, operationService, onError));
    }
}
