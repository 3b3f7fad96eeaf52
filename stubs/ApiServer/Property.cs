// Stand-in for the multifamily web API (v2) at Settings.BaseURL: the property tree (hotels,
// common rooms, buildings, floors, rooms, key tags), the door locks of rooms and common rooms,
// and the building types. Each change is recorded for the "facility" report.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public partial class Server
    {
        const string Hotels = "multifamily/hotels";
        const string H = Hotels + "/{hotelId}";
        const string Bd = H + "/buildings/{buildingId}";
        const string F = Bd + "/floors/{floorId}";
        const string R = F + "/rooms/{roomId}";

        /// <summary>The building-type catalogue (reference data of the service): id, English and Korean name.</summary>
        static readonly string[][] BuildingTypes =
        {
            new[] { "1", "Apartment", "아파트" },
            new[] { "2", "Officetel", "오피스텔" },
            new[] { "3", "Villa", "빌라" },
            new[] { "4", "House", "주택" },
        };

        void MapProperty()
        {
            Map("GET", Hotels, r => Items(_perms.Values.Where(p => p.Phone == r.Me.Phone)
                .Select(p => HotelJson(_hotels[p.HotelId], p.Role))));
            Map("POST", Hotels, CreateHotel);
            Map("GET", Hotels + "/buildingtypes", r => new JArray(BuildingTypes.Select(t =>
                new JObject { ["id"] = t[0], ["name"] = r.Query["language_code"] == "ko" ? t[2] : t[1] })));
            Map("PUT", H, UpdateHotel);
            Map("DELETE", H, DeleteHotel);
            Map("GET", H + "/commonrooms", r => Items(_doors.Values.Where(d => d.HotelId == r.Hotel.Id).OrderBy(d => d.CardIndex).Select(DoorJson)));
            Map("GET", H + "/doorlocks", DoorLocks);

            Map("GET", H + "/buildings", r => Items(_buildings.Values.Where(b => b.HotelId == r.Hotel.Id).Select(BuildingJson)));
            Map("POST", H + "/buildings", r => SaveBuilding(r, null));
            Map("PUT", Bd, r => SaveBuilding(r, Bld(r)));
            Map("DELETE", Bd, DeleteBuilding);

            Map("GET", Bd + "/floors", r => { var b = Bld(r); return new JArray(_floors.Values.Where(f => f.BuildingId == b.Id).Select(FloorJson)); });
            Map("POST", Bd + "/floors", AddFloor);
            Map("PUT", F, EditFloor);
            Map("DELETE", F, DeleteFloor);

            Map("GET", F + "/rooms", r => { var f = Flr(r); return Items(_rooms.Values.Where(x => x.FloorId == f.Id).Select(RoomJson)); });
            Map("GET", R, r => RoomJson(Rm(r)));
            Map("POST", F + "/rooms", AddRoom);
            Map("PUT", R, EditRoom);
            Map("DELETE", R, DeleteRoom);

            Map("GET", R + "/keytags", r => { var room = Rm(r); return Items(_keytags.Values.Where(k => k.RoomId == room.Id).Select(KeyTagJson)); });
            Map("GET", R + "/keytags/{keytagId}", r => KeyTagJson(Tag(r)));
            Map("POST", R + "/keytags", r => SaveKeyTag(r, null));
            Map("PUT", R + "/keytags/{keytagId}", r => SaveKeyTag(r, Tag(r)));
            Map("DELETE", R + "/keytags/{keytagId}", r => { _keytags.Remove(Tag(r).Id); return null; });
        }

        static JObject Items(IEnumerable<JToken> items)
        {
            var list = new JArray(items);
            return new JObject { ["total"] = list.Count, ["next_token"] = null, ["items"] = list };
        }

        Building Bld(Req r)
        {
            var b = Find(_buildings, r["buildingId"], "building");
            return b.HotelId == r.Hotel.Id ? b : throw new ApiError(404, "no such building in this hotel");
        }

        Floor Flr(Req r)
        {
            var b = Bld(r);
            var f = Find(_floors, r["floorId"], "floor");
            return f.BuildingId == b.Id ? f : throw new ApiError(404, "no such floor in this building");
        }

        Room Rm(Req r)
        {
            var f = Flr(r);
            var room = Find(_rooms, r["roomId"], "room");
            return room.FloorId == f.Id ? room : throw new ApiError(404, "no such room on this floor");
        }

        KeyTag Tag(Req r)
        {
            var room = Rm(r);
            var k = Find(_keytags, r["keytagId"], "key tag");
            return k.RoomId == room.Id ? k : throw new ApiError(404, "no such key tag in this room");
        }

        void RequireMaster(Req r)
        {
            if (r.Perm.Role != "master") throw new ApiError(403, "only a master may do this");
        }

        static JObject Diff(string key, string oldValue, string newValue) =>
            new JObject { ["key"] = key, ["oldValue"] = oldValue, ["newValue"] = newValue };

        // ---- hotels ----

        JToken CreateHotel(Req r)
        {
            var name = r.Str("name").Trim();
            if (_perms.Values.Any(p => p.Phone == r.Me.Phone && _hotels[p.HotelId].Name == name))
                throw new ApiError(409, "a property with this name exists");
            var id = NewId();
            var h = new Hotel
            {
                Id = id, Name = name, Country = r.Str("country_code", false), Timezone = r.Str("timezone", false),
                Address = r.Str("address", false) ?? "", Created = Now, Updated = Now,
                // Cards carry it as their hotel number; the client finds a card's property by the
                // hotel id starting with it.
                Password = id.Substring(0, 8).ToUpperInvariant(),
            };
            _hotels[h.Id] = h;
            r.Hotel = h;
            r.Perm = new Perm { Id = NewId(), HotelId = h.Id, Phone = r.Me.Phone, Name = r.Me.Name, Role = "master", Created = Now, Updated = Now };
            _perms[r.Perm.Id] = r.Perm;
            Log(r, "facility", "hotel", "create hotel", new JObject());
            SyncDoors(r, null, r.Body["commonrooms"]);
            return HotelJson(h, r.Perm.Role);
        }

        JToken UpdateHotel(Req r)
        {
            var h = r.Hotel;
            var name = r.Str("name").Trim();
            if (_perms.Values.Any(p => p.Phone == r.Me.Phone && p.HotelId != h.Id && _hotels[p.HotelId].Name == name))
                throw new ApiError(409, "a property with this name exists");
            var diffs = new JArray();
            void Set(string key, ref string field, string value)
            {
                if (value == null || value == field) return;
                diffs.Add(Diff(key, field, value));
                field = value;
            }
            Set("name", ref h.Name, name);
            Set("address", ref h.Address, r.Str("address", false));
            Set("timezone", ref h.Timezone, r.Str("timezone", false));
            Set("country_code", ref h.Country, r.Str("country_code", false));
            if (diffs.Count > 0)
            {
                h.Updated = Now;
                Log(r, "facility", "hotel", "update hotel", new JObject { ["json_diffs"] = diffs });
            }
            SyncDoors(r, null, r.Body["commonrooms"]);
            return HotelJson(h, r.Perm.Role);
        }

        /// <summary>Only a master deletes a property, and only one that holds no rooms (422).</summary>
        JToken DeleteHotel(Req r)
        {
            RequireMaster(r);
            var id = r.Hotel.Id;
            if (_rooms.Values.Any(x => x.HotelId == id)) throw new ApiError(422, "the property still holds rooms");
            _hotels.Remove(id);
            void Drop<T>(Dictionary<string, T> map, Func<T, bool> mine)
            {
                foreach (var key in map.Where(e => mine(e.Value)).Select(e => e.Key).ToList()) map.Remove(key);
            }
            Drop(_doors, d => d.HotelId == id);
            Drop(_buildings, b => b.HotelId == id);
            Drop(_floors, f => f.HotelId == id);
            Drop(_perms, p => p.HotelId == id);
            Drop(_bookings, b => b.HotelId == id);
            Drop(_staffKeys, k => k.HotelId == id);
            _prohibits.RemoveAll(p => p.HotelId == id);
            _reports.RemoveAll(x => x.HotelId == id);
            return null;
        }

        /// <summary>Makes the common rooms of the hotel (building null) or of a building match the
        /// list sent: doors with an id are kept and renamed, doors without one are made, and the
        /// hotel's or building's doors left out are removed.</summary>
        void SyncDoors(Req r, Building b, JToken list)
        {
            var h = r.Hotel;
            var keep = new HashSet<string>();
            foreach (var item in (list as JArray ?? new JArray()).OfType<JObject>())
            {
                var name = ((string)item["name"])?.Trim();
                if (string.IsNullOrEmpty(name)) throw new ApiError(400, "a common room needs a name");
                var id = (string)item["id"];
                var fields = new JObject { ["building_name"] = b?.Name, ["json_destination"] = new JObject { ["commonroom"] = name } };
                if (string.IsNullOrEmpty(id))
                {
                    var d = new Door
                    {
                        Id = NewId(), HotelId = h.Id, BuildingId = b?.Id, Name = name, CardIndex = h.NextDoorIndex++,
                        LockId = NewId(), Serial = LockSerial(h), Created = Now, Updated = Now,
                    };
                    _doors[d.Id] = d;
                    keep.Add(d.Id);
                    Log(r, "facility", "commonroom", "create commonroom", fields);
                }
                else
                {
                    var d = Find(_doors, id, "common room");
                    if (d.HotelId != h.Id) throw new ApiError(404, "no such common room in this hotel");
                    keep.Add(id);
                    if (d.Name == name) continue;
                    fields["json_diffs"] = new JArray(Diff("name", d.Name, name));
                    d.Name = name;
                    d.Updated = Now;
                    Log(r, "facility", "commonroom", "update commonroom", fields);
                }
            }
            foreach (var d in _doors.Values.Where(d => d.HotelId == h.Id && d.BuildingId == b?.Id && !keep.Contains(d.Id)).ToList())
            {
                _doors.Remove(d.Id);
                Log(r, "facility", "commonroom", "delete commonroom",
                    new JObject { ["building_name"] = b?.Name, ["json_destination"] = new JObject { ["commonroom"] = d.Name } });
            }
        }

        JToken DoorLocks(Req r)
        {
            var buildingId = r.Query["building_id"];
            var rooms = _rooms.Values.Where(x => x.HotelId == r.Hotel.Id && (buildingId == null || x.BuildingId == buildingId))
                .Select(x => LockJson(x.LockId, x.Id, "room", x.Serial));
            var doors = _doors.Values.Where(d => d.HotelId == r.Hotel.Id && (buildingId == null || d.BuildingId == null || d.BuildingId == buildingId))
                .Select(d => LockJson(d.LockId, d.Id, "commonroom", d.Serial, DoorInUse(d.Id)));
            return new JArray(rooms.Concat(doors));
        }

        // ---- buildings, floors, rooms ----

        JToken SaveBuilding(Req r, Building b)
        {
            var name = r.Str("name").Trim();
            var type = r.Str("buildingtype_id");
            if (BuildingTypes.All(t => t[0] != type)) throw new ApiError(400, "unknown buildingtype_id");
            if (_buildings.Values.Any(x => x.HotelId == r.Hotel.Id && x.Name == name && x != b))
                throw new ApiError(409, "a building with this name exists");
            if (b == null)
            {
                b = new Building { Id = NewId(), HotelId = r.Hotel.Id, Name = name, TypeId = type, CardIndex = r.Hotel.NextBuildingIndex++, Created = Now, Updated = Now };
                _buildings[b.Id] = b;
                Log(r, "facility", "building", "create building", new JObject { ["building_name"] = name });
            }
            else if (b.Name != name || b.TypeId != type)
            {
                var diffs = new JArray();
                if (b.Name != name) diffs.Add(Diff("name", b.Name, name));
                if (b.TypeId != type) diffs.Add(Diff("buildingtype_id", b.TypeId, type));
                b.Name = name;
                b.TypeId = type;
                b.Updated = Now;
                Log(r, "facility", "building", "update building", new JObject { ["building_name"] = name, ["json_diffs"] = diffs });
            }
            SyncDoors(r, b, r.Body["commonrooms"]);
            return BuildingJson(b);
        }

        JToken DeleteBuilding(Req r)
        {
            var b = Bld(r);
            var rooms = _rooms.Values.Where(x => x.BuildingId == b.Id).ToList();
            if (rooms.Any(Issued)) throw new ApiError(422, "rooms of the building hold issued keys");
            foreach (var room in rooms) RemoveRoom(room);
            foreach (var f in _floors.Values.Where(f => f.BuildingId == b.Id).ToList()) _floors.Remove(f.Id);
            foreach (var d in _doors.Values.Where(d => d.BuildingId == b.Id).ToList()) _doors.Remove(d.Id);
            _buildings.Remove(b.Id);
            Log(r, "facility", "building", "delete building", new JObject { ["building_name"] = b.Name });
            return null;
        }

        JToken AddFloor(Req r)
        {
            var b = Bld(r);
            var name = r.Str("name").Trim();
            if (_floors.Values.Any(f => f.BuildingId == b.Id && f.Name == name)) throw new ApiError(409, "a floor with this name exists");
            var floor = new Floor { Id = NewId(), HotelId = b.HotelId, BuildingId = b.Id, Name = name, Index = b.NextFloorIndex++, Created = Now, Updated = Now };
            _floors[floor.Id] = floor;
            return FloorJson(floor);
        }

        JToken EditFloor(Req r)
        {
            var floor = Flr(r);
            var name = r.Str("name").Trim();
            if (_floors.Values.Any(f => f.BuildingId == floor.BuildingId && f.Name == name && f != floor))
                throw new ApiError(409, "a floor with this name exists");
            floor.Name = name;
            floor.Updated = Now;
            return FloorJson(floor);
        }

        JToken DeleteFloor(Req r)
        {
            var floor = Flr(r);
            if (_rooms.Values.Any(x => x.FloorId == floor.Id)) throw new ApiError(422, "the floor still holds rooms");
            _floors.Remove(floor.Id);
            return null;
        }

        JObject RoomLog(Room room, JObject more = null)
        {
            var fields = new JObject { ["building_name"] = _buildings[room.BuildingId].Name, ["json_destination"] = new JObject { ["room"] = room.Name } };
            if (more != null) fields.Merge(more);
            return fields;
        }

        JToken AddRoom(Req r)
        {
            var f = Flr(r);
            var name = r.Str("name").Trim();
            if (_rooms.Values.Any(x => x.FloorId == f.Id && x.Name == name)) throw new ApiError(409, "a room with this name exists");
            var room = new Room
            {
                Id = NewId(), HotelId = f.HotelId, BuildingId = f.BuildingId, FloorId = f.Id, Name = name,
                CardIndex = f.NextRoomIndex++, LockId = NewId(), Serial = LockSerial(r.Hotel), Created = Now, Updated = Now,
            };
            _rooms[room.Id] = room;
            Log(r, "facility", "room", "create room", RoomLog(room));
            return RoomJson(room);
        }

        /// <summary>A body with a name renames the room; one without sets its key-tag radio settings.</summary>
        JToken EditRoom(Req r)
        {
            var room = Rm(r);
            if (r.Has("name"))
            {
                var name = r.Str("name").Trim();
                if (_rooms.Values.Any(x => x.FloorId == room.FloorId && x.Name == name && x != room))
                    throw new ApiError(409, "a room with this name exists");
                if (name != room.Name)
                {
                    var diff = new JObject { ["json_diffs"] = new JArray(Diff("name", room.Name, name)) };
                    room.Name = name;
                    Log(r, "facility", "room", "update room", RoomLog(room, diff));
                }
            }
            else
            {
                room.AllowKeyTag = r.Bool("allow_keytag");
                room.Advertise = r.Int("advertise_strength");
                room.Connected = r.Int("connected_strength");
            }
            room.Updated = Now;
            return RoomJson(room);
        }

        JToken DeleteRoom(Req r)
        {
            var room = Rm(r);
            if (Issued(room)) throw new ApiError(422, "the room holds issued keys");
            RemoveRoom(room);
            Log(r, "facility", "room", "delete room", RoomLog(room));
            return null;
        }

        void RemoveRoom(Room room)
        {
            _rooms.Remove(room.Id);
            foreach (var k in _keytags.Values.Where(k => k.RoomId == room.Id).ToList()) _keytags.Remove(k.Id);
            foreach (var b in _bookings.Values.Where(b => b.RoomId == room.Id).ToList()) _bookings.Remove(b.Id);
        }

        JToken SaveKeyTag(Req r, KeyTag tag)
        {
            var room = Rm(r);
            var settings = new JObject(r.Body.Properties().Where(p => p.Name != "name" && p.Name != "id"));
            if (tag == null)
            {
                tag = new KeyTag { Id = NewId(), RoomId = room.Id, Created = Now };
                _keytags[tag.Id] = tag;
            }
            tag.Name = r.Str("name").Trim();
            tag.Settings = settings;
            tag.Updated = Now;
            return KeyTagJson(tag);
        }
    }
}
