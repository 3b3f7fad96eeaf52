using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using Xunit;

namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// Starts the ApiServer stand-in once, on a free loopback port, points Settings.BaseURL at it
    /// and rebuilds the ServerManager so it reads that address; the local data stays in TestEnv's
    /// temp HOME. The helpers make staff accounts and property trees through ServerManager, the
    /// way the view models do.
    /// </summary>
    public static class ApiFixture
    {
        static readonly Lazy<ApiServer.Server> _server = new Lazy<ApiServer.Server>(() =>
        {
            TestEnv.Init();
            var server = new ApiServer.Server();
            server.Start($"http://127.0.0.1:{FreePort()}/v2/");
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Stop();
            return server;
        });

        public static ApiServer.Server Server => _server.Value;

        /// <summary>Called by each test class: server up, BaseURL on it, client online.</summary>
        public static void Init()
        {
            Settings.Default.BaseURL = Server.BaseUrl;
            ServerManager.DeleteInstance();
            NetworkStatusManager.Instance.IsOnline = true;
        }

        public static ServerManager Sm => ServerManager.GetInstance();

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static readonly Random _random = new Random();

        /// <summary>A fresh Korean mobile number in the E.164 digits the view models send.</summary>
        public static string NewPhone() => "8210" + _random.Next(20000000, 49999999); // 010-2xxx..4xxx: valid mobile numbers

        /// <summary>The last SMS the stand-in sent to this number.</summary>
        public static string LastSms(string phone) => Server.Outbox.Last(m => m.Key == phone).Value;

        /// <summary>Requests a code as PhoneCertifyControl does, reads it from the SMS and trades it for a token.</summary>
        public static async Task<string> VerifiedToken(string phone, bool needSignUp)
        {
            var sent = await Sm.RequestVerificationCode(phone, DateTime.Now.AddMinutes(2), false, needSignUp);
            Assert.True(sent?.IsSuccessful, sent?.Content);
            var code = LastSms(phone).Split(' ').Last();
            var reply = await Sm.RequestVerificationToken(phone, code, DateTime.Now.AddMinutes(3));
            Assert.True(reply?.IsSuccessful, reply?.Content);
            return JObject.Parse(reply.Content).SelectToken("verification_token", true).ToString();
        }

        /// <summary>Signs up a new staff account and signs it in as LoginViewModel does.</summary>
        public static async Task<(string Phone, string Password, Session Session)> SignedInStaff(string name = "Kim")
        {
            var phone = NewPhone();
            const string password = "pass-1234";
            var token = await VerifiedToken(phone, false);
            Assert.True((await Sm.RequestRegistStaff(token, name, phone, password))?.IsSuccessful);
            return (phone, password, await SignIn(phone, password));
        }

        public static async Task<Session> SignIn(string phone, string password)
        {
            var response = await Sm.RequestSignIn(phone, password);
            Assert.True(response?.IsSuccessful, response?.Content);
            Sm.Session = ServerManager.JsonDeserialize<Session>(response.Content);
            return Sm.Session;
        }

        /// <summary>A hotel with one hotel-wide common door, as EditPropertyViewModel creates it.</summary>
        public static async Task<PropertyModel> NewHotel(string name = null)
        {
            name = name ?? "Hotel " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var doors = new System.Collections.Generic.List<CommonDoorModel> { new CommonDoorModel { Name = "Lobby" } };
            var created = await Sm.RequestCreateHotel(new RequestCreateHotel(name, "KR", "Asia/Seoul", "1 Main St", doors));
            Assert.True(created?.IsSuccessful, created?.Content);
            var hotels = await Sm.RequestHotels();
            return hotels.Item2.Single(h => h.Name == name);
        }

        /// <summary>A hotel with one building, floor and room, made as the edit pages make them.</summary>
        public static async Task<(PropertyModel Hotel, BuildingModel Building, FloorModel Floor, RoomModel Room)> NewTree()
        {
            var hotel = await NewHotel();
            var type = (await Sm.RequestBuildingType()).Item2.First();
            Assert.True((await Sm.RequestBuildingAdd(hotel.HotelId, "A", new System.Collections.Generic.List<CommonDoorModel>(), type.Id)).Item1);
            var building = (await Sm.RequestBuildings(hotel.HotelId)).Item2.Single();
            var floor = (await Sm.RequestFloorAdd(hotel.HotelId, building.Id, new RequestName("1F"))).Item2;
            Assert.True(await Sm.RequestRoomAdd(hotel.HotelId, building.Id, floor.Id, "101"));
            var room = (await Sm.RequestGetRooms(hotel.HotelId, building.Id, floor.Id)).Item2.Single();
            return (hotel, building, floor, room);
        }

        /// <summary>A booking of the room from one hour ago for two days, as EditReservationViewModel makes it.</summary>
        public static async Task<BookingModel> NewBooking(PropertyModel hotel, RoomModel room, string phone = "821055551234")
        {
            var checkin = Whole(DateTime.Now.AddHours(-1));
            var result = await Sm.RequestBookingCreate(hotel.HotelId, "Guest", "", phone, "late arrival",
                new System.Collections.Generic.List<string> { room.Id }, checkin, checkin.AddDays(2));
            Assert.True(result.Item1, result.Item2?.ToString());
            return (BookingModel)result.Item2;
        }

        /// <summary>Drops the fraction of a second, which the wire format does not carry.</summary>
        public static DateTime Whole(DateTime t) => new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, t.Kind);
    }
}
