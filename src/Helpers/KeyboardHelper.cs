using System.Windows;
using Resto.Front.Api.UI;

namespace SailPlayPlugin.App.Helpers
{
    public static class KeyboardHelper
    {
        /// <summary>
        /// Shows the host's on-screen keyboard; the plugin window steps aside while it is up.
        /// </summary>
        public static string ShowKeyboard(IViewManager viewManager, Window window, string title, string text, int maxLength)
        {
            window.WindowState = WindowState.Minimized;
            try
            {
                return viewManager.ShowKeyboard(title, text, maxLength);
            }
            finally
            {
                window.WindowState = WindowState.Normal;
            }
        }
    }
}
