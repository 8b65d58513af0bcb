using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Binds a model to a window: relays the model's property changes under the same names.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private BaseModel _model;

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseModel Model
        {
            get => _model;
            set
            {
                if (_model != null)
                {
                    _model.PropertyChanged -= OnModelPropertyChanged;
                }
                _model = value;
                if (_model != null)
                {
                    _model.ViewModel = this;
                    _model.PropertyChanged += OnModelPropertyChanged;
                }
            }
        }

        public Window Window { get; set; }

        /// <summary>
        /// Joins a window, its view model and model; the model is disposed when the window closes.
        /// </summary>
        public static Window Join(Window window, BaseViewModel viewModel, BaseModel model)
        {
            viewModel.Model = model;
            viewModel.Window = window;
            window.DataContext = viewModel;
            window.Closed += (sender, e) => model.Dispose();
            return window;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
            // Models may change from a background thread (the SMS countdown); commands are re-queried on the window's.
            Window?.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }
    }
}
