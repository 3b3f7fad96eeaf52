/*
 * Backs a screen that creates or edits a single room reservation. It receives the building, the
 * room, and either a proposed time span or an existing booking through the messenger, and exposes
 * guest, phone, email, note and check-in/check-out values for binding. The CheckIn and CheckOut
 * setters silently drop dates that fall inside the blackout ranges, and moving CheckIn to or past
 * CheckOut pushes CheckOut to one hour after it. InitData resets the form and proposes a rounded
 * check-in time. The create command validates the fields, writes to the server when online or the
 * local database when offline, and on success sends navigation and result messages back to the
 * calendar page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using GalaSoft.MvvmLight.Messaging;

namespace SydeLix.MultiFamily.ViewModels
{
    public class EditReservationViewModel : BaseViewModel
    {
        /// <summary>
        /// True when the create command should add a new booking; false when it should update
        /// CurrentBooking. Set by InitData and by each incoming update message.
        /// </summary>
        bool _isNew;

        /// <summary>
        /// Each bindable property below goes through MVVM Light's Set, which stores the value and
        /// raises PropertyChanged only when it differs from the current one.
        /// </summary>
        private string _RoomName;
        public string RoomName
        {
            get { return _RoomName; }
            set { Set(() => RoomName, ref _RoomName, value); }
        }

        /// <summary>
        /// Filled only from the incoming message and sent as the single room id in create and
        /// update requests.
        /// </summary>
        public string RoomId { get; private set; }

        private string _GuestName;
        public string GuestName
        {
            get { return _GuestName; }
            set { Set(() => GuestName, ref _GuestName, value); }
        }

        private string _PhoneNumber;
        public string PhoneNumber
        {
            get { return _PhoneNumber; }
            set { Set(() => PhoneNumber, ref _PhoneNumber, value); }
        }

        private string _GuestEmail;
        public string GuestEmail
        {
            get { return _GuestEmail; }
            set { Set(() => GuestEmail, ref _GuestEmail, value); }
        }

        private string _Demand;
        public string Demand
        {
            get { return _Demand; }
            set { Set(() => Demand, ref _Demand, value); }
        }

        private Country _Country;
        public Country Country
        {
            get { return _Country; }
            set { Set(() => Country, ref _Country, value); }
        }

        /// <summary>
        /// Check-in time; the setter enforces the blackout ranges and keeps CheckOut after it.
        /// </summary>
        private DateTime? _CheckIn;
        public DateTime? CheckIn
        {
            get
            {
                return _CheckIn;
            }

            set
            {
                // An unchanged value returns early, so no validation or CheckOut adjustment runs.
                if (_CheckIn != value)
                {
                    if (value != null)
                    {
                        // A date inside any CheckInBlackoutDates range is dropped without notice;
                        // the bound control keeps whatever it shows, and no error flag is set.
                        if (IsValidBlackOut(value))
                        {
                            Set(() => CheckIn, ref _CheckIn, value);

                            // Runs after the new check-in is stored, so IsValidCheckOut compares
                            // against the new _CheckIn.
                            if (CheckOut != null)
                            {
                                DateTime checkOut = CheckOut.Value;
                                // Example: check-in moved to 16:00 while check-out is 16:00; the
                                // test 16:00 >= 16:00 fails, so checkOut becomes 17:00.
                                if (IsValidCheckOut(ref checkOut) == false)
                                {
                                    // Blocks every day before the check-in date (MinValue up to
                                    // 23:59:59 of the previous day) in the check-out picker.
                                    CheckOutBlackoutDates = new List<CalendarDateRange>() { new CalendarDateRange(new DateTime(), _CheckIn.Value.Date.AddSeconds(-1)) };

                                    // Goes through the CheckOut setter, so the adjusted value is
                                    // also tested against the blackout ranges.
                                    CheckOut = checkOut;

                                    return;
                                }
                            }

                        }
                    }
                    else
                    {
                        // Clearing the check-in is always accepted and leaves CheckOut as it is.
                        Set(() => CheckIn, ref _CheckIn, value);
                    }

                }
            }
        }

        private DateTime? _CheckOut;
        /// <summary>
        /// Check-out time; it uses the same blackout test as CheckIn and does not itself compare
        /// against CheckIn.
        /// </summary>
        public DateTime? CheckOut
        {
            get
            {
                return _CheckOut;
            }
            set
            {
                if (_CheckOut != value)
                {
                    if (value != null)
                    {
                        // IsValidBlackOut reads CheckInBlackoutDates, not CheckOutBlackoutDates.
                        if (IsValidBlackOut(value))
                        {
                            Set(() => CheckOut, ref _CheckOut, value);
                        }
                    }
                    else
                    {
                        Set(() => CheckOut, ref _CheckOut, value);
                    }

                }
            }
        }

        /// <summary>
        /// Ranges consulted by IsValidBlackOut for both dates; InitData sets them to block all days
        /// before today.
        /// </summary>
        private List<CalendarDateRange> _CheckInBlackoutDates;
        public List<CalendarDateRange> CheckInBlackoutDates
        {
            get
            {
                return _CheckInBlackoutDates;
            }

            set
            {
                Set(() => CheckInBlackoutDates, ref _CheckInBlackoutDates, value);
            }
        }

        /// <summary>
        /// Only written here (by InitData and by the CheckIn setter when it pushes CheckOut);
        /// nothing in this class reads it.
        /// </summary>
        private List<CalendarDateRange> _CheckOutBlackoutDates;
        public List<CalendarDateRange> CheckOutBlackoutDates
        {
            get
            {
                return _CheckOutBlackoutDates;
            }

            set
            {
                Set(() => CheckOutBlackoutDates, ref _CheckOutBlackoutDates, value);
            }
        }

        private BuildingModel _CurrentBuilding;
        public BuildingModel CurrentBuilding
        {
            get { return _CurrentBuilding; }
            set { Set(() => CurrentBuilding, ref _CurrentBuilding, value); }
        }

        /// <summary>
        /// Set only on the edit path; its Id is what the update calls target.
        /// </summary>
        public BookingModel CurrentBooking { get; private set; }


        /// <summary>
        /// The error flags below are all cleared at the start of each create attempt and then set
        /// by the checks that fail.
        /// </summary>
        private bool _IsEmptyName;
        public bool IsEmptyName
        {
            get { return _IsEmptyName; }
            set { Set(() => IsEmptyName, ref _IsEmptyName, value); ; }
        }

        private bool _IsEmptyPhone;
        public bool IsEmptyPhone
        {
            get { return _IsEmptyPhone; }
            set { Set(() => IsEmptyPhone, ref _IsEmptyPhone, value); ; }
        }

        private bool _IsEmptyEmail;
        public bool IsEmptyEmail
        {
            get { return _IsEmptyEmail; }
            set { Set(() => IsEmptyEmail, ref _IsEmptyEmail, value); }
        }

        private bool _IsPhoneWrong;
        public bool IsPhoneWrong
        {
            get { return _IsPhoneWrong; }
            set { Set(() => IsPhoneWrong, ref _IsPhoneWrong, value); }
        }

        private bool _IsEmailWrong;
        public bool IsEmailWrong
        {
            get { return _IsEmailWrong; }
            set { Set(() => IsEmailWrong, ref _IsEmailWrong, value); }
        }

        /// <summary>
        /// Set when a save attempt is rejected with the 422 result, and cleared by InitData and at
        /// the start of each attempt.
        /// </summary>
        private bool _IsErrorExistTime;
        public bool IsErrorExistTime
        {
            get { return _IsErrorExistTime; }
            set { Set(() => IsErrorExistTime, ref _IsErrorExistTime, value); }
        }

        public EditReservationViewModel()
        {
            // The EDIT_RESERVATION token means only UpdateVMMessage instances sent with that token
            // reach OnReceivedUpdate.
            Messenger.Default.Register<UpdateVMMessage>(this, Enums.NavigationPageType.EDIT_RESERVATION, OnReceivedUpdate);
        }

        /// <summary>
        /// Expects Datas[0] to be a bool new-or-edit flag and Datas[1] a BuildingModel; Datas[2] is
        /// a (room, check-in, check-out) tuple for a new booking or a BookingModel for an edit. An
        /// empty list is ignored.
        /// </summary>
        private void OnReceivedUpdate(UpdateVMMessage obj)
        {
            if (obj.Datas.Count > 0)
            {
                RoomModel room;

                // The direct cast throws if Datas[0] is not a boxed bool.
                if ((bool)obj.Datas[0])
                {
                    _isNew = true;
                    ViewTitle = Resources.ReservationAdd;

                    CurrentBuilding = obj.Datas[1] as BuildingModel;

                    // The "as" casts give null on a type mismatch, and the following member access
                    // would then throw.
                    var tupleData = obj.Datas[2] as Tuple<object, DateTime,DateTime>;
                    room = tupleData.Item1 as RoomModel;

                    // CheckIn is assigned before CheckOut, so the CheckIn setter compares against
                    // the CheckOut already held. The later CheckOut assignment then replaces that
                    // value, subject only to the blackout test.
                    CheckIn = tupleData.Item2;
                    CheckOut = tupleData.Item3;

                    RoomName = room.Name;
                    RoomId = room.Id;

                    // Pre-fills a default guest name; phone, email and note keep their current
                    // values on this path.
                    GuestName = Resources.Guest;
                }
                else
                {
                    _isNew = false;
                    ViewTitle = Resources.ReservationEdit;

                    CurrentBuilding = obj.Datas[1] as BuildingModel;
                    CurrentBooking = obj.Datas[2] as BookingModel;

                    RoomName = CurrentBooking.Room.Name;
                    RoomId = CurrentBooking.Room.Id;

                    GuestName = CurrentBooking.user.Name;

                    // Splits the stored phone into a Country and a local number so both bind to
                    // their own fields.
                    var value = Util.GetPhoneNumber(CurrentBooking.user.Phone, null);

                    Country = value.Item1;
                    PhoneNumber = value.Item2;

                    GuestEmail = CurrentBooking.user.Email;
                    Demand = CurrentBooking.Desc;

                    // Both dates pass through their setters, so stored dates inside a blackout
                    // range are not applied.
                    CheckIn = CurrentBooking.CheckIn;
                    CheckOut = CurrentBooking.CheckOut;
                }
            }
        }

        /// <summary>
        /// Resets the form to the new-booking state and proposes a check-in time; the order matters
        /// because the setters read the blackout list.
        /// </summary>
        public override void InitData()
        {
            _isNew = true;

            // A chained assignment: all three become empty, and PhoneNumber then copies the
            // now-empty GuestEmail.
            GuestEmail = Demand = GuestName = string.Empty;
            PhoneNumber = GuestEmail;

            // Picks the country whose code matches the current property's; First throws
            // InvalidOperationException if none matches.
            Country = BindingSvc.Countries.First(it => it._code.Equals(BindingSvc.CurrentProperty.Country));

            IsEmptyName = IsEmptyPhone = false;
            IsEmptyEmail = false;
            IsErrorExistTime = false;

            // Covers MinValue through 23:59:59 yesterday, so any time today or later passes
            // IsValidBlackOut; it is set before CheckIn for that reason.
            var blackouts = new List<CalendarDateRange>() { new CalendarDateRange(new DateTime(), DateTime.Now.Date.AddSeconds(-1)) };
            CheckInBlackoutDates = blackouts;

            // Adds a ten-minute lead before rounding to an hour.
            DateTime checkinTime = DateTime.Now.AddMinutes(10);
            if (checkinTime.Minute / 10 * 10 <= 60)
            {
                // Builds the start of the hour after checkinTime from AddHours(1), so the day,
                // month and year roll over. Example: now 14:52 gives 15:02 and then 16:00; now
                // 23:55 gives 00:05 the next day and then 01:00.
                checkinTime = new DateTime(checkinTime.AddHours(1).Year, checkinTime.AddHours(1).Month, checkinTime.AddHours(1).Day, checkinTime.AddHours(1).Hour, 0, 0, 0);
            }
            else
            {
                checkinTime = new DateTime(checkinTime.Year, checkinTime.Month, checkinTime.Day, checkinTime.Hour, (((checkinTime.Minute / 10) * 10) + 10), 0, 0);
            }

            CheckIn = checkinTime;



            // Replaces anything the CheckIn setter may have written to CheckOutBlackoutDates just
            // above.
            var checkoutBlackouts = new List<CalendarDateRange>() { new CalendarDateRange(new DateTime(), DateTime.Now.Date.AddSeconds(-1)) };
            CheckOutBlackoutDates = checkoutBlackouts;
        }

        private ICommand _CheckInUpCommand;
        public ICommand CheckInUpCommand
        {
            get { return _CheckInUpCommand ?? (_CheckInUpCommand = new RelayCommand(OnExcute_CheckInUpCommand)); }
        }

        /// <summary>
        /// Moves check-in one hour later, starting from now when it is empty; both steps go through
        /// the validating setter.
        /// </summary>
        private void OnExcute_CheckInUpCommand()
        {
            if (CheckIn == null)
            {
                CheckIn = DateTime.Now;
            }

            // May push CheckOut: with check-in 15:00 and check-out 16:00, check-in becomes 16:00
            // and check-out becomes 17:00.
            CheckIn = CheckIn.Value.AddMinutes(60);
        }

        private ICommand _CheckInDownCommand;
        public ICommand CheckInDownCommand
        {
            get { return _CheckInDownCommand ?? (_CheckInDownCommand = new RelayCommand(OnExcute_CheckInDownCommand)); }
        }

        /// <summary>
        /// Moves check-in one hour earlier, starting from now when it is empty.
        /// </summary>
        private void OnExcute_CheckInDownCommand()
        {
            if (CheckIn == null)
            {
                CheckIn = DateTime.Now;
            }

            // A result inside a blackout range is ignored: check-in at 00:30 today would become
            // 23:30 yesterday, so it stays at 00:30.
            CheckIn = CheckIn.Value.AddMinutes(-60);
        }

        private ICommand _CheckOutDownCommand;
        public ICommand CheckOutDownCommand
        {
            get { return _CheckOutDownCommand ?? (_CheckOutDownCommand = new RelayCommand(OnExcute_CheckOutDownCommand)); }
        }

        /// <summary>
        /// Check-out steps in ten-minute units, unlike the hourly check-in steps, and is not
        /// checked against CheckIn here.
        /// </summary>
        private void OnExcute_CheckOutDownCommand()
        {
            if (CheckOut == null)
            {
                CheckOut = DateTime.Now;
            }

            CheckOut = CheckOut.Value.AddMinutes(-10);
        }


        private ICommand _CheckOutUpCommand;
        public ICommand CheckOutUpCommand
        {
            get { return _CheckOutUpCommand ?? (_CheckOutUpCommand = new RelayCommand(OnExcute_CheckOutUpCommand)); }
        }

        private void OnExcute_CheckOutUpCommand()
        {
            if (CheckOut == null)
            {
                CheckOut = DateTime.Now;
            }

            CheckOut = CheckOut.Value.AddMinutes(10);
        }

        private ICommand _BackCommand;
        public ICommand BackCommand
        {
            get { return _BackCommand ?? (_BackCommand = new RelayCommand(OnExcute_BackCommand)); }
        }

        /// <summary>
        /// Returns to the calendar page and reports a non-saving result carrying the current
        /// check-in.
        /// </summary>
        private void OnExcute_BackCommand()
        {
            Messenger.Default.Send(Enums.NavigationPageType.ISSUE_CALENDAR);
            // Reads CheckIn.Value, which requires CheckIn to be non-null at this point.
            Messenger.Default.Send(new IssueKeyResult(false) { Checkin = CheckIn.Value });
        }


        private ICommand _CreateCommand;
        public ICommand CreateCommand
        {
            get { return _CreateCommand ?? (_CreateCommand = new RelayCommand(OnExcute_CreateCommand)); }
        }

        /// <summary>
        /// Validates, saves through the server or the local database depending on connectivity,
        /// shows a popup, and on success returns to the calendar. Being async void, it gives its
        /// caller nothing to await.
        /// </summary>
        private async void OnExcute_CreateCommand()
        {
            // Clears every error flag so only the failures of this attempt show.
            IsEmailWrong = IsErrorExistTime = IsPhoneWrong = IsEmptyPhone = IsEmptyName = IsEmptyEmail = false;

            // Check-in later than check-out stops the attempt silently, with no flag set; equal
            // times pass.
            if (IsValidReservation() == false)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(GuestName))
            {
                IsEmptyName = true;
            }

            if (string.IsNullOrWhiteSpace(PhoneNumber))
            {
                IsEmptyPhone = true;
            }

            // Receives the parsed phone from PhoneNumberParse; this parsed value, not the raw
            // PhoneNumber text, is what gets saved.
            string phoneNumber = string.Empty;
            if (IsEmptyPhone == false)
            {
                // Parses the number against the selected country's code. A failed parse sets
                // IsPhoneWrong, and the save is skipped later.
                if (Util.PhoneNumberParse(Country._code, PhoneNumber, out phoneNumber, true) == false)
                {
                    IsPhoneWrong = true;
                }
            }

            // Email is optional; only a non-blank value is checked for format.
            if(string.IsNullOrWhiteSpace(GuestEmail) == false)
            {
                if(Util.EmailValid(GuestEmail) == false)
                {
                    IsEmailWrong = true;
                }
            }

            

            // All field checks run before this test, so every failing field is flagged at once.
            if (IsEmptyName || IsEmptyPhone || IsPhoneWrong || IsEmailWrong)
            {
                return;
            }

            bool isSuccess = false;
            // Four paths follow: new or edit, each either online to the server or offline to the
            // local database.
            if (_isNew)
            {
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    // Passes the OverwritePreviousBooking setting along with the request; the
                    // booking holds the single RoomId.
                    var result = await ServerManager.GetInstance().RequestBookingCreate(BindingSvc.CurrentProperty.HotelId, GuestName, GuestEmail, phoneNumber, Demand, new List<string>() { RoomId }, CheckIn.Value, CheckOut.Value, Settings.Default.OverwritePreviousBooking);
                    if (result.Item1)
                    {
                        isSuccess = true;
                        PopupManagerInstance.ShowMessage(string.Format(Resources.BookingComplted, RoomName), Resources.BookingCompletedTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                    else
                    {
                        // A failure whose second item reads "422" sets IsErrorExistTime and shows
                        // the ExistTime message; any other failure shows the generic error popup.
                        if (result.Item2 != null && result.Item2.ToString() == "422")
                        {
                            IsErrorExistTime = true;

                            PopupManagerInstance.ShowMessage(Resources.ExistTime, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);

                            return;
                        }
                        else
                        {
                            PopupManagerInstance.ShowError();
                        }
                    }
                }
                else
                {
                    // Offline creation generates two fresh GUID strings and passes the current
                    // time twice, along with the building id and room details.
                    isSuccess = await DbManager.Instance.InsertBooking(Guid.NewGuid().ToString(), CurrentBuilding.Id, CheckIn.Value, CheckOut.Value, DateTime.Now, DateTime.Now, Guid.NewGuid().ToString(), RoomId, RoomName, GuestName, phoneNumber, GuestEmail, Demand);
                    if (isSuccess)
                    {
                        PopupManagerInstance.ShowMessage(string.Format(Resources.BookingComplted, RoomName), Resources.BookingCompletedTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                    else
                    {
                        PopupManagerInstance.ShowError();
                    }
                }
            }
            else
            {
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    // Updates the booking identified by CurrentBooking.Id with the edited fields.
                    var result = await ServerManager.GetInstance().RequestUpdateBooking(BindingSvc.CurrentProperty.HotelId, CurrentBooking.Id, GuestName, GuestEmail, phoneNumber, Demand, new List<string>() { RoomId }, CheckIn.Value, CheckOut.Value);
                    if (result.Item1)
                    {
                        isSuccess = true;
                        PopupManagerInstance.ShowMessage(string.Format(Resources.BookingEditCompleted, RoomName), Resources.BookingEditCompletedTtile, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                    else
                    {
                        // Unlike the create path, a 422 on update sets the flag without showing a
                        // popup.
                        if (result.Item2 != null && result.Item2.ToString() == "422")
                        {
                            IsErrorExistTime = true;

                            return;
                        }
                        else
                        {
                            PopupManagerInstance.ShowError();
                        }
                    }

                }
                else
                {
                    // Offline edits update the local record by the same booking id.
                    isSuccess = await DbManager.Instance.UpdateBooking(CurrentBooking.Id, GuestName, GuestEmail, phoneNumber, CheckIn.Value, CheckOut.Value, Demand);
                    if (isSuccess)
                    {
                        PopupManagerInstance.ShowMessage(string.Format(Resources.BookingEditCompleted, RoomName), Resources.BookingEditCompletedTtile, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                    else
                    {
                        PopupManagerInstance.ShowError();
                    }
                }
            }

            // Only a successful save navigates back; failures keep the user on this page with the
            // form intact.
            if (isSuccess)
            {
                Messenger.Default.Send(Enums.NavigationPageType.ISSUE_CALENDAR);
                Messenger.Default.Send(new IssueKeyResult(true) { Checkin = CheckIn.Value });
            }
        }

        /// <summary>
        /// Returns false only when both dates are set and check-in is later than check-out; a
        /// missing date counts as valid.
        /// </summary>
        bool IsValidReservation()
        {
            if (CheckIn == null || CheckOut == null)
            {
                return true;
            }
            else if (CheckIn > CheckOut)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the time falls inside any CheckInBlackoutDates range, both ends
        /// included; a null list allows every time.
        /// </summary>
        bool IsValidBlackOut(DateTime? time)
        {
            bool flag = true;

            if (CheckInBlackoutDates != null)
            {
                foreach (var range in CheckInBlackoutDates)
                {
                    // Example: with the range ending 23:59:59 yesterday, a time of 00:00 today is
                    // outside it and allowed.
                    if (range.Start <= time && range.End >= time)
                    {
                        flag = false;
                        break;
                    }
                }
            }

            return flag;
        }

        /// <summary>
        /// Corrects the time in place when it is not after check-in, setting it to one hour past
        /// check-in. Example: check-in 10:00 and check-out 09:30 give 11:00 and a false result.
        /// </summary>
        bool IsValidCheckOut(ref DateTime time)
        {
            // With _CheckIn null the lifted comparison is false, so the time is returned unchanged
            // as valid.
            if (_CheckIn >= time)
            {
                time = _CheckIn.Value.AddHours(1);
                return false;
            }
            return true;
        }
    }
}
