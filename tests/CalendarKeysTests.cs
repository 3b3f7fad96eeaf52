using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Threading.Tasks;
using CardEncoder;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;
using Xunit;
using static SydeLix.MultiFamily.Tests.ApiFixture;
using Page = Enums.NavigationPageType;

// The booking calendar and key issuing. Under Mono every view-model method that sets
// IsBusy (MainViewModel.IsLoading names Application), shows a popup, or names CalendarDateRange
// cannot run, and IssueKeyCard/MobileViewModel and EditReservationViewModel cannot even be built.
// So the calendar is driven through its commands where they name no WPF type, and the rest through
// BindingDataService, DbManager, ServerManager and the card layer, called as the view models call
// them. Jobs whose only non-WPF calls WebJobsTests already makes are not repeated here.
namespace SydeLix.MultiFamily.Tests
{
    /// <summary>The program's own pieces, as login and the property page leave them.</summary>
    static class Desk
    {
        /// <summary>
        /// Resolved from SimpleIoc.Default on every access, so it always returns whatever instance
        /// the container holds at that moment.
        /// </summary>
        public static BindingDataService Bds => SimpleIoc.Default.GetInstance<BindingDataService>();

        /// <summary>Loads the signed-in staff's hotels (as after login) and selects this one.</summary>
        public static async Task<PropertyModel> Load(PropertyModel hotel)
        {
            // The locator object is thrown away. Only what its constructor sets up is used by Bds
            // and by the GetInstance calls that follow.
            new ViewModelLocator();
            // Loads every property of the signed-in staff. Single then throws if the hotel is
            // missing from the list or appears twice.
            await Bds.RefreshData(true);
            // Returns the value of the assignment, so the caller gets the same object that the
            // calendar reads as CurrentProperty.
            return Bds.CurrentProperty = Bds.Properties.Single(p => p.HotelId == hotel.HotelId);
        }

        /// <summary>Check-in at the start of the current hour: today, on a whole minute.</summary>
        public static DateTime ThisHour => DateTime.Today.AddHours(DateTime.Now.Hour);

        /// <summary>What the pages send through Messenger.Default while act runs (page changes, then
        /// UpdateVMMessages with the page they are for), caught on a messenger of the test's own.</summary>
        public static List<(Page? To, object Message)> Sent(Action act)
        {
            // Saved so the finally block can put it back even if act throws. Otherwise every later
            // test would send through this test's messenger.
            var saved = Messenger.Default;
            var messenger = new Messenger();
            var sent = new List<(Page?, object)>();
            var me = new object();
            // Page changes are recorded with a null To. For example, a room click yields [(null,
            // ISSUE_KEY), (ISSUE_KEY, UpdateVMMessage)]. The trailing true keeps the lambdas
            // strongly referenced while act runs.
            messenger.Register<Page>(me, p => sent.Add((null, p)), true);
            // Only these two page tokens are listened to. UpdateVMMessages sent to any other page
            // are not recorded.
            foreach (var page in new[] { Page.ISSUE_KEY, Page.EDIT_RESERVATION })
                messenger.Register<UpdateVMMessage>(me, page, m => sent.Add((page, m)), true);
            Messenger.OverrideDefault(messenger);
            // act runs synchronously, so everything it sends is captured before the default
            // messenger is restored.
            try { act(); }
            finally { Messenger.OverrideDefault(saved); }
            return sent;
        }

