/*
 * Binds the start screen's buttons to ActionSelectorModel. Each command forwards to one model
 * method, and it does nothing while Model is not an ActionSelectorModel.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    /// <summary>
    /// View model for the start screen choosing the next step of the flow.
    /// </summary>
    class ActionSelectorViewModel : BaseViewModel
    {
        /// <summary>
        /// The as cast gives null for a model of another type, so the commands below turn into
        /// no-ops.
        /// </summary>
        public new ActionSelectorModel Model => base.Model as ActionSelectorModel;

        /// <summary>
        /// A new command object is built on each read of these properties.
        /// </summary>
        public RelayCommand RegistrationCommand => new RelayCommand(_ => { Model?.GoToRegistrationPopUp(); });
        public RelayCommand NewCardCommand => new RelayCommand(_ => { Model?.GoToNewCardPopUp(); });
        public RelayCommand CheckinCommand => new RelayCommand(_ => { Model?.GoToCheckInPopUp(); });
        public RelayCommand PromocodeCommand => new RelayCommand(_ => { Model?.GoToPromocodePopUp(); });
        public RelayCommand PayCommand => new RelayCommand(_ => { Model?.GoToPaymentEditor(); });
        public RelayCommand CloseCommand => new RelayCommand(_ => { Model?.ClosePopUp(); });

        public ActionSelectorViewModel() : base()
        {
            // Keeps a model the base constructor set, otherwise creates a parameterless one.
            base.Model = base.Model ?? new ActionSelectorModel();
        }
    }
}
