/*
 * Runs the key-issuing screen and answers key requests that arrive as FidelioParser messages.
 * OnReceivedUpdate loads the hotel's common doors and fills the card, pincode and mobile
 * sub-view-models from either a room with a time range or an existing booking. The IsChecked flags
 * then switch between those views through ChangeView, which carries the typed name and phone
 * across. The LocalServer methods find the room with Search, create or reuse a booking on the
 * server (or in the local database when offline), issue a key, and report the result as a
 * pipe-delimited reply through LocalServerManager. RefreshHistoryAsync rebuilds KeyHistoryList
 * from the booking detail.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.LocalServer;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Views;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Threading;


namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// Holds one booking or room at a time. OnReceivedUpdate sets _currentBooking and the three
    /// sub-view-models, and the tab flags, history list and commands all work against that shared
    /// state. The LocalServer handlers do not read _currentBooking or the sub-view-models; they
    /// rely only on BindingSvc, the servers and the message they are given.
    /// </summary>
    public class IssueKeyViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Booking whose keys the screen shows, or null when the screen was opened for a bare room.
        /// RefreshHistoryAsync, the reissue command and the delete command skip their work while it
        /// is null. OnChanged_currentBooking replaces it when a sub-view-model reports a booking.
        /// </summary>
        private BookingModel _currentBooking;
        private string _RoomName;
        /// <summary>
        /// All three key-type flags start true, and their setters call ChangeView only on a change
        /// to true. Selecting a tab therefore has no effect until InitData or another setter has
        /// first set that flag to false.
        /// </summary>
        private bool _IsCheckedCard = true;
        private bool _IsCheckedPincode = true;
        private bool _IsCheckedMobile = true;
        private bool _IsCheckedKeyLog;
        private string _Period;
        private string _IssueKeyManage;
        /// <summary>
        /// Key type whose sub-view-model ChangeView last switched to. ChangeView reads the name and
        /// phone from this view before moving them to the newly chosen one.
        /// </summary>
        private Enums.KeyType _currentKeyType = Enums.KeyType.CARD;

        public string RoomName
        {
            get => _RoomName;
            set => this.Set(ref _RoomName, value, false, "RoomName");
        }

        public bool IsCheckedKeyLog
        {
            get => _IsCheckedKeyLog;
            set
            {
                this.Set(ref _IsCheckedKeyLog, value, false, "IsCheckedKeyLog");
                // Turning the log on reloads the key history. RefreshHistory returns a task that
                // this setter does not await, so the flag is stored before the list refills, and
                // nothing is loaded while offline.
                if (value)
                {
                    this.RefreshHistory();
                }
            }
        }

        public string Period
        {
            get => _Period;
            set => this.Set(ref _Period, value, false, "Period");
        }

        public bool IsCheckedCard
        {
            get => _IsCheckedCard;
            set
            {
                // The inequality guard stops a repeated true from re-running ChangeView, so a tab
                // that is already selected keeps its sub-view-model untouched. A change to false
                // only stores the flag and raises the change notification.
                if (_IsCheckedCard != value)
                {
                    this.Set(ref _IsCheckedCard, value, false, "IsCheckedCard");
                    if (value)
                    {
                        this.ChangeView(Enums.KeyType.CARD);
                    }
                }
            }
        }

        public bool IsCheckedPincode
        {
            get => _IsCheckedPincode;
            set
            {
                if (_IsCheckedPincode != value)
                {
                    this.Set(ref _IsCheckedPincode, value, false, "IsCheckedPincode");
                    if (value)
                    {
                        // Same pattern as the card flag: only a false-to-true change moves the
                        // name and phone into the pincode view.
                        this.ChangeView(Enums.KeyType.PINCODE);
                    }
                }
            }
        }

        public bool IsCheckedMobile
        {
            get => _IsCheckedMobile;
            set
            {
                if (_IsCheckedMobile != value)
                {
                    this.Set(ref _IsCheckedMobile, value, false, "IsCheckedMobile");
                    if (value)
                    {
                        // Same pattern again: only a false-to-true change moves the name and phone
                        // into the mobile view.
                        this.ChangeView(Enums.KeyType.MOBILE);
                    }
                }
            }
        }

        public string IssueKeyManage
        {
            get => _IssueKeyManage;
            set => this.Set(ref _IssueKeyManage, value, false, "IssueKeyManage");
        }

        /// <summary>
        /// Rows of the key log for _currentBooking. RefreshHistoryAsync and InitData clear this
        /// same instance rather than assigning a new one, so views bound to it follow the changes
        /// through collection notifications.
        /// </summary>
        public ObservableCollection<KeyHistoryModel> KeyHistoryList { get; set; } = new ObservableCollection<KeyHistoryModel>();

        #endregion

        #region IsNotifyPropertyChanged & CombindNameTypeCode

        /// <summary>
        /// Switches the visible key-type view while keeping the guest details typed so far. It
        /// reads Name and PhoneNumber from the view for _currentKeyType, records the new type, then
        /// writes them into the target view. Choosing the type that is already current copies the
        /// values onto themselves and still runs that view's InitData. A current type outside the
        /// three cases leaves both values null, and those nulls are written into the target.
        /// </summary>
        private void ChangeView(Enums.KeyType keyType)
        {
            string name = null;
            string phoneNumber = null;
            switch (_currentKeyType)
            {
                case Enums.KeyType.CARD:
                    name = IssueKeyCardVM.Name;
                    phoneNumber = IssueKeyCardVM.PhoneNumber;
                    break;

                case Enums.KeyType.PINCODE:
                    name = IssueKeyPincodeVM.Name;
                    phoneNumber = IssueKeyPincodeVM.PhoneNumber;
                    break;

                case Enums.KeyType.MOBILE:
                    name = IssueKeyMobileVM.Name;
                    phoneNumber = IssueKeyMobileVM.PhoneNumber;
                    break;
            }

            // Recorded before the target is filled, so the next switch reads from the view being
            // shown now.
            _currentKeyType = keyType;

            // The order differs by type. The card view gets Name and PhoneNumber before its
            // InitData runs, while the pincode and mobile views run InitData first and receive the
            // carried values afterwards.
            switch (keyType)
            {
                case Enums.KeyType.CARD:
                    IssueKeyCardVM.Name = name;
                    IssueKeyCardVM.PhoneNumber = phoneNumber;
                    IssueKeyCardVM.InitData();
                    break;

                case Enums.KeyType.PINCODE:
                    IssueKeyPincodeVM.InitData();
                    IssueKeyPincodeVM.Name = name;
                    IssueKeyPincodeVM.PhoneNumber = phoneNumber;
                    break;

                case Enums.KeyType.MOBILE:
                    IssueKeyMobileVM.InitData();
                    IssueKeyMobileVM.Name = name;
                    IssueKeyMobileVM.PhoneNumber = phoneNumber;
                    break;
            }
        }

        [PreferredConstructor]
        public IssueKeyViewModel()
        {
            // Registering with the ISSUE_KEY token means only UpdateVMMessage instances sent with
            // that same token reach OnReceivedUpdate; messages sent for other navigation pages do
            // not reach this view-model.
            Messenger.Default.Register<UpdateVMMessage>(this, Enums.NavigationPageType.ISSUE_KEY, OnReceivedUpdate);
        }
        #endregion
        
        #region LocalServer
        /// <summary>
        /// Finds the room whose RoomInterfaceId equals roomNameData by walking property, building,
        /// floor and room in BindingSvc order, and gives any room without an id a generated one on
        /// the way. On the first floor with a match it returns the room, the property's common
        /// doors followed by the building's, and the property's UseSlimKey flag. With no match,
        /// findRoom is null, slimKey is false, commonDoors stays empty and an error is logged.
        /// </summary>
        private void Search(string roomNameData, out RoomModel findRoom, out List<CommonDoorModel> commonDoors, out bool slimKey)
        {
            commonDoors = new List<CommonDoorModel>();
            foreach (var property in BindingSvc.Properties)
            {
                foreach (var building in property.Buildings)
                {
                    foreach (var floor in building.Floors)
                    {
                        foreach (var room in floor.Rooms)
                        {
                            // Ids are generated only when blank and are stored on the shared room
                            // model. A later search reuses them, and an id that is already set is
                            // left as it is.
                            if( string.IsNullOrWhiteSpace(room.RoomInterfaceId))
                            {
                                string buildingIndex = property.VisualIndex.ToString();
                                string floorIndex = building.VisualIndex.ToString();
                                string roomName = room.Name.Trim();
                                // The id is the property VisualIndex, then the building
                                // VisualIndex, then a 4-character room code. The code takes the
                                // first 4 characters of the trimmed name and right-aligns them,
                                // padding with '0' on the left. For example, "1" + "2" + room
                                // "305" gives "120305", and a room named "A1234" gives "A123".
                                if( roomName.Length > 4)
                                {
                                    roomName = roomName.Substring(0, 4);
                                }
                                char[] roomNameChar = roomName.ToCharArray();
                                char[] roomNameCode = new char[4] {'0', '0', '0', '0'};
                                // Copies characters from the end of the name into the code from
                                // the right. Once index drops below zero, the remaining left
                                // positions keep their '0'. For a room named "7", index starts at
                                // 0, position 3 gets '7' and positions 0 to 2 stay '0', giving
                                // "0007".
                                int index = roomNameChar.Length - 1;
                                for (int i = 3; i >= 0; i--)
                                {
                                    if (index >= 0)
                                    {
                                        roomNameCode[i] = roomNameChar[index];
                                    }
                                    index--;
                                }
                                room.RoomInterfaceId = string.Format("{0}{1}{2}", buildingIndex, floorIndex, (new string(roomNameCode)));
                            }
                        }
                        // The match is tested one floor at a time, right after that floor's ids
                        // are filled in. Rooms on floors after the matching one are left without a
                        // generated id by this call.
                        findRoom = floor.Rooms.FirstOrDefault(r => r.RoomInterfaceId == roomNameData);
                        if (findRoom != null)
                        {
                            // Doors are appended property-level first, then building-level. The
                            // search stops at the first matching room, so any later room with the
                            // same interface id is never reached.
                            if (property.CommonRooms.Count > 0)
                            {
                                commonDoors.AddRange(property.CommonRooms);
                            }

                            if (building.CommonRooms?.Count > 0)
                            {
                                commonDoors.AddRange(building.CommonRooms);
                            }

                            slimKey = property.UseSlimKey;
                            return;
                        }
                    }
                }
            }

            // Reached only when no floor in any property holds a matching room. The out values are
            // assigned here because the early return is the only other path that sets them.
            findRoom = null;
            slimKey = false;
            L.Error(L.T.APP, "LocalServer : Room search error.");
        }

        /// <summary>
        /// Parses a timestamp in "yyyy-MM-dd HH:mm:ss" form, falling back to a bare "yyyy-MM-dd"
        /// date combined with the supplied time text. With pinCode set, a full timestamp has its
        /// minutes floored to a multiple of ten and its seconds dropped; the date-only path ignores
        /// pinCode. Returns null when neither pattern matches, which the caller reports as a time
        /// error.
        /// </summary>
        private DateTime? ParseDateTime(string input, bool pinCode, string time)
        {
            if (DateTime.TryParseExact(input, "yyyy-MM-dd HH:mm:ss", new CultureInfo("ko-KR"), DateTimeStyles.None,
                out DateTime result))
            {
                if (pinCode)
                {
                    // Integer division floors the minute before it is widened to double: 37 / 10
                    // is 3, and times 10 gives 30, so 14:37:52 becomes 14:30:00.
                    double minutes = (result.Minute / 10) * 10;
                    return DateTime.Parse(string.Format("{0} {1}:{2}:00", result.ToShortDateStringInvariant(), result.Hour, minutes));
                }
                else
                {
                    return result;
                }
            }
            else if (DateTime.TryParseExact(input, "yyyy-MM-dd", new CultureInfo("ko-KR"), DateTimeStyles.None,
                out DateTime dateResult))
            {
                // The time part comes from the caller. For an arrival it is the current hour and
                // minute; for a departure it is the property's CheckOutTime, so a date-only
                // departure ends at the configured check-out time.
                return DateTime.Parse(dateResult.ToShortDateStringInvariant() + " " + time);
            }

            return null;
        }

        /// <summary>
        /// Handles one key-issue request from the local link. It resolves the room, guest name,
        /// phone and stay times first, and replies with an error and stops if the phone or times
        /// are unusable. Online, it checks the room with the server, creates or reuses a booking,
        /// and issues a card (KR), mobile key (KM) or pincode (KP) according to the command; a
        /// staff card type of M writes a staff master card instead. Offline, it records a local
        /// booking when needed and writes a guest card from local data.
        /// </summary>
        internal async void LocalServerIssueKey(FidelioParser message)
        {
            try
            {
                DateTime nowData = DateTime.Now;
                string guestName = message.GetGuestName();
                string roomData = message.GetRoomName();
                DateTime? startTime = null;
                DateTime? endTime = null;
                string strArrivalData = "";
                string strDepartureData = "";
                bool isPincode = false;

                // Search runs first because both paths use its results. findRoom drives the server
                // checks and the offline card, commonDoors the door assignment, and slimKey the
                // door choice in the KR OraclePms branch.
                Search(roomData, out RoomModel findRoom, out List<CommonDoorModel> commonDoors, out bool slimKey);
                // The property is matched by the room's HotelId. When no room was found, the
                // lookup compares against null and the flag below falls back to false.
                PropertyModel property = BindingSvc.Properties.FirstOrDefault(p => p.HotelId == findRoom?.HotelId);
                bool useSlimKey = property?.UseSlimKey ?? false;

                // A KP command carries its own pincode arrival and departure fields; every other
                // command uses the guest arrival and departure dates.
                if (message.GetFidelioCommand() == FidelioCommand.KP)
                {
                    strArrivalData = message.GetPinCodeArrivalDate();
                    strDepartureData = message.GetPinCodeDepartureDate();
                    isPincode = true;
                }
                else
                {
                    strArrivalData = message.GetGuestArrivalDate();
                    strDepartureData = message.GetGuestDepartureDate();
                }

                if (string.IsNullOrWhiteSpace(guestName))
                {
                    guestName = "Guest";
                }

                // phone number
                string guestPhoneNumber = null;
                // An empty phone falls back to the logged-on user's number. Otherwise the number
                // is parsed with the logon region, unless it starts with "+", in which case no
                // default region is passed.
                string guestPhone = message.GetPhoneNumber();
                if (string.IsNullOrWhiteSpace(guestPhone))
                {
                    guestPhoneNumber = Util.GetLogonPhoneNumber();
                }
                else
                {
                    var phoneRet = Util.GetPhoneNumber(guestPhone,
                        guestPhone.StartsWith("+") ? null : Properties.Settings.Default.LogonRegion);
                    Util.PhoneNumberParse(phoneRet.Item1._code, phoneRet.Item2, out guestPhoneNumber);
                }


                // An empty result stops here with a CTEMPTYPHONE reply, before any server call or
                // card write.
                if (string.IsNullOrWhiteSpace(guestPhoneNumber))
                {
                    L.Error(L.T.APP, "로컬서버 에러 : need phone number");
                    LocalServerManager.Instance.SendData(
                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTEMPTYPHONE|");
                    return;
                }

                // Arrival is parsed with pinCode set only for KP, so only pincode arrivals are
                // floored to ten minutes; departure is never floored. A date-only arrival gets the
                // current hour and minute padded to two digits, so 9:05 becomes "09:05".
                startTime = ParseDateTime(strArrivalData, isPincode, $"{nowData.Hour:D2}:{nowData.Minute:D2}");
                endTime = ParseDateTime(strDepartureData, false, property?.CheckOutTime);


                // A parse failure on either side stops the request with a CTTIME reply. Past this
                // point both values are non-null and are read with .Value.
                if (!startTime.HasValue || !endTime.HasValue)
                {
                    L.Error(L.T.APP, "로컬서버 에러 : startTime / endTime parsing exception");
                    LocalServerManager.Instance.SendData(
                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTTIME|");
                    return;
                }
                L.Debug(L.T.APP, $"startTime : {startTime} endTime : {endTime}");

                // The two paths differ in where the booking lives. Online it is created or found
                // on the server; offline it is written to the local database and the card is built
                // from local room data.
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    #region Request server data
                    string hotelId = string.Empty;
                    string buildingId = string.Empty;
                    string floorId = string.Empty;
                    string roomId = string.Empty;

                    // When Search found nothing, the request is skipped and the tuple (false,
                    // null) leads to the CTNOROOM reply below. A successful call that returns a
                    // null room also ends in CTNOROOM. Only a confirmed room fills the four ids
                    // used by every later request.
                    var retRoom = findRoom != null ? await ServerManager.GetInstance().RequestGetRoom(findRoom.HotelId, findRoom.BuildingId, findRoom.FloorId, findRoom.Id) : (false, null);
                    if (retRoom.Item1)
                    {
                        if (retRoom.Item2 != null)
                        {
                            hotelId = findRoom.HotelId;
                            buildingId = findRoom.BuildingId;
                            floorId = findRoom.FloorId;
                            roomId = findRoom.Id;
                        }
                        else
                        {
                            L.Error(L.T.APP, "로컬서버 카드발급 : 선택된 룸 정보가 없습니다. 다시 시도해 주세요.");
                            LocalServerManager.Instance.SendData(
                                $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOROOM|");
                            return;
                        }
                    }
                    else
                    {
                        L.Error(L.T.APP, "로컬서버 발급 : 선택된 룸 정보가 없습니다. 다시 시도해 주세요.");
                        LocalServerManager.Instance.SendData(
                            $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOROOM|");
                        return;
                    }

                    #endregion
                    
                    #region Create Booking

                    bool isMasterCard = false;
                    bool isMultiCard = false;
                    // Key type "N" sets isMasterCard, which is passed to the staff, guest card and
                    // mobile key requests and sent as IsNew for a pincode. Key type "S" sets
                    // isMultiCard, which only the pincode request uses, as IsSync. Any other value
                    // leaves both false.
                    string keyType = message.GetKeyType();
                    if (keyType.Equals("N"))
                    {
                        isMasterCard = true;
                    }
                    else if (keyType.Equals("S"))
                    {
                        isMultiCard = true;
                    }
                    string staffCardType = message.GetStaffCardType();

                    // A staff card type of "M" or "m" bypasses booking creation and writes a staff
                    // master card. The method returns after this block whatever the outcome.
                    if ( staffCardType == "M" || staffCardType == "m")
                    {
                        // Master Card
                        var retStaff = await ServerManager.GetInstance().RequestStaffList(hotelId);
                        if (retStaff.Item1)
                        {
                            // Only the first staff member returned is used. First throws on an
                            // empty list, and the outer catch turns that into an ASFAIL|CTFAIL
                            // reply.
                            var staffId = retStaff.Item2.First().ID;
                            var retmKey = await ServerManager.GetInstance().RequestStaffMasterCard(hotelId, staffId,
                                 startTime.Value, endTime.Value, isMasterCard);
                            if (retmKey.Item1)
                            {
                                var staffKeyModel = retmKey.Item2;
                                // The staff id's first eight characters are read as hexadecimal,
                                // so an id beginning "0a1b2c3d" yields 0x0A1B2C3D. The hotel
                                // password and card number are hexadecimal strings too, and the
                                // sequence number is converted to a byte.
                                CardMaster card = new CardMaster(CardType.IG_WRITE_MASTER_SUPERVISOR,
                                    Convert.ToUInt32(staffKeyModel.HotelPassword, 16),
                                    Convert.ToUInt32(staffKeyModel.CardNumber, 16),
                                    Convert.ToByte(staffKeyModel.SeqNum),
                                    Convert.ToUInt32(staffId.Substring(0, 8), 16));

                                // check-in and check-out time
                                card.SetTime(staffKeyModel.Start, staffKeyModel.End);
                                // MasterCard-AM
                                card.SetAm(staffKeyModel.FromTimeAm.TimeOfDay, staffKeyModel.ToTimeAm.TimeOfDay);
                                // MasterCard-PM
                                card.SetPm(staffKeyModel.FromTimePm.TimeOfDay, staffKeyModel.ToTimePm.TimeOfDay);
                                // Write returns null on failure; otherwise the result's CardId
                                // goes into the reply.
                                var ret = CardModuleManager.Instance.Write(card);
                                if (ret == null)
                                {
                                    L.Error(L.T.APP, $"LocalServer : StaffCard Master {roomData}");
                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|A0{staffCardType}|ASDN|CTFAILWRITE|");
                                }
                                else
                                {
                                    // The success reply echoes the staff card type after A0, the
                                    // key id after G# and the card id as eight uppercase hex
                                    // digits after IN, so CardId 0x1A2B is sent as "00001A2B".
                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|A0{staffCardType}|G#{retmKey.Item2.Id}|IN{ret.CardId:X8}|ASOK|CTOK|");
                                }
                            }
                            staffId = null;
                        }
                        
                        return;
                    }
                    // Creates a booking for this single room over the parsed times. The
                    // OverwritePreviousBooking setting is passed to the server unchanged.
                    var createdBooking = await ServerManager.GetInstance().RequestBookingCreate(
                        hotelId, guestName, null, guestPhoneNumber, null, new() { roomId }, startTime.Value, endTime.Value,
                        Properties.Settings.Default.OverwritePreviousBooking);
                    BookingModel book = null;
                    if (createdBooking.Item1)
                    {
                        book = createdBooking.Item2 as BookingModel;
                        var cdIndexList = message.GetCommonDoorIndexList();
                        // Decides which common doors the new booking may open. With slim key it
                        // takes every door found by Search; otherwise it takes only doors whose
                        // CardIndex is in the message's list. For example, with doors at card
                        // indexes 1, 2 and 3 and a list of {1, 3}, only the first and third are
                        // assigned.
                        var ids = useSlimKey ? 
                            commonDoors.Select(o => o.Id) : 
                            commonDoors.Where(o => cdIndexList.Contains(o.CardIndex)).Select(o => o.Id);
                        // 공용 출입문 권한 추가 
                        if (cdIndexList.Any() == false)
                        {
                            // An empty index list from the message overrides the choice above and
                            // grants every common door, with or without slim key.
                            ids = commonDoors.Select(o => o.Id);    
                        }
                        // A failed assignment stops the request with CTASSIGN, and the booking
                        // just created is left in place.
                        var retAssign = await ServerManager.GetInstance().RequestAssign(hotelId, book.Id, ids.ToList());
                        if (!retAssign)
                        {
                            LocalServerManager.Instance.SendData(
                                $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTASSIGN|");
                            return;
                        }
                    }
                    else
                    {
                        // Creation failed, so the code looks for an existing booking on this room
                        // that can be reused instead.
                        var booking = await ServerManager.GetInstance().RequestGetBooking(hotelId, buildingId: buildingId, roomId: roomId);
                        if (booking.Item1)
                        {
                            var books = booking.Item2;
                            if (books != null && books.Count > 0)
                            {
                                // Only a booking that covers the whole requested stay is reused.
                                // For a request from 14:00 to 11:00 the next day, a booking from
                                // 12:00 to 12:00 the next day qualifies, but one starting at 15:00
                                // does not. Partial overlaps end in CTDUPBOOK.
                                var dupBook = books.FirstOrDefault(b => b.CheckIn <= startTime && b.CheckOut >= endTime);
                                if (dupBook != null)
                                {
                                    book = dupBook;
                                }
                                else
                                {
                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTDUPBOOK|");
                                    return;
                                }
                            }
                            else
                            {
                                // 예약 생성할 수 없음. 그리고 예약 가능한 정보도 없음.
                                LocalServerManager.Instance.SendData(
                                    $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOBOOK|");
                                return;
                            }
                        }
                        else
                        {
                            LocalServerManager.Instance.SendData(
                                $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOBOOK|");
                            return;
                        }
                    }
                    #endregion

                    // The command picks the key medium. Every case below uses book, which the
                    // branches above have either set or returned before reaching here.
                    switch (message.GetFidelioCommand())
                    {
                        #region Issue Card process
                        case FidelioCommand.KR:
                        {
                            L.Debug(L.T.APP, "카드키 발행!!");

                            // A failed encoder or card check is only logged. Issuing continues,
                            // and a real problem shows up as a failed write later.
                            object dataOld = null;
                            if (CardModuleManager.Instance.EncoderStatus() == false ||
                                CardModuleManager.Instance.Read(out dataOld, true) == false)
                            {
                                L.Error(L.T.APP, "로컬서버 발급 : 카드 모듈 에러");
                            }

                            try
                            {
                                // With the OraclePms setting, extra common doors are assigned
                                // before the card is requested. Slim key grants all doors from
                                // Search; otherwise the key option string selects them by
                                // position.
                                if (Settings.Default.OraclePms)
                                {
                                    List<string> ids = null;
                                    if (slimKey)
                                    {
                                        ids = commonDoors.Select(o => o.Id).ToList();
                                    }
                                    else
                                    {
                                        ids = new List<string>();
                                        var op = message.GetKeyOption();
                                        // Each character of the option is paired with its
                                        // position. A '1' at position i selects the i-th common
                                        // door from Search if that door exists and is installed.
                                        // For option "101" with three installed doors, doors 0 and
                                        // 2 are added. A null option yields no pairs.
                                        var ops = op?.Select((value, index) => (value, index)) ??
                                                  Enumerable.Empty<(char value, int index)>();
                                        foreach (var o in ops)
                                        {
                                            if (o.value == '1')
                                            {
                                                var cd = commonDoors.ElementAtOrDefault(o.index);
                                                if (cd != null && cd.IsInstalled)
                                                {
                                                    ids.Add(cd.Id);
                                                }
                                            }
                                        }
                                    }

                                    // An empty selection skips the request. A failed assignment
                                    // replies ASFAIL|CTFAIL and stops before any card is
                                    // requested.
                                    if (ids.Count > 0)
                                    {
                                        var retCommon = await ServerManager.GetInstance().RequestAssign(hotelId, book.Id, ids);
                                        if (!retCommon)
                                        {
                                            LocalServerManager.Instance.SendData(
                                                $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASFAIL|CTFAIL|");
                                            return;
                                        }
                                    }
                                }
                                
                                // The server issues the card data, and the card image below is
                                // built entirely from its response rather than from the values
                                // sent.
                                var retGuest = await ServerManager.GetInstance().RequestGuestCard(hotelId, book.Id,
                                    guestName, guestPhoneNumber, isMasterCard, startTime.Value, endTime.Value);
                                if (retGuest.Item1)
                                {
                                    var guestCardResponse = retGuest.Item2 as ResponseGuestCard;
                                    var card = new CardGuest(guestCardResponse.HotelId, guestCardResponse.CardNo,
                                        guestCardResponse.BuildingId, guestCardResponse.PowerControlBits);

                                    // check-in and check-out time
                                    card.SetTime(guestCardResponse.CheckIn, guestCardResponse.CheckOut);
                                    // 공용시설
                                    card.SetCommonDoor(guestCardResponse.CommonroomBits);
                                    // 객실
                                    for (int i = 0; i < guestCardResponse.Rooms.Count; i++)
                                    {
                                        // Each room in the response fills the card slot with the
                                        // same index, keeping the server's order. Floor index,
                                        // room index and guest sequence are narrowed to bytes.
                                        var room = guestCardResponse.Rooms[i];
                                        var guestRoom = new GuestRoom(Convert.ToByte(room.FloorIndex),
                                            Convert.ToByte(room.RoomIndex),
                                            room.SubRoomBits, Convert.ToByte(room.GuestSeq));
                                        guestRoom.SetCorridor(0);

                                        card.SetRoom(i, guestRoom);
                                    }

                                    if (Settings.Default.OraclePms)
                                    {
                                        // With OraclePms set, CheckCard is polled up to four
                                        // times, five seconds apart, and polling stops as soon as
                                        // it returns 0. The write below runs whether or not that
                                        // happened.
                                        for (int i = 0; i < 4; i++)
                                        {
                                            var checkRet = CardModuleManager.Instance.CheckCard();
                                            if (checkRet == 0)
                                            {
                                                break;
                                            }

                                            Thread.Sleep(5000);
                                        }
                                    }

                                    // A null result means the write failed: the request stops with
                                    // CTFAILWRITE, and nothing below runs, including the sequence
                                    // update.
                                    var ret = CardModuleManager.Instance.Write(card);
                                    if (ret == null)
                                    {
                                        L.Error(L.T.APP, "로컬서버 카드발급 : Fail write Card 1");
                                        LocalServerManager.Instance.SendData(
                                            $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAILWRITE|");
                                        return;
                                    }
                                    else
                                    {
                                        if (Settings.Default.OraclePms)
                                        {
                                            // After a successful write with OraclePms set,
                                            // CheckCard for the new card id is polled every two
                                            // seconds, at most five times, until it returns
                                            // something other than 23. The reply is sent either
                                            // way.
                                            for (int i = 0; i < 5; i++)
                                            {
                                                Thread.Sleep(2000);
                                                var checkRet = CardModuleManager.Instance.CheckCard(ret.CardId);
                                                if (checkRet != 23)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        // The reply carries the booking id after G# and the card
                                        // id as eight hex digits after IN.
                                        LocalServerManager.Instance.SendData(
                                            $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|G#{book.Id}|IN{ret.CardId:X8}|ASOK|CTOK|");

                                        // For each room on the card, the guest sequence the server
                                        // used is stored in the database and on the in-memory room
                                        // model, so later bindings see the newest sequence.
                                        foreach (var room in guestCardResponse.Rooms)
                                        {
                                            // 최신 카드 순번 갱신을 위해 DB 업데이트 (예약 룸 순번 갱신)
                                            await DbManager.Instance.UpdateBookingRoomSequence(book.Room.Id,
                                                room.GuestSeq);
                                            var cRoom = BindingSvc.FindRoomById(book.Room.Id);
                                            if (cRoom != null)
                                            {
                                                cRoom.Sequence = room.GuestSeq;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    L.Error(L.T.APP, "로컬서버 카드발급 : Fail write Card 2");
                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAILWRITE|");
                                }
                            }
                            catch (Exception e)
                            {
                                L.Error(L.T.APP, $"로컬서버 카드발급 : Fail write Card {e}");
                                LocalServerManager.Instance.SendData(
                                    $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAILCARDWRITE|");
                            }
                            finally
                            {
                                // IsBusy is reset on every exit from the card case, including the
                                // early returns above.
                                base.IsBusy = false;
                            }
                        }
                            break;
                        #endregion

                        #region Mobile key process
                        case FidelioCommand.KM:
                        {
                            try
                            {
                                L.Debug(L.T.APP, "모바일키 발행!!");
                                // The mobile key request returns an exchange key. With OraclePms
                                // set, the server is also told which user received it before the
                                // reply goes out.
                                var retMobile = await ServerManager.GetInstance().RequestExchageKey(
                                    hotelId, book.Id, guestName, guestPhoneNumber, isMasterCard, startTime.Value,
                                    endTime.Value, null, false);
                                if (retMobile.Item1)
                                {
                                    var ret = retMobile.Item2 as ResultExchangeKeyModel;
                                    var kccValue = ret.Exchangekey;
                                    if (Properties.Settings.Default.OraclePms)
                                    {
                                        await ServerManager.GetInstance().RequestNotifyMobileKey(
                                            hotelId, book.Id, ret.UserId);
                                    }
                                    // The exchange key is appended to the booking id after a "$",
                                    // so booking "b1" with key "K9" is sent as "G#b1$K9".
                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|G#{book.Id}${kccValue}|ASOK|CTOK|");
                                }
                                else
                                {
                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAILMOBILEKEY|");
                                }
                            }
                            catch (Exception e)
                            {
                                L.Error(L.T.APP, $"로컬서버 모바일키 에러 {e}");
                                LocalServerManager.Instance.SendData(
                                    $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAIL|");
                            }
                        }
                            break;
                        #endregion

                        #region PPIN process
                        case FidelioCommand.KP:
                        // PPIN
                        {
                            try
                            {
                                // PincodeDayTypeOffset is read as "HHmm". If it does not parse,
                                // offsetTime stays at its default, whose hour and minute are both
                                // zero, so day pincodes then align to midnight. First requires the
                                // hotel to be among BindingSvc.Properties.
                                DateTime.TryParseExact(
                                    BindingSvc.Properties.First(p => p.HotelId == hotelId)?.PincodeDayTypeOffset,
                                    "HHmm", CultureInfo.CurrentCulture,
                                    DateTimeStyles.None, out var offsetTime);

                                L.Debug(L.T.APP, "핀코드 발행!!");

                                string strPinCodeType = message.GetPinCodeType();
                                var startDateTime = startTime.Value;
                                var endDateTime = endTime.Value;

                                // With OraclePms set, both ends are cut back to the whole hour and
                                // the pincode type is sent unchanged, so 14:37:20 becomes
                                // 14:00:00.
                                if (Settings.Default.OraclePms)
                                {
                                    startDateTime = startDateTime.AddMinutes(-startDateTime.Minute);
                                    startDateTime = startDateTime.AddSeconds(-startDateTime.Second);
                                    startDateTime = startDateTime.AddMilliseconds(-startDateTime.Millisecond);

                                    endDateTime = endDateTime.AddMinutes(-endDateTime.Minute);
                                    endDateTime = endDateTime.AddSeconds(-endDateTime.Second);
                                    endDateTime = endDateTime.AddMilliseconds(-endDateTime.Millisecond);
                                }
                                else
                                {
                                    switch (strPinCodeType)
                                    {
                                        // Day pincodes start at the offset time: on the start's
                                        // own day if the start hour is at or past the offset hour,
                                        // otherwise on the previous day. With offset "1500", a
                                        // start at 16:20 becomes 15:00 the same day, and a start
                                        // at 09:10 becomes 15:00 the day before. The end moves to
                                        // the offset time on its own day, whether that is earlier
                                        // or later than the original end.
                                        case "day":
                                            var remainTime = new TimeSpan(startDateTime.Hour, startDateTime.Minute,
                                                startDateTime.Second);
                                            if (startDateTime.Hour >= offsetTime.Hour)
                                            {
                                                startDateTime = startDateTime - remainTime;
                                            }
                                            else
                                            {
                                                startDateTime = startDateTime.AddDays(-1) - remainTime;
                                            }

                                            startDateTime = startDateTime.AddHours(offsetTime.Hour);
                                            startDateTime = startDateTime.AddMinutes(offsetTime.Minute);


                                            endDateTime -= new TimeSpan(endDateTime.Hour, endDateTime.Minute,
                                                endDateTime.Second);
                                            endDateTime = endDateTime.AddHours(offsetTime.Hour);
                                            endDateTime = endDateTime.AddMinutes(offsetTime.Minute);
                                            break;

                                        // Hour pincodes floor the start to the hour and round the
                                        // end up to the next hour when it has minutes, so 10:40 to
                                        // 18:20 becomes 10:00 to 19:00. An end with seconds but no
                                        // minutes, such as 18:00:30, is only cut to 18:00, because
                                        // the check reads Minutes.
                                        case "hour":
                                            startDateTime -= new TimeSpan(0, startDateTime.Minute,
                                                startDateTime.Second);

                                            remainTime = new TimeSpan(0, endDateTime.Minute, endDateTime.Second);
                                            endDateTime -= remainTime;
                                            if (remainTime.Minutes > 0)
                                            {
                                                endDateTime = endDateTime.AddHours(1);
                                            }

                                            break;

                                        // Minute pincodes are sent as type "10mins" and use
                                        // ten-minute steps: the start is floored, and the end is
                                        // rounded up when its minute is not a multiple of ten. So
                                        // 10:37 to 12:03 becomes 10:30 to 12:10. Any other type
                                        // string leaves the times unchanged.
                                        case "minute":
                                            strPinCodeType = "10mins";
                                            startDateTime -= new TimeSpan(0, (startDateTime.Minute % 10),
                                                startDateTime.Second);

                                            remainTime = new TimeSpan(0, (endDateTime.Minute % 10), endDateTime.Second);
                                            endDateTime -= remainTime;
                                            if (remainTime.Minutes > 0)
                                            {
                                                endDateTime = endDateTime.AddMinutes(10);
                                            }

                                            break;
                                    }
                                }

                                // IsNew carries the master-card flag and IsSync the multi-card
                                // flag, both set from the message's key type.
                                var requestPinCode = new RequestPinCodeV2()
                                {
                                    Phone = guestPhoneNumber,
                                    UserName = guestName,
                                    Type = strPinCodeType,
                                    IsNew = isMasterCard,
                                    IsSync = isMultiCard,
                                    RequestQr = message.GetRequestQr()
                                };
                                requestPinCode.SetCheckInOut(startDateTime, endDateTime);

                                var retPincode = await ServerManager.GetInstance()
                                    .RequestPincodeIssue(hotelId, book.Id, requestPinCode);
                                if (retPincode.Item1)
                                {
                                    // ReservationId = bookingId
                                    // 핀키 정보 전송
                                    var retPincodeInfo = retPincode.Item2 as ResultExchangeKeyModel;
                                    if (Properties.Settings.Default.OraclePms)
                                    {
                                        await ServerManager.GetInstance().RequestNotifyPinCode(
                                            hotelId, book.Id, retPincodeInfo.PinCodeId);
                                    }

                                    // The QR segment is added only when the server returned a URL.
                                    // It is written as A4 followed by the URL and a pipe, and
                                    // placed just before ASOK.
                                    var svrQrcodeData = string.IsNullOrWhiteSpace(retPincodeInfo.QrCodeUrl) ? "" : $"A4{retPincodeInfo.QrCodeUrl}|";

                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|G#{book.Id}${retPincodeInfo.Pincode}|{svrQrcodeData}ASOK|CTOK|");
                                }
                                else
                                {
                                    // A failed result whose payload equals "422" is reported as
                                    // CTFAILPINCODE1; any other failure is reported as
                                    // CTFAILPINCODE2.
                                    int errType = (retPincode.Item2.Equals("422") ? 1 : 2);
                                    LocalServerManager.Instance.SendData(
                                        $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAILPINCODE{errType}|");
                                }
                            }
                            catch (Exception e)
                            {
                                L.Error(L.T.APP, $"Issue PinCode : ${e}");
                                LocalServerManager.Instance.SendData(
                                    $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAIL|");
                            }
                        }
                            break;
                        #endregion
                        default:
                            break;
                    }
                }
                else
                {
                    // LocalServerIssueKey offline
                    if (findRoom == null)
                    {
                        // Offline, the room must have been found by Search, because everything
                        // after this builds the card from local data.
                        L.Error(L.T.APP, "로컬서버 발급 (OFFLINE): 선택된 룸 정보가 없습니다. 다시 시도해 주세요.");
                        LocalServerManager.Instance.SendData(
                            $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOROOM|");
                        return;
                    }

                    // Unlike the online path, the offline path rejects a stay that ends before it
                    // starts.
                    if (startTime > endTime)
                    {
                        LocalServerManager.Instance.SendData(
                            $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTTIME|");
                        return;
                    }
                 
                    var books = await DbManager.Instance.GetBooking(findRoom.BuildingId, findRoom.Id);
                    // A new local booking is inserted only when none covers the start time,
                    // meaning check-in at or before it and check-out after it. An existing
                    // covering booking is left as it is, and the offline reply carries no booking
                    // id.
                    if (books.FirstOrDefault(b => b.CheckIn <= startTime.Value && b.CheckOut > startTime.Value) == null)
                    {
                        // The same new GUID is passed in both booking-id positions of
                        // InsertBooking.
                        var bookingId = Guid.NewGuid().ToString();

                        await DbManager.Instance.InsertBooking(bookingId, findRoom.BuildingId, startTime.Value,
                            endTime.Value, nowData, nowData, bookingId, findRoom.Id, findRoom.Name,
                            guestName, guestPhoneNumber, string.Empty, string.Empty);
                    }

                    // The room and its building are re-read from the database. A missing room
                    // replies CTNOROOM and a missing building CTNOBUILDING, and no card is written
                    // in either case.
                    var rooms = await DbManager.Instance.GetRooms(findRoom.HotelId, findRoom.BuildingId,
                        findRoom.FloorId, findRoom.Id);
                    if (rooms != null && rooms.Count > 0)
                    {
                        var buildings = await DbManager.Instance.GetBuildings(findRoom.HotelId);
                        var building = buildings?.FirstOrDefault(b => b.Id == findRoom.BuildingId);
                        if (building != null)
                        {
                            var hotelId =
                                Convert.ToUInt32(findRoom.HotelId.Substring(0, 8), 16); // 해당 호텔 앞8자리 (16진수)
                            await DbManager.Instance.GetSessionID(Properties.Settings.Default.PhoneNumber);
                            // GetSessionID is awaited first. Then a random card user number
                            // between 1 and 536870910 is drawn for this card.
                            var number = NextCardUserNumber();
                            // Formatting as hex and parsing back as hex returns the same number:
                            // 300 becomes "12C" and then 300 again.
                            var userId = Convert.ToUInt32(number.ToString("X2"),
                                16);
                            // CardIndex
                            var cardIndex = Convert.ToByte(building.CardIndex);
                            // Power Control Bits
                            var powerControlBits = (byte)0xFF; // 255

                            // 카드
                            var card = new CardGuest(hotelId, userId, cardIndex, powerControlBits);
                            // Times are converted to UTC before they go on the card. The online
                            // path instead takes CheckIn and CheckOut from the server response as
                            // they come.
                            card.SetTime(startTime.Value.ToUniversalTime(), endTime.Value.ToUniversalTime());

                            // 객실
                            var guestRoom = new GuestRoom(Convert.ToByte(findRoom.FloorIndex),
                                Convert.ToByte(findRoom.CardIndex), 1, Convert.ToByte(findRoom.Sequence));
                            guestRoom.SetCorridor(0);
                            // The single room goes into slot 0. It is built from the room's floor
                            // index, its card index, a sub-room value of 1 and its stored
                            // Sequence, and the power control bits were all set to 0xFF above.
                            card.SetRoom(0, guestRoom);

                            // 카드 발행
                            var ret = CardModuleManager.Instance.Write(card);
                            if (ret == null)
                            {
                                LocalServerManager.Instance.SendData(
                                    $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTFAILWRITE|");
                            }
                            else
                            {
                                LocalServerManager.Instance.SendData(
                                    $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|IN{ret.CardId:X8}|ASOK|CTOK|");
                            }
                        }
                        else
                        {
                            LocalServerManager.Instance.SendData(
                                $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOBUILDING|");
                        }
                    }
                    else
                    {
                        LocalServerManager.Instance.SendData(
                            $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOROOM|");
                    }
                }
            }
            catch (Exception e)
            {
                // Because the method is async void, an exception escaping it would not reach the
                // caller's code. This catch turns every failure not handled by an inner block into
                // an ASFAIL|CTFAIL reply.
                L.Error(L.T.APP, e.ToString());
                LocalServerManager.Instance.SendData(
                    $"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASFAIL|CTFAIL|");
            }
        }
        #endregion 

        #region LocalBookingDelete
        /// <summary>
        /// Deletes every booking the server returns for the requested room in a window from one
        /// year before now to one year after. It replies CTNOROOM when Search finds no room and
        /// CTOK once all deletions succeed. It replies ASFAIL|CTFAIL at the first failed deletion,
        /// and earlier deletions stay done. It replies ASFAIL|CTNOBOOK when the query fails or
        /// returns nothing.
        /// </summary>
        internal async void LocalBookingDelete(FidelioParser message)
        {
            var local = LocalServerManager.Instance;

            Search(message.GetRoomName(), out RoomModel findRoom, out List<CommonDoorModel> commonDoors, out bool slimKey);
            if (findRoom == null)
            {
                local.SendData($"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOROOM|");
                return;
            }

            DateTime oneYearAgo = DateTime.Now.AddYears(-1);
            DateTime oneYearLater = DateTime.Now.AddYears(+1);

            var server = ServerManager.GetInstance();
            var booking = await server.RequestGetBooking(findRoom.HotelId, oneYearAgo  , oneYearLater, findRoom.BuildingId, findRoom.Id);
            if (booking.Item1 && booking.Item2.Count > 0)
            {
                foreach (var b in booking.Item2)
                {
                    var ret = await server.RequestDeleteBooking(findRoom.HotelId, b.Id);
                    if (ret == false)
                    {
                        local.SendData($"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASFAIL|CTFAIL|");
                        return;
                    }
                }
            local.SendData($"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASOK|CTOK|");
            }
            else
            {
                local.SendData($"KA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASFAIL|CTNOBOOK|");
            }
        }

        #endregion

        #region LocalServerSearchReservation
        /// <summary>
        /// Answers a reservation query for a room. It asks the server for bookings on that room
        /// between the message's arrival and departure times and replies with their ids joined by
        /// ";", such as "G#b1;b2|". A failed request still replies ASOK|CTOK with an empty G# list.
        /// Only a missing room (CTNOROOM) or an exception (ASFAIL|CTFAIL) reports failure.
        /// </summary>
        internal async void LocalServerSearchReservation(FidelioParser message)
        {
            try
            {
                var room = message.GetRoomName();
                Search(room, out RoomModel findRoom, out List<CommonDoorModel> commonDoors, out bool slimKey);
                if (findRoom == null)
                {
                    LocalServerManager.Instance.SendData($"RA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOROOM|");
                    return;
                }

                // These use FidelioParser.GetTime rather than ParseDateTime, so the pincode
                // flooring and the check-out-time default do not apply here.
                var checkIn = FidelioParser.GetTime(message.GetGuestArrivalDate());
                var checkOut = FidelioParser.GetTime(message.GetGuestDepartureDate());

                var ret = await ServerManager.GetInstance().RequestGetBooking(findRoom.HotelId, 
                    start: checkIn, 
                    end: checkOut, 
                    buildingId: findRoom.BuildingId, 
                    roomId: findRoom.Id);

                if (ret.Item1)
                {
                    var ids = ret.Item2.Select( b=> b.Id );
                    LocalServerManager.Instance.SendData($"RA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|G#{string.Join(";", ids)}|ASOK|CTOK|");

                }
                else
                {
                    LocalServerManager.Instance.SendData($"RA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|G#|ASOK|CTOK|");
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                LocalServerManager.Instance.SendData($"RA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASFAIL|CTFAIL|");
            }
        }
        #endregion

        #region LocalServerSearchReservationEx
        /// <summary>
        /// Looks up a booking by the id in the message, asking each property's hotel in turn. It
        /// replies with the room's interface id and the booking's check-in and check-out in
        /// "yyyy-MM-dd HH:mm:ss" form. It stops at the first hotel whose booking detail names a
        /// room found on that hotel's floors. A failed lookup in one hotel moves on to the next,
        /// and if none matches it replies CTNOBOOK.
        /// </summary>
        internal async void LocalServerSearchReservationEx(FidelioParser message)
        {
            try
            {
                foreach (var hotel in BindingSvc.Properties)
                {
                    var ret = await ServerManager.GetInstance().RequestBookingDetail(hotel.HotelId, message.GetBookingId());
                    if (ret.Item1)
                    {
                        var reservation = ret.Item2 as BookingModel;
                        if (reservation != null)
                        {
                            RoomModel room = null;
                            foreach (var building in hotel.Buildings)
                            {
                                foreach (var floor in building.Floors)
                                {
                                    room = floor.Rooms.FirstOrDefault(r => r.Id == reservation.Room.Id);
                                    if (room != null) 
                                    {
                                        // RN carries RoomInterfaceId, the same id that Search
                                        // compares the room name of a key request against.
                                        LocalServerManager.Instance.SendData($"RA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|RN{room.RoomInterfaceId}|GA{ reservation.CheckIn:yyyy-MM-dd HH:mm:ss}|GD{reservation.CheckOut:yyyy-MM-dd HH:mm:ss}|ASOK|CTOK|");
                                        return;
                                    }
                                }
                            }
                        }
                    }
                
                }

                LocalServerManager.Instance.SendData($"RA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASDN|CTNOBOOK|");
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                LocalServerManager.Instance.SendData($"RA|WS{message.GetWorkStationID()}|KC{message.GetKeyCode()}|ASFAIL|CTFAIL|");
            }
        }
        #endregion

        #region ViewModel Properties

        /// <summary>
        /// Card, pincode and mobile sub-view-models. OnReceivedUpdate replaces all three from the
        /// service locator on every update, so they stay null until the first update arrives.
        /// ChangeView and OnChanged_currentBooking therefore need an update to have happened first.
        /// </summary>
        private IssueKeyPincodeViewModel _IssueKeyPincodeVM;
        private IssueKeyCardViewModel _IssueKeyCardVM;
        private IssueKeyMobileViewModel _IssueKeyMobileVM;

        public IssueKeyPincodeViewModel IssueKeyPincodeVM
        {
            get => _IssueKeyPincodeVM;
            set => this.Set(ref _IssueKeyPincodeVM, value, false, "IssueKeyPincodeVM");
        }

        public IssueKeyCardViewModel IssueKeyCardVM
        {
            get => _IssueKeyCardVM;
            set => this.Set(ref _IssueKeyCardVM, value, false, "IssueKeyCardVM");
        }

        public IssueKeyMobileViewModel IssueKeyMobileVM
        {
            get => _IssueKeyMobileVM;
            set => this.Set(ref _IssueKeyMobileVM, value, false, "IssueKeyMobileVM");
        }

        #endregion

        #region Events

        /// <summary>
        /// Loads the screen for one navigation. Datas[0] is a RoomModel followed by start and end
        /// DateTime values, a BookingModel optionally followed by a bool that opens the key log, or
        /// an int used as the room name. It first refreshes the sub-view-models and the installed
        /// common doors, then fills the key views with name, phone, allowed dates and doors. A
        /// property with IsZaltavexForestTrip set ends on the pincode view.
        /// </summary>
        private async void OnReceivedUpdate(UpdateVMMessage message)
        {
            // Cleared first, so a room-based update starts without a booking and the key log
            // setter fired below cannot load the previous booking's history.
            _currentBooking = null;

            // The sub-view-models are resolved before any IsChecked setter runs below, because
            // those setters call ChangeView, which reads and writes them.
            IssueKeyPincodeVM = ServiceLocator.Current.GetInstance<IssueKeyPincodeViewModel>();
            IssueKeyCardVM = ServiceLocator.Current.GetInstance<IssueKeyCardViewModel>();
            IssueKeyMobileVM = ServiceLocator.Current.GetInstance<IssueKeyMobileViewModel>();
            IssueKeyManage = Properties.Resources.IssueKeyManage;

            string hotelId = BindingSvc.CurrentProperty.HotelId;
            List<CommonDoorModel> commonRooms = null;

            // Online, the common door list comes from the server and is marked installed where a
            // door lock refers to it. Offline, it is read from the local database without that
            // filter.
            if (NetworkStatusManager.Instance.IsOnline)
            {
                var svc = ServerManager.GetInstance();
                var ret = await svc.RequestCommonDoors(hotelId);
                if (ret.Item1)
                {
                    commonRooms = ret.Item2;
                    var dls = await svc.RequestDoorlock(hotelId);
                    if (dls.Item1)
                    {
                        foreach (var common in commonRooms)
                        {
                            // A door counts as installed when some door lock has RefId equal to
                            // the door's id and a non-empty DlSerial, and the list is then cut to
                            // installed doors. If the door lock request fails, IsInstalled keeps
                            // whatever value the server's door models carried.
                            var dl = dls.Item2.FirstOrDefault(dl =>
                                dl.RefId == common.Id && !string.IsNullOrEmpty(dl.DlSerial));
                            common.IsInstalled = dl != null;
                        }
                    }

                    commonRooms = commonRooms.Where(o => o.IsInstalled).ToList();
                }

                svc = null;
            }
            else
            {
                // offline
                commonRooms = await DbManager.Instance.GetCommonRooms(hotelId);
            }


            // The as-cast gives null for anything but a RoomModel, which sends the flow to the
            // booking and int checks below.
            var room = message.Datas[0] as RoomModel;
            if (room != null)
            {
                // When the card flag was false, selecting it here runs ChangeView, and so the card
                // view's InitData, before UpdateData. The data passed below is therefore what
                // remains in the view.
                IsCheckedCard = true;
                RoomName = room.Name;
                var roomId = room.Id;

                // First requires a country whose _code equals the current property's Country. That
                // country becomes the phone country for every key view.
                var koreaCountry = BindingSvc.Countries.First(it => it._code.Equals(BindingSvc.CurrentProperty.Country));

                var startDateTime = (DateTime)message.Datas[1];
                var endDateTime = (DateTime)message.Datas[2];
                var tempStartTime = startDateTime;
                var tempEndTime = endDateTime;
                // Start and end are swapped when given in reverse, so the rest of the branch can
                // assume the start is not after the end.
                if (tempStartTime > tempEndTime)
                {
                    tempStartTime = endDateTime;
                    tempEndTime = startDateTime;
                }

                var tempDate = tempStartTime.Date;
                // One second before midnight of the start day: the last instant the calendars must
                // block.
                var checkInToday = tempDate.AddSeconds(-1);

                // Limits check-in to the start day through the end day. The first range blocks
                // everything up to 23:59:59 of the day before the start; the second blocks from
                // midnight after the end day until 100 years past the end. Check-out only gets the
                // first block. For a stay from day D to day D+2, check-in days D, D+1 and D+2
                // remain open.
                var calendarDateRange = new List<CalendarDateRange>
                {
                    new CalendarDateRange(default, checkInToday),
                    new CalendarDateRange(tempEndTime.Date.AddDays(1), tempEndTime.AddYears(100))
                };

                var checkOutRestrictedDate = new List<CalendarDateRange>
                {
                    new CalendarDateRange(default, checkInToday)
                };

                // Uses the current culture's short date and time patterns, joining start and end
                // with " ~ ".
                Period =
                    string.Format(
                        ($"{tempStartTime:d} {tempStartTime:t} ~ {tempEndTime:d} {tempEndTime:t}"));

                //add commondoors which property and building
                commonRooms = commonRooms?.Where(c => c.BuildingId == null || c.BuildingId == room.BuildingId).ToList();
                string countryCode = "";
                string name = "";
                // A room-based update starts with no booking and an empty name and country code.
                // It passes OnChanged_currentBooking so a sub-view-model can report a booking back
                // to this screen and to its sibling views.
                IssueKeyCardVM.UpdateData(_currentBooking, name, countryCode, koreaCountry, roomId, tempStartTime,
                    tempEndTime, calendarDateRange, checkOutRestrictedDate, commonRooms, OnChanged_currentBooking);
                IssueKeyPincodeVM.UpdateData(_currentBooking, name, countryCode, koreaCountry, roomId, tempStartTime,
                    tempEndTime, calendarDateRange, checkOutRestrictedDate, commonRooms, OnChanged_currentBooking);
                IssueKeyMobileVM.UpdateData(_currentBooking, name, countryCode, koreaCountry, roomId, tempStartTime,
                    tempEndTime, calendarDateRange, checkOutRestrictedDate, commonRooms, OnChanged_currentBooking);
            }
            else
            {
                //Already KeyHistory Data
                var book = message.Datas[0] as BookingModel;
                if (book != null)
                {
                    // With a second element, true opens the key log tab and any other value the
                    // card tab; a single-element message opens the card tab.
                    if (message.Datas.Count != 1)
                    {
                        // The key log setter's refresh runs while _currentBooking is still null
                        // from the top of this method, so the history is actually loaded by the
                        // awaited call further down.
                        if (message.Datas[1] is bool b1 && b1 == true)
                        {
                            IsCheckedKeyLog = true;
                        }
                        else
                        {
                            IsCheckedCard = true;
                        }
                    }
                    else
                    {
                        IsCheckedCard = true;
                    }

                    _currentBooking = book;
                    RoomName = book.Room.Name;
                    var roomId = book.Room.Id;

                    // When the stored phone yields no country, the country of the logon region is
                    // used instead. It stays null if that region is not in BindingSvc.Countries.
                    var phoneNumberResult = Util.GetPhoneNumber(book.user.Phone);
                    if (phoneNumberResult.Item1 == null)
                    {
                        var twoLetterISORegionName = Properties.Settings.Default.LogonRegion;
                        var currentCountry =
                            BindingSvc.Countries.FirstOrDefault(c => c._code == twoLetterISORegionName);

                        phoneNumberResult.Item1 = currentCountry;
                    }

                    Period =
                        string.Format(($"{book.CheckIn:d} {book.CheckIn:t} ~ {book.CheckOut:d} {book.CheckOut:t}"));

                    // History is loaded before hasPincodeInHistory below reads KeyHistoryList.
                    // Offline, it is not refreshed.
                    if (NetworkStatusManager.Instance.IsOnline)
                    {
                        await RefreshHistoryAsync();
                    }

                    // Doors already on the booking are pre-selected in the shared door list.
                    // Booking doors that are missing from the list are skipped.
                    foreach (var cdoor in book.CommonRooms)
                    {
                        var common = commonRooms?.FirstOrDefault(o => o.Id == cdoor.Id);
                        if (common != null)
                        {
                            common.IsSelected = true;
                        }
                    }

                    // Check-in is the later of the current hour and the booking's check-in floored
                    // to ten minutes. At 14:25, a booking check-in of 13:47 gives 14:00, while one
                    // of 16:47 gives 16:40.
                    DateTime minimumCheckInTime = new(DateTime.Now.Year, DateTime.Now.Month,
                        DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
                    DateTime checkIn;
                    if (minimumCheckInTime >= book.CheckIn)
                    {
                        checkIn = minimumCheckInTime;
                    }
                    else
                    {
                        checkIn = new DateTime(book.CheckIn.Year, book.CheckIn.Month, book.CheckIn.Day, book.CheckIn.Hour,
                            (book.CheckIn.Minute / 10) * 10, 0);
                    }

                    // Check-out is floored to ten minutes in the same way, so 11:59 becomes 11:50.
                    var checkOut = new DateTime(book.CheckOut.Year, book.CheckOut.Month, book.CheckOut.Day,
                        book.CheckOut.Hour,
                        (book.CheckOut.Minute / 10) * 10, 0);
                    // Both pickers block only the days before the check-in day; unlike the room
                    // branch, there is no upper limit.
                    List<CalendarDateRange> calendarDateRange = new()
                    {
                        new CalendarDateRange(default, checkIn.Date.AddSeconds(-1))
                    };
                    List<CalendarDateRange> checkOutRestrictedDate = new()
                    {
                        new CalendarDateRange(default, checkIn.Date.AddSeconds(-1))
                    };
                    // True when the loaded history already has a pincode row for this guest name,
                    // phone and exact stay. The pincode view then starts with an empty name.
                    var hasPincodeInHistory =
                        KeyHistoryList.Any(o =>
                            o.GuestName == book.user.Name && o.PhoneNumber == book.user.Phone &&
                            book.CheckIn == o.CheckIn && o.CheckOut == book.CheckOut && o.KeyType == "P");


                    // The door list is cut to property-wide doors and doors of the booking's
                    // building after the selection flags were set, so selected doors from other
                    // buildings drop out.
                    commonRooms = commonRooms?.Where(c => c.BuildingId == null || c.BuildingId == book.Building.Id)
                        .ToList();
                    IssueKeyCardVM.UpdateData(_currentBooking, book.user.Name, phoneNumberResult.Item2,
                        phoneNumberResult.Item1, roomId, checkIn, checkOut, calendarDateRange,
                        checkOutRestrictedDate, commonRooms);
                    // The pincode and mobile views receive this booking only when online; offline,
                    // only the card view is filled.
                    if (NetworkStatusManager.Instance.IsOnline)
                    {
                        IssueKeyPincodeVM.UpdateData(_currentBooking, hasPincodeInHistory ? "" : (book.user.Name),
                            phoneNumberResult.Item2, phoneNumberResult.Item1, roomId, checkIn, checkOut,
                            calendarDateRange, checkOutRestrictedDate, commonRooms);

                        IssueKeyMobileVM.UpdateData(_currentBooking, book.user.Name, phoneNumberResult.Item2,
                            phoneNumberResult.Item1, roomId, checkIn, checkOut, calendarDateRange,
                            checkOutRestrictedDate, commonRooms);
                    }

                    // Cards, mobile keys and pincodes on the booking are summed for the header. A
                    // null mobile or pincode list makes the sum null, which counts as 0 and shows
                    // the plain title.
                    var totalCount = (_currentBooking.Cards.Count + _currentBooking?.MobileKeys?.Count) + _currentBooking?.Pincodes?.Count;
                    UpdateIssueKeyManageContent(totalCount ?? 0);
                }
                else
                {
                    // An int is shown as the room name with the card tab selected, and no view
                    // data is loaded for it.
                    if (message.Datas[0] is int)
                    {
                        IsCheckedCard = true;
                        RoomName = message.Datas[0].ToString();
                    }
                    else
                    {
                        L.Error(L.T.APP, "IssueKeyViewModel OnReceivedUpdate type is invalid");
                    }
                }
            }

            // Clearing the card flag first lets the pincode flag change to true and run
            // ChangeView, unless the pincode flag was already true.
            if (BindingSvc.CurrentProperty.IsZaltavexForestTrip)
            {
                IsCheckedCard = false;
                IsCheckedPincode = true;
            }
        }

        /// <summary>
        /// Callback handed to the sub-view-models in the room branch. It adopts the booking they
        /// report, updates the period text, and pushes the booking with its check-in and check-out
        /// into all three views, so switching tabs keeps the same booking.
        /// </summary>
        private void OnChanged_currentBooking(BookingModel book)
        {
            Period =
                string.Format(($"{book.CheckIn:d} {book.CheckIn:t} ~ {book.CheckOut:d} {book.CheckOut:t}"));
            this._currentBooking = book;
            IssueKeyCardVM.CurrentBooking = book;
            IssueKeyCardVM.BookingCheckIn = book.CheckIn;
            IssueKeyCardVM.BookingCheckOut = book.CheckOut;

            IssueKeyMobileVM.CurrentBooking = book;
            IssueKeyMobileVM.BookingCheckIn = book.CheckIn;
            IssueKeyMobileVM.BookingCheckOut = book.CheckOut;

            IssueKeyPincodeVM.CurrentBooking = book;
            IssueKeyPincodeVM.BookingCheckIn = book.CheckIn;
            IssueKeyPincodeVM.BookingCheckOut = book.CheckOut;
        }

        #endregion

        #region BaseViewModel Overrides

        /// <summary>
        /// Clears every tab flag and the key history. Setting the flags to false never runs
        /// ChangeView, so the sub-view-models keep their data until the next update. The period
        /// text is rebuilt only when a booking is loaded.
        /// </summary>
        public override void InitData()
        {
            IsCheckedCard = false;
            IsCheckedKeyLog = false;
            IsCheckedMobile = false;
            IsCheckedPincode = false;

            if (_currentBooking != null)
            {
                Period = string.Format(
                    $"{_currentBooking.CheckIn:d} {_currentBooking.CheckIn:t} ~ {_currentBooking.CheckOut:d} {_currentBooking.CheckOut:t}");
            }

            KeyHistoryList.Clear();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Current local time cut to the whole hour, so 14:37 becomes 14:00.
        /// </summary>
        private DateTime GetNow()
        {
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
        }

        /// <summary>
        /// Draws a random card user number from a cryptographic generator. Four random bytes are
        /// read as an int and masked to the low 29 bits, giving 0 to 536870911. The values 0 and
        /// 536870911 are redrawn, so the result lies between 1 and 536870910. The mask also clears
        /// the sign bit, so the value is never negative.
        /// </summary>
        private static int NextCardUserNumber()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                int value;
                do
                {
                    rng.GetBytes(bytes);
                    value = BitConverter.ToInt32(bytes, 0) & 0x1FFFFFFF;
                } while (value < 1 || value >= 536870911);

                return value;
            }
        }

        /// <summary>
        /// Reloads the booking detail from the server and rebuilds KeyHistoryList with cards, then
        /// mobile keys, then pincodes, each group newest first by creation time. Without a current
        /// booking it returns at once. If the request fails, the list keeps its old rows but the
        /// header count is still updated from it. Exceptions are logged, and IsBusy is cleared in
        /// every case.
        /// </summary>
        private async Task RefreshHistoryAsync()
        {
            try
            {
                if (_currentBooking == null)
                {
                    return;
                }

                IsBusy = true;

                var bookingDetail =
                    await ServerManager.GetInstance().RequestBookingDetail(BindingSvc.CurrentProperty.HotelId,
                        _currentBooking.Id);

                if (bookingDetail.Item1)
                {
                    var book = bookingDetail.Item2 as BookingModel;
                    if (book != null)
                    {
                        KeyHistoryList.Clear();

                        // Card rows use the uppercased card number as LogId and leave Code empty.
                        // Phone numbers in every row are shown as Item3 of Util.GetPhoneNumber.
                        foreach (var card in book.Cards.OrderByDescending(o => o.CreatedLocatTime).ToList())
                        {
                            KeyHistoryList.Add(new KeyHistoryModel
                            {
                                KeyType = "C",
                                Sequence = card.Sequence,
                                CheckIn = card.CheckInLocatTime, //LocatTime
                                CheckOut = card.CheckOutdLocatTime, //LocatTime
                                Code = "",
                                Created = card.CreatedLocatTime, //LocatTime
                                GuestName = card.UserName,
                                PhoneNumber = Util.GetPhoneNumber(card.PhoneNumber).Item3,
                                UserId = card.UserId,
                                LogId = card.CardNo.ToUpper()
                            });
                        }

                        // Mobile rows carry the exchange key as Code and the first eight
                        // characters of the user id, uppercased, as LogId. UserId is what the
                        // delete command sends back to the server.
                        foreach (var key in book.MobileKeys.OrderByDescending(o => o.CreatedLocatTime).ToList())
                        {
                            var model = new KeyHistoryModel
                            {
                                KeyType = "M",
                                Sequence = key.Sequence,
                                CheckIn = key.CheckInLocatTime, //LocatTime
                                CheckOut = key.CheckOutdLocatTime, //LocatTime
                                Code = key.Exchangekey,
                                Created = key.CreatedLocatTime, //LocatTime
                                GuestName = key.Name,
                                Expire = key.Expired,
                                PhoneNumber = Util.GetPhoneNumber(key.Phone).Item3,
                                UserId = key.UserId,
                                LogId = key.UserId.Substring(0, 8).ToUpper()
                            };

                            // Only mobile keys whose MobileRemainHour is not null are listed.
                            if (model.MobileRemainHour != null)
                            {
                                KeyHistoryList.Add(model);
                            }
                        }

                        // Pincode rows show the pincode itself as Code and have no LogId.
                        foreach (var pincode in book.Pincodes.OrderByDescending(o => o.CreatedLocatTime).ToList())
                        {
                            KeyHistoryList.Add(new KeyHistoryModel
                            {
                                KeyType = "P",
                                Sequence = pincode.Sequence,
                                CheckIn = pincode.CheckInLocatTime, //LocatTime
                                CheckOut = pincode.CheckOutdLocatTime, //LocatTime
                                Code = pincode.Pincode,
                                Created = pincode.CreatedLocatTime, //LocatTime
                                GuestName = pincode.UserName,
                                PhoneNumber = Util.GetPhoneNumber(pincode.Phone).Item3,
                                UserId = pincode.UserId
                            });
                        }
                    }
                }

                // The header count follows the number of rows actually listed, so mobile keys
                // filtered out above are not counted.
                UpdateIssueKeyManageContent(KeyHistoryList.Count);
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A count of zero or less shows just the title; a positive count appends the
        /// IssueKeyManageCount text formatted with that count.
        /// </summary>
        private void UpdateIssueKeyManageContent(int count)
        {
            IssueKeyManage = count <= 0 ? $"{Properties.Resources.IssueKeyManage}" : $"{Properties.Resources.IssueKeyManage}{string.Format(Properties.Resources.IssueKeyManageCount, count)}";
        }
        #endregion

        #region Command

        #region IssueKeyManage

        private RelayCommand<object> _ReIssueKeyCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand ReIssueKeyCommand =>
            _ReIssueKeyCommand ?? (_ReIssueKeyCommand = new RelayCommand<object>(Execute_ReIssueKeyCommand));

        /// <summary>
        /// Prepares the card view to reissue a key from a history row. The row's guest, phone and
        /// stay go into the card view together with the booking's room and common doors, with no
        /// calendar limits. The card tab is selected even when the argument is not a history row or
        /// no booking is loaded.
        /// </summary>
        private void Execute_ReIssueKeyCommand(object args)
        {
            var key = args as KeyHistoryModel;

            if (key != null && _currentBooking != null)
            {
                // Dashes are removed before parsing, so "12-34-56" becomes "123456". This also
                // changes the row object itself.
                if (!string.IsNullOrEmpty(key.PhoneNumber))
                    key.PhoneNumber = key.PhoneNumber.Replace("-", "");

                var phoneNumber = Util.GetPhoneNumber(key.PhoneNumber);

                // Same country fallback as in OnReceivedUpdate when the number yields no country.
                if (phoneNumber.Item1 == null)
                {
                    var twoLetterISORegionName = Properties.Settings.Default.LogonRegion;
                    var currentCountry =
                        BindingSvc.Countries.FirstOrDefault(c => c._code == twoLetterISORegionName);

                    phoneNumber.Item1 = currentCountry;
                }

                IssueKeyCardVM.UpdateData(_currentBooking, key.GuestName,
                    phoneNumber.Item2, phoneNumber.Item1,
                    _currentBooking.Room.Id, key.CheckIn,
                    key.CheckOut, null, null, _currentBooking.CommonRooms);
            }

            IsCheckedCard = true;
        }


        private RelayCommand<object> _DeleteMobileKeyCommand;
        public ICommand DeleteMobileKeyCommand =>
            _DeleteMobileKeyCommand ?? (_DeleteMobileKeyCommand = new RelayCommand<object>(Execute_DeleteMobileKeyCommand));
        /// <summary>
        /// Deletes the mobile key of a history row on the server, shows a completion message naming
        /// the room and reloads the history. A false result or an exception shows the generic
        /// error. Nothing happens without a row and a current booking.
        /// </summary>
        private async void Execute_DeleteMobileKeyCommand(object args)
        {
            try
            {
                var key = args as KeyHistoryModel;
                if (key != null && _currentBooking != null)
                {
                    IsBusy = true;

                    var ret = await ServerManager.GetInstance().RequestMobileKeyDelete(
                        BindingSvc.CurrentProperty.HotelId, _currentBooking.Id, key.UserId);

                    if (ret)
                    {
                        PopupManagerInstance.ShowMessage(
                            string.Format(Properties.Resources.KeyDeleteCompleted, _currentBooking.Room.Name),
                            Properties.Resources.KeyDeleteCompletedTitle, Enums.PopupType.INFO,
                            Enums.PopupBoxButton.CLOSE);
                        // RefreshHistoryAsync clears IsBusy in its own finally block, before the
                        // finally block below runs.
                        await RefreshHistoryAsync();
                    }
                    else
                    {
                        PopupManagerInstance.ShowError();
                    }
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region Back

        private ICommand _BackCommand;
        public ICommand BackCommand => _BackCommand ?? (_BackCommand = new RelayCommand(OnExcute_BackCommand));

        /// <summary>
        /// Navigates back by message: the ISSUE_CALENDAR page type is sent through the default
        /// messenger instead of calling a view directly.
        /// </summary>
        private void OnExcute_BackCommand()
        {
            Messenger.Default.Send(Enums.NavigationPageType.ISSUE_CALENDAR);
        }

        #endregion

        /// <summary>
        /// Public entry point for reloading the history; it skips the server call while offline.
        /// The key log setter calls it without awaiting.
        /// </summary>
        public async Task RefreshHistory()
        {
            if (NetworkStatusManager.Instance.IsOnline)
            {
                await RefreshHistoryAsync();
            }
        }

        #endregion
    }
}
