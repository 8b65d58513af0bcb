/*
 * Backs the guest profile page. On construction it fetches the guest's SailPlay record by phone
 * and fills the bindable name, gender and birth-date properties, each of which raises a change
 * notification. The Show*Keyboard methods let the operator edit those fields on an on-screen
 * keyboard; the birth date is held as eight ddMMyyyy characters and checked by IsValidDate. Save
 * sends all fields back through UpdateUser, with the birth date reordered to year-month-day by
 * CorrectBirthDate. When an order id was given, Save then re-reads the guest, stores check-in data
 * on the order and moves the view session to the order's guest info view; otherwise it just closes
 * the session.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Params;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Страница информации о госте
    /// </summary>
    internal class GuestProfileModel : BaseModel
    {
        #region properties

        /// <summary>
        /// Phone number that identifies the guest in every SailPlay call made here; set once by the
        /// constructor.
        /// </summary>
        private readonly string            _phone;
        /// <summary>
        /// Order to attach the guest to after saving; null means Save simply closes the session
        /// instead of writing check-in data.
        /// </summary>
        private readonly Guid?             _orderId;
        private readonly IViewManager      _viewManager;
        private readonly IOperationService _operationService;
        /// <summary>
        /// Callback passed on to the next view; ClosePopUp invokes it with
        /// OperationCanceledException to report that the operator backed out.
        /// </summary>
        private readonly Action<Exception> _onError;

        /// <summary>
        /// Raw keyboard text, expected as eight digits in ddMMyyyy order; empty when no date is
        /// known.
        /// </summary>
        private string           _birthDate = String.Empty;   // Дата рождения
        /// <summary>
        /// Female is the starting value and is also what LoadUserInfo substitutes when the service
        /// returns Gender.None.
        /// </summary>
        private Gender           _gender    = Gender.female; // Пол рождения
        private string           _firstName = String.Empty;  // Имя гостя
        private string           _lastName  = String.Empty;  // Фамилия гостя
        private string           _middleName= String.Empty;  // Отчество гостя

        /// <summary>
        /// Дата рождения гостя
        /// </summary>
        public string BirthDate
        {
            get => _birthDate;
            set
            {
                _birthDate = value;
                OnPropertyChanged(nameof(BirthDate));
            }
        }

        /// <summary>
        /// Пол гостя
        /// </summary>
        public Gender Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                OnPropertyChanged(nameof(Gender));
            }
        }

        /// <summary>
        /// Имя гостя
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }

        /// <summary>
        /// Фамилия гостя
        /// </summary>
        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                OnPropertyChanged(nameof(LastName));
            }
        }

        /// <summary>
        /// Отчество гостя
        /// </summary>
        public string MiddleName
        {
            get => _middleName;
            set
            {
                _middleName = value;
                OnPropertyChanged(nameof(MiddleName));
            }
        }

        /// <summary>
        /// Корректная дата рождения
        /// </summary>
        public string CorrectBirthDate
        {
            get
            {
                // No date entered yields null, which Save passes on as the birth date value.
                if (string.IsNullOrWhiteSpace(_birthDate))
                    return null;

                // Reads fixed positions of the ddMMyyyy text and reorders them, so 25121990
                // becomes 1990-12-25. It relies on at least eight characters; IsValidDate checks
                // the length before using it.
                string day   = String.Join("", _birthDate[0], _birthDate[1]);
                string month = String.Join("", _birthDate[2], _birthDate[3]);
                string year  = String.Join("",
                                            _birthDate[4],
                                            _birthDate[5],
                                            _birthDate[6],
                                            _birthDate[7]
                                          );

                return year + "-" + month + "-" + day;
            }
        }

        /// <summary>
        /// Проверяет является ли дата рождения введенная в корректном формате
        /// </summary>
        public bool IsValidDate
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_birthDate))
                    return false;

                // Exactly eight characters are required, matching the keyboard limit and the
                // ddMMyyyy layout; shorter partial entries stop here before CorrectBirthDate
                // indexes them.
                if (_birthDate.Length != 8)
                    return false;
                else
                {
                    try
                    {
                        // Parsing the rebuilt year-month-day string rejects values such as month
                        // 13, which throw FormatException and are reported as invalid below.
                        DateTime inputDate   = DateTime.Parse(CorrectBirthDate);
                        DateTime currentDate = DateTimeOffset.Now.Date;

                        // Only dates strictly before today's local date pass, so today or any
                        // future date is rejected.
                        return inputDate < currentDate;
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                }
            }
        }

        #endregion //End of properties

        #region methods

        /// <summary>
        /// Loads nothing and leaves the phone, order id, services and callback unset.
        /// </summary>
        public GuestProfileModel()
        {
            // Constructor
        }

        public GuestProfileModel(
            string phone,
            Guid? orderId,
            IViewManager viewManager,
            IOperationService operationService,
            Action<Exception> onError
        )
        {
            _phone = phone;
            _orderId = orderId;
            _viewManager = viewManager;
            _operationService = operationService;
            _onError = onError;

            // Runs the SailPlay lookup synchronously inside the constructor, so the fields are
            // filled before the model is used; on failure they keep their defaults.
            LoadUserInfo();
        }

        /// <summary>
        /// Отобразить клавиатуру для выбора даты рождения
        /// </summary>
        public void ShowBirthDateKeyboard()
        {
            try
            {
                // The current value is offered as the starting text and input is capped at eight
                // characters. If the keyboard throws, the catch below only logs and the previous
                // date stays.
                BirthDate = KeyboardHelper.ShowKeyboard(
                                                        _viewManager,
                                                        this.ViewModel.Window,
                                                        "Введите дату рождения гостя (ДДММГГГГ)",
                                                        BirthDate,
                                                        8
                                                       );
                // An invalid entry is not kept: the operator sees a one-second error and the field
                // is cleared, so Save then sends no birth date.
                if (!IsValidDate)
                {
                    _operationService.AddErrorMessage(
                        "Введена не корректная дата",
                        "SailPlay",
                        TimeSpan.FromSeconds(1)
                    );

                    BirthDate = String.Empty;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        } //End of the ShowBirthDateKeyboard() method

        /// <summary>
        /// Отобразить клавиатуру для выбора имени гостя
        /// </summary>
        public void ShowFirstNameKeyboard()
        {
            try
            {
                // The name fields share one pattern: the current text as the start value, at most
                // 25 characters, and the result written through the notifying property.
                FirstName = KeyboardHelper.ShowKeyboard(
                                                        _viewManager,
                                                        this.ViewModel.Window,
                                                        "Введите имя гостя",
                                                        FirstName,
                                                        25
                                                       );
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        } //End of the ShowFirstNameKeyboard() method

        /// <summary>
        /// Отобразить клавиатуру для выбора фамилии гостя
        /// </summary>
        public void ShowLastNameKeyboard()
        {
            try
            {
                LastName = KeyboardHelper.ShowKeyboard(
                                                       _viewManager,
                                                       this.ViewModel.Window,
                                                       "Введите фамилию гостя",
                                                       LastName,
                                                       25
                                                      );
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        } //End of the ShowLastNameKeyboard() method

        /// <summary>
        /// Отобразить клавиатуру для выбора отчества гостя
        /// </summary>
        public void ShowMiddleNameKeyboard()
        {
            try
            {
                MiddleName = KeyboardHelper.ShowKeyboard(
                                                         _viewManager,
                                                         this.ViewModel.Window,
                                                         "Введите отчество гостя",
                                                         MiddleName,
                                                         25
                                                        );
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        } //End of the ShowMiddleNameKeyboard() method

        /// <summary>
        /// Выбрать пол гостя - мужской 
        /// </summary>
        public void MaleSelect() => Gender = Gender.male;

        /// <summary>
        /// Выбрать пол гостя - женский
        /// </summary>
        public void FemaleSelect() => Gender = Gender.female;

        /// <summary>
        /// Закрыть страницу информации гостя
        /// </summary>
        public void ClosePopUp()
        {
            try
            {
                // Tells the caller the flow was cancelled; the finally block closes the session
                // even if that callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Сохранить данные гостя в СайлПлей
        /// </summary>
        public void Save()
        {
            // All fields go in one update keyed by phone, including empty names and a null birth
            // date when none was entered. The null-conditional makes a missing response count as
            // failure in the check below.
            var updateResult = PluginContext.UserClient.UpdateUser(
                new KeyValuePair<UserIdParam, object>(UserIdParam.phone, _phone),
                new()
                {
                    {UpdateUserParam.birthDate, CorrectBirthDate},
                    {UpdateUserParam.lastName, LastName},
                    {UpdateUserParam.firstName, FirstName},
                    {UpdateUserParam.middleName, MiddleName},
                    {UpdateUserParam.sex, Gender}
                })?.Data;

            // On failure the page stays open so the operator can retry or close it; the message
            // says this step may be skipped.
            if (updateResult is not {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success})
            {
                _operationService.AddErrorMessage(
                        "Не удалось сохранить данные пользователя. Вы можете пропустить этот этап",
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );

                return;
            }

            // Without an order there is nothing to attach, so the flow ends here.
            if (!_orderId.HasValue)
            {
                PluginContext.ViewSession.Close();
                return;
            }

            var order = _operationService.GetOrderById((Guid) _orderId);
            // The guest is read again after the update to obtain the SailPlay origin id and
            // confirmed points that the check-in data needs.
            var getUserInfoResult = PluginContext.UserClient.GetUserInfo(
                new KeyValuePair<UserIdParam, object>(UserIdParam.phone, _phone),
                1)?.Data;

            if (getUserInfoResult is not {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success})
            {
                _operationService.AddErrorMessage(
                        "Не удалось сохранить данные пользователя. Вы можете пропустить этот этап",
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );

                return;
            }

            // Stores the guest on the order with SMS verification switched off, using the freshly
            // read id, points and names; only after this does the session move on to the order's
            // guest info view.
            order.SetCheckinData(new()
            {
                IsNeedSmsVerification = false,
                UserPhone             = _phone,
                OriginId              = getUserInfoResult.OriginUserId,
                TotalPoints           = getUserInfoResult.Points.Confirmed,
                FirstName             = getUserInfoResult.FirstName,
                MiddleName            = getUserInfoResult.MiddleName
            }, _operationService);

            PluginContext.ViewSession.ShowView(() =>
                OrderGuestInfoView.Generator((Guid)_orderId, _viewManager, _operationService, _onError)
            );
        }

        #region SupportMethods

        /// <summary>
        /// Загрузить информацию о пользователе
        /// </summary>
        private void LoadUserInfo()
        {
            // Looks the guest up by phone; a non-success status or a missing payload leaves every
            // field at its default and shows a three-second error naming the phone.
            var userInfo = PluginContext.UserClient.GetUserInfo(
                new KeyValuePair<UserIdParam, object>(UserIdParam.phone, _phone),
                1).Data;

            if (userInfo is not {Status: Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success})
            {
                _operationService.AddErrorMessage(
                        "Не удалось получить информацию о пользователе с номером " + _phone,
                        "SailPlayPlugin",
                        TimeSpan.FromSeconds(3)
                    );

                return;
            }

            // Values go through the properties so the bound view is notified; an unknown gender
            // falls back to female.
            Gender = userInfo.Sex == Gender.None ? Gender.female : userInfo.Sex;
            FirstName = userInfo.FirstName;
            LastName = userInfo.LastName;
            MiddleName = userInfo.MiddleName;
            // Formatted as ddMMyyyy so a loaded date matches the keyboard format and passes the
            // same checks as typed input; a missing date becomes empty.
            BirthDate = userInfo.BirthDate?.ToString("ddMMyyyy") ?? string.Empty;
        }

        #endregion support methods

        #endregion //End of methods
    }
}
