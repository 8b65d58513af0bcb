using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace SailPlayPlugin.App.Helpers
{
    /// <summary>
    /// Shows one plugin window at a time on its own UI thread; the session ends when its window closes.
    /// </summary>
    public class ViewSession
    {
        private readonly ManualResetEventSlim _ended = new ManualResetEventSlim(false);
        private Dispatcher _dispatcher;
        private Window _window;

        /// <summary>
        /// Shows the generated window in place of the current one.
        /// </summary>
        public void ShowView(Func<Window> generator)
        {
            if (_dispatcher == null)
            {
                var started = new ManualResetEventSlim(false);
                var thread = new Thread(() =>
                {
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                started.Wait();
            }

            _dispatcher.Invoke(() =>
            {
                var previous = _window;
                _window = generator();
                _window.Closed += OnWindowClosed;
                _window.Show();
                previous?.Close();
            });
        }

        /// <summary>
        /// Closes the window and ends the session.
        /// </summary>
        public void Close()
        {
            if (_ended.IsSet)
                return;

            _ended.Set();
            _dispatcher?.Invoke(() =>
            {
                _window?.Close();
                _dispatcher.InvokeShutdown();
            });
        }

        public void WaitForEnd() => _ended.Wait();

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // A window replaced by ShowView closes without ending the session.
            if (sender == _window)
            {
                Close();
            }
        }
    }
}
