/*
 * Drives the staff and tenant prohibit view models against a signed-in hotel tree and writes staff
 * cards through CardModuleManager onto EncoderDevice in a per-test temp folder. It then reads the
 * cards back and compares them with the reply that produced them. SelectedTree and AddStaff set up
 * the property and staff through Sm requests, StaffCard builds each card kind from its reply, and
 * Pump runs async void commands to completion while collecting what they throw. View models come
 * from the service locator, so their state carries from test to test and tests reset the parts
 * they check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CardEncoder;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;
using Xunit;
using static SydeLix.MultiFamily.Tests.ApiFixture;

// Staff, staff cards and tenant prohibit cards, past the server calls WebJobsTests covers.
// What runs under Mono: StaffViewModel and TenantProhibitViewModel load, but IsBusy (MainViewModel's
// IsLoading names Application) and every PopupManager call fail. StaffCardViewModel and the four
// Report*ViewModel classes don't load at all (fields of CalendarDateRange / Visibility types), so the
// staff cards are written here as StaffCardViewModel writes them, from the server's reply.
namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, never in parallel with each
    /// other.
    /// </summary>
    [Collection("local")]
    public class StaffReportsTests : IDisposable
    {
        /// <summary>
        /// UID of the card put on the encoder; each staff card written must report it as CardId.
        /// </summary>
        private const uint Uid = 0x0C0FFEE1;
        private readonly string savedFolder = EncoderDevice.Folder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "card-encoder-" + Guid.NewGuid().ToString("N"));

        public StaffReportsTests()
        {
            // Init, like the other unqualified helpers here, is reached through the static import
            // of ApiFixture.
            Init();
            // Same order as the card tests: folder, connection, card, then a fresh manager
            // instance.
            EncoderDevice.Folder = folder;
            EncoderDevice.Connected = true;
            EncoderDevice.PutCard(Uid);
            CardModuleManager.RefreshInstance();

            // As App does; registering again is a no-op. A view model that can't load here may stop
            // the locator before the later registrations, so the two used here are made sure of.
            try { new ViewModelLocator(); } catch (TypeLoadException) { }
            if (!SimpleIoc.Default.IsRegistered<StaffViewModel>()) SimpleIoc.Default.Register<StaffViewModel>();
            if (!SimpleIoc.Default.IsRegistered<TenantProhibitViewModel>()) SimpleIoc.Default.Register<TenantProhibitViewModel>();
        }

        public void Dispose()
        {
            // The manager is disposed while the folder still points here; then the shared folder
            // is restored and the temp one deleted.
            CardModuleManager.Dispose();
            EncoderDevice.Folder = savedFolder;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Resolved through the locator each time; SimpleIoc hands back the same registered
        /// instance, so a view model keeps its state between tests.
        /// </summary>
        static T Vm<T>() => ServiceLocator.Current.GetInstance<T>();

        /// <summary>
        /// Signs in a master, makes a hotel tree and selects it (the hotel with its buildings, as
        /// RefreshData loads them; RefreshData itself, with its local database writes, is left to WebJobsTests).
        /// </summary>
        static async Task<(PropertyModel Property, BuildingModel Building, FloorModel Floor)> SelectedTree()
        {
            await SignedInStaff();
            var (hotel, building, floor, _) = await NewTree();
            // Item2 of the reply tuple is the building list, as with the list requests below.
            hotel.Buildings = (await Sm.RequestBuildings(hotel.HotelId)).Item2.ToObservableCollection();
            // The staff test checks the view model's country against this selected property.
            Vm<BindingDataService>().CurrentProperty = hotel;
            return (hotel, building, floor);
        }

        static async Task<StaffModel> AddStaff(PropertyModel hotel, string role, string name = "Choi")
        {
            // A new number each call, so Single below finds exactly the entry just added; it
            // throws if none or several match.
            var phone = NewPhone();
            Assert.True(await Sm.RequestStaffAdd(hotel.HotelId, phone, name, role));
            return (await Sm.RequestStaffList(hotel.HotelId)).Item2.Single(s => s.PhoneNumber == phone);
        }

        /// <summary>A popup (message window) can't open under Mono; a refusal that shows one ends here.</summary>
        static bool IsWpfMissing(Exception e) =>
            e is System.Reflection.TargetInvocationException t ? IsWpfMissing(t.InnerException)
            : e is BadImageFormatException || e is FileNotFoundException || e is TypeLoadException;

        // ---- staff list, add, edit (StaffViewModel) ----

        [Theory]
        [InlineData("manager", 1)]
        [InlineData("housekeeping", 2)]
        [InlineData("manager_mobilekey", 3)]
        [InlineData("doorlock_setting", 4)]
        public async Task Editing_a_listed_staff_member_fills_the_form_that_commit_sends_back_unchanged(string role, int index)
        {
            // The index in each case is the position StaffRoleSelectedIndex must show after
            // editing: manager 1, housekeeping 2, manager_mobilekey 3, doorlock_setting 4.
            var (property, _, _) = await SelectedTree();
            var vm = Vm<StaffViewModel>();
            // Add, as CommitCommand does: the number typed in the property's country, parsed to E.164.
            vm.AddCommand.Execute(null);
            // Exit resets the form, while the country stays the one taken from the selected
            // property.
            vm.ExitCommand.Execute(null);
            Assert.Equal(property.Country, vm.Country._code);
            // For index 1 this is 01055112345, parsed in the property's country to the E.164
            // digits the server stores.
            var local = "010551" + index + "2345"; // 010-551x-2345, a mobile number the parser takes
            Assert.True(Util.PhoneNumberParse(vm.Country._code, local, out var phone));
            Assert.True(await Sm.RequestStaffAdd(property.HotelId, phone, "Yoon", role));
            vm.StaffList = (await Sm.RequestStaffList(property.HotelId)).Item2.ToObservableCollection();
            var listed = vm.StaffList.Single(s => s.PhoneNumber == phone);

            // Editing a listed entry switches to edit mode with IsNew false and fills the form
            // from that entry.
            vm.EditStaffCommand.Execute(listed);

            Assert.True(vm.IsEditMode);
            Assert.False(vm.IsNew);
            Assert.Equal("Yoon", vm.Name);
            Assert.Equal(index, vm.StaffRoleSelectedIndex);
            // What Commit parses from the form is the number the server holds.
            Assert.True(Util.PhoneNumberParse(vm.Country._code, vm.PhoneNumber, out var parsed));
            Assert.Equal(listed.PhoneNumber, parsed);
        }

        [Fact]
        public async Task A_non_master_may_edit_housekeeping_and_their_own_manager_entry_only()
        {
            var (property, _, _) = await SelectedTree();
            // A housekeeper, another manager and the manager who will sign in; the master is the
            // entry already on the list.
            var housekeeper = await AddStaff(property, "housekeeping", "Han");
            var otherManager = await AddStaff(property, "manager", "Jung");
            var own = await AddStaff(property, "manager", "Me");
            var master = (await Sm.RequestStaffList(property.HotelId)).Item2.Single(s => s.RoleType == Enums.RoleType.MASTER);
            // The manager signs up with the number the master gave and works on the property.
            var token = await VerifiedToken(own.PhoneNumber, false);
            Assert.True((await Sm.RequestRegistStaff(token, "Me", own.PhoneNumber, "pw-m")).IsSuccessful);
            await SignIn(own.PhoneNumber, "pw-m");
            // The role comes from the hotel list as the manager sees it, so IsMasterAuth reflects
            // the signed-in account.
            property.Role = (await Sm.RequestHotels()).Item2.Single(h => h.HotelId == property.HotelId).Role;
            Assert.False(property.IsMasterAuth);
            var vm = Vm<StaffViewModel>();

            string Edit(StaffModel staff)
            {
                // Exit clears the form first, so a refused edit leaves Name empty rather than the
                // previous entry's name.
                vm.ExitCommand.Execute(null);
                try { vm.EditStaffCommand.Execute(staff); }
                catch (Exception e) when (IsWpfMissing(e)) { } // the no-access popup
                return vm.Name;
            }

            // A non-master may open housekeeping entries and their own; another manager and the
            // master are refused.
            Assert.Equal("Han", Edit(housekeeper));
            Assert.Equal("Me", Edit(own));
            Assert.Equal("", Edit(otherManager));
            Assert.Equal("", Edit(master));
        }

        // ---- staff key list: re-issue (StaffViewModel) ----

        [Fact]
        public async Task Re_issuing_a_listed_key_opens_the_card_page_for_its_grantee()
        {
            var (property, _, _) = await SelectedTree();
            var staff = await AddStaff(property, "housekeeping");
            // One opening key is issued, so the key list holds exactly the one entry Single
            // expects.
            Assert.True((await Sm.RequestStaffOpeningCard(property.HotelId, staff.ID, DateTime.Now, DateTime.Now.AddDays(1), true)).status);
            var key = (await Sm.RequestStaffKeys(property.HotelId)).Item2.Single();
            var vm = Vm<StaffViewModel>();
            vm.StaffList = (await Sm.RequestStaffList(property.HotelId)).Item2.ToObservableCollection();

            var pages = new List<Enums.NavigationPageType>();
            StaffModel sent = null;
            // A fresh Messenger replaces the default so only these two registrations hear the
            // command, and the saved one is put back even if Execute throws.
            var saved = Messenger.Default;
            Messenger.OverrideDefault(new Messenger());
            try
            {
                Messenger.Default.Register<Enums.NavigationPageType>(this, pages.Add);
                // Registered with the STAFF_KEY token, so only a StaffModel sent with that token
                // is caught.
                Messenger.Default.Register<StaffModel>(this, Enums.NavigationPageType.STAFF_KEY, s => sent = s);
                vm.ReIssueStaffKeyCommand.Execute(key);
            }
            finally { Messenger.OverrideDefault(saved); }

            // Exactly one navigation, to the staff key page, and the staff sent with it is the
            // key's grantee.
            Assert.Equal(Enums.NavigationPageType.STAFF_KEY, Assert.Single(pages));
            Assert.Equal(staff.ID, sent.ID);
            Assert.Equal(key.Grantee.Id, sent.ID);
        }

        // ---- staff cards, as StaffCardViewModel.IssueCardCommand writes each kind ----

        /// <summary>
        /// Case by case as Execute_IssueCardCommand: the request it sends for the card type index,
        /// the card it builds from the reply, and the type the card reads back as.
        /// </summary>
        static async Task<(StaffKeyModel Reply, BaseCard Card, CardType ReadType)> StaffCard(int index,
            PropertyModel property, StaffModel staff, BuildingModel building, FloorModel floor, CommonDoorModel door)
        {
            var hotel = property.HotelId;
            // One day from check-in to check-out for every card kind.
            var checkIn = Whole(DateTime.Now);
            DateTime? checkOut = checkIn.AddDays(1);
            var doors = new List<CommonDoorModel> { door }; // SelectedCommonDoors
            switch (index)
            {
                case 0:
                case 1:
                {
                    // Indexes 0 and 1 differ only in the request sent and in the write and read
                    // types; both build a CardMaster from the reply.
                    var (ok, m) = index == 0
                        ? await Sm.RequestStaffMasterCard(hotel, staff.ID, checkIn, checkOut.Value, false)
                        : await Sm.RequestStaffOpeningCard(hotel, staff.ID, checkIn, checkOut.Value, false);
                    Assert.True(ok);
                    // HotelPassword, CardNumber and UserId come as hex text and are read in base
                    // 16; SeqNum goes through Convert.ToByte, which throws on values over 255.
                    var card = new CardMaster(index == 0 ? CardType.IG_WRITE_MASTER_SUPERVISOR : CardType.IG_WRITE_MASTER_OPEN,
                        Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16), Convert.ToByte(m.SeqNum), Convert.ToUInt32(m.UserId, 16));
                    card.SetTime(m.Start, m.End);
                    card.SetAm(m.FromTimeAm.TimeOfDay, m.ToTimeAm.TimeOfDay);
                    card.SetPm(m.FromTimePm.TimeOfDay, m.ToTimePm.TimeOfDay);
                    return (m, card, index == 0 ? CardType.IG_READ_MASTER_SUPERVISOR : CardType.IG_READ_MASTER_OPEN);
                }
                case 2:
                {
                    // The building card asks for the one building by id, and the reply's building
                    // bits are written as the card's building list.
                    var (ok, m) = await Sm.RequestStaffBuildingCard(hotel, new RequestStaffCard(staff.ID, checkIn, checkOut, false, new List<string> { building.Id }));
                    Assert.True(ok);
                    var card = new CardStaffBuilding(Convert.ToUInt32(m.UserId, 16), Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16), Convert.ToByte(m.SeqNum));
                    card.SetBuilding(m.BuidlingBits);
                    card.SetCommonDoor(doors.Select(o => Convert.ToByte(o.CardIndex)));
                    card.SetTime(m.Start, m.End);
                    return (m, card, CardType.IG_READ_STAFF_BUILDING);
                }
                case 3:
                {
                    // The floor card sends the building id and the one floor id; BuidlingIndex
                    // from the reply becomes the card's building, and each FloorBits entry goes to
                    // the slot of its position.
                    var (ok, m) = await Sm.RequestStaffFloorCard(hotel, new RequestStaffCard(staff.ID, checkIn, checkOut, false, building.Id, new List<string> { floor.Id }));
                    Assert.True(ok);
                    var card = new CardStaffFloor(Convert.ToUInt32(m.UserId, 16), Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16), Convert.ToByte(m.SeqNum), m.BuidlingIndex);
                    card.SetTime(m.Start, m.End);
                    card.SetCommonDoor(doors.Select(o => Convert.ToByte(o.CardIndex)));
                    for (int i = 0; i < m.FloorBits.Count; i++)
                        card.SetFloor((uint)i, new StaffFloor(Convert.ToByte(m.FloorBits[i])));
                    return (m, card, CardType.IG_READ_STAFF_FLOOR);
                }
                case 4:
                {
                    // This request takes its times as ISO 8601 text in UTC; the clean done card
                    // itself gets no times and no sequence number.
                    var (ok, m) = await Sm.RequestStaffCleanDone(hotel, new RequestStaffCard(staff.ID, ((DateTime?)checkIn)?.Toiso8601(), checkOut?.Toiso8601(), false));
                    Assert.True(ok);
                    return (m, new CardCleanDone(Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16)), CardType.IG_READ_STAFF_CLEANDONE);
                }
                case 5:
                case 7:
                {
                    // The turn piece card takes the BLE set-up request.
                    var (ok, m) = await Sm.RequestStaffBleCard(hotel, staff.ID, checkIn, checkOut.Value, false);
                    Assert.True(ok);
                    // Indexes 5 and 7 share the reply and differ only in the class built and its
                    // read type.
                    BaseCard card = index == 5
                        ? new CardSetupBle(Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16), Convert.ToByte(m.SeqNum))
                        : (BaseCard)new CardTurnPiece(Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16), Convert.ToByte(m.SeqNum));
                    return (m, card, index == 5 ? CardType.IG_READ_SETUP_BLE : CardType.IG_READ_SETUP_TURNPIECE);
                }
                case 6:
                {
                    var (ok, m) = await Sm.RequestStaffInitCard(hotel, staff.ID, checkIn, checkOut.Value, false);
                    Assert.True(ok);
                    // Only the first eight hex digits of the card number are used, the 32 bits a
                    // uint holds; a shorter string would make Substring throw.
                    return (m, new CardInitialize(Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber.Substring(0, 8), 16), Convert.ToByte(m.SeqNum)), CardType.IG_READ_INITIALIZE_CARD);
                }
                case 8:
                {
                    var (ok, m) = await Sm.RequestStaffDeletePinCodeCard(hotel, staff.ID, checkIn, checkOut.Value);
                    Assert.True(ok);
                    // Both PIN cards are built with sequence number 0, which is why the test skips
                    // the sequence check for them.
                    var card = new CardSetupParticular(Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16), 0);
                    card.SetPinCodeSetup(true, false, true, true, false);
                    card.SetTime(m.Start, m.End);
                    return (m, card, CardType.IG_READ_SETUP_PARTICULAR);
                }
                default:
                {
                    var (ok, m) = await Sm.RequestStaffPinCodeLockClearCard(hotel, staff.ID, checkIn, checkOut.Value);
                    Assert.True(ok);
                    var card = new CardSetupParticular(Convert.ToUInt32(m.HotelPassword, 16), Convert.ToUInt32(m.CardNumber, 16), 0);
                    card.SetTime(m.Start, m.End);
                    card.SetPinCodeLock(true, true);
                    card.SetPinCodeLockClear(true, true);
                    return (m, card, CardType.IG_READ_SETUP_PARTICULAR);
                }
            }
        }

        [Theory]
        [InlineData(0)] // master supervisor
        [InlineData(1)] // master open
        [InlineData(2)] // building
        [InlineData(3)] // floor
        [InlineData(4)] // clean done
        [InlineData(5)] // BLE set-up
        [InlineData(6)] // initialise
        [InlineData(7)] // turn piece
        [InlineData(8)] // PIN-code delete
        [InlineData(9)] // PIN lock clear
        public async Task A_staff_card_of_each_kind_is_written_from_the_servers_reply_and_reads_back(int index)
        {
            var (property, building, floor) = await SelectedTree();
            var staff = await AddStaff(property, "manager");
            var door = (await Sm.RequestCommonDoors(property.HotelId)).data.Single();
            var manager = CardModuleManager.Instance;
            // The encoder and a card on it are checked first.
            Assert.True(manager.EncoderStatus() && manager.Read(out object _));

            var (reply, card, readType) = await StaffCard(index, property, staff, building, floor, door);
            // A failed write returns null, and the null-conditional turns that into a failed
            // assertion instead of an exception.
            Assert.Equal(Uid, manager.Write(card)?.CardId);

            Assert.True(manager.Read(out BaseCard read));
            Assert.Equal(readType, read.GetCardType());
            Assert.Equal(Convert.ToUInt32(reply.HotelPassword, 16), read.HotelId);
            // Only the first eight hex digits are compared, as the initialise card takes only
            // those.
            Assert.Equal(Convert.ToUInt32(reply.CardNumber.Substring(0, 8), 16), read.CardNumber);
            // The sequence number isn't compared for clean done, which has none, nor for the PIN
            // cards built with 0.
            if (index != 4 && index < 8) Assert.Equal(reply.SeqNum, read.SequenceNumber);
            // Times are compared only for the kinds given SetTime: 0 to 3, 8 and 9. new
            // DateTimeOffset uses the reply's DateTime kind and gives local or unspecified times
            // the local offset.
            if (index <= 3 || index >= 8)
            {
                Assert.Equal(new DateTimeOffset(reply.Start), read.getStartTime());
                Assert.Equal(new DateTimeOffset(reply.End), read.getEndTime());
            }
            // The building card reads back a one-item index list: the card index of the building
            // requested.
            if (index == 2) Assert.Equal(new List<int> { building.CardIndex }, read.GetBuildingIndex());
            if (index == 3)
            {
                Assert.Equal(building.CardIndex, read.BuildingId);
                Assert.Equal(new[] { floor.Index }, read.getFloors().Where(f => f.FloorId != 0).Select(f => (int)f.FloorId));
            }
            // Both PIN kinds share a read type; IsPinCodeLockField tells the lock-clear card (9)
            // from the delete card (8).
            if (index >= 8) Assert.Equal(index == 9, ((CardSetupParticular)read).IsPinCodeLockField());
        }

        // ---- tenant prohibit card (TenantProhibitViewModel) ----

        [Fact]
        public void Tenant_card_numbers_are_taken_from_1_to_16384_once_each_up_to_32()
        {
            var vm = Vm<TenantProhibitViewModel>();
            // The view model is shared between tests, so the list is emptied first.
            vm.TenantCardNumbers.Clear();
            string Add(string text)
            {
                // Each add returns the error text shown; an empty string means the number was
                // accepted.
                vm.TenantCardNumber = text;
                vm.AddTenantCardCommand.Execute(null);
                return vm.TenantCardNumberErrorText;
            }

            // 1 and 16384 are the bounds. A repeat, 0, 16385, a negative number, text with letters
            // or a blank each give their own error.
            Assert.Equal("", Add("1"));
            Assert.Equal("", Add("16384"));
            Assert.Equal(Properties.Resources.ErrorSameName, Add("1"));
            Assert.Equal(Properties.Resources.ErrorTenantCardNumber, Add("0"));
            Assert.Equal(Properties.Resources.ErrorTenantCardNumber, Add("16385"));
            Assert.Equal(Properties.Resources.ErrorTenantCardNumber, Add("-3"));
            Assert.Equal(Properties.Resources.ErrorTenantCardNumber, Add("12a"));
            Assert.Equal(Properties.Resources.EmptyTenantCardNumber, Add(" "));
            // 2 to 31 adds thirty more, 32 in all; the next number is refused with the maximum
            // error even though it is in range.
            for (int i = 2; i <= 31; i++) Assert.Equal("", Add(i.ToString()));
            Assert.Equal(Properties.Resources.ErrorTenantProhibitMax, Add("100"));
            Assert.Equal(32, vm.TenantCardNumbers.Count);
            // Accepted numbers keep the order they were added in.
            Assert.Equal(new ushort[] { 1, 16384 }, vm.TenantCardNumbers.Take(2).Select(t => t.Number));
        }

        [Fact]
        public async Task A_tenant_prohibit_card_is_built_from_the_servers_reply_and_written_for_all_buildings()
        {
            var (property, building, _) = await SelectedTree();
            var vm = Vm<TenantProhibitViewModel>();
            // The number list is cleared after InitData, since the view model is shared.
            vm.InitData();
            vm.TenantCardNumbers.Clear(); // the list outlives a visit to the page
            foreach (var number in new[] { "4660", "7" })
            {
                vm.TenantCardNumber = number;
                vm.AddTenantCardCommand.Execute(null);
            }
            Assert.Equal("0", vm.SelectedBuilding.Id); // "All buildings" until one is chosen

            // Pump.Run blocks until the command and everything it awaited have run, so it runs on
            // a pool thread and the test awaits that.
            var errors = await Task.Run(() => Pump.Run(() => vm.TenantCardCommand.Execute(null)));

            // Only the closing "card written" popup fails here.
            Assert.All(errors, e => Assert.True(IsWpfMissing(e), e.ToString()));
            // After a successful write the number list is emptied.
            Assert.Empty(vm.TenantCardNumbers);
            Assert.True(CardModuleManager.Instance.Read(out BaseCard read));
            var card = Assert.IsType<CardTenantProhibit>(read);
            // The server's history holds the card just sent; its first item supplies the hotel id
            // and card number the written card must carry.
            var (_, history) = await Sm.GetTenantProhibitCard(property.HotelId);
            var sent = history.Items.First();
            Assert.Equal(sent.HotelId, card.HotelId);
            Assert.Equal(sent.CardNo, card.CardNumber);
            Assert.Equal(new ushort[] { 4660, 7 }, card.GetProhibitCards().Where(n => n != 0));
            // The card's times are the view model's CheckIn and CheckOut, compared as instants.
            Assert.Equal(new DateTimeOffset(vm.CheckIn.Value), card.getStartTime());
            Assert.Equal(new DateTimeOffset(vm.CheckOut.Value), card.getEndTime());
            // The history holds one item per number, compared in sorted order.
            Assert.Equal(new ushort[] { 7, 4660 }, history.Items.Select(i => i.Number).OrderBy(n => n));
            // "All buildings" is sent as the last building of the property.
            Assert.Equal(property.Buildings.Last().CardIndex, sent.BuildingIndex);
        }
    }

    /// <summary>
    /// Runs an async void command to its end on one thread: the continuations it posts are run here,
    /// and what it throws (nothing awaits it) is collected instead of ending the process.
    /// </summary>
    sealed class Pump : SynchronizationContext
    {
        /// <summary>
        /// Continuations posted from any thread land here, and BlockingCollection lets Run wait for
        /// them.
        /// </summary>
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        /// <summary>
        /// Added to only by Invoke, which runs on Run's thread.
        /// </summary>
        private readonly List<Exception> errors = new List<Exception>();
        /// <summary>
        /// The number of open async void operations; it can change from another thread, hence
        /// Interlocked and Volatile.Read.
        /// </summary>
        private int operations;

        /// <summary>
        /// Queued rather than run inline, so all posted work runs on Run's thread in the order
        /// posted.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        /// <summary>
        /// The no-op wakes a waiting TryTake, so the loop checks the count again once the last
        /// operation ends.
        /// </summary>
        public override void OperationCompleted() { Interlocked.Decrement(ref operations); queue.Add(() => { }); }

        public static List<Exception> Run(Action start)
        {
            var saved = Current;
            var pump = new Pump();
            // An async void method captures the current context when it starts, so this must be
            // set before start runs; its continuations and exceptions are then posted back here.
            SetSynchronizationContext(pump);
            try
            {
                pump.Invoke(start);
                // Keeps going while any operation is open or work is queued. After the command's
                // last continuation, OperationCompleted drops the count to 0 and its no-op is
                // taken, which ends the loop.
                while (Volatile.Read(ref pump.operations) > 0 || pump.queue.Count > 0)
                {
                    // Waits at most 30 seconds for each item; a command idle that long ends the
                    // run with TimeoutException.
                    if (!pump.queue.TryTake(out var work, TimeSpan.FromSeconds(30)))
                        throw new TimeoutException("the command did not finish");
                    pump.Invoke(work);
                }
            }
            finally { SetSynchronizationContext(saved); }
            // Returned after the previous context is back in place; exceptions from async void
            // bodies arrive through Post and are caught by Invoke.
            return pump.errors;
        }

        private void Invoke(Action work)
        {
            try { work(); }
            catch (Exception e) { errors.Add(e); }
        }
    }
}
