/*
 * Drives the program's web calls end to end as xUnit tests, grouped by area: accounts, the
 * property tree, bookings and their keys, staff and staff keys, activity reports, and the server's
 * error codes and offline handling. Most tests sign in a new staff account and build the hotel,
 * building, floor, room or booking they need with helpers imported from ApiFixture. They then
 * assert on the returned tuples, models or HTTP status codes. Several tests point
 * Settings.Default.BaseURL at another address and call ServerManager.DeleteInstance so that later
 * requests go there, then call Init in a finally block so the next test starts from the usual
 * setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using Xunit;
using static SydeLix.MultiFamily.Tests.ApiFixture;

// The web jobs, run through ServerManager and BindingDataService as the view models call them,
// against the ApiServer stand-in. They share the "local" collection with the other tests that use
// the local database, so they never run alongside them.
namespace SydeLix.MultiFamily.Tests
{
    [Collection("local")]
    public class AccountJobs
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so Init runs before each test in this
        /// class; it is the same call the offline tests make in their finally blocks to put things
        /// back.
        /// </summary>
        public AccountJobs() => Init();

        [Fact]
        public async Task Sign_up_takes_a_code_by_sms_then_a_token_then_registers()
        {
            var phone = NewPhone();
            // The code's expiry is sent as two minutes from now; with both flags false this is the
            // sign-up form of the request, the form that answers 422 for a number already signed
            // up (see WebRules).
            var sent = await Sm.RequestVerificationCode(phone, DateTime.Now.AddMinutes(2), false, false);
            Assert.True(sent.IsSuccessful);
            // The code is taken as the last space-separated word of the newest SMS to this number:
            // a message ending in " 482913" yields "482913", and the next line rejects anything
            // but exactly six digits.
            var code = LastSms(phone).Split(' ').Last();
            Assert.Matches("^[0-9]{6}$", code);

            var tokenReply = await Sm.RequestVerificationToken(phone, code, DateTime.Now.AddMinutes(3));
            // SelectToken with errorWhenNoMatch set to true throws if the reply has no
            // verification_token, so a missing token fails here rather than as a null further on.
            var token = Newtonsoft.Json.Linq.JObject.Parse(tokenReply.Content).SelectToken("verification_token", true).ToString();
            // Passing Content as the assertion message puts the server's reply into the failure
            // output.
            var registered = await Sm.RequestRegistStaff(token, "Lee", phone, "pw-1");
            Assert.True(registered.IsSuccessful, registered.Content);
            // The token was spent.
            Assert.False((await Sm.RequestRegistStaff(token, "Lee", phone, "pw-1")).IsSuccessful);
        }

        [Fact]
        public async Task Sign_in_hands_out_a_session_with_an_api_key()
        {
            // The first two parts of the returned tuple are the phone and password used to sign in
            // again; the third part is not needed here.
            var (phone, password, _) = await SignedInStaff("Park");
            var response = await Sm.RequestSignIn(phone, password);
            var session = ServerManager.JsonDeserialize<Session>(response.Content);
            Assert.Equal("Park", session.Name);
            Assert.Equal(phone, session.PhoneNumber);
            Assert.False(string.IsNullOrEmpty(session.ApiKey));
            // The session must have been created within the last five minutes, compared against
            // UtcNow.
            Assert.True(session.CreateDate > DateTime.UtcNow.AddMinutes(-5));
        }

        [Fact]
        public async Task Session_check_answers_while_signed_in_and_log_out_ends_the_key()
        {
            await SignedInStaff();
            // While the key is valid, both the session check and the alive probe succeed.
            Assert.Equal(HttpStatusCode.OK, (await Sm.RequestSession()).StatusCode);
            Assert.True(await Sm.RequestServerAlive());

            Assert.True((await Sm.RequestLogOut()).IsSuccessful);
            // After RequestLogOut the same key gets 401 Unauthorized from the session check.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Sm.RequestSession()).StatusCode);
            // A 401 still shows the server alive (MainViewModel and the probe read it so).
            Assert.True(await Sm.RequestServerAlive());
            // IsOnline must still be true after the 401 replies.
            Assert.True(NetworkStatusManager.Instance.IsOnline);
        }

        [Fact]
        public async Task Password_reset_takes_a_token_for_a_signed_up_number()
        {
            var (phone, password, _) = await SignedInStaff();
            // The number is already signed up, which this test name makes a condition of the reset
            // path.
            var token = await VerifiedToken(phone, true);
            Assert.True((await Sm.RequestPasswordRest(phone, "new-pw", token)).IsSuccessful);
            // The old password now gets 401, not 404, because the account still exists; the new
            // password is then used to sign in.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Sm.RequestSignIn(phone, password)).StatusCode);
            await SignIn(phone, "new-pw");
        }

        [Fact]
        public async Task Name_password_and_phone_change_apply_to_the_account()
        {
            var (phone, password, _) = await SignedInStaff("Old name");

            // The rename is checked by fetching the session again rather than by trusting the
            // call's return value.
            Assert.True(await Sm.RequestChangeAccountInfo("New name"));
            Assert.Equal("New name", ServerManager.JsonDeserialize<Session>((await Sm.RequestSession()).Content).Name);

            // A wrong current password makes RequestChangePassword return false and leaves the
            // password as it was, which the next call shows by succeeding with the original one.
            Assert.False(await Sm.RequestChangePassword("not-it", "pw-2"));
            Assert.True(await Sm.RequestChangePassword(password, "pw-2"));

            var newPhone = NewPhone();
            var token = await VerifiedToken(newPhone, false);
            Assert.True(await Sm.RequestChangePhoneNumber(newPhone, token));
            // After the phone change the old number is unknown (404, not 401). Signing in with the
            // new number returns the renamed account, which shows that name, password and phone
            // were all changed on the same account.
            Assert.Equal(HttpStatusCode.NotFound, (await Sm.RequestSignIn(phone, "pw-2")).StatusCode);
            Assert.Equal("New name", (await SignIn(newPhone, "pw-2")).Name);
        }

        [Fact]
        public async Task Withdrawal_removes_the_account()
        {
            var (phone, password, _) = await SignedInStaff();
            // RequestSignOut takes the password and withdraws the account; afterwards the number
            // answers 404, as a number never seen does.
            var (ok, _) = await Sm.RequestSignOut(password);
            Assert.True(ok);
            Assert.Equal(HttpStatusCode.NotFound, (await Sm.RequestSignIn(phone, password)).StatusCode);
        }
    }

    [Collection("local")]
    public class PropertyJobs
    {
        public PropertyJobs() => Init();

        [Fact]
        public async Task Hotels_are_created_listed_updated_and_deleted()
        {
            await SignedInStaff();
            var hotel = await NewHotel("Seaside");
            // The new hotel must come back with its creator as master, the Asia/Seoul timezone,
            // and a single Lobby common room that belongs to no building.
            Assert.Equal("master", hotel.Role);
            Assert.Equal("Asia/Seoul", hotel.Timezone);
            var lobby = hotel.CommonRooms.Single();
            Assert.Equal("Lobby", lobby.Name);
            Assert.Null(lobby.BuildingId);

            var doors = new List<CommonDoorModel> { lobby, new CommonDoorModel { Name = "Gym" } };
            var updated = await Sm.RequestUpdateHotel(new RequestCreateHotel("Seaside 2", "KR", "Asia/Seoul", "2 Main St", doors), hotel.HotelId);
            Assert.True(updated.IsSuccessful, updated.Content);
            // Item2 of the RequestHotels tuple is the hotel list; Single also checks that the
            // signed-in staff sees only this one hotel.
            var listed = (await Sm.RequestHotels()).Item2.Single();
            Assert.Equal("Seaside 2", listed.Name);
            Assert.Equal("2 Main St", listed.Address);
            Assert.Equal(new[] { "Lobby", "Gym" }, listed.CommonRooms.Select(c => c.Name));

            Assert.True((await Sm.RequestDeleteHotel(hotel.HotelId)).IsSuccessful);
            // After the delete the list must be empty, not null.
            Assert.Empty((await Sm.RequestHotels()).Item2);
        }

        [Fact]
        public async Task Buildings_are_added_edited_and_deleted_with_their_doors()
        {
            await SignedInStaff();
            var hotel = await NewHotel();
            var types = (await Sm.RequestBuildingType()).Item2;
            Assert.NotEmpty(types);

            var add = await Sm.RequestBuildingAdd(hotel.HotelId, "East", new List<CommonDoorModel> { new CommonDoorModel { Name = "East gate" } }, types[0].Id);
            // The cast gives the null a type, so the expected tuple matches the (bool, string)
            // result; a success carries no error code.
            Assert.Equal((true, (string)null), add);
            var building = (await Sm.RequestBuildings(hotel.HotelId)).Item2.Single();
            Assert.Equal(types[0].Id, building.BuildTypeId);
            // The door given at creation is tied to the new building through BuildingId, unlike
            // the hotel lobby, whose BuildingId is null.
            Assert.Equal(building.Id, building.CommonRooms.Single().BuildingId);

            // building.CommonRooms is sent back unchanged, so the East gate door stays through the
            // rename and the change of type.
            Assert.True((await Sm.RequestBuildingEdit(hotel.HotelId, building.Id, "East wing", building.CommonRooms, types[1].Id)).Item1);
            building = (await Sm.RequestBuildings(hotel.HotelId)).Item2.Single();
            Assert.Equal("East wing", building.Name);
            Assert.Equal(types[1].Id, building.BuildTypeId);
            // Two doors: the hotel's lobby and the building's East gate.
            Assert.Equal(2, (await Sm.RequestCommonDoors(hotel.HotelId)).Item2.Count);

            Assert.True((await Sm.RequestBuildingDelete(hotel.HotelId, building.Id)).Item1);
            Assert.Empty((await Sm.RequestBuildings(hotel.HotelId)).Item2);
            // Deleting the building also removes its door, which leaves only the lobby.
            Assert.Equal("Lobby", (await Sm.RequestCommonDoors(hotel.HotelId)).Item2.Single().Name);
        }

        [Fact]
        public async Task Floors_and_rooms_are_added_edited_and_deleted()
        {
            await SignedInStaff();
            // NewTree returns hotel, building, floor and room together; the floor is the first one
            // of its building, so its Index must be 1.
            var (hotel, building, floor, room) = await NewTree();
            Assert.Equal(building.Id, floor.BuildingId);
            Assert.Equal(1, floor.Index);
            Assert.True(await Sm.RequestFloorEdit(hotel.HotelId, building.Id, floor.Id, new RequestName("Ground")));
            Assert.Equal("Ground", (await Sm.RequestFloors(hotel.HotelId, building.Id)).Item2.Single().Name);

            // A new room has its lock fitted and no key out.
            Assert.True(room.IsEnable);
            Assert.False(room.IsIssued);
            Assert.True(room.Doorlock.IsInstalled);
            Assert.True(await Sm.RequestRoomEdit(hotel.HotelId, building.Id, floor.Id, room.Id, new RequestRoom("101A")));
            var (found, fetched) = await Sm.RequestGetRoom(hotel.HotelId, building.Id, floor.Id, room.Id);
            Assert.True(found);
            Assert.Equal("101A", fetched.Name);

            Assert.Equal((true, (string)null), await Sm.RequestRoomDelete(hotel.HotelId, building.Id, floor.Id, room.Id));
            Assert.Empty((await Sm.RequestGetRooms(hotel.HotelId, building.Id, floor.Id)).Item2);
            Assert.Equal((true, (string)null), await Sm.RequestFloorDelete(hotel.HotelId, building.Id, floor.Id));
            Assert.Empty((await Sm.RequestFloors(hotel.HotelId, building.Id)).Item2);
        }

        [Fact]
        public async Task Key_tags_are_added_edited_and_deleted_on_a_room()
        {
            await SignedInStaff();
            var (hotel, building, floor, room) = await NewTree();
            // As EditRoomDetailViewModel: allow key tags on the room, then add one.
            Assert.True(await Sm.RequestRoomEdit(hotel.HotelId, building.Id, floor.Id, room.Id, new RequestRoom(true)));
            Assert.True(await Sm.RequestKeyTagAdd(hotel.HotelId, building.Id, floor.Id, room.Id, new RequestKeyTag("Tag 1")));
            var tag = (await Sm.RequestGetKeyTags(hotel.HotelId, building.Id, floor.Id, room.Id)).Item2.Single();
            // The new tag must name the room it was added to.
            Assert.Equal(room.Id, tag.RoomId);

            Assert.True(await Sm.RequestKeyTagEdit(hotel.HotelId, building.Id, floor.Id, room.Id, tag.Id, new RequestKeyTag("Tag 2")));
            Assert.Equal("Tag 2", (await Sm.RequestGetKeyTag(hotel.HotelId, building.Id, floor.Id, room.Id, tag.Id)).Item2.Name);

            // Only Item1, the success flag, of the delete tuple is checked; the empty list
            // afterwards confirms the delete.
            Assert.True((await Sm.RequestKeyTagDelete(hotel.HotelId, building.Id, floor.Id, room.Id, tag.Id)).Item1);
            Assert.Empty((await Sm.RequestGetKeyTags(hotel.HotelId, building.Id, floor.Id, room.Id)).Item2);
        }

        [Fact]
        public async Task RefreshData_fills_the_property_tree_and_the_offline_cache()
        {
            await SignedInStaff();
            var (hotel, building, floor, room) = await NewTree();
            var booking = await NewBooking(hotel, room);

            var bds = new BindingDataService();
            await bds.RefreshData(true);

            var property = bds.Properties.Single();
            Assert.Equal(hotel.HotelId, property.HotelId);
            var loadedRoom = property.Buildings.Single().Floors.Single().Rooms.Single();
            Assert.Equal(room.Id, loadedRoom.Id);
            Assert.Equal("A / 1F", loadedRoom.Info);
            Assert.True(loadedRoom.Doorlock.IsInstalled);
            // The booking made before the refresh must appear on the loaded room.
            Assert.Equal(booking.Id, loadedRoom.Reservations.Single().Id);
            Assert.False(property.CommonRooms.Single().IsInstalled); // no booking or staff key names the lobby yet
            Assert.NotEmpty(bds.HouseTypes);
            // FindRoomById must return the very object held in the tree, not an equal copy.
            Assert.Same(loadedRoom, bds.FindRoomById(room.Id));

            // The same rows are read straight from the local database, without the service.
            var db = DbManager.Instance;
            Assert.Equal(hotel.HotelId, (await db.GetProperties()).Single().HotelId);
            Assert.Equal(building.Id, (await db.GetBuildings(hotel.HotelId)).Single().Id);
            Assert.Equal(floor.Id, (await db.GetFloors(hotel.HotelId, building.Id)).Single().Id);
            Assert.Equal(room.Id, (await db.GetRooms(hotel.HotelId, building.Id, floor.Id)).Single().Id);
            // GetBooking is keyed by the building id.
            Assert.Equal(booking.Id, (await db.GetBooking(building.Id)).Single().Id);

            // The server gone at the next full reload: the program turns offline and reloads the
            // tree from the cache, which is still whole.
            Settings.Default.BaseURL = $"http://127.0.0.1:{FreePort()}/v2/";
            ServerManager.DeleteInstance();
            try
            {
                // The reload must not throw with the server gone; the test expects it to switch
                // offline and rebuild the tree from the local database.
                await bds.RefreshData(true);
                Assert.False(NetworkStatusManager.Instance.IsOnline);
                Assert.Equal(room.Id, bds.Properties.Single().Buildings.Single().Floors.Single().Rooms.Single().Id);
                Assert.Equal(hotel.HotelId, (await db.GetProperties()).Single().HotelId);
            }
            finally
            {
                // Init runs even when an assertion above fails, so later tests do not inherit the
                // unreachable address.
                Init();
            }
        }
    }

    [Collection("local")]
    public class BookingJobs
    {
        public BookingJobs() => Init();

        [Fact]
        public async Task Bookings_are_created_found_updated_and_deleted()
        {
            await SignedInStaff();
            var (hotel, building, _, room) = await NewTree();
            var booking = await NewBooking(hotel, room);
            // NewBooking puts the guest "Guest" and the note "late arrival" on a booking for the
            // given room.
            Assert.Equal(room.Id, booking.Room.Id);
            Assert.Equal("Guest", booking.user.Name);
            Assert.Equal("late arrival", booking.Desc);

            // A search from now to tomorrow, with building and room ids, finds the booking; a
            // search five to six days out with empty ids finds nothing.
            var found = await Sm.RequestGetBooking(hotel.HotelId, DateTime.Now, DateTime.Now.AddDays(1), building.Id, room.Id);
            Assert.Equal(booking.Id, found.Item2.Single().Id);
            Assert.Empty((await Sm.RequestGetBooking(hotel.HotelId, DateTime.Now.AddDays(5), DateTime.Now.AddDays(6), "", "")).Item2);

            // Moving check-out one day later goes through a full update, so guest, email, phone
            // and rooms are all sent again.
            var checkout = booking.CheckOut.AddDays(1);
            Assert.True((await Sm.RequestUpdateBooking(hotel.HotelId, booking.Id, "Guest", "g@example.com", "821055551234", "",
                new List<string> { room.Id }, booking.CheckIn, checkout)).Item1);
            var detail = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, booking.Id)).Item2;
            Assert.Equal(checkout, detail.CheckOut);
            Assert.Equal("g@example.com", detail.user.Email);

            Assert.True(await Sm.RequestDeleteBooking(hotel.HotelId, booking.Id));
            Assert.Equal((false, "404"), await Sm.RequestBookingDetail(hotel.HotelId, booking.Id));
        }

        [Fact]
        public async Task Door_assignment_gives_the_booking_common_rooms_and_installs_their_locks()
        {
            await SignedInStaff();
            var (hotel, building, _, room) = await NewTree();
            var booking = await NewBooking(hotel, room);
            Assert.True((await Sm.RequestBuildingEdit(hotel.HotelId, building.Id, building.Name, new List<CommonDoorModel> { new CommonDoorModel { Name = "Gate" } }, building.BuildTypeId)).Item1);
            var gate = (await Sm.RequestBuildings(hotel.HotelId)).Item2.Single().CommonRooms.Single();
            // RefId links a lock record to the door it belongs to.
            var gateLock = (await Sm.RequestDoorlock(hotel.HotelId, building.Id)).Item2.Single(l => l.RefId == gate.Id);
            Assert.False(gateLock.IsInstalled);
            Assert.False(string.IsNullOrEmpty(gateLock.DlSerial));
            Assert.True((await Sm.RequestBuildingEdit(hotel.HotelId, building.Id, building.Name, new List<CommonDoorModel>(), building.BuildTypeId)).Item1);
            Assert.Empty((await Sm.RequestBuildings(hotel.HotelId)).Item2.Single().CommonRooms);

            var doors = (await Sm.RequestCommonDoors(hotel.HotelId)).Item2;
            Assert.True(await Sm.RequestAssign(hotel.HotelId, booking.Id, doors.Select(d => d.Id).ToList(), null));
            var detail = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, booking.Id)).Item2;
            Assert.Equal(doors[0].Id, detail.CommonRooms.Single().Id);
            // With null for the building, the returned locks must still include the lobby's lock.
            var locks = (await Sm.RequestDoorlock(hotel.HotelId, null)).Item2;
            // Assigning the lobby to the booking must mark its lock, of type "commonroom", as
            // installed.
            Assert.Contains(locks, l => l.Type == "commonroom" && l.RefId == doors[0].Id && l.IsInstalled);
        }

        [Fact]
        public async Task A_guest_card_carries_the_numbers_the_card_layer_parses()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            var booking = await NewBooking(hotel, room);
            var lobby = (await Sm.RequestCommonDoors(hotel.HotelId)).Item2.Single();
            // The lobby is assigned first, so the guest card has a common-room bit to carry.
            Assert.True(await Sm.RequestAssign(hotel.HotelId, booking.Id, new List<string> { lobby.Id }, null));

            // Item2 is a ResponseGuestCard on success and an error code otherwise;
            // reply?.ToString() shows that code if ok is false.
            var (ok, reply) = await Sm.RequestGuestCard(hotel.HotelId, booking.Id, "Guest", "821055551234", true, booking.CheckIn, booking.CheckOut);
            Assert.True(ok, reply?.ToString());
            var card = (ResponseGuestCard)reply;
            Assert.NotEqual(0u, card.HotelId);
            Assert.NotEqual(0u, card.CardNo);
            // For the first card in this tree, building, floor and room indexes must all be 1 and
            // GuestSeq must be 1; CommonroomBits must be one byte equal to the lobby's CardIndex.
            Assert.Equal(1, card.BuildingId);
            Assert.Equal(0, card.PowerControlBits);
            Assert.Equal(new byte[] { (byte)lobby.CardIndex }, card.CommonroomBits);
            var guestRoom = card.Rooms.Single();
            // Convert.ToByte accepts whatever numeric or string type FloorIndex and RoomIndex
            // have, so the check holds whichever type they use.
            Assert.Equal(1, Convert.ToByte(guestRoom.FloorIndex));
            Assert.Equal(1, Convert.ToByte(guestRoom.RoomIndex));
            Assert.Equal(1, guestRoom.GuestSeq);
            // The room is fetched again from the server: issuing the card must have set IsIssued.
            Assert.True((await Sm.RequestGetRoom(hotel.HotelId, room.BuildingId, room.FloorId, room.Id)).Item2.IsIssued);

            // Deleting by card number must leave the booking with an empty Cards list.
            Assert.True(await Sm.RequestGuestCardDelete(hotel.HotelId, booking.Id, card.cardNo));
            var detail = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, booking.Id)).Item2;
            Assert.Empty(detail.Cards);
        }

        [Fact]
        public async Task A_mobile_key_gives_an_exchange_key_that_notify_sends_by_sms()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            // A phone number of its own lets LastSms find the message sent for this booking alone.
            var booking = await NewBooking(hotel, room, "821077770001");
            var (ok, reply) = await Sm.RequestExchageKey(hotel.HotelId, booking.Id, "Guest", "821077770001", true, booking.CheckIn, booking.CheckOut);
            Assert.True(ok);
            var key = (ResultExchangeKeyModel)reply;
            Assert.False(string.IsNullOrEmpty(key.Exchangekey));
            Assert.Equal(booking.Id, key.BookingId);

            // Notify must send the exchange key by SMS to the booking's phone, and the last
            // message to it must contain the key.
            Assert.True(await Sm.RequestNotifyMobileKey(hotel.HotelId, booking.Id, key.UserId));
            Assert.Contains(key.Exchangekey, LastSms("821077770001"));
            var detail = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, booking.Id)).Item2;
            Assert.Equal(key.UserId, detail.MobileKeys.Single().UserId);

            Assert.True(await Sm.RequestMobileKeyDelete(hotel.HotelId, booking.Id, key.UserId));
            // Once the mobile key is deleted, notify for its user id must fail.
            Assert.False(await Sm.RequestNotifyMobileKey(hotel.HotelId, booking.Id, key.UserId));
        }

        [Fact]
        public async Task A_pin_code_is_issued_and_notify_sends_it_by_sms()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            var booking = await NewBooking(hotel, room, "821077770002");
            var request = new RequestPinCodeV2 { Phone = "821077770002", UserName = "Guest", Type = "hour", IsNew = true };
            // SetCheckInOut puts the booking's check-in and check-out on the request.
            request.SetCheckInOut(booking.CheckIn, booking.CheckOut);

            var (ok, reply) = await Sm.RequestPincodeIssue(hotel.HotelId, booking.Id, request);
            Assert.True(ok);
            var pin = (ResultExchangeKeyModel)reply;
            Assert.Matches("^[0-9]{6}$", pin.Pincode);
            Assert.Equal("hour", pin.PincodeType);

            Assert.True(await Sm.RequestNotifyPinCode(hotel.HotelId, booking.Id, pin.PinCodeId));
            Assert.Contains(pin.Pincode, LastSms("821077770002"));
            // A second notify that also passes a one-item list must succeed too.
            Assert.True(await Sm.RequestNotifyPinCode(hotel.HotelId, booking.Id, pin.PinCodeId, new List<string> { "0" }));
            var detail = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, booking.Id)).Item2;
            Assert.Equal(pin.Pincode, detail.Pincodes.Single().Pincode);
        }
    }

    [Collection("local")]
    public class StaffJobs
    {
        public StaffJobs() => Init();

        /// <summary>
        /// Adds a staff member under a new number and finds them in the staff list by that number;
        /// Single throws if there is no match or more than one.
        /// </summary>
        static async Task<StaffModel> NewStaff(PropertyModel hotel, string role = "housekeeping")
        {
            var phone = NewPhone();
            Assert.True(await Sm.RequestStaffAdd(hotel.HotelId, phone, "Choi", role));
            return (await Sm.RequestStaffList(hotel.HotelId)).Item2.Single(s => s.PhoneNumber == phone);
        }

        [Fact]
        public async Task Staff_are_added_edited_and_deleted()
        {
            await SignedInStaff();
            var hotel = await NewHotel();
            var staff = await NewStaff(hotel);
            Assert.Equal("housekeeping", staff.Role);
            // Two staff members: the signed-in creator of the hotel and the one just added.
            Assert.Equal(2, (await Sm.RequestStaffList(hotel.HotelId)).Item2.Count);

            var (edited, _) = await Sm.RequestStaffEdit(hotel.HotelId, staff.PhoneNumber, "Choi J", "manager", staff.ID);
            Assert.True(edited);
            var again = (await Sm.RequestStaffList(hotel.HotelId)).Item2.Single(s => s.ID == staff.ID);
            Assert.Equal("manager", again.Role);
            Assert.Equal("Choi J", again.Name);

            Assert.True(await Sm.RequestStaffDelete(hotel.HotelId, staff.ID));
            Assert.DoesNotContain((await Sm.RequestStaffList(hotel.HotelId)).Item2, s => s.ID == staff.ID);
        }

        [Fact]
        public async Task Staff_keys_of_each_kind_carry_hex_numbers_and_can_be_cancelled()
        {
            await SignedInStaff();
            var (hotel, building, floor, _) = await NewTree();
            var staff = await NewStaff(hotel);
            var start = Whole(DateTime.Now);
            var end = start.AddDays(30);

            var issued = new List<(bool status, StaffKeyModel data)>
            {
                await Sm.RequestStaffMasterCard(hotel.HotelId, staff.ID, start, end, true),
                await Sm.RequestStaffOpeningCard(hotel.HotelId, staff.ID, start, end, true),
                await Sm.RequestStaffBleCard(hotel.HotelId, staff.ID, start, end, true),
                await Sm.RequestStaffInitCard(hotel.HotelId, staff.ID, start, end, true),
                await Sm.RequestStaffBuildingCard(hotel.HotelId, new RequestStaffCard(staff.ID, start, end, true, new List<string> { building.Id })),
                await Sm.RequestStaffFloorCard(hotel.HotelId, new RequestStaffCard(staff.ID, start, end, true, building.Id, new List<string> { floor.Id })),
                await Sm.RequestStaffCleanDone(hotel.HotelId, new RequestStaffCard(staff.ID, start.Toiso8601(), end.Toiso8601(), false)),
                await Sm.RequestStaffDeletePinCodeCard(hotel.HotelId, staff.ID, start, end),
                await Sm.RequestStaffPinCodeLockClearCard(hotel.HotelId, staff.ID, start, end),
            };
            Assert.All(issued, k =>
            {
                Assert.True(k.status);
                // The conversions are checks in themselves: Convert.ToUInt32 with base 16 throws
                // on a string that is not hex or is longer than eight digits; "1A2B3C4D" parses,
                // "XYZ" throws.
                Convert.ToUInt32(k.data.HotelPassword, 16);
                // Only the first eight characters of CardNumber are parsed; Substring throws if
                // the string is shorter.
                Convert.ToUInt32(k.data.CardNumber.Substring(0, 8), 16);
                // Comparing parsed numbers rather than strings ignores case and leading zeros, so
                // "00ab12cd" and "AB12CD" match.
                Assert.Equal(Convert.ToUInt32(staff.ID.Substring(0, 8), 16), Convert.ToUInt32(k.data.UserId, 16));
                // The start time that comes back, converted to local time, must equal start
                // exactly.
                Assert.Equal(start, k.data.Start.ToLocalTime());
                Assert.Equal(staff.ID, k.data.Grantee.Id);
            });
            Assert.Equal(new[] { "cardkey_master", "cardkey_opening", "cardkey_ble", "cardkey_init", "cardkey_building",
                "cardkey_floor", "cardkey_cleandone", "cardkey_pincode_delete", "cardkey_pincode_lock_clear" }, issued.Select(k => k.data.Type));
            // Index 4 is the building card and index 5 the floor card: the building card's bits
            // must list the building's CardIndex, and the floor card must carry that index along
            // with the floor's Index in FloorBits.
            Assert.Equal(new List<int> { building.CardIndex }, issued[4].data.BuidlingBits);
            Assert.Equal(building.CardIndex, issued[5].data.BuidlingIndex);
            Assert.Equal(new List<int> { floor.Index }, issued[5].data.FloorBits);

            var listed = (await Sm.RequestStaffKeys(hotel.HotelId)).Item2;
            // Nine keys, one for each call above; deleting the first one must leave eight.
            Assert.Equal(9, listed.Count);
            Assert.Equal((true, (string)null), await Sm.RequestStaffKeysDelete(hotel.HotelId, listed[0].Id));
            Assert.Equal(8, (await Sm.RequestStaffKeys(hotel.HotelId)).Item2.Count);
        }

        [Fact]
        public async Task A_staff_mobile_key_is_issued_and_sent_by_sms()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            var staff = await NewStaff(hotel, "manager");
            var lobby = (await Sm.RequestCommonDoors(hotel.HotelId)).Item2.Single();
            var start = Whole(DateTime.Now);

            // The mobile key covers the room and the lobby for seven days from start.
            var (ok, key) = await Sm.RequestStaffMobileKey(hotel.HotelId, staff.ID, start, start.AddDays(7), false,
                new List<string> { room.Id }, new List<string> { lobby.Id });
            Assert.True(ok);
            Assert.False(string.IsNullOrEmpty(key.Exchangekey));

            // RequestSMS sends free text, so the test writes the message itself with the key in
            // it.
            Assert.True(await Sm.RequestSMS(hotel.HotelId, staff.PhoneNumber, "Mobile key [" + key.Exchangekey + "]"));
            Assert.Contains(key.Exchangekey, LastSms(staff.PhoneNumber));

            var listed = (await Sm.RequestStaffKeys(hotel.HotelId)).Item2.Single();
            // FindRoomIdForMobileKey must find the room, and the key's common rooms must be only
            // the lobby.
            Assert.Equal(room.Id, listed.FindRoomIdForMobileKey());
            Assert.Equal("Lobby", listed.CommonRooms.Single().Name);
            // MobileKeyCount is a string, "1" for the one key issued.
            Assert.Equal("1", (await Sm.RequestStaffList(hotel.HotelId)).Item2.Single(s => s.ID == staff.ID).MobileKeyCount);
        }

        [Fact]
        public async Task A_tenant_prohibit_card_is_issued_and_shows_in_the_history()
        {
            await SignedInStaff();
            var (hotel, building, _, _) = await NewTree();
            var start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
            var request = new RequestTenantProhibit(hotel.HotelId) { BuildingId = building.Id, Start = start, End = start.AddDays(1) };
            // Two tenant cards are added by their NumberHex strings; card.Numbers must return them
            // as ushort values in the same order.
            request.TenantCardNumbers.AddRange(new[] { new TenantCardModel(0x1234).NumberHex, new TenantCardModel(0xABCD).NumberHex });

            var (ok, card) = await Sm.RequestTenantProhibitCard(request);
            Assert.True(ok);
            Assert.NotEqual(0u, card.HotelId);
            Assert.NotEqual(0u, card.CardNo);
            Assert.Equal(new List<ushort> { 0x1234, 0xABCD }, card.Numbers);
            Assert.Equal(start, card.Start.ToLocalTime());

            var (found, history) = await Sm.GetTenantProhibitCard(hotel.HotelId);
            Assert.True(found);
            // The history order is not asserted; sorting puts 0x1234 (4660) before 0xABCD (43981).
            Assert.Equal(new ushort[] { 0x1234, 0xABCD }, history.Items.Select(i => i.Number).OrderBy(n => n));
            // Every history entry must carry the issued card's cardNo.
            Assert.All(history.Items, i => Assert.Equal(card.cardNo, i.cardNo));

            // A server that reports more entries than it returns: paging ends at the empty page.
            var port = FreePort();
            // The listener answers every request under /v2/ on a port from FreePort.
            var liar = new HttpListener();
            liar.Prefixes.Add($"http://127.0.0.1:{port}/v2/");
            liar.Start();
            _ = Task.Run(async () =>
            {
                while (liar.IsListening)
                {
                    var c = await liar.GetContextAsync();
                    // A request without an offset query parameter gets two empty items, and any
                    // request with offset gets none, while total always says 5; only stopping at
                    // an empty page ends the loop.
                    var items = c.Request.QueryString["offset"] == null ? "{},{}" : "";
                    var body = Encoding.UTF8.GetBytes("{\"total\":5,\"items\":[" + items + "]}");
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    // Closing the response after each write ends that reply so the client can read
                    // it.
                    c.Response.Close();
                }
            });
            try
            {
                Settings.Default.BaseURL = $"http://127.0.0.1:{port}/v2/";
                ServerManager.DeleteInstance();
                var paging = Sm.GetTenantProhibitCard(hotel.HotelId);
                // If the paging call is still running after ten seconds, WhenAny returns the delay
                // task and Assert.Same fails, instead of the test hanging.
                Assert.Same(paging, await Task.WhenAny(paging, Task.Delay(10000)));
                // Only the two items from the first page are kept.
                Assert.Equal(2, (await paging).Item2.Items.Count);
            }
            finally
            {
                // Close stops the listener even when an assertion fails; the loop's pending
                // GetContextAsync then fails inside the task that was discarded.
                liar.Close();
                Init();
            }
        }
    }

    [Collection("local")]
    public class ReportJobs
    {
        public ReportJobs() => Init();

        static async Task<List<ReportModel>> Report(PropertyModel hotel, string type)
        {
            // The third part of the RequestReport result is not used.
            var (ok, items, _) = await Sm.RequestReport(hotel.HotelId, type);
            Assert.True(ok);
            // Every entry's CreateTime must fall between five minutes ago and one minute from now;
            // .Value throws if an entry has none.
            Assert.All(items, i => Assert.InRange(i.CreateTime.Value, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1)));
            return items;
        }

        [Fact]
        public async Task The_facility_report_lists_property_changes_across_pages()
        {
            await SignedInStaff("Admin");
            var (hotel, building, floor, _) = await NewTree();
            // The hotel's common rooms are sent back unchanged, so name and address are the only
            // changes.
            await Sm.RequestUpdateHotel(new RequestCreateHotel("Renamed", "KR", "Asia/Seoul", "1 Main St", hotel.CommonRooms), hotel.HotelId);
            // Adds 55 rooms named "200" to "254"; the format pads i to two digits, so i = 7 gives
            // "207".
            for (int i = 0; i < 55; i++) Assert.True(await Sm.RequestRoomAdd(hotel.HotelId, building.Id, floor.Id, $"2{i:00}"));

            var items = await Report(hotel, "facility");
            // The first five entries come from NewTree and the rename, in that order; no floor
            // entry is expected among them.
            Assert.Equal(new[] { "create hotel", "create commonroom", "create building", "create room", "update hotel" },
                items.Take(5).Select(i => i.Operation));
            var update = items[4];
            Assert.Equal("name", update.JsonDiff[0].key);
            Assert.Equal("Renamed", update.JsonDiff[0].newValue);
            Assert.Equal("Admin", update.ActorName);
            Assert.Equal("PC", update.Application);
            // 56 is the 55 rooms added here plus the one NewTree created.
            Assert.Equal(56, items.Count(i => i.Operation == "create room"));
        }

        [Fact]
        public async Task The_staff_report_lists_permissions_and_staff_keys()
        {
            await SignedInStaff();
            var hotel = await NewHotel();
            var phone = NewPhone();
            await Sm.RequestStaffAdd(hotel.HotelId, phone, "Han", "housekeeping");
            var staff = (await Sm.RequestStaffList(hotel.HotelId)).Item2.Single(s => s.PhoneNumber == phone);
            await Sm.RequestStaffEdit(hotel.HotelId, phone, "Han", "manager", staff.ID);
            var key = (await Sm.RequestStaffMasterCard(hotel.HotelId, staff.ID, DateTime.Now, DateTime.Now.AddDays(1), true)).data;
            await Sm.RequestStaffKeysDelete(hotel.HotelId, key.Id);
            await Sm.RequestStaffDelete(hotel.HotelId, staff.ID);

            var items = await Report(hotel, "staff");
            // The five staff actions above must appear in order, and nothing else.
            Assert.Equal(new[] { "grant staff", "update staff", "issue staffkey", "cancel staffkey", "revoke staff" }, items.Select(i => i.Operation));
            // The update entry's first diff must be the role change.
            Assert.Equal("role", items[1].JsonDiff[0].key);
            Assert.Equal("cardkey_master", items[2].KeyType);
            Assert.Equal("Han", items[2].GranteeName);
            // DateTime.Parse throws unless start_at holds a readable date.
            Assert.NotNull(DateTime.Parse(items[2].JsonContext.start_at));
        }

        [Fact]
        public async Task The_key_reports_list_guest_keys_and_mobile_keys()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            var booking = await NewBooking(hotel, room, "821077770003");
            var card = (ResponseGuestCard)(await Sm.RequestGuestCard(hotel.HotelId, booking.Id, "Guest", "821077770003", true, booking.CheckIn, booking.CheckOut)).Item2;
            await Sm.RequestExchageKey(hotel.HotelId, booking.Id, "Guest", "821077770003", true, booking.CheckIn, booking.CheckOut);
            await Sm.RequestGuestCardDelete(hotel.HotelId, booking.Id, card.cardNo);

            var keys = await Report(hotel, "userkey");
            Assert.Equal(new[] { "issue cardkey", "issue mobilekey", "cancel cardkey" }, keys.Select(i => i.Operation));
            Assert.Equal(new[] { "cardkey", "mobilekey", "cardkey" }, keys.Select(i => i.KeyType));
            // Every key entry names room "101".
            Assert.All(keys, i => Assert.Equal("101", i.RoomNames));
            Assert.Equal("Guest", keys[0].GranteeName);
            Assert.Equal("1", keys[0].UserKeySeq);

            // The user_mobilekey report must hold one entry, with the guest as actor, found by
            // name and phone number.
            var mobile = (await Report(hotel, "user_mobilekey")).Single();
            Assert.Equal("Guest", mobile.ActorName);
            Assert.Equal("821077770003", mobile.ActorPhoneNumber);
            Assert.Equal("A", mobile.BuildingName);
        }
    }

    [Collection("local")]
    public class WebRules
    {
        public WebRules() => Init();

        /// <summary>
        /// Reads the error code from the response body; ?. passes a null Content on when the
        /// response itself is null.
        /// </summary>
        static string Code(RestSharp.RestResponse response) => ServerManager.JsonDeserialize<ResponseMessage>(response?.Content).Code;

        [Fact]
        public async Task Sign_in_and_verification_errors_reach_the_login_and_certify_pages_as_codes()
        {
            var (phone, _, _) = await SignedInStaff();
            // A wrong password answers 401 and an unknown number answers 404.
            Assert.Equal("401", Code(await Sm.RequestSignIn(phone, "wrong")));
            Assert.Equal("404", Code(await Sm.RequestSignIn(NewPhone(), "whatever")));
            // PhoneCertifyControl: a signed-up number asked for sign-up, an unknown one for reset.
            Assert.Equal("422", Code(await Sm.RequestVerificationCode(phone, DateTime.Now.AddMinutes(2), false, false)));
            Assert.Equal("422", Code(await Sm.RequestVerificationCode(NewPhone(), DateTime.Now.AddMinutes(2), false, true)));
            // A wrong code, here "000000", answers 422.
            Assert.Equal("422", Code(await Sm.RequestVerificationToken(phone, "000000", DateTime.Now.AddMinutes(3))));
        }

        [Fact]
        public async Task Withdrawal_errors_are_400_401_and_422()
        {
            var (_, password, _) = await SignedInStaff();
            // An empty password answers 400, a wrong one 401, and the right one 422 once the
            // account owns a hotel.
            Assert.Equal((false, "400"), await Sm.RequestSignOut(""));
            Assert.Equal((false, "401"), await Sm.RequestSignOut("wrong"));
            await NewHotel();
            Assert.Equal((false, "422"), await Sm.RequestSignOut(password));
        }

        [Fact]
        public async Task A_second_hotel_building_or_card_that_clashes_is_409()
        {
            await SignedInStaff();
            var (hotel, building, _, room) = await NewTree();
            // A second hotel with the same name answers 409, and so does a second building with
            // the same name.
            Assert.Equal("409", Code(await Sm.RequestCreateHotel(new RequestCreateHotel(hotel.Name, "KR", "Asia/Seoul", "", new List<CommonDoorModel>()))));
            Assert.Equal((false, "409"), await Sm.RequestBuildingAdd(hotel.HotelId, building.Name, new List<CommonDoorModel>(), building.BuildTypeId));
            var booking = await NewBooking(hotel, room);
            // A guest card whose check-out runs three days past the booking's must answer 409.
            var (ok, code) = await Sm.RequestGuestCard(hotel.HotelId, booking.Id, "Guest", "821055551234", true, booking.CheckIn, booking.CheckOut.AddDays(3));
            Assert.False(ok);
            Assert.Equal("409", code);
        }

        [Fact]
        public async Task A_booking_that_clashes_with_another_is_422_on_create_and_update()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            var booking = await NewBooking(hotel, room);
            var rooms = new List<string> { room.Id };
            // The same room booked for the same span moved by one hour overlaps, so the create
            // answers 422.
            var clash = await Sm.RequestBookingCreate(hotel.HotelId, "Other", "", "821055550000", "", rooms,
                booking.CheckIn.AddHours(1), booking.CheckOut.AddHours(1));
            Assert.False(clash.Item1);
            Assert.Equal("422", clash.Item2);

            // A booking that starts exactly at the first one's check-out is accepted: back-to-back
            // stays do not clash.
            var later = (BookingModel)(await Sm.RequestBookingCreate(hotel.HotelId, "Other", "", "821055550000", "", rooms,
                booking.CheckOut, booking.CheckOut.AddDays(1))).Item2;
            // Moving that booking to start an hour before the first one's check-out overlaps, so
            // the update answers 422.
            var moved = await Sm.RequestUpdateBooking(hotel.HotelId, later.Id, "Other", "", "821055550000", "", rooms,
                booking.CheckOut.AddHours(-1), booking.CheckOut.AddDays(1));
            Assert.False(moved.Item1);
            Assert.Equal("422", moved.Item2);

            // Overwriting, as Settings.OverwritePreviousBooking asks, replaces the clashing booking.
            var over = await Sm.RequestBookingCreate(hotel.HotelId, "Other", "", "821055550000", "", rooms,
                booking.CheckIn, booking.CheckOut, true);
            Assert.True(over.Item1);
            // The expected tuple's second part is cast to object to match the (bool, object)
            // result of RequestBookingDetail.
            Assert.Equal((false, (object)"404"), await Sm.RequestBookingDetail(hotel.HotelId, booking.Id));
        }

        [Fact]
        public async Task Deleting_what_still_holds_rooms_or_issued_keys_is_422()
        {
            await SignedInStaff();
            var (hotel, building, floor, room) = await NewTree();
            // A floor that still holds a room answers 422, and so does a hotel that still has its
            // tree.
            Assert.Equal((false, "422"), await Sm.RequestFloorDelete(hotel.HotelId, building.Id, floor.Id));
            Assert.Equal("422", Code(await Sm.RequestDeleteHotel(hotel.HotelId)));

            var booking = await NewBooking(hotel, room);
            // Once a guest card is issued, deleting the room or its building answers 422.
            Assert.True((await Sm.RequestGuestCard(hotel.HotelId, booking.Id, "Guest", "821055551234", true, booking.CheckIn, booking.CheckOut)).Item1);
            Assert.Equal((false, "422"), await Sm.RequestRoomDelete(hotel.HotelId, building.Id, floor.Id, room.Id));
            Assert.Equal((false, "422"), await Sm.RequestBuildingDelete(hotel.HotelId, building.Id));
        }

        [Fact]
        public async Task Too_many_pin_codes_is_422_as_the_pin_page_reads_it()
        {
            await SignedInStaff();
            var (hotel, _, _, room) = await NewTree();
            var booking = await NewBooking(hotel, room);
            object code = null;
            // Issues up to six pin codes and keeps the reply of the first failure; if all six
            // succeed, code stays null and the assertion fails.
            for (int i = 0; i < 6; i++)
            {
                var request = new RequestPinCodeV2 { Phone = "821055551234", UserName = "Guest", Type = "hour" };
                request.SetCheckInOut(booking.CheckIn, booking.CheckOut);
                var (ok, reply) = await Sm.RequestPincodeIssue(hotel.HotelId, booking.Id, request);
                if (!ok) { code = reply; break; }
            }
            Assert.Equal("422", code);
        }

        [Fact]
        public async Task A_staff_key_another_manager_issued_cannot_be_deleted_403()
        {
            var master = await SignedInStaff("Master");
            var hotel = await NewHotel();
            var other = NewPhone();
            Assert.True(await Sm.RequestStaffAdd(hotel.HotelId, other, "Manager", "manager"));
            var staff = (await Sm.RequestStaffList(hotel.HotelId)).Item2;
            var managerId = staff.Single(s => s.PhoneNumber == other).ID;
            // The key is issued while the master is signed in, so the master is its issuer.
            var key = (await Sm.RequestStaffOpeningCard(hotel.HotelId, managerId, DateTime.Now, DateTime.Now.AddDays(1), true)).data;

            // The manager signs up with the number the master added, and tries to cancel the key.
            var token = await VerifiedToken(other, false);
            // The manager signs up with the very number the master added.
            Assert.True((await Sm.RequestRegistStaff(token, "Manager", other, "pw-m")).IsSuccessful);
            await SignIn(other, "pw-m");
            // The manager may not cancel the key the master issued, so the call answers 403.
            Assert.Equal((false, "403"), await Sm.RequestStaffKeysDelete(hotel.HotelId, key.Id));
            // A key issued while the manager is signed in can be cancelled by the manager.
            var own = (await Sm.RequestStaffOpeningCard(hotel.HotelId, managerId, DateTime.Now, DateTime.Now.AddDays(1), false)).data;
            Assert.Equal((true, (string)null), await Sm.RequestStaffKeysDelete(hotel.HotelId, own.Id));
        }

        /// <summary>Points the client at another address for the body, then back at the stand-in.</summary>
        static async Task Elsewhere(string baseUrl, Session session, Func<Task> body)
        {
            Settings.Default.BaseURL = baseUrl;
            ServerManager.DeleteInstance();
            // The session is set again after DeleteInstance, so the calls in body go out under it.
            Sm.Session = session;
            try { await body(); }
            finally
            {
                Init();
                Sm.Session = session;
            }
            // Confirms that calls work again once the address is restored.
            Assert.True((await Sm.RequestHotels()).Item1);
        }

        [Fact]
        public async Task A_server_that_does_not_answer_turns_the_client_offline_and_the_call_fails()
        {
            var (_, _, session) = await SignedInStaff();
            // Takes connections and never answers: ServerManager gives up after its 30 s.
            var silent = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var held = new List<System.Net.Sockets.Socket>();
            // Each accepted socket is kept in held, so connections stay open without an answer;
            // the catch ends the loop when Stop makes AcceptSocketAsync throw.
            _ = Task.Run(async () => { try { while (true) held.Add(await silent.AcceptSocketAsync()); } catch (Exception) { } });
            try
            {
                await Elsewhere($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/v2/", session, async () =>
                {
                    var hotels = await Sm.RequestHotels();
                    Assert.False(hotels.Item1);
                    // The failed call returns false with a null list, and the client is marked
                    // offline.
                    Assert.Null(hotels.Item2);
                    Assert.False(NetworkStatusManager.Instance.IsOnline);
                });
            }
            finally
            {
                silent.Stop();
                // The held sockets are closed after the listener stops, so no connection outlives
                // the test.
                held.ForEach(h => h.Close());
            }
        }

        [Fact]
        public async Task A_refused_connection_fails_the_calls_and_the_status_check_turns_offline_until_the_server_answers()
        {
            var (phone, password, session) = await SignedInStaff();
            var hotel = await NewHotel();
            await Elsewhere($"http://127.0.0.1:{FreePort()}/v2/", session, async () =>
            {
                Assert.False((await Sm.RequestHotels()).Item1);
                // A null response counts as not successful, through ?. and ?? false.
                Assert.False((await Sm.RequestSignIn(phone, password))?.IsSuccessful ?? false);
                Assert.False((await Sm.RequestBuildingAdd(hotel.HotelId, "B", new List<CommonDoorModel>(), "1")).Item1);
                // Building and room calls also fail, with ids that are never checked because
                // nothing answers.
                Assert.False(await Sm.RequestRoomAdd(hotel.HotelId, "b", "f", "101"));
                // BindingDataService.RefreshProperty asks this before loading anything.
                Assert.False(await NetworkStatusManager.Instance.CheckStatus());
                Assert.False(NetworkStatusManager.Instance.IsOnline);
            });
            // Offline after a timeout, the server up again: the property list's check brings it back.
            NetworkStatusManager.Instance.SetOffLine();
            Assert.True(await NetworkStatusManager.Instance.CheckStatus());
            Assert.True(NetworkStatusManager.Instance.IsOnline);
        }
    }
}
