// Stand-in for the multifamily web API (v2) at Settings.BaseURL: the in-memory store and the JSON
// shapes of its records, named as the client's own classes read them (PropertyModel,
// BuildingModel, FloorModel, RoomModel, DoorLockModel, CommonDoorModel, KeyTagModel, StaffModel,
// StaffKeyModel, BookingModel, ResponseTenantProhibit, ReportModel, Session).
// Door locks are fitted by an installer app this client never calls; the stand-in counts the
// lock of every room as installed from the moment the room is made, and the lock of a common
// room as installed once a booking's door assignment or a staff key names that door.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class Account { public string Id, Phone, Name, Password; public DateTime Created, Updated; }

    public class Hotel
    {
        public string Id, Name, Country, Timezone, Address, Password;
        public DateTime Created, Updated;
        public int NextCardNo = 1, NextBuildingIndex = 1, NextDoorIndex, NextLock = 1;
    }

    /// <summary>A common room (shared door); BuildingId is null for a door of the whole hotel.</summary>
    public class Door { public string Id, HotelId, BuildingId, Name, LockId, Serial; public int CardIndex; public DateTime Created, Updated; }

    public class Building { public string Id, HotelId, Name, TypeId; public int CardIndex, NextFloorIndex = 1; public DateTime Created, Updated; }

    public class Floor { public string Id, HotelId, BuildingId, Name; public int Index, NextRoomIndex = 1; public DateTime Created, Updated; }

    public class Room
    {
        public string Id, HotelId, BuildingId, FloorId, Name, LockId, Serial;
        public int CardIndex, Seq, Advertise, Connected;
        public bool AllowKeyTag;
        public DateTime Created, Updated;
    }

    public class KeyTag { public string Id, RoomId, Name; public JObject Settings; public DateTime Created, Updated; }

    /// <summary>A staff member's permission in one hotel, tied to a phone number.</summary>
    public class Perm { public string Id, HotelId, Phone, Name, Role; public DateTime Created, Updated; }

    public class Booking
    {
        public string Id, HotelId, RoomId, UserId, UserName, Email, Phone, Desc;
        public DateTime CheckIn, CheckOut, Created, Updated;
        public List<string> DoorIds = new List<string>();
        public List<GuestKey> Keys = new List<GuestKey>();
    }

    /// <summary>A guest key of a booking: Kind is "cardkey", "mobilekey" or "pincode".</summary>
    public class GuestKey
    {
        public string Kind, Id, UserId, Name, Phone, CardNo, ExchangeKey, Pincode, PinType;
        public int Seq;
        public DateTime CheckIn, CheckOut, Created;
        public DateTime? Expired;
    }

    public class StaffKey
    {
        public string Id, HotelId, Type, GrantorId, GranteeId, CardNo, BuildingId, ExchangeKey;
        public int Seq;
        public DateTime Start, End, Created, Updated;
        public List<string> BuildingIds = new List<string>(), FloorIds = new List<string>(),
            RoomIds = new List<string>(), DoorIds = new List<string>();
    }

    public class Prohibit { public string Id, HotelId, BuildingId, CardNo; public DateTime Start, End, Created; public List<string> Numbers; }

    public class Report { public string HotelId, Type; public DateTime Created; public JObject Json; }

    public partial class Server
    {
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, string> _sessions = new Dictionary<string, string>(); // api_key -> account id
        readonly Dictionary<string, Hotel> _hotels = new Dictionary<string, Hotel>();
        readonly Dictionary<string, Door> _doors = new Dictionary<string, Door>();
        readonly Dictionary<string, Building> _buildings = new Dictionary<string, Building>();
        readonly Dictionary<string, Floor> _floors = new Dictionary<string, Floor>();
        readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();
        readonly Dictionary<string, KeyTag> _keytags = new Dictionary<string, KeyTag>();
        readonly Dictionary<string, Perm> _perms = new Dictionary<string, Perm>();
        readonly Dictionary<string, Booking> _bookings = new Dictionary<string, Booking>();
        readonly Dictionary<string, string> _guests = new Dictionary<string, string>(); // hotel id + phone -> user id
        readonly Dictionary<string, StaffKey> _staffKeys = new Dictionary<string, StaffKey>();
        readonly List<Prohibit> _prohibits = new List<Prohibit>();
        readonly List<Report> _reports = new List<Report>();

        // ---- derived state ----

        static bool Live(GuestKey k) => k.CheckOut > Now;

        IEnumerable<GuestKey> LiveKeys(Room room, string kind) =>
            _bookings.Values.Where(b => b.RoomId == room.Id).SelectMany(b => b.Keys).Where(k => k.Kind == kind && Live(k));

        bool Issued(Room room) => LiveKeys(room, "cardkey").Any() || LiveKeys(room, "mobilekey").Any();

        string CardNo(Hotel h) => (h.NextCardNo++).ToString("X8");

        string LockSerial(Hotel h) => "DL" + (h.NextLock++).ToString("X6");

        string GuestId(string hotelId, string phone)
        {
            var key = hotelId + "|" + phone;
            if (!_guests.TryGetValue(key, out var id)) _guests[key] = id = NewId();
            return id;
        }

        static string Fmt(int n) => n.ToString(CultureInfo.InvariantCulture);

        // ---- JSON shapes ----

        JObject AccountJson(Account a, string apiKey) => new JObject
        {
            ["id"] = a.Id, ["phone_number"] = a.Phone, ["email"] = null, ["name"] = a.Name, ["desc"] = "",
            ["permissions"] = new JArray(_perms.Values.Where(p => p.Phone == a.Phone).Select(p => p.Id)),
            ["api_key"] = apiKey, ["created_at"] = Iso(a.Created), ["updated_at"] = Iso(a.Updated),
        };

        JObject HotelJson(Hotel h, string role)
        {
            var rooms = _rooms.Values.Count(r => r.HotelId == h.Id);
            return new JObject
            {
                ["id"] = h.Id, ["role"] = role, ["name"] = h.Name, ["address"] = h.Address,
                ["country_code"] = h.Country, ["timezone"] = h.Timezone,
                ["commonrooms"] = new JArray(_doors.Values.Where(d => d.HotelId == h.Id).OrderBy(d => d.CardIndex).Select(DoorJson)),
                ["created_at"] = Iso(h.Created), ["updated_at"] = Iso(h.Updated), ["powercontrol"] = new JArray(),
                ["checkin_hour"] = 15, ["checkin_minute"] = 0, ["checkout_hour"] = 11, ["checkout_minute"] = 0,
                ["pincode_version"] = "2", ["pincode_length"] = 6, ["pincode_auth_timeout_min"] = 10,
                ["pincode_day_type_offset"] = "1500",
                ["building_counts"] = Fmt(_buildings.Values.Count(b => b.HotelId == h.Id)), ["room_counts"] = Fmt(rooms),
                ["use_slimkey"] = false, ["use_tenants_prohibit"] = true, ["allow_infinity_pincode"] = false,
            };
        }

        JObject DoorJson(Door d) => new JObject
        {
            ["id"] = d.Id, ["name"] = d.Name, ["hotel_id"] = d.HotelId, ["building_id"] = d.BuildingId,
            ["card_index"] = d.CardIndex, ["created_at"] = Iso(d.Created), ["updated_at"] = Iso(d.Updated),
        };

        bool DoorInUse(string id) => _bookings.Values.Any(b => b.DoorIds.Contains(id)) || _staffKeys.Values.Any(k => k.DoorIds.Contains(id));

        JObject LockJson(string id, string refId, string type, string serial, bool installed = true) => new JObject
        {
            ["id"] = id, ["ref_id"] = refId, ["type"] = type, ["status"] = installed ? "installed" : "uninstalled", ["dl_serial"] = serial,
            ["pincode_length"] = 6, ["pincode_version"] = "2", ["pincode_day_type_offset"] = "1500",
        };

        JObject BuildingJson(Building b) => new JObject
        {
            ["id"] = b.Id, ["name"] = b.Name, ["hotel_id"] = b.HotelId, ["buildingtype_id"] = b.TypeId,
            ["card_index"] = b.CardIndex, ["created_at"] = Iso(b.Created), ["updated_at"] = Iso(b.Updated),
            ["commonrooms"] = new JArray(_doors.Values.Where(d => d.BuildingId == b.Id).OrderBy(d => d.CardIndex).Select(DoorJson)),
            ["room_counts"] = Fmt(_rooms.Values.Count(r => r.BuildingId == b.Id)),
        };

        JObject FloorJson(Floor f) => new JObject
        {
            ["id"] = f.Id, ["name"] = f.Name, ["hotel_id"] = f.HotelId, ["building_id"] = f.BuildingId,
            ["floor_index"] = f.Index, ["created_at"] = Iso(f.Created), ["updated_at"] = Iso(f.Updated),
        };

        JObject RoomJson(Room r) => new JObject
        {
            ["id"] = r.Id, ["name"] = r.Name, ["hotel_id"] = r.HotelId, ["building_id"] = r.BuildingId,
            ["floor_id"] = r.FloorId, ["rms_id"] = null, ["created_at"] = Iso(r.Created), ["updated_at"] = Iso(r.Updated),
            ["status"] = "installed",
            ["mobile_status"] = LiveKeys(r, "mobilekey").Any() ? "issued" : "none",
            ["card_status"] = LiveKeys(r, "cardkey").Any() ? "issued" : "none",
            ["doorlock"] = LockJson(r.LockId, r.Id, "room", r.Serial), ["is_cleaning"] = false,
            ["card_index"] = r.CardIndex, ["floor_index"] = _floors[r.FloorId].Index, ["card_guest_seq_num"] = r.Seq,
            ["allow_keytag"] = r.AllowKeyTag, ["advertise_strength"] = r.Advertise, ["connected_strength"] = r.Connected,
        };

        JObject KeyTagJson(KeyTag k)
        {
            var room = _rooms[k.RoomId];
            var json = new JObject
            {
                ["id"] = k.Id, ["name"] = k.Name, ["hotel_id"] = room.HotelId, ["building_id"] = room.BuildingId,
                ["floor_id"] = room.FloorId, ["room_id"] = room.Id, ["created_at"] = Iso(k.Created), ["updated_at"] = Iso(k.Updated),
            };
            json.Merge(k.Settings);
            return json;
        }

        JObject PermJson(Perm p) => new JObject
        {
            ["id"] = p.Id, ["hotel_id"] = p.HotelId, ["phone_number"] = p.Phone, ["name"] = p.Name, ["role"] = p.Role,
            ["status"] = _accounts.Values.Any(a => a.Phone == p.Phone) ? "active" : "invited", ["desc"] = "",
            ["created_at"] = Iso(p.Created), ["updated_at"] = Iso(p.Updated),
            ["mobilekey_count"] = Fmt(_staffKeys.Values.Count(k => k.GranteeId == p.Id && k.Type == "mobilekey")),
            ["cardkey_count"] = Fmt(_staffKeys.Values.Count(k => k.GranteeId == p.Id && k.Type != "mobilekey")),
        };

        JObject StaffInfo(string permId) => _perms.TryGetValue(permId ?? "", out var p)
            ? new JObject { ["id"] = p.Id, ["name"] = p.Name, ["role"] = p.Role } : null;

        static JObject IdName(string id, string name) => new JObject { ["id"] = id, ["name"] = name };

        JArray Names<T>(IEnumerable<string> ids, Dictionary<string, T> map, Func<T, string> name) =>
            new JArray(ids.Where(map.ContainsKey).Select(id => IdName(id, name(map[id]))));

        JObject BookingJson(Booking b)
        {
            var room = _rooms[b.RoomId];
            var building = _buildings[room.BuildingId];
            JObject Key(GuestKey k)
            {
                var j = new JObject
                {
                    ["user_id"] = k.UserId, ["seq_num"] = k.Seq, ["checkin_at"] = Iso(k.CheckIn), ["checkout_at"] = Iso(k.CheckOut),
                    ["created_at"] = Iso(k.Created), ["user_name"] = k.Name, ["phone_number"] = k.Phone,
                };
                if (k.Kind == "cardkey") j["card_no"] = k.CardNo;
                if (k.Kind == "mobilekey") { j["exchangekey"] = k.ExchangeKey; j["expired_at"] = Iso(k.Expired); }
                if (k.Kind == "pincode") { j["id"] = k.Id; j["pincode"] = k.Pincode; }
                return j;
            }
            return new JObject
            {
                ["id"] = b.Id, ["room"] = IdName(room.Id, room.Name), ["building"] = IdName(building.Id, building.Name),
                ["user"] = new JObject { ["id"] = b.UserId, ["name"] = b.UserName, ["email"] = b.Email, ["phone_number"] = b.Phone },
                ["desc"] = b.Desc, ["checkin_at"] = Iso(b.CheckIn), ["checkout_at"] = Iso(b.CheckOut),
                ["created_at"] = Iso(b.Created), ["updated_at"] = Iso(b.Updated),
                ["commonrooms"] = new JArray(b.DoorIds.Where(_doors.ContainsKey).Select(id => DoorJson(_doors[id]))),
                ["cards"] = new JArray(b.Keys.Where(k => k.Kind == "cardkey").Select(Key)),
                ["mobilekeys"] = new JArray(b.Keys.Where(k => k.Kind == "mobilekey").Select(Key)),
                ["pincodes"] = new JArray(b.Keys.Where(k => k.Kind == "pincode").Select(Key)),
            };
        }

        JObject StaffKeyJson(StaffKey k)
        {
            var h = _hotels[k.HotelId];
            var json = new JObject
            {
                ["id"] = k.Id, ["hotel_id"] = k.HotelId, ["grantor"] = StaffInfo(k.GrantorId), ["grantee"] = StaffInfo(k.GranteeId),
                ["type"] = k.Type, ["seq_num"] = k.Seq,
                ["fromdatetime"] = Iso(k.Start), ["untildatetime"] = Iso(k.End), ["start_at"] = Iso(k.Start), ["end_at"] = Iso(k.End),
                ["created_at"] = Iso(k.Created), ["updated_at"] = Iso(k.Updated),
                ["hotel_password"] = h.Password, ["card_no"] = k.CardNo, ["carduser_id"] = k.GranteeId.Substring(0, 8),
                ["buildings"] = Names(k.BuildingIds, _buildings, b => b.Name),
                ["building_bits"] = new JArray(k.BuildingIds.Where(_buildings.ContainsKey).Select(id => _buildings[id].CardIndex)),
                ["floors"] = Names(k.FloorIds, _floors, f => f.Name),
                ["floor_bits"] = new JArray(k.FloorIds.Where(_floors.ContainsKey).Select(id => _floors[id].Index)),
                ["rooms"] = Names(k.RoomIds, _rooms, r => r.Name),
                ["commonrooms"] = Names(k.DoorIds, _doors, d => d.Name),
            };
            if (k.BuildingId != null && _buildings.TryGetValue(k.BuildingId, out var bd))
            {
                json["building"] = IdName(bd.Id, bd.Name);
                json["building_index"] = bd.CardIndex;
            }
            return json;
        }

        JObject ProhibitJson(Prohibit p, string number)
        {
            var json = new JObject
            {
                ["id"] = p.Id, ["hotel_password"] = _hotels[p.HotelId].Password, ["card_no"] = p.CardNo,
                ["building_index"] = _buildings.TryGetValue(p.BuildingId, out var b) ? b.CardIndex : 0, ["action"] = 0,
                ["start_at"] = Iso(p.Start), ["end_at"] = Iso(p.End), ["created_at"] = Iso(p.Created),
            };
            if (number == null) json["prohibit_card_nos"] = new JArray(p.Numbers);
            else json["prohibit_card_no"] = number;
            return json;
        }

        // ---- activity records, read back by GET reports/{type} ----

        /// <summary>Records one operation of the caller; report_type is facility, staff, userkey or user_mobilekey.</summary>
        void Log(Req r, string type, string subtype, string operation, JObject fields)
        {
            var created = Now;
            var json = new JObject
            {
                ["id"] = NewId(),
                ["created_at"] = new DateTimeOffset(created).ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture),
                ["report_type"] = type, ["report_subtype"] = subtype, ["operation"] = operation,
                ["actor_name"] = r.Me.Name, ["actor_phone_number"] = r.Me.Phone, ["actor_role"] = r.Perm?.Role,
                ["facility_name"] = r.Hotel.Name, ["consumer"] = r.Consumer,
            };
            json.Merge(fields);
            _reports.Add(new Report { HotelId = r.Hotel.Id, Type = type, Created = created, Json = json });
        }

        static JObject Period(DateTime start, DateTime end, int? seq = null)
        {
            var j = new JObject { ["start_at"] = Iso(start), ["end_at"] = Iso(end) };
            if (seq.HasValue) j["seq_num"] = Fmt(seq.Value);
            return j;
        }
    }
}