        /// <summary>Writes the card on the encoder stand-in (in a folder of its own, restored after)
        /// as IssueKeyCardViewModel does, checking encoder and card first, and reads it back.</summary>
        public static CardGuest WriteAndRead(CardGuest card)
        {
            // The original folder is restored in finally, so later tests do not see the card
            // written here.
            var saved = EncoderDevice.Folder;
            // A fresh folder per call, so no card or state from another test can be read back.
            EncoderDevice.Folder = Path.Combine(Path.GetTempPath(), "mf-calendar-encoder-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The steps follow the view model's order: connect the encoder, place a card,
                // check the encoder, read once to check the card, write, then read the written
                // card back.
                EncoderDevice.Connected = true;
                EncoderDevice.PutCard(0x5EED0001);
                Assert.True(CardModuleManager.Instance.EncoderStatus());
                // This read only checks that a card is present. Its result is discarded.
                Assert.True(CardModuleManager.Instance.Read(out object _, true));
                Assert.NotNull(CardModuleManager.Instance.Write(card));
                Assert.True(CardModuleManager.Instance.Read(out CardGuest read));
                return read;
            }
            finally
            {
                // The temporary path is captured before Folder is restored; otherwise the saved
                // folder would be the one deleted.
                var folder = EncoderDevice.Folder;
                EncoderDevice.Folder = saved;
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// BitArray numbers bits from the least significant bit of the first byte. For example,
        /// {0x05} gives 0 and 2, and {0x00, 0x02} gives 9.
        /// </summary>
        public static IEnumerable<int> SetBits(byte[] bits) =>
            new BitArray(bits).Cast<bool>().Select((set, i) => set ? i : -1).Where(i => i >= 0);
    }

    /// <summary>
    /// xUnit never runs classes of the same collection in parallel. That matters here because the
    /// tests share ServerManager, SimpleIoc and the encoder.
    /// </summary>
    [Collection("local")]
    public class CalendarPageTests
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test starts with a rebuilt ServerManager
        /// and the client online.
        /// </summary>
        public CalendarPageTests() => Init();

        /// <summary>Building A with 101 on 1F and 201 on 2F, loaded, shown on the calendar with its
        /// floor list built as FetchData builds it (FetchData itself sets IsBusy first).</summary>
        static async Task<IssueCalendarViewModel> Calendar()
        {
            await SignedInStaff();
            var (hotel, building, _, _) = await NewTree();
            // A second floor with room 201 makes the building have two floors, so the all-floors
            // entry can be told apart from a single floor.
            var second = (await Sm.RequestFloorAdd(hotel.HotelId, building.Id, new RequestName("2F"))).Item2;
            Assert.True(await Sm.RequestRoomAdd(hotel.HotelId, building.Id, second.Id, "201"));
            await Desk.Load(hotel);

            var vm = SimpleIoc.Default.GetInstance<IssueCalendarViewModel>();
            // The tree holds exactly one building, so Single is enough.
            vm.SelectedBuilding = vm.BindingSvc.CurrentProperty.Buildings.Single();
            // UpdateFloors is private and is reached by name. If it is renamed, GetMethod returns
            // null and Invoke throws.
            typeof(IssueCalendarViewModel).GetMethod("UpdateFloors", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);
            return vm;
        }

        static void ShowFloor(IssueCalendarViewModel vm, FloorModel floor)
        {
            // The command reads SelectedFloor, so the floor must be set before Execute.
            vm.SelectedFloor = floor;
            vm.SelectionFloorCommand.Execute(null);
        }

        [Fact]
        public async Task The_floor_filter_shows_a_floors_rooms_and_the_all_floors_entry_every_floors()
        {
            var vm = await Calendar();
            // Floors[0] is the all-floors entry, followed by the real floors in order.
            var all = vm.Floors[0];
            Assert.True(all.IsFloorTotal);
            Assert.Equal(Resources.FloorTotal, all.Name);
            Assert.Equal(new[] { "1F", "2F" }, vm.Floors.Skip(1).Select(f => f.Name));

            // The all-floors entry shows both floors' rooms (101, 201). Floors[2] is 2F, which
            // holds only 201.
            ShowFloor(vm, all);
            Assert.Equal(new[] { "101", "201" }, vm.Rooms.Select(r => r.Name));

            ShowFloor(vm, vm.Floors[2]);
            Assert.Equal("201", vm.Rooms.Single().Name);
        }

        [Fact]
        public async Task A_room_click_sends_the_issue_key_page_the_room_a_start_and_an_end()
        {
            var vm = await Calendar();
            ShowFloor(vm, vm.Floors[0]);
            var room = vm.Rooms.Single(r => r.Name == "201");
            // Taken before the click, so the start the command computes must lie between this
            // value and Now.
            var before = DateTime.Now;

            var sent = Desk.Sent(() => vm.RoomClick.Execute(room.Id));

            // sent[0] is the page change, whose Message is the page. sent[1] is the
            // UpdateVMMessage addressed to that page.
            Assert.Equal(Page.ISSUE_KEY, sent[0].Message);
            Assert.Equal(Page.ISSUE_KEY, sent[1].To);
            var datas = ((UpdateVMMessage)sent[1].Message).Datas;
            // IssueKeyViewModel.OnReceivedUpdate reads Datas[0] as the room, [1] and [2] as DateTimes.
            Assert.Equal(3, datas.Count);
            Assert.Same(room, datas[0]);
            var start = (DateTime)datas[1];
            Assert.InRange(start, before, DateTime.Now);
            // The end is one day after the start, with up to one second of slack in case the end
            // was taken just after the start.
            Assert.InRange((DateTime)datas[2] - start, TimeSpan.FromDays(1), TimeSpan.FromDays(1).Add(TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public async Task Dragging_opens_issue_key_for_today_and_the_editor_for_another_day_and_edit_hands_it_the_booking()
        {
            var vm = await Calendar();
            // Floors[0] of the building is 1F, whose only room is 101.
            var room = vm.SelectedBuilding.Floors[0].Rooms.Single();

            // A drag starting in the current hour opens the issue page. A drag starting tomorrow
            // at 10:00 opens the reservation editor instead.
            var today = Desk.ThisHour;
            var sent = Desk.Sent(() => vm.DragCommand.Execute(Tuple.Create((object)room, today, today.AddHours(2))));
            // "To ?? Message" turns both entries into a page: the Message of the page change and
            // the To of the UpdateVMMessage.
            Assert.Equal(new object[] { Page.ISSUE_KEY, Page.ISSUE_KEY }, sent.Select(s => s.To ?? s.Message));
            Assert.Equal(new object[] { room, today, today.AddHours(2) }, ((UpdateVMMessage)sent[1].Message).Datas);

            // EditReservationViewModel.OnReceivedUpdate: [true, building, (room, check-in, check-out)].
            var tomorrow = DateTime.Today.AddDays(1).AddHours(10);
            sent = Desk.Sent(() => vm.DragCommand.Execute(Tuple.Create((object)room, tomorrow, tomorrow.AddHours(3))));
            Assert.Equal(new object[] { Page.EDIT_RESERVATION, Page.EDIT_RESERVATION }, sent.Select(s => s.To ?? s.Message));
            var datas = ((UpdateVMMessage)sent[1].Message).Datas;
            // true marks a new booking. The building and the dragged tuple are handed on
            // unchanged.
            Assert.Equal(true, datas[0]);
            Assert.Same(vm.SelectedBuilding, datas[1]);
            Assert.Equal(Tuple.Create((object)room, tomorrow, tomorrow.AddHours(3)), datas[2]);

            // ... and [false, building, booking] to edit one.
            var booking = new BookingModel { Id = "b-1" };
            // A stub booking carrying only an Id is enough, because the command forwards it as it
            // is.
            sent = Desk.Sent(() => vm.BookingEditCommand.Execute(booking));
            // Single picks the one UpdateVMMessage. Here false marks an edit of an existing
            // booking.
            Assert.Equal(new object[] { false, vm.SelectedBuilding, booking }, ((UpdateVMMessage)sent.Single(s => s.To == Page.EDIT_RESERVATION).Message).Datas);
        }

        [Fact]
        public async Task Guest_info_lists_the_period_the_request_and_the_booker_then_each_other_key_holder_once()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            // The booker's phone is given explicitly because the mobile key below is sent to the
            // same number.
            var booking = await NewBooking(hotel, room, "821055551234");
            // A card key for a second person, Lee, who has a different phone.
            Assert.True((await Sm.RequestGuestCard(hotel.HotelId, booking.Id, "Lee", "821066667777", false, booking.CheckIn, booking.CheckOut)).Item1);
            Assert.True((await Sm.RequestExchageKey(hotel.HotelId, booking.Id, "Guest", "821055551234", false, booking.CheckIn, booking.CheckOut)).Item1);
            // The detail is fetched after both keys are issued, so it carries them.
            var detail = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, booking.Id)).Item2;
            new ViewModelLocator();
            var vm = SimpleIoc.Default.GetInstance<IssueCalendarViewModel>();

            // The command fills GuestInfoViewModel, then has PopupManager open it in a DialogWindow (WPF).
            var error = Record.Exception(() => vm.UserInfoCommand.Execute(detail));
            // The test passes when there is no exception, or when the exception comes from
            // PopupManager. In that case the list was already filled before the popup failed.
            Assert.True(error == null || (error.InnerException ?? error).ToString().Contains(nameof(Commons.PopupManager)), error?.ToString());

            var list = SimpleIoc.Default.GetInstance<GuestInfoViewModel>().List;
            // Built with the invariant helpers, giving "date time ~ date time" for check-in and
            // check-out.
            var period = $"{detail.CheckIn.ToShortDateStringInvariant()} {detail.CheckIn.ToShortTimeStringInvariant()} ~ " +
                         $"{detail.CheckOut.ToShortDateStringInvariant()} {detail.CheckOut.ToShortTimeStringInvariant()}";
            Assert.Equal(Tuple.Create(Resources.UsingTime, period), list[0]);
            Assert.Equal(Tuple.Create(Resources.DemandTitle, "late arrival"), list[1]);
            // The mobile key went to the booker, so only the card holder is added.
            Assert.Equal(2 + 2 * 4, list.Count);
            // Each person appears once in key order: first the booker, then the card holder.
            Assert.Equal(new[] { "Guest", "Lee" }, list.Where(i => i.Item1 == Resources.GuestName).Select(i => i.Item2));
        }

        [Fact]
        public async Task Todays_check_ins_are_exported_one_row_per_key_and_a_free_room_as_no_booking()
        {
            await SignedInStaff();
            var (hotel, building, floor, room) = await NewTree();
            // Room 102 gets no booking, so the export must list it as free.
            Assert.True(await Sm.RequestRoomAdd(hotel.HotelId, building.Id, floor.Id, "102"));
            var checkIn = Desk.ThisHour;
            var booking = (BookingModel)(await Sm.RequestBookingCreate(hotel.HotelId, "Guest", "", "821055551234", "",
                new List<string> { room.Id }, checkIn, checkIn.AddDays(1))).Item2;
            var request = new RequestPinCodeV2 { Phone = "821055551234", UserName = "Guest", Type = "hour" };
            // A three-hour PIN for the booker, inside the one-day booking.
            request.SetCheckInOut(checkIn, checkIn.AddHours(3));
            var pin = (ResultExchangeKeyModel)(await Sm.RequestPincodeIssue(hotel.HotelId, booking.Id, request)).Item2;
            Assert.True((await Sm.RequestGuestCard(hotel.HotelId, booking.Id, "Kim", "821066667777", false, checkIn, checkIn.AddDays(1))).Item1);
            // Loaded after all server changes, so the calendar sees both keys and the free room.
            await Desk.Load(hotel);
            var vm = SimpleIoc.Default.GetInstance<IssueCalendarViewModel>();
            vm.SelectedBuilding = vm.BindingSvc.CurrentProperty.Buildings.Single();
            vm.SelectedFloor = vm.SelectedBuilding.Floors.Single();
            vm.SelectionFloorCommand.Execute(null);

            // ExcelOutputCommand takes the path from a SaveFileDialog (WPF), then runs this body on a task.
            var path = Path.Combine(TestEnv.Home, "checkins.xlsx");
            // The export body lives in the nested non-public type that has a path field. Single
            // throws if there is no such type or more than one.
            var body = typeof(IssueCalendarViewModel).GetNestedTypes(BindingFlags.NonPublic).Single(t => t.GetField("path") != null);
            var closure = Activator.CreateInstance(body, true);
            body.GetField("path").SetValue(closure, path);
            // Points the body at this calendar, so it exports the selected building and floor.
            body.GetField("<>4__this").SetValue(closure, vm);
            // That type's only declared instance method is invoked directly, so the export
            // finishes before the file is read.
            body.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Single().Invoke(closure, null);

            // Rows are split on tabs. For example, row 3 splits into room, name, phone, PIN and
            // period.
            var rows = File.ReadAllLines(path).Select(l => l.Split('\t')).ToList();
            // The sheet name is the hotel name plus building "A". It heads both title rows.
            var sheet = $"{hotel.Name}_A";
            Assert.Equal(sheet, rows[0][0]);
            Assert.Equal(sheet, rows[1][0]);
            Assert.Equal(new[] { Resources.Room, Resources.VisitorName, Resources.PhoneNumber, Resources.Pincode, Resources.IssueDetailPeriod }, rows[2]);
            // Six rows in all: two title rows, the header, the booker's PIN row, card holder Kim's
            // row with Resources.Disable in the PIN column, and free room 102.
            Assert.Equal(("101", "Guest", pin.Pincode), (rows[3][0], rows[3][1], rows[3][3]));
            Assert.Equal(("101", "Kim", Resources.Disable), (rows[4][0], rows[4][1], rows[4][3]));
            Assert.Contains(" ~ ", rows[4][4]);
            Assert.Equal(new[] { "102", Resources.NoneBooking }, rows[5]);
            Assert.Equal(6, rows.Count);
        }
    }

