using System;
using System.ComponentModel;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// State and logic of one screen; its view model relays the property changes to the bindings.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The view model that shows this model; set when the view model takes the model.
        /// </summary>
        public BaseViewModel ViewModel { get; set; }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                PropertyChanged = null;
            }
        }
    }
}
