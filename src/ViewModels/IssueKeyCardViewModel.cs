/*
 * View model for the key-card issuing screen. It edits a stay's check-in and check-out times under
 * blackout-date limits, checks the guest fields, and writes a guest card to the local encoder.
 * UpdateData loads a booking or room into the form, and IssueCardCommand runs the issue flow. When
 * the app is online, the server creates any walk-in booking, assigns common doors and returns the
 * card data to encode. When offline, the card is built from local database rows and a walk-in
 * booking is stored locally. Both branches raise IsBusy while they work and clear it in a finally
 * block.
 */
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Properties;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.ViewModels
{
    public class IssueKeyCardViewModel :
        IssueKeyBaseViewModel
    {
        private bool _IsErrorContain = false;
        /// <summary>
        /// Set to true only by the issue flow, when the server answers a guest-card request with
        /// "409"; no popup is shown in that case.
        /// </summary>
        public bool IsErrorContain
        {
            get { return _IsErrorContain; }
            set { Set(ref _IsErrorContain, value); }
        }

        DateTime? _CheckIn = null;
        public DateTime? CheckIn
        {
            get { return _CheckIn; }
            // Silently ignores a non-null time that falls inside a check-in blackout range, so the
            // bound control keeps the old value. When an accepted check-in reaches or passes the
            // current check-out, check-out moves to one hour after it. For example, check-in at
            // 14:00 with check-out at 12:00 the same day gives check-out 15:00.
            set
            {
                if (_CheckIn != value)
                {
                    if (value != null && !IsContainsCheckInBlackOut(value.Value))
                    {
                        Set(ref _CheckIn, value);
                        if (CheckOut != null)
                        {
                            DateTime checkOut = CheckOut.Value;
                            if (!IsValidCheckOut(ref checkOut))
                            {
                                // The check-out blackout ranges must be rebuilt before CheckOut is
                                // assigned. Otherwise the CheckOut setter could test the moved
                                // time against stale ranges and reject it.
                                SetCheckOutBlackoutDates(value);
                                CheckOut = checkOut;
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

        private DateTime? _CheckOut = null;
        public DateTime? CheckOut
        {
            get { return _CheckOut; }
            // Accepts null, or any time outside every check-out blackout range. Unlike CheckIn,
            // this setter does not compare the new value with CheckIn.
            set
            {
                if (_CheckOut != value)
                {
                    if (value != null && !IsContainsCheckOutBlackOut(value.Value))
                    {
                        try
                        {
                            DateTime time = (DateTime)value;
                            Set(ref _CheckOut, time);
                        }
                        catch (Exception)
                        {
                            //Do Nothing.
                        }
                    }
                    else if (value == null)
                    {
                        Set(ref _CheckOut, value);
                    }
                }
            }
        }

        private List<CalendarDateRange> _CheckInBlackoutDates = null;
        public List<CalendarDateRange> CheckInBlackoutDates
        {
            get { return _CheckInBlackoutDates; }
            set { Set(ref _CheckInBlackoutDates, value); }
        }

        private List<CalendarDateRange> _CheckOutBlackoutDates = null;
        public List<CalendarDateRange> CheckOutBlackoutDates
        {
            get { return _CheckOutBlackoutDates; }
            set { Set(ref _CheckOutBlackoutDates, value); }
        }

        private bool _IsNewCard = false;
        public bool IsNewCard
        {
            get { return _IsNewCard; }
            set { Set(ref _IsNewCard, value); }
        }

        /// <summary>
        /// Read from the currently selected property on every access. When it is true, every common
        /// door is preselected and encoded, whatever the user ticks.
        /// </summary>
        public bool UseSlimKey
        {
            get { return BindingSvc.CurrentProperty.UseSlimKey; }
        }

        /// <summary>
        /// Loads one booking or room into the form. Blackout ranges are assigned before the times,
        /// so the CheckIn and CheckOut setters test against the new ranges. A blank name falls back
        /// to the Guest resource text. All error flags and IsNewCard are reset.
        /// </summary>
        internal void UpdateData(BookingModel curBook, string name, string phoneNumber, Country country,
            string roomId, DateTime? checkIn, DateTime? checkOut,
            List<CalendarDateRange> checkinRange, List<CalendarDateRange> checkoutRange, List<CommonDoorModel> commonDoor,
            Action<BookingModel> callback_bookChanged = null)
        {
            RoomId = roomId;
            Name = string.IsNullOrWhiteSpace(name) ? Resources.Guest : name;
            SetPhoneNumberIfNeeded(phoneNumber);
            Country = country;
            CheckInBlackoutDates = checkinRange;
            CheckOutBlackoutDates = checkoutRange;
            // In a chained assignment the value passed on is checkIn itself, so BookingCheckIn
            // takes the argument even when the CheckIn setter rejected it for a blackout.
            BookingCheckIn = CheckIn = checkIn;
            BookingCheckOut = CheckOut = checkOut;
            CurrentBooking = curBook;
            CommonDoors = commonDoor;

            // Preselects every door when slim keys are used or the SelectCommonDoors setting is
            // on. Otherwise the incoming IsSelected flags are kept.
            if (UseSlimKey || Settings.Default.SelectCommonDoors) CommonDoors?.ForEach((it) => it.IsSelected = true);

            IsErrorPhone = IsErrorPhoneWrong = IsErrorName = IsErrorRange = IsErrorContain = IsNewCard = false;
            Callback_bookChanged = callback_bookChanged;
        }

        private ICommand _IssueCardCommand;
        public ICommand IssueCardCommand
        {
            get
            {
                // Created lazily on first access and reused after that.
                return _IssueCardCommand ?? (_IssueCardCommand = new RelayCommand<object>(Excute_IssueCardCommand));
            }
        }

        /// <summary>
        /// The four step commands shift a time by one hour through the property setters. A step
        /// that lands in a blackout range leaves the value unchanged, and a check-in step can also
        /// push check-out forward.
        /// </summary>
        public override void CheckInDownCmdExcute()
        {
            if (CheckIn != null)
            {
                CheckIn = CheckIn.Value.AddMinutes(-60);
            }
        }

        public override void CheckInUpCmdExcute()
        {
            if (CheckIn != null)
            {
                CheckIn = CheckIn.Value.AddMinutes(60);
            }
        }

        public override void CheckOutDownCmdExcute()
        {
            if (CheckOut != null)
            {
                CheckOut = CheckOut.Value.AddMinutes(-60);
            }
        }

        public override void CheckOutUpCmdExcute()
        {
            if (CheckOut != null)
            {
                CheckOut = CheckOut.Value.AddMinutes(60);
            }
        }

        /// <summary>
        /// Runs the whole issue flow. The encoder must be ready and a card readable before any
        /// field is checked. A missing booking counts as a walk-in, for which both dates are
        /// required. An existing booking only needs the edited times to stay inside its own range.
        /// Any error flag set here stops the flow before the network or the database is touched.
        /// </summary>
        private async void Excute_IssueCardCommand(object args)
        {
            L.Debug(L.T.LS, $"IssueCardExecute : {args}");
            object readData;
            if (CardModuleManager.Instance.EncoderStatus() == false || !CardModuleManager.Instance.Read(out readData, true))
            {
                PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                return;
            }

            IsErrorName = IsErrorPhoneWrong = IsErrorRange = IsErrorPhone = IsErrorContain = false;

            // Called before the booking and date checks so that the name and phone flags are set
            // before the early return further down.
            IsInValidGuest();

            bool isTodayIssue = false;
            if (CurrentBooking == null)
            {
                if (CheckIn == null || CheckOut == null)
                {
                    IsErrorRange = true;
                    PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                }
                // Set even when a date is missing; the range error set above still stops the flow
                // at the check on error flags.
                isTodayIssue = true;
            }
            else
            {
                IsInValidDate();
            }

            string name = Name;
            var phone = string.Empty;

            // The phone is parsed only when no earlier phone error exists. On success, phone
            // receives the parsed number, and that value is what gets sent to the server or stored
            // locally.
            if ((!IsErrorPhone && !Util.PhoneNumberParse(Country._code, PhoneNumber, out phone, true)))
                IsErrorPhoneWrong = true;

            if (IsErrorPhone || IsErrorName || IsErrorPhoneWrong || IsErrorRange) return;

            if (NetworkStatusManager.Instance.IsOnline)
            {
                try
                {
                    IsBusy = true;
                    if (isTodayIssue)
                    {
                        // Creates the walk-in booking on the server for this room only, with the
                        // OverwritePreviousBooking setting passed through. Any failure shows the
                        // ExistTime message.
                        var res = await ServerManager.GetInstance().RequestBookingCreate(BindingSvc.CurrentProperty.HotelId, name, null, phone, null, new List<string>() { RoomId }, CheckIn.Value, CheckOut.Value, Settings.Default.OverwritePreviousBooking);

                        if (res.Item1)
                        {
                            // The server's stored times replace both the editable times and the
                            // booking limits, so the card is issued for the times the server kept.
                            CurrentBooking = res.Item2 as BookingModel;
                            DateTime? checkIn = CurrentBooking.CheckIn;
                            CheckIn = checkIn;
                            BookingCheckIn = checkIn;
                            DateTime? checkOut = CurrentBooking.CheckOut;
                            CheckOut = checkOut;
                            BookingCheckOut = checkOut;

                            if (Callback_bookChanged != null)
                                await Application.Current.Dispatcher.BeginInvoke(new Action(() => Callback_bookChanged(CurrentBooking)));
                        }
                        else
                        {
                            PopupManagerInstance.ShowMessage(Resources.ExistTime, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                            return;
                        }
                    }

                    // Slim keys send every common door id; otherwise only the ids of the selected
                    // doors are sent.
                    var common = (UseSlimKey ? CommonDoors : CommonDoors.Where((o) => o.IsSelected)).Select((o) => o.Id);

                    var server = ServerManager.GetInstance();
                    var assignSuccess = await server.RequestAssign(BindingSvc.CurrentProperty.HotelId, CurrentBooking.Id, common.ToList());

                    if (!assignSuccess)
                    {
                        IsBusy = false;
                        PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                        return;
                    }

                    // The server returns the encodable data: hotel, card number, building, power
                    // bits, common-room bits and one entry per room.
                    var response = await server.RequestGuestCard(BindingSvc.CurrentProperty.HotelId, CurrentBooking.Id, name, phone, IsNewCard, CheckIn.Value, CheckOut.Value);

                    if (response.Item1)
                    {
                        var resCard = response.Item2 as ResponseGuestCard;

                        CardGuest card = new CardGuest(resCard.HotelId, resCard.CardNo, resCard.BuildingId, resCard.PowerControlBits);
                        card.SetTime(resCard.CheckIn, resCard.CheckOut);
                        card.SetCommonDoor(resCard.CommonroomBits);

                        // Each response room goes into the card slot at its own index, with
                        // corridor 0.
                        for (int i = 0; i < resCard.Rooms.Count; i++)
                        {
                            var room = resCard.Rooms[i];
                            GuestRoom guestRoom = new GuestRoom(Convert.ToByte(room.FloorIndex), Convert.ToByte(room.RoomIndex), room.SubRoomBits, Convert.ToByte(room.GuestSeq));
                            guestRoom.SetCorridor((byte)0);
                            card.SetRoom(i, guestRoom);
                        }

                        // A null result from Write means the encode failed. The card record the
                        // server just created is deleted, then the exception leads to the failure
                        // popup in the catch.
                        if (CardModuleManager.Instance.Write(card) == null)
                        {
                            await server.RequestGuestCardDelete(BindingSvc.CurrentProperty.HotelId, CurrentBooking.Id, resCard.cardNo);
                            throw new Exception("Fail write Card");
                        }

                        await OnIssueKeyComplete();
                        PopupManagerInstance.ShowMessage(string.Format(Resources.IssueCardKeyCompleted, CurrentBooking.Room.Name), Resources.IssueCardKeyCompletedTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);

                        // Every returned guest sequence is saved against the booking's room, both
                        // in the local database and in the in-memory property room when that room
                        // is found.
                        foreach (var rm in resCard.Rooms)
                        {
                            await DbManager.Instance.UpdateBookingRoomSequence(CurrentBooking.Room.Id, rm.GuestSeq);
                            var room = BindingSvc.CurrentProperty.FindRoom(CurrentBooking.Room.Id);
                            if (room != null)
                            {
                                room.Sequence = rm.GuestSeq;
                            }
                        }
                    }
                    else if (response.Item2.ToString() == "409") IsErrorContain = true;
                    else
                    {
                        PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                        return;
                    }
                }
                catch (Exception err)
                {
                    L.Error(L.T.APP, err.ToString());
                    PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else          
            {
                //===================================================
                //  Start Offline Logic
                //===================================================
                try
                {
                    // The offline branch always encodes without the new-card option, because
                    // IsNewCard is cleared before any work.
                    IsNewCard = false;
                    IsBusy = true;

                    var resultBuilding = await DbManager.Instance.GetBuildings(BindingSvc.CurrentProperty.HotelId);
                    var resultRoom = await DbManager.Instance.GetRooms(BindingSvc.CurrentProperty.HotelId, null, null, RoomId);
                    // First() throws when no local room matches RoomId, and the buildings lookup
                    // throws when no building matches room.BuildingId; both exceptions land in the
                    // offline catch, which logs them and shows the failure message.
                    var room = resultRoom?.First();
                    var buildingInfo = resultBuilding?.First(
                        (b) => (b.Id == room.BuildingId)
                    );

                    if (isTodayIssue)
                    {
                        // Stores the walk-in booking locally with freshly generated ids and the
                        // current time as the record timestamps.
                        await DbManager.Instance.InsertBooking(
                            System.Guid.NewGuid().ToString(),
                            room.BuildingId,
                            CheckIn.Value,
                            CheckOut.Value,
                            DateTime.Now,
                            DateTime.Now,

                            System.Guid.NewGuid().ToString(),
                            RoomId,
                            room.Name,
                            name,
                            phone,
                            string.Empty,
                            string.Empty);
                    }

                    var roomInfo = resultRoom?.FirstOrDefault();

                    // The card is encoded only when both a building and a room row exist.
                    // Otherwise the method returns with no message.
                    if (buildingInfo != null && roomInfo != null)
                    {
                        // The property id is expected to begin with at least 8 hex digits; those
                        // first 8 are parsed as a 32-bit value, e.g. "0000A1B2..." gives 0xA1B2. A
                        // shorter or non-hex id throws, and the catch below reports it.
                        var hId_ = BindingSvc.CurrentProperty.HotelId.Substring(0, 8);
                        var hotelId = Convert.ToUInt32(hId_, 16);
                        await DbManager.Instance.GetSessionID(Settings.Default.PhoneNumber);
                        // The offline card number is a random value from 1 to 0x1FFFFFFE.
                        // Formatting it as hex and parsing it back gives the same number.
                        var ranNoResult = new Random().Next(1, 0x1FFFFFFF);
                        uint ranNo = Convert.ToUInt32(ranNoResult.ToString("X2"), 16);
                        byte bld = Convert.ToByte(buildingInfo?.CardIndex);

                        var offCard = new CardGuest(hotelId, ranNo, bld, 0xFF);
                        // Card times are given as UTC offsets, while the online branch uses the
                        // times returned by the server.
                        offCard.SetTime(((DateTimeOffset)CheckIn.Value.ToUniversalTime()), ((DateTimeOffset)CheckOut.Value.ToUniversalTime()));

                        // Offline cards hold one room in slot 0. They use the room's floor index,
                        // card index and stored sequence, with sub-room bits of 1 and corridor 0.
                        GuestRoom offRoom = new GuestRoom(Convert.ToByte(roomInfo.FloorIndex), Convert.ToByte(roomInfo.CardIndex), (byte)1, Convert.ToByte(roomInfo.Sequence));
                        offRoom.SetCorridor((byte)0);
                        offCard.SetRoom(0, offRoom);

                        // Common doors are encoded by their CardIndex bytes rather than by id,
                        // with the same choice between all doors and selected doors as the online
                        // branch.
                        var offCommon = (UseSlimKey ? CommonDoors : CommonDoors.Where((o) => o.IsSelected)).Select((o) => Convert.ToByte(o.CardIndex));

                        offCard.SetCommonDoor(offCommon);

                        if (CardModuleManager.Instance.Write(offCard) == null)
                        {
                            throw new Exception("Fail Offline write Card");
                        }

                        PopupManagerInstance.ShowMessage(
                            string.Format(Resources.IssueCardKeyCompleted, room?.Name),
                            Resources.IssueCardKeyCompletedTitle,
                            Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE
                        );
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    L.Debug(L.T.APP, $"offline IssueKey Exception {ex}");
                    PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    return;
                }
                finally
                {
                    IsBusy = false;
                }

            }
        }

        public IssueKeyCardViewModel() { }

        /// <summary>
        /// Returns true on error. It flags a missing time, or an edited range that starts before or
        /// ends after the booking's stored range. For example, with a booking from 10 Jan 15:00 to
        /// 12 Jan 11:00, a check-in at 10 Jan 14:00 is flagged. If a booking bound is null, the
        /// lifted comparison is false, so that side is never flagged. The return value is ignored
        /// by the issue flow, which reads IsErrorRange instead.
        /// </summary>
        private bool IsInValidDate()
        {
            bool isError = false;

            if (CheckIn == null || CheckOut == null)
            {
                isError = IsErrorRange = true;
                return isError;
            }

            if (BookingCheckIn > CheckIn || BookingCheckOut < CheckOut)
                isError = IsErrorRange = true;
            else
                IsErrorRange = false;

            if (IsErrorRange)
            {
                PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }

            return isError;
        }

        /// <summary>
        /// Both range ends are inclusive. A null list blocks nothing, and the loop stops at the
        /// first matching range.
        /// </summary>
        private bool IsContainsCheckInBlackOut(DateTime time)
        {
            bool result = false;
            if (CheckInBlackoutDates != null)
            {
                List<CalendarDateRange> blackoutDates = CheckInBlackoutDates;
                foreach (CalendarDateRange range in blackoutDates)
                {
                    if (range.Start <= time && range.End >= time)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same inclusive, first-match test as the check-in version, applied to the check-out
        /// ranges.
        /// </summary>
        private bool IsContainsCheckOutBlackOut(DateTime time)
        {
            bool result = false;
            if (CheckOutBlackoutDates != null)
            {
                List<CalendarDateRange> blackoutDates = CheckOutBlackoutDates;
                foreach (CalendarDateRange range in blackoutDates)
                {
                    if (range.Start <= time && range.End >= time)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false and rewrites time to one hour after CheckIn when time is at or before
        /// CheckIn. A null CheckIn makes the comparison false, so the time is accepted.
        /// </summary>
        private bool IsValidCheckOut(ref DateTime time)
        {
            if (CheckIn >= time)
            {
                time = CheckIn.Value.AddHours(1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the check-out blackout with a single range that blocks every moment before the
        /// check-in's calendar date. For example, a check-in on 10 Jan 14:00 blocks everything up
        /// to 9 Jan 23:59:59. A null check-in blocks everything before today instead.
        /// </summary>
        private void SetCheckOutBlackoutDates(DateTime? checkin)
        {
            if (checkin != null)
            {
                DateTime dateTime = (DateTime)checkin;
                List<CalendarDateRange> collection = new List<CalendarDateRange>
                {
                    new CalendarDateRange(DateTime.MinValue, dateTime.Date.AddSeconds(-1))
                };
                CheckOutBlackoutDates = collection;
            }
            else
            {
                List<CalendarDateRange> collection2 = new List<CalendarDateRange>
                {
                    new CalendarDateRange(DateTime.MinValue, DateTime.Today.Date.AddSeconds(-1.0))
                };
                CheckOutBlackoutDates = collection2;
            }
        }

        /// <summary>
        /// Nothing is set up here; the form is filled through UpdateData instead.
        /// </summary>
        public override void InitData() { }
    }
}