    [Collection("local")]
    public class CalendarDataTests
    {
        public CalendarDataTests() => Init();

        [Fact]
        public async Task The_building_filter_puts_that_buildings_bookings_of_the_shown_week_on_its_rooms_in_order()
        {
            await SignedInStaff();
            var (hotel, building, _, room) = await NewTree();
            var property = await Desk.Load(hotel);
            // The room object the calendar holds. The refresh must fill this same instance.
            var shown = property.Buildings.Single().Floors.Single().Rooms.Single();
            var rooms = new List<string> { room.Id };
            // The later booking is created first, so the order checked below cannot come from
            // creation order.
            var later = (BookingModel)(await Sm.RequestBookingCreate(hotel.HotelId, "B", "", "821055550002", "", rooms,
                Desk.ThisHour.AddDays(3), Desk.ThisHour.AddDays(4))).Item2;
            var sooner = (BookingModel)(await Sm.RequestBookingCreate(hotel.HotelId, "A", "", "821055550001", "", rooms,
                Desk.ThisHour, Desk.ThisHour.AddDays(1))).Item2;
            // Days 9 to 10 lie outside the week shown, so this booking must not appear.
            Assert.True((await Sm.RequestBookingCreate(hotel.HotelId, "C", "", "821055550003", "", rooms,
                Desk.ThisHour.AddDays(9), Desk.ThisHour.AddDays(10))).Item1);
            // Loading the hotel alone puts no bookings on the room.
            Assert.Empty(shown.Reservations);

            await Desk.Bds.RefreshBookingLegacy(building.Id);

            // Sorted by check-in (today, then day 3), with the day-9 booking left out.
            Assert.Equal(new[] { sooner.Id, later.Id }, shown.Reservations.Select(b => b.Id));
            Assert.Equal(room.Doorlock.Id, shown.Doorlock.Id);
        }

