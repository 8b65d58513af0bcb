/*
 * Code-behind of the guest check-in window. Generator joins the window with a view model and a
 * model built for one order.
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
    /// Window finding the guest by phone or card number.
    /// </summary>
    public partial class GuestCheckinView : Window
    {
        public GuestCheckinView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order id is required here, and onError is passed to the model so it can report a
        /// cancel to the session.
        /// </summary>
        public static Window Generator(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) =>
            BaseViewModel.Join(new GuestCheckinView(), new GuestCheckinViewModel(), new GuestCheckinModel(orderId, viewManager, operationService, onError));
    }
}
