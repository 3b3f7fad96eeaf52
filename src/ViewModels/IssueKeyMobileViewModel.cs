using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SydeLix.MultiFamily.ViewModels
{
    public class IssueKeyMobileViewModel : IssueKeyBaseViewModel
    {
        #region Property
        private bool _IsNewMobileKey = false;
        private ResultExchangeKeyModel _ExchangeKey = null;
        private DateTime? _CheckIn = null;
        private DateTime? _CheckOut = null;
        private List<CalendarDateRange> _CheckInBlackoutDates;
        private List<CalendarDateRange> _CheckOutBlackoutDates;

        public bool IsNewMobileKey
        {
            get { return _IsNewMobileKey; }
            set { Set(ref _IsNewMobileKey, value); }
        }

        private ResultExchangeKeyModel ExchangeKey {
            get { return _ExchangeKey; }
            set {
                _ExchangeKey = value;
                RaisePropertyChanged("MobileKey");
            }}
        public string MobileKey
        {
            get { return ExchangeKey?.Exchangekey; }
        }

        public DateTime? CheckIn
        {
            get { return _CheckIn; }
            set
            {
                if (_CheckIn != value)
                {
                    if (value != null && IsContainsCheckInBlackOut(value.Value))
                    {
                        Set(ref _CheckIn, value);
                       
                        if (this.CheckOut != null)
                        {
                            DateTime date = (DateTime)CheckOut;
                            if (IsValidCheckOut(ref date) == false)
                            {
                                SetCheckOutBlackoutDates((DateTime)value);
                                this.CheckOut = date;
                            }
                        }
                    }
                    else if (value == null)
                    {
                        Set(ref _CheckIn, value);
                    }
                }
            }
        }
        public DateTime? CheckOut
        {
            get { return _CheckOut; }
            set
            {
                if (_CheckOut != value)
                {
                    if (value != null && IsContainsCheckOutBlackOut(value.Value))
                    {
                        DateTime date = (DateTime)value;
                        try
                        {
                            Set(ref _CheckOut, date);
                        }
                        catch (Exception)
                        { }
                    }
                    else if (value == null)
                    {
                        Set(ref _CheckOut, value);
                    }
                }
            }
        }

        public List<CalendarDateRange> CheckInBlackoutDates
        {
            get { return _CheckInBlackoutDates; }
            set { Set(ref _CheckInBlackoutDates, value); }
        }
        public List<CalendarDateRange> CheckOutBlackoutDates
        {
            get { return _CheckOutBlackoutDates; }
            set { Set(ref _CheckOutBlackoutDates, value); }
        }

        public bool UseSlimKey
        {
            get { return BindingSvc.CurrentProperty.UseSlimKey; }
        }
        #endregion

        internal void UpdateData(BookingModel curBook, string name, string phoneNumber, Country country, string roomId, DateTime? checkIn, DateTime? checkOut,
            List<CalendarDateRange> checkinRange,
            List<CalendarDateRange> checkoutRange, List<CommonDoorModel> commonDoor, Action<BookingModel> callback_bookChanged = null)
        {
            RoomId = roomId;
            Name = string.IsNullOrWhiteSpace(name)? Resources.Guest : name;

            SetPhoneNumberIfNeeded(phoneNumber);
            Country = country;

            CheckInBlackoutDates = checkinRange;
            CheckOutBlackoutDates = checkoutRange;

            BookingCheckIn = CheckIn = checkIn;
            BookingCheckOut = CheckOut = checkOut;
            CurrentBooking = curBook;

            CommonDoors = commonDoor;
            if (UseSlimKey || Settings.Default.SelectCommonDoors)
                CommonDoors?.ForEach(it => it.IsSelected = true);
            Callback_bookChanged = callback_bookChanged;
            IsNewMobileKey = false;
        }



        public override void InitData()
        {
            base.InitData();
            ExchangeKey = null;
            IsNewMobileKey = false;
        }

        #region Command
        private ICommand _MobileKeyCommand = null;
        public ICommand MobileKeyCommand
        {
            get {
                return _MobileKeyCommand ?? (_MobileKeyCommand = new RelayCommand<object>(Execute_MobileKeyCommand)); }
        }
        private async void Execute_MobileKeyCommand(object args)
        {
            L.Debug(L.T.LS, $@"MobileKeyExecute");

            IsErrorName = IsErrorPhone = IsErrorRange = IsErrorPhoneWrong = false;

            IsInValidGuest();
            if (CurrentBooking != null)
                IsInValidDate();

            var phone = string.Empty;
            if (IsErrorPhone == false && Util.PhoneNumberParse(Country._code, PhoneNumber, out phone, true) == false)
            {
                IsErrorPhoneWrong = true;
            }

            if (IsErrorPhone || IsErrorName || IsErrorPhoneWrong || IsErrorRange)
                return;

            try
            {
                IsBusy = true;

                var server = ServerManager.GetInstance();
                if (CurrentBooking == null)
                {
                    if (!CheckIn.HasValue || !CheckOut.HasValue)
                    {
                        IsErrorRange = true;
                        PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, PopupType.INFO, PopupBoxButton.CLOSE);
                        return;
                    }

                    var resCreateBook = await server.RequestBookingCreate(BindingSvc.CurrentProperty.HotelId, Name, null, phone, null, new List<string>() { RoomId },
                        CheckIn.Value, CheckOut.Value,
                        Settings.Default.OverwritePreviousBooking);

                    if (resCreateBook.Item1 == true)
                    {
                        CurrentBooking = resCreateBook.Item2 as BookingModel;

                        BookingCheckIn = new DateTime?(CurrentBooking.CheckIn);
                        BookingCheckOut = new DateTime?(CurrentBooking.CheckOut);

                        if (Callback_bookChanged != null)
                            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Callback_bookChanged(CurrentBooking);
                            }));
                    }
                    else
                    {
                        PopupManagerInstance.ShowMessage(Resources.ExistTime, null, PopupType.INFO, PopupBoxButton.CLOSE);
                        return;
                    }
                }

                var assignRooms = UseSlimKey ? CommonDoors.Select(o => o.Id) :
                    CommonDoors.Where(o => o.IsSelected == true).Select(o => o.Id);

                bool resAssign = await server.RequestAssign(BindingSvc.CurrentProperty.HotelId, CurrentBooking.Id, assignRooms.ToList(), null);
                
                if(resAssign == false)
                {
                    IsBusy = false;
                    PopupManagerInstance.ShowMessage(Resources.MobileKeyFailMessage, Resources.MobileKeyFailTitle, PopupType.INFO, PopupBoxButton.CLOSE);

                    return;
                }

                var res = await server.RequestExchageKey(BindingSvc.CurrentProperty.HotelId,
                                                            CurrentBooking.Id,
                                                            Name, phone, IsNewMobileKey, CheckIn.Value, CheckOut.Value, null, false);
                if (res.Item1)
                {
                    await OnIssueKeyComplete();

                    ExchangeKey = res.Item2 as ResultExchangeKeyModel;

                    IsBusy = false;
#if !TV
                    PopupManagerInstance.ShowMessage(string.Format(Resources.IssueMobileKeyComplated, CurrentBooking.Room.Name),
                        Resources.IssueMobileKeyComplatedTitle, PopupType.INFO, PopupBoxButton.CLOSE);
#endif

                    return;
                }
                else
                {
                    IsBusy = false;
                    PopupManagerInstance.ShowMessage(Resources.MobileKeyFailMessage, Resources.MobileKeyFailTitle, PopupType.INFO, PopupBoxButton.CLOSE);

                    return;
                }

            }
            catch (Exception e)
            {
                L.Error(L.T.APP, $"{e}", "Execute_MobileKeyCommand");
                PopupManagerInstance.ShowMessage(Resources.MobileKeyFailMessage, Resources.MobileKeyFailTitle, PopupType.INFO, PopupBoxButton.CLOSE);

                return;

            }
            finally
            {
                IsBusy = false;
            }
        }

        private ICommand _MobileKeySendCommand = null;
        public ICommand MobileKeySendCommand
        {
            get
            {
                return _MobileKeySendCommand ?? (_MobileKeySendCommand = new RelayCommand<object>(Execute_MobileKeySendCommand)); ;
            }
        }

        private async void Execute_MobileKeySendCommand(object args)
        {
            try
            {
                if (MobileKey == null || string.IsNullOrWhiteSpace(MobileKey)) return;

                IsErrorPhone = IsErrorPhoneWrong = false;

                IsErrorPhone = Country == null || string.IsNullOrWhiteSpace(PhoneNumber) || Resources.GuestPhoneNumber == PhoneNumber;

                var phone = string.Empty;
                if (IsErrorPhone == false && Util.PhoneNumberParse(Country._code, PhoneNumber, out phone, true) == false)
                {
                    IsErrorPhoneWrong = true;
                }

                if (IsErrorPhone || IsErrorPhoneWrong)
                {
                    L.Debug(L.T.APP, $"IsErrorPhone: {IsErrorPhone}, IsErrorPhoneWrong: {IsErrorPhoneWrong}");

                    return;
                }

                IsBusy = true;

                var res = await ServerManager.GetInstance().RequestNotifyMobileKey(BindingSvc.CurrentProperty.HotelId,
                                                                CurrentBooking.Id, ExchangeKey.UserId);

                if (res)
                {
                    PopupManagerInstance.ShowMessage(Resources.SmsCompleted, Resources.SmsCompltedTitle, PopupType.INFO, PopupBoxButton.CLOSE);
                    ExchangeKey = null;
                }
                else
                {
                    PopupManagerInstance.ShowError();
                }

                return;
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, $"{e}", "Execute_MobileKeySendCommand");
                PopupManagerInstance.ShowError();

                return;

            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        public override void CheckInDownCmdExcute()
        {
            if (CheckIn.HasValue)
                CheckIn = CheckIn.Value.AddMinutes(-10);
        }

        public override void CheckInUpCmdExcute()
        {
            if (CheckIn.HasValue)
                CheckIn = CheckIn.Value.AddMinutes(10);
        }

        public override void CheckOutDownCmdExcute()
        {
            if (CheckOut.HasValue)
                CheckOut = CheckOut.Value.AddMinutes(-10);
        }

        public override void CheckOutUpCmdExcute()
        {
            if (CheckOut.HasValue)
                CheckOut = CheckOut.Value.AddMinutes(10);
        }

        private bool IsInValidDate()
        {
            if (CheckIn == null || CheckOut == null)
            {
                IsErrorRange = true;
                return true;
            }

            if ((BookingCheckIn > CheckIn || BookingCheckOut < CheckOut))
                IsErrorRange = true;
            else
                IsErrorRange = false;

            if (IsErrorRange == true)
            {
                PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, PopupType.INFO, PopupBoxButton.CLOSE);
            }

            return IsErrorRange;
        }

        private bool IsContainsCheckInBlackOut(DateTime time)
        {
            bool ret = true;

            if (this.CheckInBlackoutDates != null)
            {
                foreach (var item in this.CheckInBlackoutDates)
                {
                    if (item.Start <= time && item.End >= time)
                    {
                        ret = false;
                        break;
                    }
                }
            }

            return ret;
        }

        private bool IsContainsCheckOutBlackOut(DateTime time)
        {
            bool ret = true;
            if (this.CheckOutBlackoutDates != null)
            {
                foreach (var item in this.CheckOutBlackoutDates)
                {
                    if (item.Start <= time && item.End >= time)
                    {
                        ret = false;
                        break;
                    }
                }
            }

            return ret;
        }


        private bool IsValidCheckOut(ref DateTime time)
        {
            if (this.CheckIn >= time)
            {
                time = CheckIn.Value.AddHours(1);
                return false;
            }

            return true;
        }

        private void SetCheckOutBlackoutDates(DateTime? checkin)
        {
            List<CalendarDateRange> ranges = new List<CalendarDateRange>();
            DateTime start = checkin.HasValue ? checkin.Value : DateTime.Today;
            ranges.Add(new CalendarDateRange(new DateTime(), start.Date.AddSeconds(-1)));
            this.CheckOutBlackoutDates = ranges;
        }
    }
}
