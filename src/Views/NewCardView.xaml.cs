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
    /// Window issuing a new card to a guest confirmed by an SMS code.
    /// </summary>
    public partial class NewCardView : Window
    {
        public NewCardView()
        {
            InitializeComponent();
        }

        public static Window Generator(Guid? orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError) =>
            BaseViewModel.Join(new NewCardView(), new NewCardViewModel(), new NewCardModel(orderId, viewManager, operationService, onError));
    }
}
