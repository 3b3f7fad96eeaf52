// Stand-in for the multifamily web API (v2) at Settings.BaseURL: bookings and their guest keys
// (RF cards, mobile keys by exchange key, PIN codes, common-room assignment), SMS, staff
// permissions and staff keys, tenant prohibit cards, and the reports built from what was recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public partial class Server
    {
        const string B = H + "/bookings/{bookingId}";
        const string K = H + "/staffs/keys";

        /// <summary>Live PIN codes one booking may hold; one more is refused with 422.</summary>
        const int MaxPincodes = 5;

        static readonly string[] Roles = { "master", "manager", "housekeeping", "manager_mobilekey", "doorlock_setting" };

        static readonly string[] StaffCardTypes =
        {
            "cardkey_master", "cardkey_opening", "cardkey_building", "cardkey_floor", "cardkey_cleandone",
            "cardkey_ble", "cardkey_init", "cardkey_pincode_delete", "cardkey_pincode_lock_clear",
        };

        static readonly string[] ReportTypes = { "facility", "staff", "userkey", "user_mobilekey" };

        void MapBookings()
        {
            Map("GET", H + "/bookings", ListBookings);
            Map("POST", H + "/bookings", r => SaveBooking(r, null));
            Map("GET", B, r => BookingJson(Bk(r)));
            Map("PUT", B, r => SaveBooking(r, Bk(r)));
            Map("DELETE", B, DeleteBooking);
            Map("POST", B + "/assignment", Assign);
            Map("POST", B + "/exchangekeys", r => MobileKey(r, null));
            Map("PUT", B + "/exchangekeys/{exchangeKey}", r => MobileKey(r, r["exchangeKey"]));
            Map("DELETE", B + "/mobilekeys/{userId}", r => DropKey(r, GuestKeyOf(Bk(r), "mobilekey", k => k.UserId == r["userId"])));
            Map("POST", B + "/mobilekeys/{userId}/notify", r =>
            {
                var k = GuestKeyOf(Bk(r), "mobilekey", x => x.UserId == r["userId"]);
                SendSms(k.Phone, $"[mobile key] {k.ExchangeKey}");
                return null;
            });
            Map("POST", B + "/cardkeys", r => GuestCard(r, null));
            Map("PUT", B + "/cardkeys/{cardNo}", r => GuestCard(r, r["cardNo"]));
            Map("DELETE", B + "/cardkeys/{cardNo}", r => DropKey(r, GuestKeyOf(Bk(r), "cardkey", k => k.CardNo == r["cardNo"])));
            Map("POST", B + "/pincodes", r => PinCode(r, null));
            Map("PUT", B + "/pincodes/{pinCodeId}", r => PinCode(r, r["pinCodeId"]));
            Map("POST", B + "/pincodes/{pinCodeId}/notify", r =>
            {
                var k = GuestKeyOf(Bk(r), "pincode", x => x.Id == r["pinCodeId"]);
                SendSms(k.Phone, $"[PIN code] {k.Pincode}");
                return null;
            });
            Map("POST", H + "/sms", r => { SendSms(r.Str("phone_number"), r.Str("message")); return null; });
        }

        void MapStaff()
        {
            Map("GET", H + "/staffs", r => Items(_perms.Values.Where(p => p.HotelId == r.Hotel.Id).OrderBy(p => p.Created).Select(PermJson)));
            Map("POST", H + "/staffs", r => SaveStaff(r, null));
            Map("PUT", H + "/staffs/{permissionId}", r => SaveStaff(r, Staff(r, r["permissionId"])));
            Map("DELETE", H + "/staffs/{permissionId}", DeleteStaff);
            Map("GET", K, r => Items(_staffKeys.Values.Where(k => k.HotelId == r.Hotel.Id).OrderBy(k => k.Created).Select(StaffKeyJson)));
            Map("DELETE", K + "/{keyId}", DeleteStaffKey);
            foreach (var type in StaffCardTypes) Map("POST", K + "/" + type, r => StaffCard(r, type));
            Map("POST", K + "/mobilekey", StaffMobileKey);
            Map("POST", H + "/tenants/cards/prohibit", ProhibitCard);
            Map("GET", H + "/tenants/cards/prohibit", ProhibitHistory);
            Map("GET", H + "/reports/{report_type}", Reports);
        }

        // ---- bookings ----

        Booking Bk(Req r)
        {
            var b = Find(_bookings, r["bookingId"], "booking");
            return b.HotelId == r.Hotel.Id ? b : throw new ApiError(404, "no such booking in this hotel");
        }

        JToken ListBookings(Req r)
        {
            var start = ParseTime(r.Query["start_at"] ?? "");
            var end = ParseTime(r.Query["end_at"] ?? "");
            var buildingId = r.Query["building_id"];
            var roomId = r.Query["room_id"];
            return Items(_bookings.Values
                .Where(b => b.HotelId == r.Hotel.Id)
                .Where(b => start == null || b.CheckOut >= start)
                .Where(b => end == null || b.CheckIn <= end)
                .Where(b => buildingId == null || _rooms[b.RoomId].BuildingId == buildingId)
                .Where(b => roomId == null || b.RoomId == roomId)
                .OrderBy(b => b.CheckIn).Select(BookingJson));
        }

        /// <summary>One room per booking; a stay that overlaps another booking of the room is
        /// refused with 422, unless a new booking asks to overwrite, which removes the other.</summary>
        JToken SaveBooking(Req r, Booking b)
        {
            var roomIds = r.Strs("room_ids");
            if (roomIds.Count != 1) throw new ApiError(400, "room_ids must name one room");
            var room = Find(_rooms, roomIds[0], "room");
            if (room.HotelId != r.Hotel.Id) throw new ApiError(404, "no such room in this hotel");
            var name = r.Str("user_name");
            var phone = r.Str("phone_number");
            var checkin = r.Time("checkin_at");
            var checkout = r.Time("checkout_at");
            if (checkout <= checkin) throw new ApiError(400, "checkout_at must follow checkin_at");
            var clashes = _bookings.Values.Where(x => x != b && x.RoomId == room.Id && x.CheckIn < checkout && checkin < x.CheckOut).ToList();
            if (clashes.Count > 0)
            {
                if (b != null || !r.Bool("overwrite")) throw new ApiError(422, "the room is booked in this period");
                foreach (var c in clashes) DeleteBooking(r, c);
            }
            if (b == null)
            {
                b = new Booking { Id = NewId(), HotelId = r.Hotel.Id, Created = Now };
                _bookings[b.Id] = b;
            }
            b.RoomId = room.Id;
            b.UserName = name;
            b.Phone = phone;
            b.UserId = GuestId(r.Hotel.Id, phone);
            b.Email = r.Str("user_email", false);
            b.Desc = r.Str("desc", false);
            b.CheckIn = checkin;
            b.CheckOut = checkout;
            b.Updated = Now;
            return BookingJson(b);
        }

        JToken DeleteBooking(Req r) => DeleteBooking(r, Bk(r));

        JToken DeleteBooking(Req r, Booking b)
        {
            foreach (var k in b.Keys.Where(Live)) LogGuestKey(r, b, k, "cancel");
            _bookings.Remove(b.Id);
            return null;
        }

        JToken Assign(Req r)
        {
            var b = Bk(r);
            if (r.Has("commonroom_ids"))
            {
                var ids = r.Strs("commonroom_ids").Distinct().ToList();
                foreach (var id in ids)
                    if (Find(_doors, id, "common room").HotelId != r.Hotel.Id) throw new ApiError(404, "no such common room in this hotel");
                b.DoorIds = ids;
            }
            b.Updated = Now;
            return BookingJson(b);
        }

        static GuestKey GuestKeyOf(Booking b, string kind, Func<GuestKey, bool> which) =>
            b.Keys.FirstOrDefault(k => k.Kind == kind && which(k)) ?? throw new ApiError(404, $"no such {kind} in this booking");

        JToken DropKey(Req r, GuestKey k)
        {
            var b = Bk(r);
            b.Keys.Remove(k);
            b.Updated = Now;
            LogGuestKey(r, b, k, "cancel");
            return null;
        }

        /// <summary>Gives a card or PIN key its holder (the booking's unless the request names
        /// one) and period, and logs the issue.</summary>
        void IssueGuestKey(Req r, Booking b, GuestKey k, DateTime checkin, DateTime checkout)
        {
            k.Name = r.Str("user_name", false) ?? b.UserName;
            k.Phone = r.Str("phone_number", false) ?? b.Phone;
            k.UserId = GuestId(r.Hotel.Id, k.Phone);
            k.CheckIn = checkin;
            k.CheckOut = checkout;
            b.Updated = Now;
            LogGuestKey(r, b, k, "issue");
        }

        void LogGuestKey(Req r, Booking b, GuestKey k, string verb)
        {
            var room = _rooms[b.RoomId];
            var fields = new JObject
            {
                ["key_type"] = k.Kind,
                ["index_num"] = k.Kind == "cardkey" ? k.CardNo : k.Kind == "pincode" ? k.Pincode : k.ExchangeKey,
                ["grantee_name"] = k.Name, ["grantee_phone_number"] = k.Phone,
                ["building_name"] = _buildings[room.BuildingId].Name,
                ["json_destination"] = new JObject
                {
                    ["room"] = room.Name,
                    ["commonrooms"] = new JArray(b.DoorIds.Where(_doors.ContainsKey).Select(id => _doors[id].Name)),
                },
                ["json_context"] = Period(k.CheckIn, k.CheckOut, k.Seq),
            };
            Log(r, "userkey", k.Kind, $"{verb} {k.Kind}", fields);
            // The stand-in sees no door openings; the mobile-key report lists the keys handed to
            // guests, with the guest as the one acting.
            if (k.Kind == "mobilekey" && verb == "issue")
            {
                var used = (JObject)fields.DeepClone();
                used["actor_name"] = k.Name;
                used["actor_phone_number"] = k.Phone;
                used["actor_role"] = null;
                Log(r, "user_mobilekey", "mobilekey", "issue mobilekey", used);
            }
        }

        JObject ResultJson(Booking b, GuestKey k) => new JObject
        {
            ["booking_id"] = b.Id, ["pincode_id"] = k.Kind == "pincode" ? k.Id : null, ["user_id"] = k.UserId,
            ["user_name"] = k.Name, ["phone_number"] = k.Phone, ["exchangekey"] = k.ExchangeKey, ["pincode"] = k.Pincode,
            ["type"] = k.PinType, ["qr_url"] = null, ["checkin_at"] = Iso(k.CheckIn), ["checkout_at"] = Iso(k.CheckOut),
            ["expired_at"] = Iso(k.Expired),
        };

        /// <summary>A mobile key for the guest's phone (an exchange key the guest app trades for
        /// the key). is_new starts a new key sequence; need_sms sends the exchange key by SMS.</summary>
        JToken MobileKey(Req r, string exchangeKey)
        {
            var b = Bk(r);
            var phone = r.Str("phone_number");
            var userId = GuestId(r.Hotel.Id, phone);
            GuestKey k;
            if (exchangeKey != null) k = GuestKeyOf(b, "mobilekey", x => x.ExchangeKey == exchangeKey);
            else
            {
                k = b.Keys.FirstOrDefault(x => x.Kind == "mobilekey" && x.UserId == userId);
                if (k == null) b.Keys.Add(k = new GuestKey { Kind = "mobilekey", Id = NewId(), Seq = 1 });
                else if (r.Bool("is_new")) k.Seq++;
                k.ExchangeKey = Letters(8);
                k.Created = Now;
            }
            k.UserId = userId;
            k.Name = r.Str("user_name");
            k.Phone = phone;
            k.CheckIn = r.Time("checkin_at");
            k.CheckOut = r.Time("checkout_at");
            k.Expired = r.Has("expired_at") ? r.Time("expired_at") : (DateTime?)null;
            b.Updated = Now;
            if (r.Bool("need_sms")) SendSms(phone, $"[mobile key] {k.ExchangeKey}");
            LogGuestKey(r, b, k, "issue");
            return ResultJson(b, k);
        }

        /// <summary>An RF guest card. Its period must lie inside the booking (409 otherwise).
        /// is_new moves the room's guest sequence on, so older cards of the room stop opening.</summary>
        JToken GuestCard(Req r, string cardNo)
        {
            var b = Bk(r);
            var room = _rooms[b.RoomId];
            var checkin = r.Time("checkin_at");
            var checkout = r.Time("checkout_at");
            if (checkin < b.CheckIn || checkout > b.CheckOut || checkout <= checkin)
                throw new ApiError(409, "the card period is not inside the booking");
            GuestKey k;
            if (cardNo != null) k = GuestKeyOf(b, "cardkey", x => x.CardNo == cardNo);
            else
            {
                if (r.Bool("is_new") || room.Seq == 0) room.Seq = room.Seq % 255 + 1;
                b.Keys.Add(k = new GuestKey { Kind = "cardkey", Id = NewId(), CardNo = CardNo(r.Hotel), Seq = room.Seq, Created = Now });
            }
            IssueGuestKey(r, b, k, checkin, checkout);
            var floor = _floors[room.FloorId];
            var building = _buildings[room.BuildingId];
            return new JObject
            {
                ["id"] = k.Id, ["card_id"] = k.Id, ["hotel_password"] = r.Hotel.Password, ["card_no"] = k.CardNo,
                ["building_index"] = Fmt(building.CardIndex), ["power_control_bits"] = new JArray(),
                ["rooms"] = new JArray(new JObject
                {
                    ["building_index"] = Fmt(building.CardIndex), ["floor_index"] = Fmt(floor.Index), ["corridor_bits"] = new JArray(),
                    ["room_index"] = Fmt(room.CardIndex), ["subroom_bits"] = new JArray(), ["guest_seq_num"] = k.Seq,
                }),
                ["commonroom_bits"] = new JArray(b.DoorIds.Where(_doors.ContainsKey).Select(id => _doors[id].CardIndex)),
                ["checkin_at"] = Iso(checkin), ["checkout_at"] = Iso(checkout), ["user_name"] = k.Name, ["phone_number"] = k.Phone,
            };
        }

        /// <summary>A PIN code for the room's lock. Its period must touch the booking (409
        /// otherwise; day and hour PINs are rounded, so they may reach past it); is_new replaces the
        /// booking's PINs, and more than MaxPincodes live ones is 422.</summary>
        JToken PinCode(Req r, string pinId)
        {
            var b = Bk(r);
            var type = r.Str("type");
            if (type != "day" && type != "hour" && type != "10mins") throw new ApiError(400, "type must be day, hour or 10mins");
            var checkin = r.Time("checkin_at");
            var checkout = r.Time("checkout_at");
            if (checkout <= checkin || checkout <= b.CheckIn || checkin >= b.CheckOut)
                throw new ApiError(409, "the PIN period does not meet the booking");
            GuestKey k;
            if (pinId != null) k = GuestKeyOf(b, "pincode", x => x.Id == pinId);
            else
            {
                if (r.Bool("is_new"))
                    foreach (var old in b.Keys.Where(x => x.Kind == "pincode").ToList()) { b.Keys.Remove(old); LogGuestKey(r, b, old, "cancel"); }
                var live = b.Keys.Count(x => x.Kind == "pincode" && Live(x));
                if (live >= MaxPincodes) throw new ApiError(422, "the booking holds the most PIN codes it may");
                b.Keys.Add(k = new GuestKey { Kind = "pincode", Id = NewId(), Pincode = Digits(6), Seq = b.Keys.Count(x => x.Kind == "pincode") + 1, Created = Now });
            }
            k.PinType = type;
            IssueGuestKey(r, b, k, checkin, checkout);
            return ResultJson(b, k);
        }

        // ---- staff permissions ----

        Perm Staff(Req r, string permissionId)
        {
            var p = Find(_perms, permissionId, "staff");
            return p.HotelId == r.Hotel.Id ? p : throw new ApiError(404, "no such staff in this hotel");
        }

        bool LastMaster(Perm p) => p.Role == "master" && _perms.Values.Count(o => o.HotelId == p.HotelId && o.Role == "master") == 1;

        JObject StaffLog(Perm p, JObject more = null)
        {
            var fields = new JObject { ["grantee_name"] = p.Name, ["grantee_phone_number"] = p.Phone, ["grantee_role"] = p.Role };
            if (more != null) fields.Merge(more);
            return fields;
        }

        /// <summary>Adds (p null) or edits a staff member: a phone already in the hotel is 409, an
        /// unknown role 400, and taking the master role from the last master 422.</summary>
        JToken SaveStaff(Req r, Perm p)
        {
            var name = r.Str("name").Trim();
            var role = r.Str("role");
            var phone = r.Str("phone_number");
            if (!Roles.Contains(role)) throw new ApiError(400, "unknown role");
            if (_perms.Values.Any(o => o.HotelId == r.Hotel.Id && o.Phone == phone && o != p))
                throw new ApiError(409, "this phone number is already staff of the property");
            if (p == null)
            {
                p = new Perm { Id = NewId(), HotelId = r.Hotel.Id, Phone = phone, Name = name, Role = role, Created = Now, Updated = Now };
                _perms[p.Id] = p;
                Log(r, "staff", "permission", "grant staff", StaffLog(p));
                return PermJson(p);
            }
            if (role != "master" && LastMaster(p)) throw new ApiError(422, "a property keeps at least one master");
            var diffs = new JArray();
            if (p.Role != role) diffs.Add(Diff("role", p.Role, role));
            if (p.Name != name) diffs.Add(Diff("name", p.Name, name));
            if (p.Phone != phone) diffs.Add(Diff("phone_number", p.Phone, phone));
            p.Role = role;
            p.Name = name;
            p.Phone = phone;
            p.Updated = Now;
            if (diffs.Count > 0) Log(r, "staff", "permission", "update staff", StaffLog(p, new JObject { ["json_diffs"] = diffs }));
            return PermJson(p);
        }

        /// <summary>Removes a staff member and cancels the staff keys they hold; the last master stays (422).</summary>
        JToken DeleteStaff(Req r)
        {
            var p = Staff(r, r["permissionId"]);
            if (LastMaster(p)) throw new ApiError(422, "a property keeps at least one master");
            foreach (var k in _staffKeys.Values.Where(k => k.GranteeId == p.Id).ToList())
            {
                _staffKeys.Remove(k.Id);
                LogStaffKey(r, k, "cancel");
            }
            _perms.Remove(p.Id);
            Log(r, "staff", "permission", "revoke staff", StaffLog(p));
            return null;
        }

        // ---- staff keys ----

        void LogStaffKey(Req r, StaffKey k, string verb)
        {
            var p = _perms.TryGetValue(k.GranteeId, out var g) ? g : new Perm();
            var context = Period(k.Start, k.End, k.Seq);
            context["buildings"] = Names(k.BuildingIds, _buildings, b => b.Name);
            context["floors"] = Names(k.FloorIds, _floors, f => f.Name);
            if (k.BuildingId != null && _buildings.TryGetValue(k.BuildingId, out var bd)) context["building"] = IdName(bd.Id, bd.Name);
            Log(r, "staff", "staffkey", $"{verb} staffkey", StaffLog(p, new JObject
            {
                ["key_type"] = k.Type, ["index_num"] = k.CardNo ?? k.ExchangeKey,
                ["building_name"] = k.BuildingId != null && _buildings.TryGetValue(k.BuildingId, out var b2) ? b2.Name : null,
                ["json_destination"] = new JObject
                {
                    ["rooms"] = new JArray(k.RoomIds.Where(_rooms.ContainsKey).Select(id => _rooms[id].Name)),
                    ["commonrooms"] = new JArray(k.DoorIds.Where(_doors.ContainsKey).Select(id => _doors[id].Name)),
                },
                ["json_context"] = context,
            }));
        }

        List<string> Ids<T>(Req r, string name, Dictionary<string, T> map, Func<T, bool> inScope, bool required) where T : class
        {
            var ids = r.Strs(name);
            if (required && ids.Count == 0) throw new ApiError(400, $"{name} must name at least one");
            foreach (var id in ids)
                if (!inScope(Find(map, id, name))) throw new ApiError(404, $"{id} is not in scope");
            return ids;
        }

        StaffKey NewStaffKey(Req r, string type)
        {
            var grantee = Staff(r, r.Str("permission_id"));
            var k = new StaffKey
            {
                Id = NewId(), HotelId = r.Hotel.Id, Type = type, GrantorId = r.Perm.Id, GranteeId = grantee.Id,
                Start = r.Time("start_at"), End = r.Time("end_at"), Created = Now, Updated = Now,
            };
            if (k.End <= k.Start) throw new ApiError(400, "end_at must follow start_at");
            var last = _staffKeys.Values.Where(x => x.GranteeId == grantee.Id && x.Type == type).Select(x => x.Seq).DefaultIfEmpty(0).Max();
            k.Seq = last == 0 ? 1 : r.Bool("is_new") ? last % 255 + 1 : last;
            k.DoorIds = Ids(r, "commonroom_ids", _doors, d => d.HotelId == r.Hotel.Id, false);
            return k;
        }

        /// <summary>A staff card of one kind; building cards name buildings, floor cards a building and its floors.</summary>
        JToken StaffCard(Req r, string type)
        {
            var k = NewStaffKey(r, type);
            k.CardNo = CardNo(r.Hotel);
            if (type == "cardkey_building")
                k.BuildingIds = Ids(r, "building_ids", _buildings, b => b.HotelId == r.Hotel.Id, true);
            if (type == "cardkey_floor")
            {
                k.BuildingId = Find(_buildings, r.Str("building_id"), "building").HotelId == r.Hotel.Id
                    ? r.Str("building_id") : throw new ApiError(404, "no such building in this hotel");
                k.FloorIds = Ids(r, "floor_ids", _floors, f => f.BuildingId == k.BuildingId, true);
            }
            _staffKeys[k.Id] = k;
            LogStaffKey(r, k, "issue");
            return StaffKeyJson(k);
        }

        JToken StaffMobileKey(Req r)
        {
            var k = NewStaffKey(r, "mobilekey");
            k.RoomIds = Ids(r, "room_ids", _rooms, x => x.HotelId == r.Hotel.Id, true);
            k.BuildingId = _rooms[k.RoomIds[0]].BuildingId;
            k.ExchangeKey = Letters(8);
            _staffKeys[k.Id] = k;
            LogStaffKey(r, k, "issue");
            var p = _perms[k.GranteeId];
            return new JObject
            {
                ["user_id"] = p.Id, ["user_name"] = p.Name, ["phone_number"] = p.Phone, ["exchangekey"] = k.ExchangeKey,
                ["checkin_at"] = Iso(k.Start), ["checkout_at"] = Iso(k.End),
            };
        }

        /// <summary>A master may cancel any staff key; others only the keys they issued (403).</summary>
        JToken DeleteStaffKey(Req r)
        {
            var k = Find(_staffKeys, r["keyId"], "staff key");
            if (k.HotelId != r.Hotel.Id) throw new ApiError(404, "no such staff key in this hotel");
            if (r.Perm.Role != "master" && k.GrantorId != r.Perm.Id) throw new ApiError(403, "only a master or the issuer may cancel this key");
            _staffKeys.Remove(k.Id);
            LogStaffKey(r, k, "cancel");
            return null;
        }

        // ---- tenant prohibit cards ----

        JToken ProhibitCard(Req r)
        {
            var building = Find(_buildings, r.Str("building_id"), "building");
            if (building.HotelId != r.Hotel.Id) throw new ApiError(404, "no such building in this hotel");
            var numbers = r.Strs("prohibit_card_nos");
            if (numbers.Count == 0) throw new ApiError(400, "prohibit_card_nos must name at least one card");
            foreach (var n in numbers)
                if (!uint.TryParse(n, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v) || v > 0xFFFF)
                    throw new ApiError(400, $"prohibit card number {n} is not hex up to FFFF");
            var p = new Prohibit
            {
                Id = NewId(), HotelId = r.Hotel.Id, BuildingId = building.Id, CardNo = CardNo(r.Hotel),
                Start = r.Time("start_at"), End = r.Time("end_at"), Created = Now, Numbers = numbers,
            };
            _prohibits.Add(p);
            return ProhibitJson(p, null);
        }

        /// <summary>One item per prohibited tenant card, newest first, 100 a page from ?offset.</summary>
        JToken ProhibitHistory(Req r)
        {
            int.TryParse(r.Query["offset"], out var offset);
            var all = _prohibits.Where(p => p.HotelId == r.Hotel.Id).OrderByDescending(p => p.Created)
                .SelectMany(p => p.Numbers.Select(n => ProhibitJson(p, n))).ToList();
            return new JObject { ["total"] = all.Count, ["next_token"] = null, ["items"] = new JArray(all.Skip(offset).Take(100)) };
        }

        // ---- reports ----

        /// <summary>The records of one report type over the period (month: the last month), 50 a
        /// page; next_token is the offset of the next page.</summary>
        JToken Reports(Req r)
        {
            var type = r["report_type"];
            if (!ReportTypes.Contains(type)) throw new ApiError(400, "unknown report type");
            var since = r.Query["period"] == "month" ? Now.AddMonths(-1) : DateTime.MinValue;
            int.TryParse(r.Query["next_token"], out var offset);
            var all = _reports.Where(x => x.HotelId == r.Hotel.Id && x.Type == type && x.Created >= since).ToList();
            var page = all.Skip(offset).Take(50).Select(x => x.Json).ToList();
            var next = offset + page.Count < all.Count ? Fmt(offset + page.Count) : null;
            return new JObject { ["total"] = all.Count, ["next_token"] = next, ["items"] = new JArray(page) };
        }
    }
}