        [Fact]
        public async Task Refresh_reloads_each_floors_rooms_from_the_server()
        {
            await SignedInStaff();
            var (hotel, building, floor, room) = await NewTree();
            // The building object is held so the refresh below is seen on the same instance.
            var shown = (await Desk.Load(hotel)).Buildings.Single();
            Assert.True(await Sm.RequestRoomAdd(hotel.HotelId, building.Id, floor.Id, "102"));
            // The server now has 101A and 102, while the client still shows only 101.
            Assert.True(await Sm.RequestRoomEdit(hotel.HotelId, building.Id, floor.Id, room.Id, new RequestRoom("101A")));

            // Each floor is refreshed on its own; every call must report success.
            foreach (var f in shown.Floors)
                Assert.True(await Desk.Bds.RefreshRooms(shown.Id, f.Id));

            Assert.Equal(new[] { "101A", "102" }, shown.Floors.Single().Rooms.Select(r => r.Name));
            // Info combines building and floor as "building / floor".
            Assert.All(shown.Floors.Single().Rooms, r => Assert.Equal("A / 1F", r.Info));
        }

        [Fact]
        public async Task Offline_a_booking_saved_edited_and_deleted_as_the_pages_do_shows_in_the_buildings_week()
        {
            await SignedInStaff();
            var (hotel, building, _, room) = await NewTree();
            var shown = (await Desk.Load(hotel)).Buildings.Single().Floors.Single().Rooms.Single();
            var db = DbManager.Instance;
            var checkIn = Desk.ThisHour.AddHours(2);
            // Offline, the reads and writes below go to the local database. The finally block puts
            // the flag back whatever the asserts do.
            NetworkStatusManager.Instance.IsOnline = false;
            try
            {
                // EditReservationViewModel, new booking, offline.
                var id = Guid.NewGuid().ToString();
                // The arguments are the new id, building, period, two timestamps, another new id,
                // room id and name, guest, phone and request.
                Assert.True(await db.InsertBooking(id, building.Id, checkIn, checkIn.AddDays(1), DateTime.Now, DateTime.Now,
                    Guid.NewGuid().ToString(), room.Id, room.Name, "Kim", "01055551234", "", "quiet room"));
                await Desk.Bds.RefreshBookingLegacy(building.Id);
                var booking = shown.Reservations.Single();
                Assert.Equal((id, "Kim", checkIn), (booking.Id, booking.user.Name, booking.CheckIn));

                // The same page editing it offline.
                Assert.True(await db.UpdateBooking(id, "Kim J", "", "821055551234", checkIn.AddDays(1), checkIn.AddDays(2), ""));
                await Desk.Bds.RefreshBookingLegacy(building.Id);
                booking = shown.Reservations.Single();
                Assert.Equal(("Kim J", checkIn.AddDays(1), checkIn.AddDays(2)), (booking.user.Name, booking.CheckIn, booking.CheckOut));

                // The calendar's booking delete, offline.
                Assert.True(await db.DeleteBooking(id));
                await Desk.Bds.RefreshBookingLegacy(building.Id);
                // After the delete, the refresh leaves the room with no bookings.
                Assert.Empty(shown.Reservations);
            }
            finally
            {
                NetworkStatusManager.Instance.IsOnline = true;
            }
        }
    }

