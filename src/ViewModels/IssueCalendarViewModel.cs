/*
 * Backs a weekly booking calendar for one building of the current property. It picks a building
 * and floor, loads each room's reservations (and, when online, its door lock) for a seven-day
 * window starting at UnitDate, and offers commands that page through weeks, open the issue-key and
 * edit-reservation pages, delete bookings, show guest details and export today's check-ins to an
 * Excel workbook. FetchData sets the starting week and building and rebuilds Floors; choosing a
 * floor through SelectionFloorCommand fills Rooms, which the room click and the export then read.
 * Reservations come from the server when NetworkStatusManager reports online and from the local
 * database otherwise. Other pages are reached through the messenger with a navigation message
 * followed by an UpdateVMMessage tokened with the same page type.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// Relies on members it uses but does not declare, such as IsBusy, BindingSvc,
    /// PopupManagerInstance, MessengerInstance and the InitData override point.
    /// </summary>
    public class IssueCalendarViewModel : BaseViewModel
    {
        private string _term;
        /// <summary>
        /// Label for the visible week, written as UnitDate through UnitDate plus six days; it is
        /// not derived, so every path in this class that moves UnitDate rewrites it afterwards, and
        /// a new such path must do the same.
        /// </summary>
        public string Term
        {
            get => _term;
            set => Set(ref _term, value);
        }

        /// <summary>
        /// Read-only pass-through; nothing in this class raises a change notification for it, so a
        /// binding sees a new online state only when it reads the property again.
        /// </summary>
        public bool IsOnline => NetworkStatusManager.Instance.IsOnline;        
        
        private BuildingModel _selectedBuilding;
        /// <summary>
        /// Building whose floors and rooms are shown; RequestReservation, UpdateFloors and the
        /// export all read it, and UpdateFloors expects it to be non-null.
        /// </summary>
        public BuildingModel SelectedBuilding
        {
            get => _selectedBuilding;
            set => Set(ref _selectedBuilding, value);
        }

        private string _selectedFloorId;
        private FloorModel _selectedFloor;
        public FloorModel SelectedFloor
        {
            get => _selectedFloor;
            set
            {
                // Records the Id of the floor selected before this assignment, not of the new
                // value; UpdateFloors uses it to reselect a floor with that Id after Floors is
                // rebuilt.
                _selectedFloorId = _selectedFloor?.Id;
                Set(ref _selectedFloor, value);
            }
        }

        /// <summary>
        /// Floor choices for the selected building, rebuilt by UpdateFloors with a synthetic
        /// all-floors entry first.
        /// </summary>
        public ObservableCollection<FloorModel> Floors { get; } = new ObservableCollection<FloorModel>();
        /// <summary>
        /// Rooms of the selected floor, or of every entry in Floors when the all-floors entry is
        /// selected; filled by SelectionFloorCommand and read by the room click and the Excel
        /// export.
        /// </summary>
        public ObservableCollection<RoomModel> Rooms { get; } = new ObservableCollection<RoomModel>();

        private DateTime _unitDate;
        /// <summary>
        /// First day of the shown week; online reservations are requested from this value to seven
        /// days later.
        /// </summary>
        public DateTime UnitDate
        {
            get => _unitDate;
            set => Set(ref _unitDate, value);
        }

        public IssueCalendarViewModel()
        {
            // Bookings made on the issue-key page come back as an IssueKeyResult on the default
            // messenger, and this registration keeps the calendar in step with them.
            Messenger.Default.Register<IssueKeyResult>(this, OnReceiveUpdateVM);
        }

        /// <summary>
        /// Acts only when online: it moves the week forward so it contains the check-in, reloads
        /// reservations for that week and then rewrites Term; offline the result is ignored.
        /// </summary>
        async void OnReceiveUpdateVM(IssueKeyResult result)
        {
            // 예약 생성 완료 이후 넘어 왔음. 날짜 변경이 된경우 날짜 변경 처리.
            if (NetworkStatusManager.Instance.IsOnline)
            {
                SearchUnitDate(UnitDate, result.Checkin);
                await RequestReservation();
                Term = $"{UnitDate.ToShortDateStringInvariant()} ~ {UnitDate.AddDays(6).ToShortDateStringInvariant()}";
            }
        }

        /// <summary>
        /// Steps point forward in whole weeks until search falls before the end of point's week,
        /// then stores point in UnitDate. With point at day 0 and search at day 16: 16 &lt; 7
        /// fails, point becomes day 7; 16 &lt; 14 fails, point becomes day 14; 16 &lt; 21 holds, so
        /// UnitDate is day 14. A search on or before point keeps point, so the window never moves
        /// back.
        /// </summary>
        private void SearchUnitDate(DateTime point, DateTime search)
        {
            while (true)
            {                
                // The bound is midnight of point's date plus seven days, so any time on the
                // seventh day after point already counts as the following week.
                if (search < point.Date.AddDays(7))
                {
                    // point 날짜로 그리드를 세팅
                    UnitDate = point;
                    return;
                }
                else
                {
                    // point에서 한주씩 미룬 날짜로 판단.
                    point = point.AddDays(7);
                }                    
            }
        }

        /// <summary>
        /// Called through the base class; being async void, its caller cannot await the load.
        /// </summary>
        public async override void InitData()
        {
            await FetchData();
        }

        /// <summary>
        /// Resets the view to the week starting two days before today, resolves the building
        /// against the current property, refreshes its bookings through BindingSvc and rebuilds
        /// Floors.
        /// </summary>
        private async Task FetchData()
        {
            IsBusy = true;
            // With today as day 10, UnitDate becomes day 8 and Term spans day 8 to day 14.
            UnitDate = DateTime.Now.Date.AddDays(-2);
            Term = $"{UnitDate.ToShortDateStringInvariant()} ~ {UnitDate.AddDays(6).ToShortDateStringInvariant()}";
                        
            // A building that is missing or belongs to another property (PropertyId compared with
            // HotelId) is replaced by the property's first building; otherwise the same Id is
            // looked up again so SelectedBuilding points at the instance the current property now
            // holds.
            if (SelectedBuilding == null || SelectedBuilding.PropertyId != BindingSvc.CurrentProperty.HotelId)
            {
                // 내부에서 리프레쉬 안해줬음.
                SelectedBuilding = BindingSvc.CurrentProperty.Buildings.FirstOrDefault();
            }
            else
            {
                SelectedBuilding = BindingSvc.CurrentProperty.Buildings.FirstOrDefault(b => b.Id == SelectedBuilding.Id);
            }

            // 변경된 건물의 예약 정보 요청.
            await BindingSvc.RefreshBookingLegacy(SelectedBuilding?.Id);

            // UpdateFloors reads SelectedBuilding.Id and its Floors, so this step relies on the
            // lookup above having found a building.
            UpdateFloors();

            IsBusy = false;
        }

        /// <summary>
        /// Rebuilds Floors and reselects a floor; the first entry is a synthetic floor flagged
        /// IsFloorTotal, which SelectionFloorCommand treats as all floors in the list.
        /// </summary>
        private void UpdateFloors()
        {
            Floors.Clear();
            Floors.Add(new FloorModel()
            {
                Id = "FloorModel",
                Name = Resources.FloorTotal,
                BuildingId = SelectedBuilding.Id,
                IsFloorTotal = true
            });

            foreach (var floor in SelectedBuilding.Floors)
            {
                Floors.Add(floor);
            }

            // With no remembered Id the all-floors entry is chosen; otherwise the floor with the
            // remembered Id, or null if the new list has none with it.
            if (_selectedFloorId == null)
            {
                SelectedFloor = Floors.FirstOrDefault();
            }
            else
            {
                SelectedFloor = Floors.FirstOrDefault(floor => floor.Id == _selectedFloorId);
            }
        }

        /// <summary>
        /// Loads reservations for the selected building into each of its rooms; it walks
        /// SelectedBuilding.Floors, so the synthetic all-floors entry is not touched. Any exception
        /// is logged and not rethrown, and IsBusy is cleared in the finally block even when the
        /// calling command set it.
        /// </summary>
        private async Task RequestReservation()
        {
            L.Debug(L.T.APP, string.Format("SelectedBuilding: {0}", SelectedBuilding));

            if (SelectedBuilding == null) return;
            
            try
            {
                IsBusy = true;

                if (NetworkStatusManager.Instance.IsOnline)
                {
                    // 예약건 요청
                    var result = await ServerManager.GetInstance().RequestGetBooking(BindingSvc.CurrentProperty.HotelId, UnitDate, UnitDate.AddDays(7), SelectedBuilding.Id);
                    // When the request reports failure, the rooms keep the reservations they
                    // already had.
                    if (result.Item1)
                    {
                        var bookings = result.Item2;
                        // 예약건 매핑
                        foreach (var floore in SelectedBuilding.Floors)
                        {
                            foreach (var room in floore.Rooms)
                            {
                                // Each room gets a new collection holding only bookings whose
                                // building and room Ids match, so a room with no bookings ends
                                // with an empty collection rather than its earlier one.
                                room.Reservations = bookings.Where(o => o.Building.Id == SelectedBuilding.Id && o.Room.Id == room.Id).ToList().ToObservableCollection();
                            }
                        }
                    }

                    // 도어락 정보 요청
                    var bll = await ServerManager.GetInstance().RequestDoorlock(SelectedBuilding.PropertyId, SelectedBuilding.Id);
                    if (bll.Item1)
                    {
                        var locks = bll.Item2;
                        // 도어 락 정보 매핑
                        foreach (var floor in SelectedBuilding.Floors)
                        {
                            foreach (var room in floor.Rooms)
                            {
                                // Replaces the room's door lock with the server entry carrying the
                                // same Id; a room whose lock has no match, or that had none, ends
                                // with null.
                                room.Doorlock = locks.FirstOrDefault(dl => dl.Id == room.Doorlock?.Id);
                            }
                        }
                    }
                }
                else
                {
                    // Offline, the local store is queried by building only, with no date range.
                    var result = await Database.DbManager.Instance.GetBooking(SelectedBuilding.Id);
                    // 예약건 매핑
                    foreach (var floore in SelectedBuilding.Floors)
                    {
                        foreach (var room in floore.Rooms)
                        {
                            // Here the building filter uses room.BuildingId rather than
                            // SelectedBuilding.Id.
                            room.Reservations = result.Where(o => o.Building.Id == room.BuildingId && o.Room.Id == room.Id).ToList().ToObservableCollection();
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region command
        private ICommand _DragCommand;

        /// <summary>
        /// Each command in this class is created on first read and cached in its backing field, so
        /// the view always binds to the same instance.
        /// </summary>
        public ICommand DragCommand
        {
            get
            {
                return _DragCommand ?? (_DragCommand = new RelayCommand<object>(Execute_DragCommand));
            }
        }


        /// <summary>
        /// Handles a drag across the calendar grid. The parameter must be a Tuple of room, start
        /// and end, since any other value makes the as-cast null and the deconstruction throw. A
        /// range touching today's day opens the issue-key page for a new booking; any other range
        /// opens the edit-reservation page with a true flag.
        /// </summary>
        private void Execute_DragCommand(object param)
        {
            L.Debug(L.T.APP, string.Format("[예약 등록] param: {0}", param));

            var (room, startTime, endTime) = param as Tuple<object, DateTime, DateTime>;
            
            if( BindingSvc.CurrentProperty.IsZaltavexForestTrip == true)
            {
                var checkIn = BindingSvc.CurrentProperty.CheckInHour;
                var checkOut = BindingSvc.CurrentProperty.CheckOutHour;
                // The hours are overwritten only when a check-out hour is set; minutes and dates
                // stay. With start at 13:30 and CheckInHour 15, AddHours(-13 + 15) gives 15:30;
                // with end at 09:00 and CheckOutHour 11, the end becomes 11:00.
                if (checkOut > 0)
                {
                    startTime = startTime.AddHours(startTime.Hour * -1 + checkIn);
                    endTime = endTime.AddHours(endTime.Hour * -1 + checkOut);
                }
            }

            // Only the day of the month is compared with today's, not the month or year.
            if (startTime.Day == DateTime.Now.Day || endTime.Day == DateTime.Now.Day)
            {
                // 신규 예약
                MessengerInstance.Send<Enums.NavigationPageType>(Enums.NavigationPageType.ISSUE_KEY);
                // The room, start and end are sent as a plain list, while the edit branch below
                // wraps them in a Tuple inside its list.
                MessengerInstance.Send(new UpdateVMMessage(new List<object> { room, startTime, endTime }), Enums.NavigationPageType.ISSUE_KEY);
            }
            else
            {
                // 예약 수정                
                var data = Tuple.Create(room, startTime, endTime);

                MessengerInstance.Send<Enums.NavigationPageType>(Enums.NavigationPageType.EDIT_RESERVATION);
                MessengerInstance.Send(new UpdateVMMessage(new List<object> { true, SelectedBuilding, data }), Enums.NavigationPageType.EDIT_RESERVATION);
            }
        }

        private ICommand _IssueKeyCommand;

        public ICommand IssueKeyCommand
        {
            get
            {
                return _IssueKeyCommand ?? (_IssueKeyCommand = new RelayCommand<object>(Execute_IssueKeyCommand));
            }
        }

        /// <summary>
        /// Passes the parameter unchanged to the issue-key page.
        /// </summary>
        private void Execute_IssueKeyCommand(object param)
        {
            MessengerInstance.Send<Enums.NavigationPageType>(Enums.NavigationPageType.ISSUE_KEY);
            MessengerInstance.Send(new UpdateVMMessage(param), Enums.NavigationPageType.ISSUE_KEY);
        }

        private ICommand _IssueKeyHistoryCommand;

        public ICommand IssueKeyHistoryCommand
        {
            get
            {
                // CanExecute follows IsOnline and the handler checks it again, so a click while
                // offline does nothing even if the button state has not been re-queried.
                return _IssueKeyHistoryCommand ?? (_IssueKeyHistoryCommand = new RelayCommand<object>(Execute_IssueKeyHistoryCommand, CanExecute_IssueKeyHistoryCommand));
            }
        }

        private void Execute_IssueKeyHistoryCommand(object param)
        {
            if (NetworkStatusManager.Instance.IsOnline)
            {
                MessengerInstance.Send<Enums.NavigationPageType>(Enums.NavigationPageType.ISSUE_KEY);
                // The trailing true sets this history request apart from a plain issue-key
                // request, which sends the parameter alone.
                MessengerInstance.Send(new UpdateVMMessage(new List<object> { param, true }), Enums.NavigationPageType.ISSUE_KEY);
            }
        }

        private bool CanExecute_IssueKeyHistoryCommand(object arg) => NetworkStatusManager.Instance.IsOnline;

        private ICommand _IssueKeyDeleteCommand;

        public ICommand IssueKeyDeleteCommand
        {
            get
            {
                return _IssueKeyDeleteCommand ?? (_IssueKeyDeleteCommand = new RelayCommand<object>(Execute_IssueKeyDeleteCommand));
            }
        }


        /// <summary>
        /// After the user confirms, deletes the booking on the server only, with no offline branch,
        /// then reloads reservations. A parameter that is not a BookingModel throws at booking.Id
        /// and lands in the catch block, which shows the error popup.
        /// </summary>
        private async void Execute_IssueKeyDeleteCommand(object param)
        {
            if (PopupManagerInstance.ShowMessage(null, Resources.CancelBookingMessage, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE) == true)
            {
                try
                {
                    IsBusy = true;
                    var booking = param as BookingModel;
                    if (await ServerManager.GetInstance().RequestDeleteBooking(BindingSvc.CurrentProperty.HotelId, booking.Id))
                    {
                        await RequestReservation();
                    }
                    else
                    {
                        PopupManagerInstance.ShowError();
                    }
                }
                catch (Exception ex)
                {
                    PopupManagerInstance.ShowError();
                    L.Error(L.T.APP, ex.ToString());
                }
                finally
                {
                    IsBusy = false;
                }

            }
        }

        private ICommand _BookingEditCommand;

        public ICommand BookingEditCommand
        {
            get
            {
                return _BookingEditCommand ?? (_BookingEditCommand = new RelayCommand<object>(Execute_BookingEditCommand));
            }
        }


        /// <summary>
        /// The false flag marks an edit of the existing booking passed as param, against the true
        /// that the drag handler sends with a new time range.
        /// </summary>
        private void Execute_BookingEditCommand(object param)
        {
            L.Debug(L.T.APP, $"[예약 내용 수정] param: {param}");

            MessengerInstance.Send<Enums.NavigationPageType>(Enums.NavigationPageType.EDIT_RESERVATION);
            MessengerInstance.Send(new UpdateVMMessage(new List<object> { false, SelectedBuilding, param }), Enums.NavigationPageType.EDIT_RESERVATION);
        }

        private ICommand _BookingDeleteCommand;

        public ICommand BookingDeleteCommand
        {
            get
            {
                return _BookingDeleteCommand ?? (_BookingDeleteCommand = new RelayCommand<object>(Execute_BookingDeleteCommand));
            }
        }


        /// <summary>
        /// Same flow as the issue-key delete, except that offline the booking is removed from the
        /// local database instead of the server; a true result reloads the calendar and a false one
        /// shows the error popup.
        /// </summary>
        private async void Execute_BookingDeleteCommand(object param)
        {
            if (PopupManagerInstance.ShowMessage(null, Resources.BookingDeleteMessage, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE) == true)
            {
                try
                {
                    IsBusy = true;
                    bool result = false;
                    var booking = param as BookingModel;
                    if (NetworkStatusManager.Instance.IsOnline)
                    {                        
                        result = await ServerManager.GetInstance().RequestDeleteBooking(BindingSvc.CurrentProperty.HotelId, booking.Id);
                    }
                    else
                    {
                        result = await Database.DbManager.Instance.DeleteBooking(booking.Id);
                    }

                    if (result)
                    {
                        await RequestReservation();
                    }
                    else
                    {
                        PopupManagerInstance.ShowError();
                    }
                }
                catch (Exception ex)
                {
                    PopupManagerInstance.ShowError();
                    L.Error(L.T.APP, ex.ToString());
                }
                finally
                {
                    IsBusy = false;
                }

            }
        }

        private ICommand _SelectionBuildingCommand;
        public ICommand SelectionBuildingCommand
        {
            get
            {
                return _SelectionBuildingCommand ?? (_SelectionBuildingCommand = new RelayCommand(Execute_SelectionBuildingCommand));
            }
        }

        /// <summary>
        /// Runs after the building selection changes. Clearing the building also clears the floor;
        /// otherwise the building's bookings are refreshed and Floors is rebuilt only when the
        /// current floor belongs to another building. The closing notification is raised in every
        /// case, so the floor selector re-reads SelectedFloor even when its value did not change.
        /// </summary>
        private async void Execute_SelectionBuildingCommand()
        {
            if (SelectedBuilding == null)
            {
                SelectedFloor = null;
            }
            else
            {
                IsBusy = true;
                await BindingSvc.RefreshBookingLegacy(SelectedBuilding.Id);
                // A null SelectedFloor gives a null BuildingId, which differs from any non-null
                // building Id, so the floors are rebuilt in that case too.
                if (SelectedFloor?.BuildingId != SelectedBuilding.Id)
                {
                    UpdateFloors();
                }
                IsBusy = false;
            }
            this.RaisePropertyChanged(nameof(SelectedFloor));
        }

        private ICommand _SelectionFloorCommand;
        public ICommand SelectionFloorCommand
        {
            get
            {
                return _SelectionFloorCommand ?? (_SelectionFloorCommand = new RelayCommand(Execute_SelectionFloorCommand));
            }
        }

        /// <summary>
        /// Refills Rooms from the selected floor; for the all-floors entry it gathers the rooms of
        /// every entry in Floors, and with no floor selected Rooms ends empty.
        /// </summary>
        private void Execute_SelectionFloorCommand()
        {
            Rooms.Clear();
            if (SelectedFloor?.IsFloorTotal ?? false)
            {
                foreach (var floor in Floors)
                {
                    foreach (var room in floor?.Rooms)
                    {
                        Rooms.Add(room);
                    }
                }
            }
            else
            {
                var enumber = SelectedFloor?.Rooms ?? Enumerable.Empty<RoomModel>();
                foreach (var room in enumber)
                {
                    Rooms.Add(room);
                }
            }
            // Rooms is cleared and refilled in place, so this extra notification makes bindings to
            // the property itself re-evaluate.
            this.RaisePropertyChanged(nameof(Rooms));
        }

        private ICommand _RefreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return _RefreshCommand ?? (_RefreshCommand = new RelayCommand(Execute_RefreshCommand));
            }
        }

        /// <summary>
        /// Reloads rooms floor by floor, then reservations, then runs FetchData and records the
        /// refresh time. RequestReservation uses the UnitDate in effect before FetchData resets it
        /// to two days before today, and FetchData then reselects the building and rebuilds Floors.
        /// </summary>
        private async void Execute_RefreshCommand()
        {
            IsBusy = true;

            // SelectedBuilding에 대한 층과 방 정보 업데이트.
            if (SelectedBuilding != null)
            {
                foreach( var floor in SelectedBuilding.Floors)
                {
                    // Floors are refreshed one at a time, each awaited before the next starts.
                    await BindingSvc.RefreshRooms(SelectedBuilding.Id, floor.Id);
                }
            }
            
            await RequestReservation();

            await FetchData();

            // 갱신 완료된 시간 업데이트.
            BindingSvc.UpdateRefreshDataDate(DateTime.Now);

            IsBusy = false;
        }
        #endregion

        #region Issue Card
        private ICommand _roomClick;
        public ICommand RoomClick
        {
            get
            {
                return _roomClick ?? (_roomClick = new RelayCommand<object>(RoomClickExecute));
            }
        }

        /// <summary>
        /// args is compared with each room's Id through Equals, so it must equal the Id as an
        /// object to match.
        /// </summary>
        private void RoomClickExecute(object args)
        {
            L.Debug(L.T.LS, $"IssueCard Write : {args}");

            // Single throws if no room, or more than one room, among the rooms shown has this id.
            var room = Rooms.Single(it => it.Id.Equals(args));
            Messenger.Default.Send<Enums.NavigationPageType>(Enums.NavigationPageType.ISSUE_KEY);
            // The issue-key page reads the room with a start and an end: now until a day later.
            Messenger.Default.Send(new UpdateVMMessage(new List<object> { room, DateTime.Now, DateTime.Now.AddDays(1) }), Enums.NavigationPageType.ISSUE_KEY);
        }
        #endregion

        #region User Infomation
        private RelayCommand<object> _UserInfoCommand;
        public ICommand UserInfoCommand
        {
            get
            {
                return _UserInfoCommand ?? (_UserInfoCommand = new RelayCommand<object>(Execute_UserInfoCommand));
            }
        }

        /// <summary>
        /// Collects everyone tied to a booking for the guest dialog: the booking's user first, then
        /// holders of cards, mobile keys and pincodes in that order. Parameters that are not a
        /// BookingModel are ignored.
        /// </summary>
        private void Execute_UserInfoCommand(object param)
        {
            if(param is BookingModel booking)
            {
                // 유저 정보 추출
                var users = new List<User>();

                // 1. 대쇄 유저
                users.Add(new User
                {
                    Name = booking.user.Name,
                    Id = booking.user.Id,
                    Email = booking.user.Email,
                    Phone = booking.user.Phone
                });

                // 2. 카드 발급 받은 유저
                foreach (var card in booking.Cards)
                {
                    // 대쇄 유저에게 발급 받았다면 스킵
                    if (card.UserName != booking.user.Name || card.PhoneNumber != booking.user.Phone)
                    {
                        // Reached when the card holder's name or phone differs from the main
                        // user's; a holder matching both is skipped, and the same holder on
                        // several cards is added once per card.
                        users.Add(new User
                        {
                            Name = card.UserName,
                            Id = card.UserId,
                            Email = card.UserEmail,
                            Phone = card.PhoneNumber
                        });
                    }
                }

                // 3. 모바일 키 발급 받은 유저
                foreach (var key in booking.MobileKeys)
                {
                    // Same rule as for cards: added unless both name and phone equal the main
                    // user's.
                    if (key.Name != booking.user.Name || key.Phone != booking.user.Phone)
                    {
                        users.Add(new User
                        {
                            Name = key.Name,
                            Id = key.UserId,
                            Email = key.Email,
                            Phone = key.Phone
                        });
                    }
                }

                // 4. 비밀번호 발급 받은 유저
                foreach (var key in booking.Pincodes)
                {
                    // Same rule again, applied to pincode holders.
                    if (key.UserName != booking.user.Name || key.Phone != booking.user.Phone)
                    {
                        users.Add(new User
                        {
                            Name = key.UserName,
                            Id = key.UserId,
                            Email = key.UserEmail,
                            Phone = key.Phone
                        });
                    }
                }

                // The dialog view model comes from the service locator, is filled through
                // CreateData and is shown with the room name passed along.
                var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<GuestInfoViewModel>();
                var dateRange = new System.Text.StringBuilder();
                // The range reads as check-in date and time, a tilde, then check-out date and
                // time.
                dateRange.Append(booking.CheckIn.ToShortDateStringInvariant() + " " + booking.CheckIn.ToShortTimeStringInvariant());
                dateRange.Append(" ~ ");
                dateRange.Append(booking.CheckOut.ToShortDateStringInvariant() + " " + booking.CheckOut.ToShortTimeStringInvariant());
                vm.CreateData(users, dateRange.ToString(), booking.Desc);
                PopupManagerInstance.ShowDialog(vm, booking.Room.Name);
            }
        }
        #endregion

        #region Excel Output
        private RelayCommand _ExcelOutputCommand;
        public ICommand ExcelOutputCommand
        {
            get
            {
                return _ExcelOutputCommand ?? (_ExcelOutputCommand = new RelayCommand(ExecuteExcelOutputCommand));
            }
        }

        /// <summary>
        /// Exports today's check-ins for the rooms in Rooms to a new workbook: one row per pincode,
        /// mobile key or card of each booking checking in today, or one placeholder row for a room
        /// with none. A cancelled save dialog returns inside the try, so the finally block still
        /// clears IsBusy.
        /// </summary>
        private async void ExecuteExcelOutputCommand()
        {
            string path;
            try
            {
                path = string.Empty;

                var save = new Microsoft.Win32.SaveFileDialog();
                save.Filter = "Execl files|*.xls;*.xlsx;*.xlsm";
                save.FileName = String.Format("report_{0:yyyy_MM_dd}.xlsx", DateTime.Today);
                // ShowDialog returns a nullable bool; Value reads it directly, and false means the
                // dialog was cancelled.
                if (save.ShowDialog().Value)
                    path = save.FileName;
                else
                    return;
                
                IsBusy = true;

                // The export runs on a task and is awaited, so IsBusy stays set until it ends and
                // a failure inside it reaches the catch block.
                await Task.Factory.StartNew(() =>
                {
                    var application = new Microsoft.Office.Interop.Excel.Application();
                    if (application == null)
                    {
                        PopupManagerInstance.ShowError();
                        return;
                    }

                    var workBook = application.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                    Worksheet workSheet = workBook.Worksheets[1];
                    workSheet.Name = BindingSvc.CurrentProperty.Name + "_" + SelectedBuilding.Name;
                    workSheet.Columns[1].ColumnWidth = 20;
                    workSheet.Columns[2].ColumnWidth = 20;
                    workSheet.Columns[3].ColumnWidth = 20;
                    workSheet.Columns[4].ColumnWidth = 20;
                    workSheet.Columns[5].ColumnWidth = 60;

                    var row = 1;
                    var col = 1;
                    workSheet.Cells[row, col] = workSheet.Name;
                    // row++ inside the range call uses 1 and then moves row to 2, so the title
                    // spans columns 1 to 5 of row 1 and the header goes in row 2.
                    var unit = workSheet.Range[workSheet.Cells[row, col], workSheet.Cells[row++, col + 4]];
                    unit.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                    unit.Merge();

                    // Five header columns, room, visitor, phone, code and period, matching the
                    // widths set above.
                    workSheet.Cells[row, col++] = Resources.Room;
                    workSheet.Cells[row, col++] = Resources.VisitorName;
                    workSheet.Cells[row, col++] = Resources.PhoneNumber;
                    workSheet.Cells[row, col++] = Resources.Pincode;
                    workSheet.Cells[row, col++] = Resources.IssueDetailPeriod;

                    foreach (var room in Rooms)
                    {
                        col = 1;
                        // Only bookings whose check-in date is today are written, in check-in
                        // order; a room whose bookings all fall on other days gets the placeholder
                        // row, and a room with today's bookings but no pincodes, keys or cards
                        // gets no row at all.
                        if (room.Reservations != null && room.Reservations.Where(o => o.CheckIn.Date.Equals(DateTime.Today)).Count() > 0)
                        {
                            foreach (var booking in room.Reservations.Where(o => o.CheckIn.Date.Equals(DateTime.Today)).OrderBy(o=>o.CheckIn))
                            {
                                foreach (var pincode in booking.Pincodes)
                                {
                                    // Each entry starts a new row; if the first room has two
                                    // pincodes and one card, it fills rows 3 to 5.
                                    row++;
                                    col = 1;
                                    workSheet.Cells[row, col++] = room.Name;
                                    workSheet.Cells[row, col++] = pincode.UserName;
                                    workSheet.Cells[row, col++] = Util.GetPhoneNumber(pincode.Phone, null).Item3;
                                    workSheet.Cells[row, col++] = pincode.Pincode;
                                    workSheet.Cells[row, col++] = $"{pincode.CheckInLocatTime.ToString("g")} ~ {pincode.CheckOutdLocatTime.ToString("g")}";

                                    // Columns 1 to 4 are left-aligned; the period in column 5
                                    // keeps the default alignment.
                                    var unitpc = workSheet.Range[workSheet.Cells[row, 1], workSheet.Cells[row, 4]];
                                    unitpc.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                                }

                                foreach (var key in booking.MobileKeys)
                                {
                                    row++;
                                    col = 1;
                                    workSheet.Cells[row, col++] = room.Name;
                                    workSheet.Cells[row, col++] = key.Name;
                                    workSheet.Cells[row, col++] = Util.GetPhoneNumber(key.Phone, null).Item3;
                                    workSheet.Cells[row, col++] = key.Exchangekey;
                                    workSheet.Cells[row, col++] = $"{key.CheckInLocatTime.ToString("g")} ~ {key.CheckOutdLocatTime.ToString("g")}";

                                    var unitm = workSheet.Range[workSheet.Cells[row, 1], workSheet.Cells[row, 4]];
                                    unitm.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                                }

                                foreach (var card in booking.Cards)
                                {
                                    row++;
                                    col = 1;
                                    workSheet.Cells[row, col++] = room.Name;
                                    workSheet.Cells[row, col++] = card.UserName;
                                    workSheet.Cells[row, col++] = Util.GetPhoneNumber(card.PhoneNumber, null).Item3;
                                    // Cards have no code to show, so the Disable resource text
                                    // fills that column.
                                    workSheet.Cells[row, col++] = Resources.Disable;
                                    workSheet.Cells[row, col++] = $"{card.CheckInLocatTime.ToString("g")} ~ {card.CheckOutdLocatTime.ToString("g")}";

                                    var unitd = workSheet.Range[workSheet.Cells[row, 1], workSheet.Cells[row, 4]];
                                    unitd.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                                }
                            }
                        }
                        else
                        {
                            // Placeholder row: the room name in column 1 and columns 2 to 5 merged
                            // under the no-booking text.
                            row++;
                            workSheet.Cells[row, col] = room.Name;
                            var unitr = workSheet.Range[workSheet.Cells[row, 2], workSheet.Cells[row, 5]];
                            unitr.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                            unitr.Merge();
                            workSheet.Cells[row, 2] = Resources.NoneBooking;
                        }
                    }

                    application.Visible = false;
                    // SaveCopyAs writes the workbook to the chosen path, and setting Saved to true
                    // marks it as unchanged so Quit does not prompt to save.
                    application.ActiveWorkbook.SaveCopyAs(path);
                    application.ActiveWorkbook.Saved = true;
                    application.Quit();
                });
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region PrevWeek
        private RelayCommand _PrevWeekCommand;
        public ICommand PrevWeekCommand
        {
            get
            {
                return _PrevWeekCommand ?? (_PrevWeekCommand = new RelayCommand(ExecutePrevWeekCommand));
            }
        }

        /// <summary>
        /// Moves the window back one week and reloads it, then updates Term, so the label changes
        /// only after the reservations have arrived.
        /// </summary>
        private async void ExecutePrevWeekCommand()
        {
            UnitDate = UnitDate.AddDays(-7);
            await RequestReservation();
            Term = $"{UnitDate.ToShortDateStringInvariant()} ~ {UnitDate.AddDays(6).ToShortDateStringInvariant()}";
        }
        #endregion

        #region NextWeek
        private RelayCommand _NextWeekCommand;
        public ICommand NextWeekCommand
        {
            get
            {
                return _NextWeekCommand ?? (_NextWeekCommand = new RelayCommand(ExecuteNextWeekCommand));
            }
        }

        /// <summary>
        /// Mirror of the previous-week command, seven days forward: with UnitDate at day 8, the
        /// window becomes day 15 and Term shows day 15 to day 21.
        /// </summary>
        private async void ExecuteNextWeekCommand()
        {
            UnitDate = UnitDate.AddDays(7);
            await RequestReservation();
            Term = $"{UnitDate.ToShortDateStringInvariant()} ~ {UnitDate.AddDays(6).ToShortDateStringInvariant()}";
        }
        #endregion
    }
}
