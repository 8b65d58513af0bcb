using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Awesome.Iiko.SailPlayClients;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App
{
    /// <summary>
    /// The plugin's start class, created by the host: opens the loyalty screens before payment and from the plugin menu.
    /// </summary>
    public sealed class Plugin : IFrontPlugin
    {
        private readonly List<IDisposable> _subscriptions = new();

        public Plugin(IFrontHost host)
        {
            var directory = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(directory, "Logs", "SailPlayPlugin-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();

            PluginContext.Operations = host.Operations;
            PluginContext.Config = PluginConfig.Load(Path.Combine(directory, "SailPlayPlugin.config.xml"));
            PluginContext.UserClient = new UserClient();
            PluginContext.SenderClient = new SenderClient();

            _subscriptions.Add(host.RegisterBeforePaymentHandler(OnBeforePayment));
            _subscriptions.Add(host.AddPluginMenuItem("SailPlay: регистрация гостя", OnRegistrationMenuItem));
            Log.Information("SailPlayPlugin started");
        }

        /// <summary>
        /// Opens the action selector for the order and waits; an exception handed to onError cancels going to payment.
        /// </summary>
        private static void OnBeforePayment(IOrder order, IViewManager viewManager)
        {
            var error = RunSession(onError => ActionSelectorView.Generator(order.Id, viewManager, PluginContext.Operations, onError));
            if (error != null)
            {
                throw error;
            }
        }

        private static void OnRegistrationMenuItem(IViewManager viewManager) =>
            RunSession(onError => GuestRegistrationView.Generator(null, viewManager, PluginContext.Operations, onError));

        /// <summary>
        /// Shows the first window of a new view session, waits for the session's end and answers with the error a screen reported.
        /// </summary>
        private static Exception RunSession(Func<Action<Exception>, Window> generator)
        {
            Exception error = null;
            var session = PluginContext.ViewSession = new ViewSession();
            session.ShowView(() => generator(e => error = e));
            session.WaitForEnd();
            return error;
        }

        public void Dispose()
        {
            _subscriptions.ForEach(s => s.Dispose());
            Log.CloseAndFlush();
        }
    }
}
