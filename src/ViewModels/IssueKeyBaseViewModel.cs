/*
 * Holds the guest and booking form state for issuing a key, raising change notifications through
 * Set so bound views update. IsInValidGuest fills blank guest fields with resource defaults and
 * then sets the error flags. The four check-in and check-out adjustment commands forward to
 * virtual no-op methods that derived view models override. After a key is issued,
 * OnIssueKeyComplete refreshes the history on the IssueKeyViewModel from the service locator.
 */
using CommonServiceLocator;
using SydeLix.MultiFamily.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class IssueKeyBaseViewModel : BaseViewModel
    {
        public string RoomId { get; set; }

        /// <summary>
        /// The backing fields are public, so writing them directly skips Set and raises no change
        /// notification.
        /// </summary>
        public string _name;
        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public string _PhoneNumber;
        public string PhoneNumber
        {
            get { return _PhoneNumber; }
            set { Set(ref _PhoneNumber, value); }
        }

        public Country _country;
        public Country Country
        {
            get { return _country; }
            set { Set(ref _country, value); }
        }

        private bool _IsErrorPhone = false;
        public bool IsErrorPhone
        {
            get { return _IsErrorPhone; }
            set { Set(ref _IsErrorPhone, value); }
        }

        private bool _IsErrorPhoneWrong = false;
        public bool IsErrorPhoneWrong
        {
            get { return _IsErrorPhoneWrong; }
            set { Set(ref _IsErrorPhoneWrong, value); }
        }

        private bool _IsErrorName = false;
        public bool IsErrorName
        {
            get { return _IsErrorName; }
            set { Set(ref _IsErrorName, value); }
        }

        private bool _IsErrorRange = false;
        public bool IsErrorRange
        {
            get { return _IsErrorRange; }
            set { Set(ref _IsErrorRange, value); }
        }

        private List<CommonDoorModel> _CommonDoors = new List<CommonDoorModel>();
        public List<CommonDoorModel> CommonDoors
        {
            get { return _CommonDoors; }
            set { Set(ref _CommonDoors, value); }
        }

        internal Action<BookingModel> Callback_bookChanged;

        /// <summary>
        /// These booking properties are plain auto-properties, so changing them does not notify the
        /// view.
        /// </summary>
        public BookingModel CurrentBooking { get; set; }
        public DateTime? BookingCheckIn { get; set; }
        public DateTime? BookingCheckOut { get; set; }

        #region << Function >>
        /// <summary>
        /// Returns true when the guest is invalid. Blank Name and PhoneNumber are replaced with the
        /// resource defaults before the checks. For example, Name "  " and PhoneNumber "" with a
        /// Country set become the defaults and return false, unless those defaults are themselves
        /// blank.
        /// </summary>
        public bool IsInValidGuest()
        {
            if (string.IsNullOrWhiteSpace(Name)) { Name = Properties.Resources.Guest; }
            if (string.IsNullOrWhiteSpace(PhoneNumber)) { PhoneNumber = Properties.Resources.GuestPhoneNumber; }

            // The phone error also covers a missing Country, so no country selection sets
            // IsErrorPhone even when a number is present.
            IsErrorPhone = string.IsNullOrWhiteSpace(PhoneNumber) || Country == null;
            IsErrorName = string.IsNullOrWhiteSpace(Name);
            return IsErrorName || IsErrorPhone;
        }
        #endregion


        #region << Commands >>
        /// <summary>
        /// Each command is created on first access and cached through ??, so bindings always get
        /// the same instance.
        /// </summary>
        public ICommand CheckInUpCommand =>
            _CheckInUpCommand ?? (_CheckInUpCommand =
            new GalaSoft.MvvmLight.Command.RelayCommand(ExecuteCheckInUpCommand));

        private void ExecuteCheckInUpCommand() { CheckInUpCmdExcute(); }

        private ICommand _CheckInUpCommand;
        private GalaSoft.MvvmLight.Command.RelayCommand<object> _CheckInDownCommand;
        /// <summary>
        /// The command parameter is accepted but ignored, so all four commands behave the same
        /// regardless of what the view passes.
        /// </summary>
        public ICommand CheckInDownCommand =>
            _CheckInDownCommand ?? (_CheckInDownCommand =
            new GalaSoft.MvvmLight.Command.RelayCommand<object>(ExecuteCheckinDownCommand));

        private void ExecuteCheckinDownCommand(object args) { CheckInDownCmdExcute(); }


        private GalaSoft.MvvmLight.Command.RelayCommand<object> _CheckOutUpCommand;
        public ICommand CheckOutUpCommand =>
            _CheckOutUpCommand ?? (_CheckOutUpCommand =
            new GalaSoft.MvvmLight.Command.RelayCommand<object>(ExecuteCheckOutUpCommand));

        private void ExecuteCheckOutUpCommand(object args) { CheckOutUpCmdExcute(); }

        private GalaSoft.MvvmLight.Command.RelayCommand<object> _CheckOutDownCommand;
        public ICommand CheckOutDownCommand =>
            _CheckOutDownCommand ?? (_CheckOutDownCommand =
            new GalaSoft.MvvmLight.Command.RelayCommand<object>(ExecuteCheckOutDownCommand));

        private void ExecuteCheckOutDownCommand(object args) { CheckOutDownCmdExcute(); }
        #endregion

        #region << Virtual & Abstract >>
        /// <summary>
        /// These are no-ops here, so a command does nothing until a derived class overrides its
        /// method.
        /// </summary>
        public virtual void CheckInUpCmdExcute() { }
        public virtual void CheckInDownCmdExcute() { }

        public virtual void CheckOutUpCmdExcute() { }
        public virtual void CheckOutDownCmdExcute() { }

        #endregion

        protected async Task OnIssueKeyComplete()
        {
            // Awaiting the refresh lets the caller continue only after the history has reloaded.
            await ServiceLocator.Current.GetInstance<IssueKeyViewModel>().RefreshHistory();
        }

        protected void SetPhoneNumberIfNeeded(string phoneNumber)
        {
            // A null, empty, or default guest number clears PhoneNumber instead of copying it.
            // IsInValidGuest then refills the cleared value with the default, so the placeholder
            // never shows as if a real number had been entered.
            if (!string.IsNullOrEmpty(phoneNumber) && !phoneNumber.Contains(Properties.Resources.GuestPhoneNumber))
            {
                PhoneNumber = phoneNumber;
            }
            else
            {
                PhoneNumber = "";
            }
        }
    }
}