    [Collection("local")]
    public class GuestCardIssueTests
    {
        public GuestCardIssueTests() => Init();

        [Fact]
        public async Task Online_a_new_bookings_card_is_written_with_the_room_doors_and_period_the_server_gives()
        {
            await SignedInStaff();
            var (hotel, building, floor, room) = await NewTree();
            var property = await Desk.Load(hotel);
            var lobby = property.CommonRooms.Single();
            // The lobby is the hotel's one common door. Selecting it makes it the only door
            // assigned below.
            lobby.IsSelected = true;

            // IssueKeyCardViewModel with no booking yet: create, assign the chosen doors, ask for the card.
            var (created, reply) = await Sm.RequestBookingCreate(hotel.HotelId, "Guest", null, "821055551234", null,
                new List<string> { room.Id }, Desk.ThisHour, Desk.ThisHour.AddDays(1), Settings.Default.OverwritePreviousBooking);
            Assert.True(created);
            var booking = (BookingModel)reply;
            // Only the lobby is selected, so exactly one door id is assigned.
            var doors = property.CommonRooms.Where(o => o.IsSelected).Select(o => o.Id);
            Assert.True(await Sm.RequestAssign(hotel.HotelId, booking.Id, doors.ToList()));
            var response = await Sm.RequestGuestCard(hotel.HotelId, booking.Id, "Guest", "821055551234", false, booking.CheckIn, booking.CheckOut);
            Assert.True(response.Item1);
            var resCard = (ResponseGuestCard)response.Item2;
            // The card is built entirely from the server's reply, not from local data.
            var card = new CardGuest(resCard.HotelId, resCard.CardNo, resCard.BuildingId, resCard.PowerControlBits);
            card.SetTime(resCard.CheckIn, resCard.CheckOut);
            card.SetCommonDoor(resCard.CommonroomBits);
            // Each room in the reply goes into the slot with the same index.
            for (int i = 0; i < resCard.Rooms.Count; i++)
            {
                var r = resCard.Rooms[i];
                var guestRoom = new GuestRoom(Convert.ToByte(r.FloorIndex), Convert.ToByte(r.RoomIndex), r.SubRoomBits, Convert.ToByte(r.GuestSeq));
                guestRoom.SetCorridor(0);
                card.SetRoom(i, guestRoom);
            }

            // Writes the card and returns what the encoder reads back from it.
            var read = Desk.WriteAndRead(card);

            Assert.Equal(resCard.CardNo, read.CardNumber);
            Assert.Equal(building.CardIndex, read.BuildingId);
            var slot = read.getRoom().First();
            // The first card issued for a room carries guest sequence 1.
            Assert.Equal((floor.Index, room.CardIndex, 1), ((int)slot.FloorId, (int)slot.RoomId, (int)slot.SequenceNumber));
            // Only the lobby's bit is set in the common-door bits.
            Assert.Equal(new[] { lobby.CardIndex }, Desk.SetBits(read.getCommonDoorBits()));
            Assert.Equal(new DateTimeOffset(booking.CheckIn), read.getStartTime());
            Assert.Equal(new DateTimeOffset(booking.CheckOut), read.getEndTime());

            // The card's guest sequence is kept for cards written offline.
            Assert.True(await DbManager.Instance.UpdateBookingRoomSequence(booking.Room.Id, resCard.Rooms[0].GuestSeq));
            Assert.Equal(1, (await DbManager.Instance.GetRooms(hotel.HotelId, null, null, room.Id)).Single().Sequence);
        }

