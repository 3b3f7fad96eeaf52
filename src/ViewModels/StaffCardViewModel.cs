/*
 * Backs a staff key issuing screen. A StaffModel arrives by messenger, and the handler resets the
 * form, picks a default one-day check-in/check-out window and loads the common doors from the
 * server or from the local database. The user picks a card type as an index into CardTypes, and
 * picks buildings, floors, rooms and doors through list-box selection commands that store the
 * ListBox SelectedItems lists. Dates move in one-hour steps, and every step passes through the
 * validating CheckIn and CheckOut setters. Issuing a card fetches the card data from the server
 * and writes a card object through CardModuleManager. Issuing a mobile key fetches an exchange
 * key, which the SMS command then sends to the staff member's phone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Controls;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// All per-staff state is reset in OnReciveVMUpdate. The constructor only fills CardTypes and
    /// registers for the message that triggers that reset.
    /// </summary>
    public class StaffCardViewModel : BaseViewModel
    {
        /// <summary>
        /// The staff member the keys are issued for. Its ID goes into every server request, its
        /// Name into the completion popups, and its PhoneNumber into the SMS.
        /// </summary>
        private StaffModel _currentStaff;
        public StaffModel CurrentStaff
        {
            get { return _currentStaff; }
            set { Set(ref _currentStaff, value, false); }
        }

        /// <summary>
        /// Holds the building list box's SelectedItems list, stored by
        /// Execute_BuildingSelectionChangedCommand. The building card reads BuildingModel ids from
        /// it. It is null until the first selection event.
        /// </summary>
        public IList SelectedBuildings;

        private BuildingModel _SelectedBuilding;
        public BuildingModel SelectedBuilding
        {
            get => _SelectedBuilding;
            // Setting the building that is already selected does nothing. Any other value rebuilds
            // SelectedFloorRooms from scratch and clears the all-rooms check, so room choices
            // never carry over from one building to the next.
            set
            {
                if (_SelectedBuilding != value)
                {
                    Set(ref _SelectedBuilding, value, false);
                    
                    IsAllCheckedRooms = false;

                    // Cleared before the null check, so a null building leaves an empty room list.
                    _SelectedFloorRooms.Clear();
                    if (value != null)
                    {
                        foreach (var floor in _SelectedBuilding?.Floors)
                        {
                            foreach (var room in floor.Rooms)
                            {
                                // Only rooms with an installed doorlock are offered. A room whose
                                // Doorlock is null counts as not installed.
                                if (room.Doorlock?.IsInstalled ?? false)
                                {
                                    // The floor name is copied onto each room so that the
                                    // flattened list can be sorted and shown by floor.
                                    room.FloorName = floor.Name;

                                    _SelectedFloorRooms.Add(room);
                                }
                            }
                        }
                        // Sorts by floor name, then by room name, and replaces the field with a
                        // new collection instead of refilling it. Example: rooms 202 and 201 on
                        // floor "2F" and room 101 on floor "1F" come out as 101, 201, 202.
                        _SelectedFloorRooms = _SelectedFloorRooms.OrderBy(r => r.FloorName).ThenBy(r => r.Name).ToObservableCollection();
                    }
                    
                    // SelectedFloorRooms has no setter, so bindings must be told by hand to
                    // re-read it and pick up the new collection.
                    RaisePropertyChanged("SelectedFloorRooms");
                }
            }
        }

        /// <summary>
        /// Holds the floor list box's SelectedItems list, stored by
        /// Execute_FloorSelectionChangedCommand. The floor card sends the ids of these FloorModel
        /// items.
        /// </summary>
        private IList SelectedFloors;
        private FloorModel _SelectedFloor;
        public FloorModel SelectedFloor
        {
            get => _SelectedFloor;
            set
            {
                Set(ref _SelectedFloor, value, false);
                // Makes bound views re-read the room list. The list itself is only rebuilt when
                // SelectedBuilding changes, not when the floor changes.
                RaisePropertyChanged("SelectedFloorRooms");
            }
        }



        /// <summary>
        /// Backing collection for SelectedFloorRooms. Because the SelectedBuilding setter replaces
        /// it, the reference changes with every building change.
        /// </summary>
        public ObservableCollection<RoomModel> _SelectedFloorRooms = new ObservableCollection<RoomModel>();
        public ObservableCollection<RoomModel> SelectedFloorRooms => _SelectedFloorRooms;

        private bool _IsAllCheckedRooms;
        public bool IsAllCheckedRooms
        {
            get { return _IsAllCheckedRooms; }
            set { Set(ref _IsAllCheckedRooms, value, false); }
        }

        /// <summary>
        /// Set by the mobile key command when no building is chosen. Cleared for every new staff
        /// member and at the start of each mobile key attempt.
        /// </summary>
        private bool _IsErrorBuilding;
        public bool IsErrorBuilding
        {
            get { return _IsErrorBuilding; }
            set { Set(ref _IsErrorBuilding, value, false); }
        }

        /// <summary>
        /// Set to true only for a MASTER role under master authority. Set to false for the manager
        /// and housekeeping roles.
        /// </summary>
        private bool _IsEnabledCardKey;
        public bool IsEnabledCardKey
        {
            get { return _IsEnabledCardKey; }
            set { Set(ref _IsEnabledCardKey, value, false); }
        }

        /// <summary>
        /// Set to true for both manager roles under master authority, and to false for
        /// housekeeping.
        /// </summary>
        private bool _IsManager;
        public bool IsManager
        {
            get { return _IsManager; }
            set { Set(ref _IsManager, value, false); }
        }

        /// <summary>
        /// Index into CardTypes, and -1 means no type is chosen. The values are 0 master, 1 open, 2
        /// building, 3 floor, 4 clean done, 5 BLE setup, 6 Initialize, 7 Turn Piece, 8 delete PIN
        /// code and 9 PIN code lock clear. Execute_IssueCardCommand switches on these same numbers.
        /// </summary>
        private int _selectedIndexKeyType = -1;
        public int SelectedIndexKeyType
        {
            get
            {
                return _selectedIndexKeyType;
            }
            set
            {
                if (_selectedIndexKeyType != value)
                {
                    Set(ref _selectedIndexKeyType, value, false);
                    // Example: index 2 shows the building choice only (IsBuilding true, IsFloor
                    // false). Index 3 shows both choices. Every other index hides both.
                    IsBuilding = _selectedIndexKeyType == 2 || _selectedIndexKeyType == 3;
                    IsFloor = _selectedIndexKeyType == 3;

                    // Indices 4 and above cannot be issued as new cards, so IsNewCard is forced
                    // off and the option is disabled. Index -1 and indices 0 to 3 take the else
                    // branch.
                    if (_selectedIndexKeyType >= 4)
                    {
                        DisableNewCard = true;
                        IsNewCard = false;
                    }
                    else
                    {
                        DisableNewCard = false;
                    }

                    // IsEnableCheckInCheckOut has no backing field, so it must be raised by hand
                    // whenever the index changes, or the view keeps the old state.
                    RaisePropertyChanged("IsEnableCheckInCheckOut");
                }
            }
        }


        public bool IsEnableCheckInCheckOut
        {
            get
            {
                // Returns false only for indices 4 to 7. Indices -1, 0 to 3, 8 and 9 leave the
                // dates editable.
                return _selectedIndexKeyType != 4 && // 청소종료
                       _selectedIndexKeyType != 5 && // BLE 세팅
                       _selectedIndexKeyType != 6 && // Initialize
                       _selectedIndexKeyType != 7; // Turn Piece
            }
        }

        /// <summary>
        /// Both hold live ListBox SelectedItems lists, set by their selection commands.
        /// SelectedRooms is set to null for each new staff member, and the mobile key command
        /// treats null as "no rooms chosen".
        /// </summary>
        public IList SelectedCommonDoors { get; set; }
        public IList SelectedRooms { get; set; }

        /// <summary>
        /// Doors loaded from the server are filtered to installed ones. Doors loaded offline from
        /// the database are assigned as they are. With slim key, card commands write every door in
        /// this list whatever the selection.
        /// </summary>
        private List<CommonDoorModel> _CommonDoors;
        public List<CommonDoorModel> CommonDoors
        {
            get { return _CommonDoors; }
            set { Set(ref _CommonDoors, value, false); }
        }

        /// <summary>
        /// The position of each entry defines the meaning of SelectedIndexKeyType. Adding or
        /// reordering entries means changing the index rules in SelectedIndexKeyType and the switch
        /// in Execute_IssueCardCommand to match.
        /// </summary>
        public ObservableCollection<string> CardTypes { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Exchange key returned by the mobile key request. Execute_MobileSendCommand needs it to
        /// be non-blank and clears it after a successful SMS.
        /// </summary>
        private string _MobileKey;
        public string MobileKey
        {
            get { return _MobileKey; }
            set { Set(ref _MobileKey, value, false); }
        }

        #region 날짜 관련
        private DateTime? _CheckIn;
        public DateTime? CheckIn
        {
            get => _CheckIn;
            // A value that falls inside a check-in blackout range is dropped without notice, and
            // the property keeps its old value. An accepted value pushes a check-out that now lies
            // before it forward.
            set
            {
                if (_CheckIn != value)
                {
                    if (value != null && IsValidBlackOut(value.Value))
                    {
                        // Stored before the check-out test, because IsValidCheckOut compares
                        // against the new CheckIn.
                        Set(ref _CheckIn, value, false);

                        if (CheckOut != null)
                        {
                            // Example: check-in 10:00 and check-out 12:00, then check-in set to
                            // 13:00. Since 12:00 is before 13:00, check-out becomes 14:00. A
                            // check-out equal to the new check-in is kept.
                            if (!IsValidCheckOut(CheckOut.Value))
                                CheckOut = value.Value.AddHours(1);

                            // The check-out calendar blocks every day before the check-in day. The
                            // range ends one second before the check-in day's midnight, at
                            // 23:59:59 of the previous day.
                            CheckOutBlackoutDates = new List<CalendarDateRange>()
                            {
                                new CalendarDateRange(DateTime.MinValue, CheckIn.Value.Date.AddSeconds(-1)),
                            };
                        }
                    }
                    else if (value == null)
                    {
                        Set(ref _CheckIn, value, false);
                    }
                }

                // Runs even when the value was rejected or unchanged, so the check-out blackout
                // always follows the current check-in. When CheckIn is null, the last range stays.
                if(_CheckIn != null)
                {
                    CheckOutBlackoutDates = new List<CalendarDateRange>()
                    {
                        new CalendarDateRange(DateTime.MinValue, CheckIn.Value.Date.AddSeconds(-1)),
                    };
                }
            }
        }

        private DateTime? _CheckOut;
        public DateTime? CheckOut
        {
            get => _CheckOut;
            // A value is tested against CheckInBlackoutDates (IsValidBlackOut reads only that
            // list) and then against CheckIn. A failing value is dropped without notice. With
            // CheckIn null, any value outside the blackout passes, because a lifted comparison
            // with null is false.
            set
            {
                if (_CheckOut != value)
                {
                    if (value != null && IsValidBlackOut(value.Value))
                    {
                        if (IsValidCheckOut(value.Value))
                        {
                            Set(ref _CheckOut, value, false);
                        }
                    }
                    else if (value == null)
                    {
                        Set(ref _CheckOut, value, false);
                    }
                }
            }
        }

        /// <summary>
        /// Disables dates in the check-in calendar. IsValidBlackOut also uses it to reject both
        /// check-in and check-out values. It is set to "everything before today" for each new staff
        /// member.
        /// </summary>
        private List<CalendarDateRange> _CheckInBlackoutDates;
        public List<CalendarDateRange> CheckInBlackoutDates
        {
            get => _CheckInBlackoutDates;
            set => Set(ref _CheckInBlackoutDates, value, false);
        }

        /// <summary>
        /// Disables dates in the check-out calendar. It is recomputed from CheckIn by the CheckIn
        /// setter and is not read by any validation here.
        /// </summary>
        private List<CalendarDateRange> _CheckOutBlackoutDates;
        public List<CalendarDateRange> CheckOutBlackoutDates
        {
            get => _CheckOutBlackoutDates;
            set => Set(ref _CheckOutBlackoutDates, value, false);
        }
        #endregion

        /// <summary>
        /// Passed to the server for card types 0 to 3 and 5 to 7. It is forced to false for index 4
        /// and above, and clean done always sends false.
        /// </summary>
        private bool _IsNewCard;
        public bool IsNewCard
        {
            get { return _IsNewCard; }
            set { Set(ref _IsNewCard, value, false); }
        }

        /// <summary>
        /// Starts true and is reset to false per staff member. The card command sets it again when
        /// no type is chosen.
        /// </summary>
        private bool _IsEmptyCardType = true;
        public bool IsEmptyCardType
        {
            get { return _IsEmptyCardType; }
            set { Set(ref _IsEmptyCardType, value, false); }
        }

        private bool _IsEmptyDate = true;
        public bool IsEmptyDate
        {
            get { return _IsEmptyDate; }
            set { Set(ref _IsEmptyDate, value, false); }
        }

        private bool _IsEmptyRooms = true;
        public bool IsEmptyRooms
        {
            get { return _IsEmptyRooms; }
            set { Set(ref _IsEmptyRooms, value, false); }
        }

        /// <summary>
        /// Starts true, so the building choice shows before any type has ever been selected.
        /// </summary>
        private bool _IsBuilding = true;
        public bool IsBuilding
        {
            get { return _IsBuilding; }
            set { Set(ref _IsBuilding, value, false); }
        }

        private bool _IsFloor = true;
        public bool IsFloor
        {
            get { return _IsFloor; }
            set { Set(ref _IsFloor, value, false); }
        }

        /// <summary>
        /// Read from the current property on every access. When true, card commands write every
        /// common door, and the mobile key request sends no door list.
        /// </summary>
        public bool UseSlimKey => BindingSvc.CurrentProperty.UseSlimKey;

        private bool _IsAllCheckCommondoor;
        public bool IsAllCheckCommondoor
        {
            get { return _IsAllCheckCommondoor; }
            set { Set(ref _IsAllCheckCommondoor, value, false); }
        }

        /// <summary>
        /// True for card type indices 4 and above, where IsNewCard is also forced off.
        /// </summary>
        private bool _DisableNewCard;
        public bool DisableNewCard
        {
            get { return _DisableNewCard; }
            set { Set(ref _DisableNewCard, value, false); }
        }

        public StaffCardViewModel()
        {
            CardTypes.Add(Resources.CardTypeStaff); // 직원 마스터 키
            CardTypes.Add(Resources.CardTypeOpen); // 직원 오픈 키
            CardTypes.Add(Resources.CardTypeBuilding); // 직원 빌딩별 키
            CardTypes.Add(Resources.CardTypeFloor); // 직원 플로어별 키
            CardTypes.Add(Resources.CardTypeCleanDone); // 직원 청소종료 키
            CardTypes.Add(Resources.CardTypeBleSetup); // BLE 세팅 카드
            CardTypes.Add(Resources.CardTypeInitialize); // 직원 Initialize 키
            CardTypes.Add(Resources.CardTypeTurnPiece); // 직원 Turn Piece 키
            CardTypes.Add(Resources.CardTypeDeletePinCode); // 직원 DeletePinCode 키
            CardTypes.Add(Resources.CardTypePinCodeLockClear); // 직원 PinCodeLockClear 키

            // Every StaffModel sent with the STAFF_KEY token resets this view model. Nothing is
            // loaded until that message arrives.
            Messenger.Default.Register<StaffModel>(this, Enums.NavigationPageType.STAFF_KEY, OnReciveVMUpdate);
        }

        /// <summary>
        /// Order matters here. Selections and the card type are cleared first, so the MASTER
        /// defaults set later in the role switch win. The date window is set before the door
        /// loading awaits, so the form is usable while the requests run.
        /// </summary>
        private async void OnReciveVMUpdate(StaffModel staff)
        {
            if (staff != null)
            {
                CurrentStaff = staff;

                // If the index is already -1, the setter does nothing, and IsBuilding, IsFloor and
                // DisableNewCard keep their previous values.
                SelectedIndexKeyType = -1;

                // A null building empties SelectedFloorRooms through its setter.
                SelectedBuilding = null;
                SelectedFloor = null;
                SelectedRooms = null;

                IsErrorBuilding = false;
                // Clears any validation marks left over from the previous staff member.
                IsEmptyCardType = false;
                IsEmptyDate = false;
                IsEmptyRooms = false;

                MobileKey = null;

                // Both calendars block every date before today. Assigning CheckIn below replaces
                // the check-out range with one based on the new check-in day.
                CheckInBlackoutDates = new List<CalendarDateRange>()
                {
                    new CalendarDateRange(DateTime.MinValue, DateTime.Now.Date.AddSeconds(-1)),
                };

                CheckOutBlackoutDates = new List<CalendarDateRange>()
                {
                    new CalendarDateRange(DateTime.MinValue, DateTime.Now.Date.AddSeconds(-1)),
                };

                // The period starts one hour before now, but not before today's midnight,
                // truncated to the hour, and lasts one day.
                // For example, at 14:37 check-in is 13:00 today and check-out is 13:00 tomorrow.
                // CheckIn is assigned first because the CheckOut setter rejects values before
                // CheckIn.
                var now = DateTime.Now;
                var temp = now.AddHours(-1);
                if (temp.Date < now.Date)
                    temp = now.Date;
                CheckIn = new DateTime(temp.Year, temp.Month, temp.Day, temp.Hour, 0, 0);
                CheckOut = CheckIn.Value.AddDays(1);

                if (BindingSvc.CurrentProperty.IsMasterAuth)
                {
                    switch (staff.RoleType)
                    {
                        case Enums.RoleType.NONE:
                            break;
                        case Enums.RoleType.MASTER: // 직원
                            IsEnabledCardKey = true;
                            // Buildings.First() throws when the property has no buildings, and
                            // that exception leaves this handler.
                            SelectedIndexKeyType = 0; // 마스터 카드로 고정함
                            SelectedBuilding = BindingSvc.CurrentProperty.Buildings.First();
                            break;
                        case Enums.RoleType.MANAGER: // 청소 담당자
                        case Enums.RoleType.MANAGER_MOBILEKEY: // 청소 담당자
                            // Both manager roles behave the same here.
                            IsEnabledCardKey = false;
                            IsManager = true;
                            break;
                        case Enums.RoleType.HOUSEKEEPING:
                            IsManager = false;
                            IsEnabledCardKey = false;
                            break;
                    }
                }
                else
                {
                    // Without master authority, only these two roles change anything, and
                    // IsManager keeps its previous value. Other roles leave IsEnabledCardKey as it
                    // was.
                    switch (staff.RoleType)
                    {
                        case Enums.RoleType.MANAGER: // 청소 담당자
                            IsEnabledCardKey = false;
                            break;
                        case Enums.RoleType.HOUSEKEEPING:
                            IsEnabledCardKey = false;
                            break;
                    }
                }


                if (NetworkStatusManager.Instance.IsOnline)
                {
                    var server = ServerManager.GetInstance();
                    var property = BindingSvc.CurrentProperty;

                    // Doorlocks are requested only after the common door request succeeds. If the
                    // door request fails, CommonDoors keeps the list from the previous staff
                    // member.
                    var doorsRequest = await server.RequestCommonDoors(property.HotelId);

                    if (doorsRequest.status)
                    {
                        var doors = doorsRequest.data;

                        var doorlockRequest = await server.RequestDoorlock(property.HotelId);

                        if (doorlockRequest.status)
                        {
                            var doorLocks = doorlockRequest.data;

                            foreach (var common in doors)
                            {
                                // A door counts as installed when some doorlock references it
                                // through RefId and has a non-empty serial. Example: a door "A"
                                // whose only matching doorlock has an empty serial is not
                                // installed.
                                var doorlock = doorLocks.FirstOrDefault(dl => dl.RefId == common.Id && !string.IsNullOrEmpty(dl.DlSerial));
                                common.IsInstalled = doorlock != null;
                            }
                        }

                        // If the doorlock request failed, each door's IsInstalled keeps the value
                        // it had in the door response before this filter runs.
                        CommonDoors  = doors.Where(o => o.IsInstalled).ToList();
                    }
                }
                else
                {
                    // The offline list is not filtered by installation, because no doorlock data
                    // is fetched.
                    CommonDoors = await DbManager.Instance.GetCommonRooms(BindingSvc.CurrentProperty.HotelId);
                }

                IsAllCheckCommondoor = UseSlimKey;
                if (UseSlimKey )
                {
                    // The null check covers the case where no door list has been loaded.
                    CommonDoors?.ForEach(it=> it.IsSelected = true);
                }
            }
            else
            {
                throw new Exception("Exception : StaffCardViewModel target property is null");
            }
        }

        private ICommand _IssueCardCommand;
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand IssueCardCommand => _IssueCardCommand ?? (_IssueCardCommand = new RelayCommand<object>(Execute_IssueCardCommand));

        private async void Execute_IssueCardCommand(object param)
        {
            try
            {
                object a = null;
                // The encoder must report ready and a card must be readable before any validation
                // or server call. The read result itself is not used.
                if (CardModuleManager.Instance.EncoderStatus() == false || CardModuleManager.Instance.Read(out a) == false)
                {
                    PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                    return;
                }

                // Flags are cleared first so that only the current attempt's errors show.
                IsEmptyCardType = false;
                IsEmptyDate = false;

                // These early returns happen before IsBusy is set. The finally block still runs
                // and sets it to false.
                if (SelectedIndexKeyType < 0)
                {
                    IsEmptyCardType = true; return;
                }

                if (CheckIn == null || CheckOut == null)
                {
                    IsEmptyDate = true; return;
                }

                IsBusy = true;

                ServerManager server = ServerManager.GetInstance();
                switch (SelectedIndexKeyType)
                {
                    case 0: // 마스터
                        // Master and opening cards send CheckIn and CheckOut as DateTime values.
                        // The server answers with hex strings for the password, card number and
                        // user id.
                        var staffMasterRequest = await server.RequestStaffMasterCard(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value, IsNewCard);
                        if (staffMasterRequest.status)
                        {
                            var model = staffMasterRequest.data;

                            #region Card Write

                            // Hex strings are parsed in base 16, so "0000001A" becomes 26. Text
                            // that is not hex, or a value above FFFFFFFF, throws and ends in the
                            // card failure popup. SeqNum must fit a byte (0 to 255).
                            CardMaster writeCard = new CardMaster(CardType.IG_WRITE_MASTER_SUPERVISOR, Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), Convert.ToByte(model.SeqNum), Convert.ToUInt32(model.UserId, 16));
                            // The card's validity comes from the server's Start and End, not
                            // directly from CheckIn and CheckOut. The AM and PM access windows
                            // follow.
                            writeCard.SetTime(model.Start, model.End);
                            writeCard.SetAm(model.FromTimeAm.TimeOfDay, model.ToTimeAm.TimeOfDay);
                            writeCard.SetPm(model.FromTimePm.TimeOfDay, model.ToTimePm.TimeOfDay);

                            // Write returning null counts as failure. The exception leads to the
                            // same failure popup as an encoder error.
                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            #endregion

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueStaffMasterCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                    case 1: // 오프닝
                        var staffOpeningRequest = await server.RequestStaffOpeningCard(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value, IsNewCard);
                        if (staffOpeningRequest.status)
                        {
                            var model = staffOpeningRequest.data;

                            #region Card Write

                            // Same steps as the master card, but with the IG_WRITE_MASTER_OPEN
                            // card type.
                            CardMaster writeCard = new CardMaster(CardType.IG_WRITE_MASTER_OPEN, Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), Convert.ToByte(model.SeqNum), Convert.ToUInt32(model.UserId, 16));
                            writeCard.SetTime(model.Start, model.End);
                            writeCard.SetAm(model.FromTimeAm.TimeOfDay, model.ToTimeAm.TimeOfDay);
                            writeCard.SetPm(model.FromTimePm.TimeOfDay, model.ToTimePm.TimeOfDay);

                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            #endregion

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueStaffOpenCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                    case 5: // SetupBle
                        var staffBleCardRequest = await server.RequestStaffBleCard(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value, IsNewCard);
                        if (staffBleCardRequest.status)
                        {
                            var model = staffBleCardRequest.data;

                            #region Card Write

                            // The BLE setup card carries only the password, card number and
                            // sequence, with no validity window.
                            CardSetupBle writeCard = new CardSetupBle(Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), Convert.ToByte(model.SeqNum));

                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            #endregion

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueCardKeyCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;

                    case 2: // 빌딩
                        // Building ids come from the SelectedItems list stored by the building
                        // selection command.
                        List<string> buildings = SelectedBuildings.Cast<BuildingModel>().Select(o => o.Id).ToList();

                        var staffBuildingRequest = await server.RequestStaffBuildingCard(BindingSvc.CurrentProperty.HotelId, new RequestStaffCard(CurrentStaff.ID, CheckIn, CheckOut, IsNewCard, buildings));
                        if (staffBuildingRequest.status)
                        {
                            var model = staffBuildingRequest.data;

                            #region Card Write

                            // The argument order differs from CardMaster: the user id comes first
                            // here.
                            CardStaffBuilding writeCard = new CardStaffBuilding(Convert.ToUInt32(model.UserId, 16), Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), Convert.ToByte(model.SeqNum));
                            // The building bit set is taken from the server response as it is.
                            writeCard.SetBuilding(model.BuidlingBits);

                            if (UseSlimKey)
                            {
                                // With slim key, every loaded common door's CardIndex is written
                                // whatever the selection. Otherwise only the selected doors are
                                // written, and null is passed when no door selection event has
                                // happened.
                                var seqs = CommonDoors.Select(o => Convert.ToByte(o.CardIndex));
                                writeCard.SetCommonDoor(seqs);
                            }
                            else
                            {
                                var seqs = SelectedCommonDoors?.Cast<CommonDoorModel>().Select(o => Convert.ToByte(o.CardIndex));
                                writeCard.SetCommonDoor(seqs);
                            }
                            writeCard.SetTime(model.Start, model.End);

                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            #endregion

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueStaffBuildingCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                    case 3: // 플로어
                        List<string> floors = SelectedFloors.Cast<FloorModel>().Select(o => o.Id).ToList();

                        // The floor card sends the chosen floor ids together with the single
                        // SelectedBuilding id.
                        var staffFloorRequest = await server.RequestStaffFloorCard(BindingSvc.CurrentProperty.HotelId, new RequestStaffCard(CurrentStaff.ID, CheckIn, CheckOut, IsNewCard, SelectedBuilding.Id, floors));
                        if (staffFloorRequest.status)
                        {
                            var model = staffFloorRequest.data;

                            #region Card Write

                            CardStaffFloor writeCard = new CardStaffFloor(Convert.ToUInt32(model.UserId, 16), Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), Convert.ToByte(model.SeqNum), model.BuidlingIndex);
                            writeCard.SetTime(model.Start, model.End);


                            if (UseSlimKey)
                            {
                                var seqs = CommonDoors.Select(o => Convert.ToByte(o.CardIndex));
                                writeCard.SetCommonDoor(seqs);
                            }
                            else
                            {
                                var seqs = SelectedCommonDoors?.Cast<CommonDoorModel>().Select(o => Convert.ToByte(o.CardIndex));
                                writeCard.SetCommonDoor(seqs);
                            }

                            // Each FloorBits entry is written to the floor slot with the same
                            // position. Example: an entry of 3 at position 0 sets slot 0 to 3, and
                            // an entry of 0 at position 1 sets slot 1 to 0.
                            for (int i = 0; i < model.FloorBits.Count; i++)
                            {
                                writeCard.SetFloor((uint)i, new StaffFloor(Convert.ToByte(model.FloorBits[i])));
                            }

                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            #endregion

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueStaffFloorCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                    case 4: // 청소종료
                        // Clean done sends the dates as ISO 8601 strings and always sends false
                        // for a new card. The card itself holds only the password and card number.
                        var staffCleanDoneRequest = await server.RequestStaffCleanDone(BindingSvc.CurrentProperty.HotelId, new RequestStaffCard(CurrentStaff.ID, CheckIn?.Toiso8601(), CheckOut?.Toiso8601(), false));
                        if (staffCleanDoneRequest.status)
                        {
                            var model = staffCleanDoneRequest.data;

                            CardCleanDone writeCard = new CardCleanDone(Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16));
                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueStaffCleanDoneCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;

                    case 6: // Initialize
                        var staffInitializeRequest = await server.RequestStaffInitCard(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value, IsNewCard);
                        if (staffInitializeRequest.status)
                        {
                            var model = staffInitializeRequest.data;

                            // Only the first 8 hex digits of CardNumber are used, which fill
                            // exactly 32 bits. Example: "1234ABCD5678" gives 0x1234ABCD. A number
                            // shorter than 8 characters throws in Substring and ends in the
                            // failure popup.
                            CardInitialize writeCard = new CardInitialize(Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber.Substring(0, 8), 16), Convert.ToByte(model.SeqNum));
                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueCardKeyCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                    case 7: // Turn Piece
                        // Turn Piece uses the same RequestStaffBleCard request as BLE setup. Only
                        // the card object written differs.
                        var staffTurnPieceRequest = await server.RequestStaffBleCard(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value, IsNewCard);
                        if (staffTurnPieceRequest.status)
                        {
                            var model = staffTurnPieceRequest.data;

                            CardTurnPiece writeCard = new CardTurnPiece(Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), Convert.ToByte(model.SeqNum));
                            if (CardModuleManager.Instance.Write(writeCard) == null)
                                throw new Exception("Card write error");

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueCardKeyCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                    case 8: // Delete PinCode
                        // The PIN code cards send no new-card flag, and their card sequence is
                        // fixed at 0.
                        var staffDeletePinCodeRequest = await server.RequestStaffDeletePinCodeCard(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value);
                        if (staffDeletePinCodeRequest.status)
                        {
                            var model = staffDeletePinCodeRequest.data;

                            CardSetupParticular _temp = new CardSetupParticular(Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), 0);
                            _temp.SetPinCodeSetup(true, false, true, true, false);

                            _temp.SetTime(model.Start, model.End);
                            if (CardModuleManager.Instance.Write(_temp) == null)
                                throw new Exception("Card write error");

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueCardKeyCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                    case 9: // PinCodeLockClear
                        // Unlike the PIN code setup card, this card's time window is set before
                        // its flags.
                        var staffPinCodeLockClearRequest = await server.RequestStaffPinCodeLockClearCard(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value);
                        if (staffPinCodeLockClearRequest.status)
                        {
                            var model = staffPinCodeLockClearRequest.data;

                            CardSetupParticular _temp = new CardSetupParticular(Convert.ToUInt32(model.HotelPassword, 16), Convert.ToUInt32(model.CardNumber, 16), 0);
                            _temp.SetTime(model.Start, model.End);
                            _temp.SetPinCodeLock(true, true);
                            _temp.SetPinCodeLockClear(true, true);

                            if (CardModuleManager.Instance.Write(_temp) == null)
                                throw new Exception("[9] Card write error");

                            PopupManagerInstance.ShowMessage(string.Format(Resources.IssueCardKeyCompleted, CurrentStaff.Name), Resources.IssueCardKeyCompletedTitleStaff, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Every failure is logged with its full exception text and turned into the card
                // failure popup. Nothing is rethrown to the caller.
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
            }
            finally
            {
                // Clears the busy state on every path, including the early returns and a request
                // that reports failure.
                IsBusy = false;
            }
        }

        private ICommand _IssueMobileKeyCommand;
        public ICommand IssueMobileKeyCommand => _IssueMobileKeyCommand ?? (_IssueMobileKeyCommand = new RelayCommand<object>(Execute_IssueMobileKeyCommand));
        private async void Execute_IssueMobileKeyCommand(object param)
        {
            try
            {
                // All three checks run before the single return, so the view can mark every
                // missing field at once.
                IsErrorBuilding = false;
                IsEmptyRooms = false;
                IsEmptyDate = false;

                if (SelectedBuilding == null)
                    IsErrorBuilding = true;
                if (SelectedRooms == null || SelectedRooms.Count <= 0)
                    IsEmptyRooms = true;
                if (CheckIn == null || CheckOut == null)
                    IsEmptyDate = true;

                if (IsErrorBuilding || IsEmptyRooms || IsEmptyDate)
                    return;

                IsBusy = true;

                IEnumerable<string> commonDoorIDs = null;
                // With slim key, no door ids are sent. Otherwise the ids of the selected doors are
                // sent, or null when no door selection event has happened.
                if (UseSlimKey)
                    commonDoorIDs = null;
                else
                    commonDoorIDs = SelectedCommonDoors?.Cast<CommonDoorModel>().Select(m => m.Id);

                // Room ids come from the stored room SelectedItems list. In the returned tuple,
                // Item1 is the success flag and Item2 holds the Exchangekey.
                var keyRequest = await ServerManager.GetInstance().RequestStaffMobileKey(BindingSvc.CurrentProperty.HotelId, CurrentStaff.ID, CheckIn.Value, CheckOut.Value, false,
                                                                                         SelectedRooms.Cast<RoomModel>().Select(m => m.Id).ToList(), commonDoorIDs?.ToList());

                if (keyRequest.Item1)
                {
                    // Kept for MobileSendCommand, which sends this key by SMS.
                    MobileKey = keyRequest.Item2.Exchangekey;

                    // Busy is cleared before the popup, so the busy indicator is gone while the
                    // message shows. The finally block clears it again.
                    IsBusy = false;

                    PopupManagerInstance.ShowMessage(string.Format(Resources.IssueMobileKeyComplated, CurrentStaff.Name), Resources.IssueMobileKeyComplatedTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                }
                else
                {
                    IsBusy = false;
                    PopupManagerInstance.ShowError();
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

        private ICommand _MobileSendCommand;
        public ICommand MobileSendCommand => _MobileSendCommand ?? (_MobileSendCommand = new RelayCommand<object>(Execute_MobileSendCommand));
        private async void Execute_MobileSendCommand(object param)
        {
            try
            {
                IsEmptyDate = false;
                // Only the dates are checked here. Building and rooms were already checked when
                // the key was issued.
                if (CheckIn == null || CheckOut == null)
                {
                    IsEmptyDate = true;
                    return;
                }

                // Without an issued key there is nothing to send, and the command returns without
                // a message.
                if (string.IsNullOrWhiteSpace(MobileKey))
                    return;

                // The message is the notice text, a line break, the key in square brackets, a line
                // break, the second notice (empty when its resource is null), and then the app
                // link when one is configured.
                StringBuilder sbMessage = new StringBuilder();
                sbMessage.Append(Resources.MobileKeyNotice);
                sbMessage.AppendLine();
                sbMessage.Append("[" + MobileKey + "]");
                sbMessage.AppendLine();
                sbMessage.AppendLine(Resources.MobileKeyNotice2 ?? "");

                if (!string.IsNullOrWhiteSpace(Settings.Default.AppLink))
                    sbMessage.Append(Settings.Default.AppLink);

                IsBusy = true;

                // The SMS goes to CurrentStaff.PhoneNumber, and a true result means it was sent.
                if (await ServerManager.GetInstance().RequestSMS(BindingSvc.CurrentProperty.HotelId, CurrentStaff.PhoneNumber, sbMessage.ToString()))
                {
                    PopupManagerInstance.ShowMessage(Resources.SmsCompleted, Resources.SmsCompltedTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                    // The key is cleared only on success, so it must be reissued before another
                    // send. After a failure it stays for a retry.
                    MobileKey = null;
                }
                else
                    PopupManagerInstance.ShowError();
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

        private RelayCommand<object> _ExitCommand;
        public ICommand ExitCommand => _ExitCommand ?? (_ExitCommand = new RelayCommand<object>(ExecuteBack));

        private void ExecuteBack(object args)
        {
            // Only navigates back. The form is not cleared here, because the next StaffModel
            // message resets it.
            Messenger.Default.Send<Enums.NavigationPageType>(Enums.NavigationPageType.STAFF_MAIN);
        }

        private RelayCommand<object> _CheckInUpCommand;
        public ICommand CheckInUpCommand => _CheckInUpCommand ?? (_CheckInUpCommand = new RelayCommand<object>(ExecuteCheckInUpCommand));

        /// <summary>
        /// Steps go through the CheckIn setter. Example: check-in 14:00 and check-out 14:00, step
        /// up: check-in becomes 15:00 and check-out is pushed to 16:00.
        /// </summary>
        private void ExecuteCheckInUpCommand(object args)
        {
            if (CheckIn != null)
                CheckIn = CheckIn.Value.AddHours(1);
        }

        private RelayCommand<object> _CheckInDownCommand;
        public ICommand CheckInDownCommand => _CheckInDownCommand ?? (_CheckInDownCommand = new RelayCommand<object>(ExecuteCheckinDownCommand));

        /// <summary>
        /// Example: check-in 00:00 today, step down: 23:00 yesterday falls inside the blackout
        /// range ending at 23:59:59 yesterday, so check-in stays at 00:00.
        /// </summary>
        private void ExecuteCheckinDownCommand(object args)
        {
            if (CheckIn != null)
                CheckIn = CheckIn.Value.AddHours(-1);
        }

        private RelayCommand<object> _CheckOutUpCommand;
        public ICommand CheckOutUpCommand => _CheckOutUpCommand ?? (_CheckOutUpCommand = new RelayCommand<object>(ExecuteCheckOutUpCommand));

        /// <summary>
        /// A later check-out can only be blocked by the check-in blackout ranges.
        /// </summary>
        private void ExecuteCheckOutUpCommand(object args)
        {
            if (CheckOut != null)
                CheckOut = CheckOut.Value.AddHours(1);
        }

        private RelayCommand<object> _CheckOutDownCommand;
        public ICommand CheckOutDownCommand => _CheckOutDownCommand ?? (_CheckOutDownCommand = new RelayCommand<object>(ExecuteCheckOutDownCommand));

        /// <summary>
        /// Example: check-in 13:00 and check-out 14:00. Stepping down gives 13:00, which is
        /// accepted because equal times pass. Stepping down again gives 12:00, which is dropped.
        /// </summary>
        private void ExecuteCheckOutDownCommand(object args)
        {
            if (CheckOut != null)
                CheckOut = CheckOut.Value.AddHours(-1);
        }

        private RelayCommand<object> _BuildingSelectionChangedCommand;
        public ICommand BuildingSelectionChangedCommand => _BuildingSelectionChangedCommand ?? (_BuildingSelectionChangedCommand = new RelayCommand<object>(Execute_BuildingSelectionChangedCommand));

        /// <summary>
        /// Keeps at most one building selected even when the list box allows several selections.
        /// </summary>
        private void Execute_BuildingSelectionChangedCommand(object param)
        {
            var e = param as SelectionChangedEventArgs;

            if (e != null)
            {
                if (e.Source is ListBox listBox)
                {
                    if (listBox.SelectedItems.Count > 1)
                    {
                        // After the first event, SelectedBuildings is the same SelectedItems list,
                        // so removing index 0 deselects the earliest item in the list box itself
                        // and raises another selection change. On the first event it is null and
                        // nothing is removed.
                        SelectedBuildings?.RemoveAt(0);
                    }
                    
                    SelectedBuildings = listBox.SelectedItems;
                }
            }
        }

        private RelayCommand<object> _FloorSelectionChangedCommand;
        public ICommand FloorSelectionChangedCommand => _FloorSelectionChangedCommand ?? (_FloorSelectionChangedCommand = new RelayCommand<object>(Execute_FloorSelectionChangedCommand));

        private void Execute_FloorSelectionChangedCommand(object param)
        {
            var e = param as SelectionChangedEventArgs;

            if (e != null)
            {
                if (e.Source is ListBox listBox)
                {
                    if (listBox.SelectedItems.Count > 1)
                    {
                        // Same single-selection rule as for buildings, applied to the floor list.
                        SelectedFloors?.RemoveAt(0);
                    }
                    
                    SelectedFloors = listBox.SelectedItems;
                }
            }
        }

        private RelayCommand<object> _CommonDoorSelectionChangedCommand;
        public ICommand CommonDoorSelectionChangedCommand => _CommonDoorSelectionChangedCommand ?? (_CommonDoorSelectionChangedCommand = new RelayCommand<object>(Execute_CommonDoorSelectionChangedCommand));

        private void Execute_CommonDoorSelectionChangedCommand(object param)
        {
            var e = param as SelectionChangedEventArgs;

            if (e != null)
            {
                if (e.Source is ListBox listBox)
                {
                    // Common doors allow multiple selections, and the live SelectedItems list is
                    // kept as it is.
                    SelectedCommonDoors = listBox.SelectedItems;
                }
            }
        }

        private RelayCommand<object> _RoomSelectionChangedCommand;
        public ICommand RoomSelectionChangedCommand => _RoomSelectionChangedCommand ?? (_RoomSelectionChangedCommand = new RelayCommand<object>(Execute_RoomSelectionChangedCommand));

        private void Execute_RoomSelectionChangedCommand(object param)
        {
            var e = param as SelectionChangedEventArgs;

            if (e != null)
            {
                if (e.Source is ListBox listBox)
                {
                    // The live SelectedItems list is kept. The mobile key command reads its Count
                    // and its RoomModel ids.
                    SelectedRooms = listBox.SelectedItems;
                }
            }
        }

        /// <summary>
        /// Returns false when the time lies inside any check-in blackout range, counting both ends.
        /// A null list makes every time valid. Example: with the range MinValue to yesterday
        /// 23:59:59, today at 00:00 is valid.
        /// </summary>
        private bool IsValidBlackOut(DateTime time)
        {
            bool result = true;
            if (CheckInBlackoutDates != null)
            {
                foreach (var item in CheckInBlackoutDates)
                {
                    if (item.Start <= time && item.End >= time)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false only when CheckIn is later than the given time, so an equal time passes.
        /// With CheckIn null, the lifted comparison is false and the result is true.
        /// </summary>
        private bool IsValidCheckOut(DateTime time)
        {
            if (CheckIn > time)
                return false;

            return true;
        }
    }
}
