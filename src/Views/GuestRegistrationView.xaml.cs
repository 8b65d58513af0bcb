/*
 * Code-behind of the guest registration window. Generator joins it with a view model and a model
 * built from the given services.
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
    /// Window registering a new guest by phone, SMS code and card number.
    /// </summary>
    public partial class GuestRegistrationView : Window
    {
        public GuestRegistrationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order id is nullable because Plugin's menu item opens registration with null,
        /// outside any order.
        /// </summary>
        public static Window Generator(Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) =>
            BaseViewModel.Join(new GuestRegistrationView(), new GuestRegistrationViewModel(), new GuestRegistrationModel(orderId, viewManager, operationService, onError));
    }
}
