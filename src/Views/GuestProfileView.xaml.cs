/*
 * Code-behind of the guest profile window. Generator joins it with a view model and a model for
 * one phone number.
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
    /// Window editing the guest's name, birth date and gender.
    /// </summary>
    public partial class GuestProfileView : Window
    {
        public GuestProfileView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order id is nullable, so the profile can be edited with or without an order. The
        /// phone tells the model which guest to work on.
        /// </summary>
        public static Window Generator(string phone, Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) =>
            BaseViewModel.Join(new GuestProfileView(), new GuestProfileViewModel(), new GuestProfileModel(phone, orderId, viewManager, operationService, onError));
    }
}