        [Fact]
        public async Task Offline_a_card_is_written_from_the_local_database_for_the_same_room_and_doors()
        {
            await SignedInStaff();
            var (hotel, building, floor, room) = await NewTree();
            await Desk.Load(hotel);
            var db = DbManager.Instance;
            var checkIn = Desk.ThisHour;
            // Offline, every value for the card below comes from DbManager.
            NetworkStatusManager.Instance.IsOnline = false;
            try
            {
                // IssueKeyViewModel offline takes the doors from the local database.
                var doors = await db.GetCommonRooms(hotel.HotelId);
                doors.ForEach(d => d.IsSelected = true);

                // IssueKeyCardViewModel offline.
                var local = (await db.GetRooms(hotel.HotelId, null, null, room.Id)).First();
                var buildingInfo = (await db.GetBuildings(hotel.HotelId)).First(b => b.Id == local.BuildingId);
                // The booking is stored locally before the card is written, just as the offline
                // page does.
                Assert.True(await db.InsertBooking(Guid.NewGuid().ToString(), local.BuildingId, checkIn, checkIn.AddDays(1), DateTime.Now, DateTime.Now,
                    Guid.NewGuid().ToString(), room.Id, local.Name, "Guest", "821055551234", string.Empty, string.Empty));
                // The hotel number is the first eight characters of HotelId read as hex. For
                // example, "1a2b3c4d…" becomes 0x1A2B3C4D.
                var card = new CardGuest(Convert.ToUInt32(hotel.HotelId.Substring(0, 8), 16), 0x00ABCDEF, Convert.ToByte(buildingInfo.CardIndex), 0xFF);
                // Both times are converted to UTC before they become offsets.
                card.SetTime((DateTimeOffset)checkIn.ToUniversalTime(), (DateTimeOffset)checkIn.AddDays(1).ToUniversalTime());
                // The guest sequence comes from the local room instead of a server reply.
                var guestRoom = new GuestRoom(Convert.ToByte(local.FloorIndex), Convert.ToByte(local.CardIndex), 1, Convert.ToByte(local.Sequence));
                guestRoom.SetCorridor(0);
                card.SetRoom(0, guestRoom);
                card.SetCommonDoor(doors.Where(o => o.IsSelected).Select(o => Convert.ToByte(o.CardIndex)));

                var read = Desk.WriteAndRead(card);

                // The card reader finds its property by this prefix.
                Assert.StartsWith(read.HotelIdString, hotel.HotelId);
                Assert.Equal(building.CardIndex, read.BuildingId);
                var slot = read.getRoom().First();
                Assert.Equal((floor.Index, room.CardIndex), ((int)slot.FloorId, (int)slot.RoomId));
                // The hotel has one common door, so exactly its bit must be set.
                Assert.Equal(new[] { hotel.CommonRooms.Single().CardIndex }, Desk.SetBits(read.getCommonDoorBits()));
                Assert.Equal(new DateTimeOffset(checkIn), read.getStartTime());
                // The locally stored booking is found by building and room.
                Assert.Equal("Guest", (await db.GetBooking(building.Id, room.Id)).Single().user.Name);
            }
            finally
            {
                NetworkStatusManager.Instance.IsOnline = true;
            }
        }
    }

