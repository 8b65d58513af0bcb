/*
 * Code-behind of the SMS code dialog. Generator joins it with a view model and a model for one
 * phone.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using SailPlayPlugin.App.Wpf.ViewModels;
using System.Windows;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Dialog entering the SMS code sent to the guest's phone.
    /// </summary>
    public partial class SmsKeyboardView : Window
    {
        public SmsKeyboardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes no order id and no onError: the dialog reports only through DialogResult.
        /// </summary>
        public static Window Generator(string phone, IViewManager viewManager, IOperationService operationService) =>
            BaseViewModel.Join(new SmsKeyboardView(), new SmsKeyboardViewModel(), new SmsKeyboardModel(phone, viewManager, operationService));
    }
}
