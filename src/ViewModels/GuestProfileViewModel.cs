/*
 * Binds the guest profile screen to GuestProfileModel. The name, birth date and gender properties
 * pass straight through to the model, and the commands open the host keyboard for a field, pick a
 * gender, save or close.
 */
using Awesome.Iiko.SailPlayClients.Enums;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    /// <summary>
    /// View model for editing the guest's name, birth date and gender.
    /// </summary>
    class GuestProfileViewModel : BaseViewModel
    {
        public new GuestProfileModel Model => base.Model as GuestProfileModel;

        /// <summary>
        /// Reads fall back to null without a model. Writes go straight to Model and need one to be
        /// set.
        /// </summary>
        public string FirstName { get => Model?.FirstName; set => Model.FirstName = value; }
        public string LastName { get => Model?.LastName; set => Model.LastName = value; }
        public string MiddleName { get => Model?.MiddleName; set => Model.MiddleName = value; }
        /// <summary>
        /// The birth date is handled as text here, not as a date.
        /// </summary>
        public string BirthDate { get => Model?.BirthDate; set => Model.BirthDate = value; }
        /// <summary>
        /// Without a model the gender reads as Gender.None.
        /// </summary>
        public Gender Gender { get => Model?.Gender ?? Gender.None; set => Model.Gender = value; }

        public RelayCommand ShowFirstNameKeyboardCommand => new RelayCommand(_ => { Model?.ShowFirstNameKeyboard(); });
        public RelayCommand ShowLastNameKeyboardCommand => new RelayCommand(_ => { Model?.ShowLastNameKeyboard(); });
        public RelayCommand ShowMiddleNameKeyboardCommand => new RelayCommand(_ => { Model?.ShowMiddleNameKeyboard(); });
        public RelayCommand ShowBirthDateKeyboardCommand => new RelayCommand(_ => { Model?.ShowBirthDateKeyboard(); });
        /// <summary>
        /// Gender is set by these two commands rather than typed.
        /// </summary>
        public RelayCommand MaleSelectCommand => new RelayCommand(_ => { Model?.MaleSelect(); });
        public RelayCommand FemaleSelectCommand => new RelayCommand(_ => { Model?.FemaleSelect(); });
        public RelayCommand SaveCommand => new RelayCommand(_ => { Model?.Save(); });
        public RelayCommand CloseCommand => new RelayCommand(_ => { Model?.ClosePopUp(); });

        public GuestProfileViewModel() : base()
        {
            // Keeps a model the base constructor set, otherwise creates a parameterless one.
            base.Model = base.Model ?? new GuestProfileModel();
        }
    }
}