    /// <summary>The PIN tab's own rules. Everything that uses them names CalendarDateRange, so they are
    /// checked on the compiled class.</summary>
    public class PinTabTests
    {
        /// <summary>
        /// This class is not in the "local" collection and does not call Init, because it reads
        /// only types and IL.
        /// </summary>
        [Fact]
        public void The_pin_tab_has_no_booking_period_of_its_own_hiding_the_one_the_issue_page_sets()
        {
            // IssueKeyViewModel.OnChanged_currentBooking sets IssueKeyBaseViewModel.BookingCheckIn/Out
            // on every tab; the PIN tab's IsInValidDate must read those, not fields of its own.
            var own = typeof(IssueKeyPincodeViewModel).GetMembers(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name.StartsWith("BookingCheck"));
            // Any field, property or method named BookingCheck… declared here would hide the base
            // one the issue page sets.
            Assert.Empty(own);
        }

        [Fact]
        public void The_pin_tab_only_hands_on_the_shared_check_out_list_and_adds_nothing_to_it()
        {
            // IssueKeyViewModel gives the card, PIN and mobile tabs one check-out list; UpdateData
            // may pass it to the day window, but must build its own lists for the hour and minute ones.
            using (var pe = new PEReader(File.OpenRead(typeof(IssueKeyPincodeViewModel).Assembly.Location)))
            {
                // Metadata is read straight from the assembly file on disk, so the IL is exactly
                // what runs.
                var md = pe.GetMetadataReader();
                // Finds UpdateData declared on IssueKeyPincodeViewModel itself. Single throws if
                // it is missing or overloaded.
                var update = md.MethodDefinitions.Select(md.GetMethodDefinition).Single(m => md.GetString(m.Name) == "UpdateData" &&
                    md.GetString(md.GetTypeDefinition(m.GetDeclaringType()).Name) == nameof(IssueKeyPincodeViewModel));
                // Parameter sequence numbers start at 1, which matches the argument index of an
                // instance method, whose argument 0 is this. For example, a second parameter is
                // loaded as ldarg 2.
                var shared = update.GetParameters().Select(md.GetParameter).Single(p => md.GetString(p.Name) == "checkoutRange").SequenceNumber;

                // Maps each opcode value to its operand type. Two-byte opcodes such as 0xFE09
                // become ushort keys after the cast.
                var operandSizes = typeof(System.Reflection.Emit.OpCodes).GetFields().Select(f => (System.Reflection.Emit.OpCode)f.GetValue(null))
                    .ToDictionary(o => (ushort)o.Value, o => o.OperandType);
                // Walks the method body one instruction at a time, skipping operands by their
                // size.
                var il = pe.GetMethodBody(update.RelativeVirtualAddress).GetILReader();
                int loads = 0;
                while (il.RemainingBytes > 0)
                {
                    ushort op = il.ReadByte();
                    // 0xFE is a prefix: the next byte completes a two-byte opcode.
                    if (op == 0xFE) op = (ushort)(0xFE00 | il.ReadByte());
                    switch (operandSizes[op])
                    {
                        case System.Reflection.Emit.OperandType.InlineNone: break;
                        // 0x0E is ldarg.s, which has a one-byte index. Only loads of the shared
                        // parameter are counted.
                        case System.Reflection.Emit.OperandType.ShortInlineVar: if (il.ReadByte() == shared && op == 0x0E) loads++; break;
                        // 0xFE09 is ldarg, which has a two-byte index.
                        case System.Reflection.Emit.OperandType.InlineVar: if (il.ReadUInt16() == shared && op == 0xFE09) loads++; break;
                        // These operands are one byte long.
                        case System.Reflection.Emit.OperandType.ShortInlineBrTarget:
                        case System.Reflection.Emit.OperandType.ShortInlineI: il.ReadByte(); break;
                        // These operands are eight bytes long.
                        case System.Reflection.Emit.OperandType.InlineI8:
                        case System.Reflection.Emit.OperandType.InlineR: il.ReadInt64(); break;
                        // A switch is a count N followed by N four-byte targets.
                        case System.Reflection.Emit.OperandType.InlineSwitch: il.Offset += 4 * il.ReadInt32(); break;
                        // All remaining operands, such as tokens, int32 values and long branch
                        // targets, are four bytes.
                        default: il.ReadInt32(); break;
                    }
                }
                // Exactly one load, which is the single handoff to the day window; any other use
                // would need a second load.
                Assert.Equal(1, loads);
            }
        }
    }
}
