/*
 * Drives the property tree pages against the API server that ApiFixture starts, taking the view
 * models from the IoC containers. Most tests build a signed-in staff with one hotel, building,
 * floor and room through Chosen. They send the UpdateVMMessage that a page's navigation sends, act
 * on the view model's fields and commands, and then check the server and BindingDataService.
 * BindingDataService is a shared singleton holding CurrentProperty and the tree objects. Its
 * refresh calls update those objects, so the references Chosen returns show later changes, as with
 * building.Floors after RefreshFloors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;
using Xunit;
using static Enums;
using static SydeLix.MultiFamily.Tests.ApiFixture;

// The property tree screens: property list, category page, buildings, floors, rooms and
// a room's detail. Each job runs through its view model where that path names no WPF type (the
// form handlers, the staging lists, the rename dialogs); the commands that set IsBusy reach
// MainViewModel.IsLoading, which names Application, so for those the test makes the server and
// BindingDataService calls the command makes, with the values the view model holds.
namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// This shares the "local" collection with DbManagerTests, so the two never run at the same
    /// time over the same singletons and settings.
    /// </summary>
    [Collection("local")]
    public class PropertyScreensTests
    {
        public PropertyScreensTests()
        {
            // Init runs for every test: it sets BaseURL, rebuilds the ServerManager and marks the
            // client online.
            Init();
            // A ViewModelLocator is built before Bds or Vm resolve anything from the containers.
            new ViewModelLocator();
            // The exception swallowed here is the expected first failure; only that side effect
            // matters.
            try { LoadPopupManager(); } catch (Exception) { }
        }

        /// <summary>
        /// PopupManager's window fields cannot load under Mono: the first method compiled that
        /// names it fails with a TypeLoadException. After that, a method that names it only on a
        /// branch not taken (the dialogs' Modify, the category menu) compiles and runs; reaching
        /// PopupManager still throws. This takes that first failure.
        /// </summary>
        static void LoadPopupManager() => Commons.PopupManager.Instance.ToString();

        /// <summary>
        /// Both helpers resolve on each use rather than caching, so every test sees what the
        /// containers hold after the constructor ran.
        /// </summary>
        static BindingDataService Bds => SimpleIoc.Default.GetInstance<BindingDataService>();
        static T Vm<T>() => ServiceLocator.Current.GetInstance<T>();

        /// <summary>
        /// A signed-in staff with one property tree, loaded as the property list loads it (its
        /// refresh empties the list, then InitData checks the network and reloads) and chosen
        /// as SelectPropertyViewModel chooses it.
        /// </summary>
        static async Task<(PropertyModel Hotel, BuildingModel Building, FloorModel Floor, RoomModel Room)> Chosen()
        {
            // SignedInStaff makes a fresh account and sets Sm.Session. NewTree then builds that
            // account's only hotel.
            await SignedInStaff();
            await NewTree();
            Bds.CurrentProperty = null;
            Bds.Properties.Clear();
            await NetworkStatusManager.Instance.CheckStatus();
            await Bds.RefreshData(false);
            // Single holds because the new account owns just the hotel NewTree made.
            var hotel = Bds.Properties.Single();
            Bds.CurrentProperty = hotel;
            // The objects returned below are Bds's own, not NewTree's, so later refreshes are
            // visible through them.
            await Bds.RefreshProperty(hotel.HotelId);
            var building = hotel.Buildings.Single();
            var floor = building.Floors.Single();
            return (hotel, building, floor, floor.Rooms.Single());
        }

        /// <summary>Waits for a dialog view model to close itself; null if it stays open that long.</summary>
        static async Task<bool?> Closed(BaseDialogViewModel vm, Action act, int waitMs = 10000)
        {
            var closed = new TaskCompletionSource<bool?>();
            // DialogResult is read when RequestClose fires. TrySetResult keeps a second close from
            // throwing.
            EventHandler onClose = (s, e) => closed.TrySetResult(vm.DialogResult);
            vm.RequestClose += onClose;
            try
            {
                act();
                // A null result means the wait ran out. Tests pass a 100 ms wait where they expect
                // the dialog to stay open.
                return await Task.WhenAny(closed.Task, Task.Delay(waitMs)) == closed.Task ? closed.Task.Result : null;
            }
            finally { vm.RequestClose -= onClose; }
        }

        /// <summary>EditPropertyViewModel starts from the UI culture's region, which Mono leaves invariant.</summary>
        static T InKorean<T>(Func<T> f)
        {
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
            // The finally puts the saved culture back even when f throws, so later tests do not
            // run in ko-KR.
            try { return f(); }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        // ---- property list, category page, property form ----

        [Fact]
        public async Task Choosing_a_property_loads_its_tree_once_and_the_category_refresh_reloads_it()
        {
            var (hotel, building, floor, room) = await Chosen();
            // Info joins the building and floor names: "A" and "1F" give "A / 1F".
            Assert.Equal("A / 1F", room.Info);
            var type = Bds.HouseTypes.First();
            // Building B is added straight on the server, so Bds does not know of it yet.
            Assert.True((await Sm.RequestBuildingAdd(hotel.HotelId, "B", new List<CommonDoorModel>(), type.Id)).Item1);

            // Choosing again keeps the loaded tree; the category page's refresh forces a reload.
            await Bds.RefreshProperty(hotel.HotelId);
            // A plain RefreshProperty on an already loaded property does not fetch again, so B is
            // still missing.
            Assert.Single(Bds.CurrentProperty.Buildings);
            await Bds.RefreshProperty(hotel.HotelId, true);
            Assert.Equal(new[] { "A", "B" }, Bds.CurrentProperty.Buildings.Select(b => b.Name));
            // VisualIndex numbers the buildings from 1 in list order: A is 1, B is 2.
            Assert.Equal(new[] { 1, 2 }, Bds.CurrentProperty.Buildings.Select(b => b.VisualIndex));
        }

        [Fact]
        public void The_category_page_sends_each_menu_to_its_page()
        {
            Bds.CurrentProperty = new PropertyModel { HotelId = "h", Role = "master" };
            var vm = Vm<ViewCategoryViewModel>();
            var sent = new List<NavigationPageType>();
            var saved = Messenger.Default;
            // A fresh Messenger is swapped in so that only this test's recipient hears the sends,
            // and the page view models registered on the default one are left alone. The finally
            // restores the default.
            Messenger.OverrideDefault(new Messenger());
            try
            {
                Messenger.Default.Register<NavigationPageType>(this, sent.Add);
                vm.PropertyClickCommand.Execute(null);
                vm.IssueClickCommand.Execute(null);
                vm.StaffClickCommand.Execute(null);
                vm.LogClickCommand.Execute(null);
                vm.SelectPropertyCommand.Execute(null);
            }
            finally { Messenger.OverrideDefault(saved); }
            // The array matches exactly, so each command sends one message, in the order the
            // commands ran.
            Assert.Equal(new[] { NavigationPageType.BUILDING_MAIN, NavigationPageType.ISSUE_CALENDAR, NavigationPageType.STAFF_MAIN,
                NavigationPageType.REPORT, NavigationPageType.SELECT_PROPERTY }, sent.ToArray());
        }

        [Fact]
        public async Task Editing_a_property_shows_its_own_doors_and_zone_and_saves_what_the_form_holds()
        {
            var (hotel, building, _, _) = await Chosen();
            // Building A gets its own door, "A gate", so the form can be shown to leave it out of
            // the property's doors.
            Assert.True((await Sm.RequestBuildingEdit(hotel.HotelId, building.Id, building.Name,
                new List<CommonDoorModel> { new CommonDoorModel { Name = "A gate" } }, building.BuildTypeId)).Item1);
            await Bds.RefreshCommonRooms(hotel);
            var vm = InKorean(() => Vm<EditPropertyViewModel>());
            // Setting JP first means the property message below has to move the selector back to
            // KR.
            vm.Country = Bds.Countries.Single(c => c._code == "JP"); // the form last showed another country
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The EDIT_PROPERTY token is what delivers the property to this form.
            Messenger.Default.Send(new UpdateVMMessage(hotel), NavigationPageType.EDIT_PROPERTY);
            Assert.Contains(nameof(vm.Country), changed); // the country selector follows the property
            Assert.False(vm.IsNew);
            Assert.Equal(hotel.Name, vm.Name);
            Assert.Equal("Lobby", vm.CommonDoors.Single().Name); // the building's door is not the property's
            Assert.Equal("KR", vm.Country._code);
            // The time zone list is narrowed to the property's country, KR.
            Assert.All(vm.TimeZones, t => Assert.Equal("KR", t.Code));
            Assert.Equal("Asia/Seoul", vm.SelectedTimeZone.ZoneId);

            vm.CommonDoorName = "Gym";
            vm.CreateCommonDoorCommand.Execute(null);
            vm.CommonDoorName = "Gym";
            vm.CreateCommonDoorCommand.Execute(null);
            // The second "Gym" is refused, so CommonDoors holds Lobby and Gym only.
            Assert.Equal(Resources.ErrorSameName, vm.CommondoorErrorText);
            vm.Country = Bds.Countries.Single(c => c._code == "JP");
            // Changing the country picks that country's zone again: JP gives Asia/Tokyo.
            Assert.Equal("Asia/Tokyo", vm.SelectedTimeZone.ZoneId);
            vm.Name = " Seaside ";

            // What ClickCreate sends for an existing property.
            var saved = await Sm.RequestUpdateHotel(new RequestCreateHotel(vm.Name.Trim(), vm.Country._code, vm.SelectedTimeZone.ZoneId,
                vm.Detail.Trim(), vm.CommonDoors.ToList()), vm.CurrentProperty.HotelId);
            // The server reply body is the failure message.
            Assert.True(saved.IsSuccessful, saved.Content);
            var listed = (await Sm.RequestHotels()).Item2.Single();
            Assert.Equal(("Seaside", "JP", "Asia/Tokyo"), (listed.Name, listed.Country, listed.Timezone));
            // The form showed only Lobby, yet the hotel's door request also returns building A's
            // "A gate". The names are sorted because their order is not fixed.
            Assert.Equal(new[] { "A gate", "Gym", "Lobby" }, (await Sm.RequestCommonDoors(hotel.HotelId)).Item2.Select(d => d.Name).OrderBy(n => n));
        }

        [Fact]
        public void A_new_property_form_starts_empty_and_the_zone_reset_after_saving_finds_the_zone_by_its_id()
        {
            var vm = InKorean(() => Vm<EditPropertyViewModel>());
            // The message is handled in ko-KR too, since the form fills itself from the culture in
            // its handler.
            InKorean(() => { Messenger.Default.Send(new UpdateVMMessage(null), NavigationPageType.EDIT_PROPERTY); return 0; });
            Assert.True(vm.IsNew);
            Assert.Empty(vm.CommonDoors);
            Assert.Equal(string.Empty, vm.Name);
            Assert.NotNull(vm.SelectedTimeZone);

            // After a save the form picks the zone of the machine's clock from BindingSvc.TimeZones,
            // by the IANA id TZConvert gives for the Windows id: that is a ZoneId, never a Code.
            var iana = TimeZoneConverter.TZConvert.WindowsToIana("Korea Standard Time");
            // Each Bds.TimeZones row pairs a country Code with a ZoneId. The Korean IANA id sits
            // in a row whose Code is KR.
            Assert.Equal("KR", Bds.TimeZones.Single(t => t.ZoneId.Equals(iana)).Code);
            Assert.DoesNotContain(Bds.TimeZones, t => t.Code.Equals(iana));
        }

        [Fact]
        public async Task The_common_door_dialog_takes_a_new_trimmed_name_refuses_a_taken_one_and_cancels_on_blank()
        {
            var vm = Vm<EditCommonDoorDialogViewModel>();
            var lobby = new CommonDoorModel { Name = "Lobby" };
            var doors = new List<CommonDoorModel> { lobby, new CommonDoorModel { Name = "Gym" } };
            // The payload is a list holding the door being edited, then all doors, which the
            // dialog uses for the name check.
            Messenger.Default.Send(new UpdateVMMessage(new List<object> { lobby, doors }), NavigationPageType.EDIT_COMMONROOM);
            Assert.Equal("Lobby", vm.Name);

            vm.ChangeName = "Gym";
            // "Gym" belongs to another door, so the dialog stays open past the 100 ms wait and
            // sets IsError.
            Assert.Null(await Closed(vm, () => vm.OkCommand.Execute(null), 100));
            Assert.True(vm.IsError);
            vm.ChangeName = " Hall ";
            // A free name closes with true, and ChangeName is trimmed in place, " Hall " to
            // "Hall".
            Assert.True(await Closed(vm, () => vm.OkCommand.Execute(null)));
            Assert.Equal("Hall", vm.ChangeName);
            vm.ChangeName = " ";
            // A name that is blank after trimming closes with false, the cancel result.
            Assert.False(await Closed(vm, () => vm.OkCommand.Execute(null)));
        }

        // ---- buildings ----

        [Fact]
        public async Task A_building_is_added_from_the_form_with_its_doors_and_type_and_listed()
        {
            var (hotel, _, _, _) = await Chosen();
            var vm = Vm<EditBuildingViewModel>();
            // Sending the hotel instead of a building opens the form for a new building.
            Messenger.Default.Send(new UpdateVMMessage(hotel), NavigationPageType.EDIT_BUILDING);
            Assert.True(vm.IsNew);
            Assert.Empty(vm.CommonDoors);

            vm.CommonDoorName = "Lobby"; // the property's own door
            vm.CreateCommonDoorCommand.Execute(null);
            // The building form checks new door names against the property's own doors as well.
            Assert.Equal(Resources.ErrorSameName, vm.CommondoorErrorText);
            vm.CommonDoorName = "East gate";
            vm.CreateCommonDoorCommand.Execute(null);
            vm.BuildingName = " East ";
            vm.SelectedHouseType = Bds.HouseTypes.Last();

            // What ClickCreate sends, then the list refresh it makes.
            Assert.True((await Sm.RequestBuildingAdd(Bds.CurrentProperty.HotelId, vm.BuildingName.Trim(), vm.CommonDoors.ToList(), vm.SelectedHouseType.Id)).Item1);
            // RefreshBuildings reloads the list into Bds.CurrentProperty and returns true on
            // success.
            Assert.True(await Bds.RefreshBuildings(hotel.HotelId));
            var east = Bds.CurrentProperty.Buildings.Single(b => b.Name == "East");
            Assert.Equal(vm.SelectedHouseType.Id, east.BuildTypeId);
            // The door staged on the form ends up as the building's only common room.
            Assert.Equal("East gate", east.CommonRooms.Single().Name);
        }

        [Fact]
        public async Task A_building_is_edited_from_the_form_with_its_type_and_doors()
        {
            var (hotel, building, _, _) = await Chosen();
            var vm = Vm<EditBuildingViewModel>();
            // Sending a building opens the same form in edit mode, filled from that building.
            Messenger.Default.Send(new UpdateVMMessage(building), NavigationPageType.EDIT_BUILDING);
            Assert.False(vm.IsNew);
            Assert.Equal("A", vm.BuildingName);
            // The house type selector is preset from the building's BuildTypeId.
            Assert.Equal(building.BuildTypeId, vm.SelectedHouseType.Id);

            var other = Bds.HouseTypes.First(t => t.Id != building.BuildTypeId);
            vm.SelectedHouseType = other;
            vm.BuildingName = "A wing";
            vm.CommonDoorName = "Roof";
            vm.CreateCommonDoorCommand.Execute(null);

            Assert.True((await Sm.RequestBuildingEdit(Bds.CurrentProperty.HotelId, vm.CurrentBuilding.Id, vm.BuildingName.Trim(), vm.CommonDoors.ToList(), vm.SelectedHouseType.Id)).Item1);
            await Bds.RefreshBuildings(hotel.HotelId);
            var edited = Bds.CurrentProperty.Buildings.Single();
            Assert.Equal(("A wing", other.Id), (edited.Name, edited.BuildTypeId));
            // The building had no doors before, so "Roof" is its only one.
            Assert.Equal("Roof", edited.CommonRooms.Single().Name);
        }

        [Fact]
        public async Task A_deleted_building_leaves_the_list()
        {
            var (hotel, building, floor, room) = await Chosen();
            // The room and floor are removed first, so the building is empty when it is deleted.
            Assert.True((await Sm.RequestRoomDelete(hotel.HotelId, building.Id, floor.Id, room.Id)).Item1);
            Assert.True((await Sm.RequestFloorDelete(hotel.HotelId, building.Id, floor.Id)).Item1);

            // PropertyBuildingViewModel.Delete: rooms reloaded for the issued-key check, the
            // delete, then the building list refreshed before the view is rebuilt.
            await Bds.RefreshRooms(building.Id);
            Assert.True((await Sm.RequestBuildingDelete(Bds.CurrentProperty.HotelId, building.Id)).Item1);
            Assert.True(await Bds.RefreshBuildings(Bds.CurrentProperty.HotelId));
            // The refreshed list replaces CurrentProperty's buildings, which leaves it empty.
            Assert.Empty(Bds.CurrentProperty.Buildings);
        }

        // ---- floors ----

        [Fact]
        public async Task Floors_are_staged_checked_and_added_in_a_batch_then_listed_in_natural_order()
        {
            var (hotel, building, _, _) = await Chosen();
            var vm = Vm<EditFloorViewModel>();
            // The payload is a list holding the hotel, then the building.
            Messenger.Default.Send(new UpdateVMMessage(new List<object> { hotel, building }), NavigationPageType.EDIT_FLOOR);
            // Rows are tuples of name, id and a staged flag. The existing "1F" has the flag unset.
            Assert.Equal("1F", vm.FloorList.Single().Item1);
            Assert.Equal(Bds.HouseTypes.Single(t => t.Id == building.BuildTypeId).Name, vm.BuildingType);

            // Trace: "" is ignored, "1F" is refused as taken, and "10F", "2F" and "3F" are staged.
            foreach (var name in new[] { "", "1F", "10F", "2F", "3F" })
            {
                vm.FloorName = name;
                vm.AddListCommand.Execute(null);
            }
            Assert.Equal(Resources.ErrorSameName, vm.NameErrorText);
            // Deleting a staged row only drops it from the list; no request is made.
            vm.DeleteCommand.Execute(vm.FloorList.Single(f => f.Item1 == "3F")); // a staged row just goes
            // Staged rows keep the order they were added in: 10F before 2F.
            Assert.Equal(new[] { "10F", "2F" }, vm.FloorList.Where(f => f.Item3).Select(f => f.Item1));

            // What ClickCreate sends for each staged row, then its refresh.
            foreach (var row in vm.FloorList.Where(f => f.Item3))
                Assert.True((await Sm.RequestFloorAdd(vm.CurrentBuilding.PropertyId, vm.CurrentBuilding.Id, new RequestName(row.Item1))).Item1);
            Assert.True(await Bds.RefreshFloors(Bds.CurrentProperty, vm.CurrentBuilding));
            // The refreshed floors come in natural order, 1F, 2F, 10F, not the string order that
            // puts 10F before 2F.
            Assert.Equal(new[] { "1F", "2F", "10F" }, building.Floors.Select(f => f.Name));
        }

        [Fact]
        public async Task The_floor_dialog_renames_a_floor_and_refuses_a_taken_name()
        {
            var (hotel, building, floor, _) = await Chosen();
            Assert.True((await Sm.RequestFloorAdd(hotel.HotelId, building.Id, new RequestName("2F"))).Item1);
            await Bds.RefreshFloors(hotel, building);
            // The floor is taken again from building.Floors, the objects the refresh left behind.
            floor = building.Floors.First(f => f.Name == "1F");

            // As PropertyFloorViewModel.Modify fills the dialog.
            var vm = SimpleIoc.Default.GetInstance<EditFloorDialogViewModel>();
            // Title first, then the building whose floor names the dialog checks, then the floor
            // to rename.
            vm.UpdateData(Resources.FloorModify, building, floor);
            // An unchanged name closes with false without sending a request.
            Assert.False(await Closed(vm, () => vm.Modify.Execute(null))); // unchanged name: no request
            vm.EditFloor = "2F";
            // "2F" is taken, so the dialog stays open and sets IsErrorName.
            Assert.Null(await Closed(vm, () => vm.Modify.Execute(null), 100));
            Assert.True(vm.IsErrorName);
            vm.EditFloor = "Ground";
            Assert.True(await Closed(vm, () => vm.Modify.Execute(null)));

            await Bds.RefreshFloors(Bds.CurrentProperty, building);
            // 1F is gone, renamed to Ground, and 2F lists before it.
            Assert.Equal(new[] { "2F", "Ground" }, building.Floors.Select(f => f.Name));
        }

        [Fact]
        public async Task A_deleted_floor_leaves_the_building()
        {
            var (hotel, building, _, _) = await Chosen();
            // RequestFloorAdd's second item is the created floor, whose Id is used below.
            var empty = (await Sm.RequestFloorAdd(hotel.HotelId, building.Id, new RequestName("2F"))).Item2;
            await Bds.RefreshFloors(hotel, building);
            var item = building.Floors.Single(f => f.Id == empty.Id);
            // The new floor has no rooms, so this deletes an empty floor.
            Assert.Empty(item.Rooms);

            // PropertyFloorViewModel.Delete, past its confirmation.
            Assert.True((await Sm.RequestFloorDelete(item.PropertyId, item.BuildingId, item.Id)).Item1);
            Assert.True(await Bds.RefreshFloors(Bds.CurrentProperty, building));
            // Only the original floor remains in the building's refreshed list.
            Assert.Equal("1F", building.Floors.Single().Name);
        }

        // ---- rooms ----

        [Fact]
        public async Task A_floors_rooms_are_listed_with_their_key_tag_and_bookings()
        {
            var (hotel, building, floor, room) = await Chosen();
            Assert.True(await Sm.RequestKeyTagAdd(hotel.HotelId, building.Id, floor.Id, room.Id, new RequestKeyTag("Tag 1")));
            var booking = await NewBooking(hotel, room);

            // PropertyRoomViewModel, on the floor it is sent.
            Assert.True(await Bds.RefreshKeyTags(floor));
            // Bookings are loaded per building and attached to their rooms.
            await Bds.RefreshBookingLegacy(building.Id);
            // The room object from Chosen now carries the tag and booking, so the refreshes
            // updated it in place.
            Assert.Equal("Tag 1", room.KeyTag.Name);
            Assert.Equal(booking.Id, room.Reservations.Single().Id);
            Assert.True(room.Doorlock.IsInstalled);
        }

        [Fact]
        public async Task Rooms_are_staged_checked_and_added_in_a_batch()
        {
            var (_, building, floor, _) = await Chosen();
            var vm = Vm<EditRoomViewModel>();
            // Only the floor is sent. The form finds its building itself, as Bds's own object.
            Messenger.Default.Send(new UpdateVMMessage(floor), NavigationPageType.EDIT_HOUSE_ROOM);
            Assert.Same(building, vm.CurrentBuilding);
            // The house list rows have the same shape as the floor rows: name, id, staged flag.
            Assert.Equal("101", vm.HouseList.Single().Item1);

            // Trace: " " is ignored as blank, "101" is refused as taken, and 103, 102 and 104 are
            // staged before 104 is deleted.
            foreach (var name in new[] { " ", "101", "103", "102", "104" })
            {
                vm.HouseName = name;
                vm.AddListCommand.Execute(null);
            }
            Assert.Equal(Resources.ErrorSameName, vm.NameErrorText);
            vm.DeleteCommand.Execute(vm.HouseList.Single(h => h.Item1 == "104"));

            foreach (var row in vm.HouseList.Where(h => h.Item3))
                Assert.True(await Sm.RequestRoomAdd(vm.CurrentFloor.PropertyId, vm.CurrentFloor.BuildingId, vm.CurrentFloor.Id, row.Item1));
            Assert.True(await Bds.RefreshRooms(vm.CurrentFloor.BuildingId, vm.CurrentFloor.Id));
            // The rooms come back sorted, 101, 102, 103, not in staging order.
            Assert.Equal(new[] { "101", "102", "103" }, floor.Rooms.Select(r => r.Name));
        }

        [Fact]
        public async Task Rename_fills_the_room_dialog_which_renames_the_room_by_floor_then_room_id()
        {
            var (hotel, building, floor, room) = await Chosen();
            var floor2 = (await Sm.RequestFloorAdd(hotel.HotelId, building.Id, new RequestName("2F"))).Item2;
            Assert.True(await Sm.RequestRoomAdd(hotel.HotelId, building.Id, floor2.Id, "201"));
            await Bds.RefreshFloors(hotel, building);
            // The room is re-read from the refreshed floor, so the dialog gets the object Bds now
            // holds.
            room = building.Floors.Single(f => f.Id == floor.Id).Rooms.Single();

            // As PropertyRoomViewModel.Rename fills the dialog before showing it.
            var vm = SimpleIoc.Default.GetInstance<EditRoomDialogViewModel>();
            // Title, hotel id, the building whose rooms are checked for a taken name, and the
            // room.
            vm.UpdateData(Resources.HouseModify, Bds.CurrentProperty.HotelId, building, room);
            Assert.Equal("101", vm.EditHouse);
            vm.EditHouse = "201"; // taken on another floor of the building
            // The name check covers every floor of the building, so the dialog stays open.
            Assert.Null(await Closed(vm, () => vm.Modify.Execute(null), 100));
            Assert.True(vm.IsErrorName);
            vm.EditHouse = "101A";
            // A free name closes with true once the rename succeeds.
            Assert.True(await Closed(vm, () => vm.Modify.Execute(null)));

            await Bds.RefreshRooms(building.Id, room.FloorId);
            Assert.Equal("101A", building.Floors.Single(f => f.Id == floor.Id).Rooms.Single().Name);
        }

        [Fact]
        public async Task A_room_deleted_from_the_room_list_page_leaves_its_floor()
        {
            var (hotel, building, floor, _) = await Chosen();
            Assert.True(await Sm.RequestRoomAdd(hotel.HotelId, building.Id, floor.Id, "102"));
            await Bds.RefreshRooms(building.Id, floor.Id);
            var vm = Vm<EditRoomViewModel>();
            Messenger.Default.Send(new UpdateVMMessage(building.Floors.Single()), NavigationPageType.EDIT_HOUSE_ROOM);
            // A row's second item is the room id, which is used to find the room below.
            var row = vm.HouseList.Single(h => h.Item1 == "101");
            var house = vm.CurrentFloor.Rooms.First(o => o.Id == row.Item2);

            // EditRoomViewModel.Delete, past its confirmation: the building id is the floor's.
            Assert.True((await Sm.RequestRoomDelete(Bds.CurrentProperty.HotelId, vm.CurrentFloor.BuildingId, house.FloorId, house.Id)).Item1);
            Assert.True(await Bds.RefreshRooms(vm.CurrentFloor.BuildingId, house.FloorId));
            // Only room 102 is left on the floor.
            Assert.Equal("102", building.Floors.Single().Rooms.Single().Name);
        }

        [Fact]
        public async Task The_room_detail_proposes_a_key_tag_name_and_then_shows_the_tag_it_added()
        {
            var (hotel, building, floor, room) = await Chosen();
            var vm = Vm<EditRoomDetailViewModel>();
            Messenger.Default.Send(new UpdateVMMessage(room), NavigationPageType.EDIT_HOUSE_DETAIL);
            // The room has no tag yet, so the page proposes a name instead.
            Assert.False(vm.HasKeyTag);
            // The proposed name is the room's name followed by KeyTagNameSuffix.
            Assert.Equal("101" + Resources.KeyTagNameSuffix, vm.KeyTagName);
            // The page resolves the room's building and floor to Bds's own objects.
            Assert.Same(building, vm.CurrentBuilding);
            Assert.Same(floor, vm.CurrentFloor);

            // The add path sends the proposed name; the room list then loads the tag.
            Assert.True(await Sm.RequestRoomEdit(room.HotelId, room.BuildingId, room.FloorId, room.Id, new RequestRoom(true)));
            // The tag is added under the proposed name, right after the room edit above.
            Assert.True(await Sm.RequestKeyTagAdd(room.HotelId, room.BuildingId, room.FloorId, room.Id, new RequestKeyTag(vm.KeyTagName)));
            await Bds.RefreshKeyTags(floor);
            // Sending the room again makes the page re-read it, now with the tag that
            // RefreshKeyTags loaded.
            Messenger.Default.Send(new UpdateVMMessage(room), NavigationPageType.EDIT_HOUSE_DETAIL);
            Assert.True(vm.HasKeyTag);
            Assert.Equal("101" + Resources.KeyTagNameSuffix, vm.KeyTagName);
            // The tag on the room is the one the server lists for it.
            Assert.Equal(room.KeyTag.Id, (await Sm.RequestGetKeyTags(hotel.HotelId, building.Id, floor.Id, room.Id)).Item2.Single().Id);
        }
    }
}
