/*
 * Runs DbManager's local SQLite store against the data folder TestEnv.Init prepares. The tests
 * cover a failed database creation under another writer's lock, saving and restoring Settings, the
 * offline sign-in table, bookings with their per-room overlap refusal, and the property tree
 * cache. Each test writes through DbManager.Instance and checks what the matching getter reads
 * back. The singleton, the database file and Settings.Default are shared by every test here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using Xunit;

namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// The "local" collection is shared with PropertyScreensTests, so xUnit never runs the two
    /// classes in parallel over the same singletons, Settings.Default and data folder.
    /// </summary>
    [Collection("local")]
    public class DbManagerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so TestEnv.Init runs before every one of them.
        /// </summary>
        public DbManagerTests() => TestEnv.Init();

        [Fact]
        public void Creating_the_database_while_another_program_writes_to_it_reports_failure()
        {
            // The file path as DbManager builds it; the other writer holds the write lock.
            using (var other = new SQLiteConnection($"Data Source={Global.DATA_PATH_PREFIX}data\\sydelix_multifamily.db;Default Timeout=1"))
            {
                other.Open();
                // BEGIN IMMEDIATE takes SQLite's write lock at once, so a write from DbManager's
                // own connection has to wait and fail. CreateDB must answer that with false, since
                // a throw would fail the test.
                new SQLiteCommand("BEGIN IMMEDIATE", other).ExecuteNonQuery();
                Assert.False(DbManager.Instance.CreateDB(""));
                // Rolling back frees the lock, and the same call then succeeds, so the earlier
                // false came from the lock alone.
                new SQLiteCommand("ROLLBACK", other).ExecuteNonQuery();
            }
            Assert.True(DbManager.Instance.CreateDB(""));
        }

        [Fact]
        public async Task Settings_written_by_UpSert_are_read_back_over_the_current_ones()
        {
            var db = DbManager.Instance;
            Settings.Default.PhoneNumber = "+821012345678";
            Settings.Default.Port = "5010";
            Settings.Default.ServerMode = true;
            Assert.True(await db.UpSertSettings(Settings.Default));
            Assert.True(await db.IsSettingsRecordExist());

            // Different values are set before the read, so a GetSettings that changed nothing
            // would fail the three checks below.
            Settings.Default.PhoneNumber = "changed";
            Settings.Default.Port = "1";
            Settings.Default.ServerMode = false;
            // GetSettings fills the object it is given in place, which is why the stored values
            // show up on Settings.Default itself.
            Assert.True(await db.GetSettings(Settings.Default));

            Assert.Equal("+821012345678", Settings.Default.PhoneNumber);
            Assert.Equal("5010", Settings.Default.Port);
            Assert.True(Settings.Default.ServerMode);
        }

        [Fact]
        public async Task Offline_login_accepts_the_stored_password_only()
        {
            var db = DbManager.Instance;
            Assert.True(await db.InsertSession("staff-1", "+821055550000", "secret-1", "key-1", DateTime.Now, "Kim"));

            Assert.True(await db.RequestLogin("+821055550000", "secret-1"));
            Assert.False(await db.RequestLogin("+821055550000", "wrong"));
            // The right password on an unknown phone also fails, so the check is on the phone and
            // password together.
            Assert.False(await db.RequestLogin("+821099999999", "secret-1"));
            // RequestLoginEx matches on the key stored as InsertSession's fourth argument instead
            // of the phone.
            Assert.True(await db.RequestLoginEx("key-1", "secret-1"));
            Assert.False(await db.RequestLoginEx("key-1", "wrong"));

            // A second sign-in on the same phone replaces the stored password.
            Assert.True(await db.InsertSession("staff-1", "+821055550000", "secret-2", "key-2", DateTime.Now, "Kim"));
            Assert.False(await db.RequestLogin("+821055550000", "secret-1"));
            Assert.True(await db.RequestLogin("+821055550000", "secret-2"));
            // GetSession looks the record up by phone and keeps the name given on sign-in.
            Assert.Equal("Kim", (await db.GetSession("+821055550000")).Name);
        }

        [Fact]
        public async Task Booking_is_inserted_read_refused_on_overlap_updated_and_deleted()
        {
            var db = DbManager.Instance;
            var start = DateTime.Today.AddDays(1).AddHours(15);
            var end = start.AddHours(20);
            // Starts at 15:00 tomorrow and lasts 20 hours, so it ends at 11:00 the day after.
            Assert.True(await db.InsertBooking("bk-1", "b-9", start, end, DateTime.Now, DateTime.Now, "u-1", "r-1", "101", "Lee", "+821011112222", "lee@example.com", "late"));

            // Every connection a read opens is closed when its reader is.
            var open = new HashSet<object>();
            // Changed is a static event over every SQLiteConnection, so it sees the connections
            // GetBooking opens inside DbManager. The set holds the ones opened and not yet closed.
            SQLiteConnectionEventHandler count = (s, e) =>
            {
                if (e.EventType == SQLiteConnectionEventType.Opened) open.Add(s);
                if (e.EventType == SQLiteConnectionEventType.Closed) open.Remove(s);
            };
            SQLiteConnection.Changed += count;
            var read = (await db.GetBooking("b-9", "r-1")).Single();
            // The handler is unhooked right after the read so that connections opened elsewhere
            // stay out of the count.
            SQLiteConnection.Changed -= count;
            Assert.Empty(open);
            Assert.Equal("bk-1", read.Id);
            Assert.Equal("101", read.Room.Name);
            Assert.Equal(start, read.CheckIn);
            Assert.Equal(end, read.CheckOut);
            Assert.Equal("Lee", read.user.Name);
            Assert.Equal("+821011112222", read.user.Phone);
            Assert.Equal("late", read.Desc);

            // A booking whose check-in falls inside the first one is refused; another room is not.
            Assert.False(await db.InsertBooking("bk-2", "b-9", start.AddHours(2), end.AddHours(5), DateTime.Now, DateTime.Now, "u-2", "r-1", "101", "Park", "", "", ""));
            Assert.True(await db.InsertBooking("bk-3", "b-9", start.AddHours(2), end.AddHours(5), DateTime.Now, DateTime.Now, "u-3", "r-2", "102", "Park", "", "", ""));

            // Moves both times a day later and renames the guest. The read below finds the change
            // on the same row, still under the same building and room.
            Assert.True(await db.UpdateBooking("bk-1", "Lee Min", "", "+821033334444", start.AddDays(1), end.AddDays(1), ""));
            read = (await db.GetBooking("b-9", "r-1")).Single();
            Assert.Equal(start.AddDays(1), read.CheckIn);
            Assert.Equal("Lee Min", read.user.Name);

            Assert.True(await db.DeleteBooking("bk-1"));
            // After the delete, room r-1 has no booking. The query without a room still returns
            // bk-3 on r-2, so the second argument narrows the result to one room.
            Assert.Empty(await db.GetBooking("b-9", "r-1"));
            Assert.Single(await db.GetBooking("b-9"));
        }

        [Fact]
        public async Task Cache_written_by_InsertPropertyAsync_is_read_back()
        {
            var room = new RoomModel { Id = "r-1", Name = "101", HotelId = "h-1", BuildingId = "b-1", FloorId = "f-1", Status = "installed", MobileStatus = "none", CardStatus = "issued", CardIndex = 3, FloorIndex = 1 };
            var floor = new FloorModel { Id = "f-1", Name = "1F", PropertyId = "h-1", BuildingId = "b-1", Index = 1, Rooms = new ObservableCollection<RoomModel> { room } };
            var building = new BuildingModel { Id = "b-1", Name = "Tower A", PropertyId = "h-1", CardIndex = 2 };
            building.Floors.Add(floor);
            var property = new PropertyModel { HotelId = "h-1", Name = "Green Court", Role = "master", Country = "KR", Timezone = "Asia/Seoul", CheckInHour = 15, CheckOutHour = 11, CommonRooms = new List<CommonDoorModel> { new CommonDoorModel { Id = "c-1", Name = "Lobby", HotelId = "h-1", CardIndex = 1 } } };
            property.Buildings.Add(building);

            // The whole nested tree (property, common doors, building, floor, room) goes in with
            // one call. Each level is then read back by its own getter, keyed by the parent ids.
            await DbManager.Instance.InsertPropertyAsync(new List<PropertyModel> { property });

            var p = (await DbManager.Instance.GetProperties()).Single(x => x.HotelId == "h-1");
            Assert.Equal("Green Court", p.Name);
            Assert.Equal("Asia/Seoul", p.Timezone);
            Assert.Equal(15, p.CheckInHour);
            Assert.Equal("Lobby", (await DbManager.Instance.GetCommonRooms("h-1")).Single().Name);
            Assert.Equal("Tower A", (await DbManager.Instance.GetBuildings("h-1")).Single().Name);
            Assert.Equal(1, (await DbManager.Instance.GetFloors("h-1", "b-1")).Single().Index);
            var r = (await DbManager.Instance.GetRooms("h-1", "b-1", "f-1")).Single();
            Assert.Equal("101", r.Name);
            Assert.Equal(3, r.CardIndex);
            // IsEnable was never set on the model above, yet the room read from the cache reports
            // true.
            Assert.True(r.IsEnable);
        }
    }
}
