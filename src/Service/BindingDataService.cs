/*
 * Keeps the hotel, building, floor and room tree that the views bind to, plus fixed lookup lists
 * of countries, time zones and house types. The constructor fills the country and time-zone lists
 * once, and a logout message clears the loaded hotels. RefreshData clears the hotels, reloads
 * them, loads each hotel's tree through RefreshBuildings and then stores it in the local database.
 * RefreshBuildings loads buildings first, then floors and rooms, and only then bookings, door
 * locks and common rooms, because those steps walk the room tree. Each loader reads from the
 * server when the app is online and from the local database otherwise.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using PhoneNumbers;
using NodaTime.TimeZones;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SydeLix.MultiFamily.Service
{
    /// <summary>
    /// ViewModel 및 테이블에 바인딩 되는 각종 데이터 통합 매니저 
    /// </summary>
    public class BindingDataService : ObservableObject
    {
        ObservableCollection<PropertyModel> _properties;

        public ObservableCollection<PropertyModel> Properties
        {
            // Creates an empty collection on first read or after a null assignment, so a logout
            // that sets null still leaves callers an empty list rather than null.
            get => _properties ?? (_properties = new ObservableCollection<PropertyModel>());
            set => Set(ref _properties, value);
        }

        List<Country> _countries;

        public List<Country> Countries
        {
            // After the first read, each read replaces the backing field with a new list that
            // holds the same Country objects and returns it. A reference taken on an earlier read
            // is then no longer the stored list, and no change notification is raised.
            get
            {
                if (_countries == null)
                {
                    _countries = new List<Country>();
                }
                else
                {
                    List<Country> copy = new List<Country>();
                    foreach (Country country in _countries)
                    {
                        copy.Add(country);
                    }
                    _countries = copy;
                }
                return _countries;
            }
            set => Set(ref _countries, value);
        }

        /// <summary>
        /// The setter assigns the field directly, so replacing this collection raises no
        /// property-changed notification; bindings only see changes made inside the collection.
        /// </summary>
        ObservableCollection<HouseTypeModel> _houseTypes = new ObservableCollection<HouseTypeModel>();
        public ObservableCollection<HouseTypeModel> HouseTypes
        {
            get
            {
                if (_houseTypes == null)
                {
                    _houseTypes = new ObservableCollection<HouseTypeModel>();
                }

                return _houseTypes;
            }
            private set
            {
                _houseTypes = value;
            }
        }

        List<TimeZoneModel> _TimeZones;

        public List<TimeZoneModel> TimeZones
        {
            get => _TimeZones ?? (_TimeZones = new List<TimeZoneModel>());
            set => Set(ref _TimeZones, value);
        }

        PropertyModel _CurrentProperty;

        /// <summary>
        /// 현재 선택된 hotel
        /// </summary>
        public PropertyModel CurrentProperty
        {
            get => _CurrentProperty;
            set => Set(ref _CurrentProperty, value);
        }

        /// <summary>
        /// The country and time-zone lists are built before the login listener is registered, so
        /// they are ready as soon as the service exists.
        /// </summary>
        public BindingDataService()
        {
            CreateCountryData();

            Messenger.Default.Register<LoginMessage>(this, OnReceiveLoginResult);
        }

        private void OnReceiveLoginResult(LoginMessage result)
        {
            // Only a logout is handled. Setting Properties to null makes its getter hand out a
            // fresh empty collection on the next read.
            if (!result.IsLogin)
            {
                Properties = null;
                CurrentProperty = null;
            }
        }

        private AlphanumComparator _AlphanumComparator = new AlphanumComparator();

        /// <summary>
        /// Shows " - " until the first successful refresh calls UpdateRefreshDataDate.
        /// </summary>
        string _refreshDataDate = " - ";
        public string RefreshDataDate => _refreshDataDate;

        public void UpdateRefreshDataDate(DateTime dateTime)
        {
            // The "G" format uses the current culture's short date and long time pattern.
            Set(nameof(RefreshDataDate), ref _refreshDataDate, $"{dateTime:G}");
        }

        /// <summary>
        /// 국가 데이터 생성 (전화번호 입력시 사용)
        /// </summary>
        private void CreateCountryData()
        {
            try
            {
                ObservableCollection<Country> countries = new ObservableCollection<Country>();

                // Several cultures can share one region, for example en-US and es-US both map to
                // the United States. The name check below keeps only the first of them.
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(o => o.DisplayName);

                foreach (CultureInfo culture in cultures)
                {
                    RegionInfo region = new RegionInfo(culture.Name);

                    if (!countries.Any(o => o._name == region.DisplayName))
                    {
                        PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.GetInstance();
                        // Regions for which the phone library has no example number are skipped,
                        // so every kept country has a calling code to offer for phone input.
                        PhoneNumber sampleNumber = phoneNumberUtil.GetExampleNumber(region.TwoLetterISORegionName);

                        if (sampleNumber != null && !string.IsNullOrWhiteSpace(region.DisplayName))
                        {
                            countries.Add(new Country(region.DisplayName, region.TwoLetterISORegionName, sampleNumber.CountryCode));
                        }
                    }
                }
                // Countries is set before the time-zone loop, so an exception while loading time
                // zones still leaves the country list filled. Time zones added before that
                // exception stay in the list.
                Countries = countries.OrderBy(o => o._name).ToList();

                var locations = TzdbDateTimeZoneSource.Default.ZoneLocations;

                foreach (TzdbZoneLocation item in locations)
                {
                    // Names are resolved in the current UI language once, at construction. A later
                    // language change does not rename these entries.
                    var name = TimeZoneNames.TZNames.GetDisplayNameForTimeZone(item.ZoneId, LanguageManager.Instance.GetCurrentLanguageCode());

                    TimeZoneModel timeZoneModel = new TimeZoneModel(name, item.CountryCode, item.ZoneId);

                    TimeZones.Add(timeZoneModel);
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
            }
        }

        /// <summary>
        /// 리프레시 건물
        /// </summary>
        /// <param name="hotelId"></param>
        /// <returns></returns>
        internal async Task<bool> RefreshBuildings(string hotelId)
        {
            // A hotel that is not in Properties ends the refresh with false, so RefreshProperty or
            // RefreshData must have loaded the hotel list first.
            var property = Properties.FirstOrDefault(o => o.HotelId.Equals(hotelId));

            if (property == null)
            {
                return false;
            }

            if (!await RefreshBuildingsEx(hotelId))
            {
                return false;
            }

            // Each RefreshFloors call also loads the rooms of its floors. The booking, door-lock
            // and common-room steps below need those rooms, so they must not start before this
            // await. A floor load that fails returns false and does not stop the refresh.
            await Task.WhenAll(property.Buildings.Select(b => RefreshFloors(property, b)));

            var r1 = RefreshBooking(property);
            var r2 = RefreshDoorLock(property);
            var r3 = RefreshCommonRooms(property);

            // RefreshCommonRooms catches no exceptions, so an error in it surfaces from this await
            // to the caller of RefreshBuildings.
            await Task.WhenAll(r1, r2, r3);

            foreach (var common in property.CommonRooms)
            {
                // A common room counts as installed when a door in property.Doors has a RefId
                // equal to the room's Id. If no such door exists, or Doors is null, it is marked
                // not installed.
                common.IsInstalled = property.Doors?.FirstOrDefault(d => d.RefId == common.Id)?.IsInstalled ?? false;
            }

            UpdateRefreshDataDate(DateTime.Now);

            return true;
        }

        /// <summary>
        /// Returns false only when an exception is thrown. A server reply that reports failure
        /// leaves the property's buildings unchanged and still returns true.
        /// </summary>
        private async Task<bool> RefreshBuildingsEx(string hotelId)
        {
            try
            {
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    var result = await ServerManager.GetInstance().RequestBuildings(hotelId);

                    if (result.Item1)
                    {
                        var property = Properties.FirstOrDefault(o => o.HotelId.Equals(hotelId));

                        if (property != null && result.Item2 != null)
                        {
                            // The ordering compares the digits inside names by numeric value, so
                            // "B2" comes before "B10". The query is lazy and runs again for
                            // ToObservableCollection, but it yields the same building objects, so
                            // the indexes set in the loop remain on them.
                            var result1 = result.Item2.OrderBy(b => b.Name, _AlphanumComparator);

                            // Visual indexes start at 1: for buildings named A, B10 and B2 the
                            // values are A=1, B2=2, B10=3. Buildings read from the local database
                            // get no index.
                            int visualIndex = 1;
                            foreach (var building in result1)
                            {
                                building.VisualIndex = visualIndex;
                                visualIndex++;
                            }

                            property.Buildings = result1.ToObservableCollection();
                        }
                    }
                }
                else
                {
                    var buildings = await DbManager.Instance.GetBuildings(hotelId);

                    var property = Properties.FirstOrDefault(o => o.HotelId.Equals(hotelId));

                    if (property != null)
                    {
                        property.Buildings = buildings
                        .OrderBy(b => b.Name, _AlphanumComparator)
                        .ToObservableCollection();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                return false;
            }
        }

        internal async Task<bool> RefreshFloors(PropertyModel property, BuildingModel building)
        {
            try
            {
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    var result = await ServerManager.GetInstance().RequestFloors(building.PropertyId, building.Id);

                    if (result.Item1)
                    {
                        // If the server sends no floor list, Floors becomes null and the Count
                        // call below throws. The catch block then logs the error and returns
                        // false.
                        building.Floors = result.Item2?.OrderBy(f => f.Name, _AlphanumComparator).ToObservableCollection();

                        // Room requests run in batches of four floors, and each batch finishes
                        // before the next starts. For 10 floors, max = ceil(10 / 4) = 3 batches,
                        // of 4, 4 and 2 floors.
                        int group = 4;
                        int max = (int)Math.Ceiling(building.Floors.Count() / (double)group);
                        for (int ii = 0; ii < max; ii++)
                        {
                            await Task.WhenAll(building.Floors.Skip(ii * group).Take(group).Select(f => RefreshRooms(building.Id, f.Id, property)));
                        }
                    }
                }
                else
                {
                    var floors = await DbManager.Instance.GetFloors(building.PropertyId, building.Id);

                    building.Floors = floors.OrderBy(f => f.Name, _AlphanumComparator).ToObservableCollection();

                    foreach (var floor in building.Floors)
                    {
                        // Offline, the rooms of each floor are read one floor at a time from the
                        // local database.
                        await RefreshRooms(building.Id, floor.Id, property);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// When no property is passed, CurrentProperty is used. Returns true only when the building
        /// and floor are found in the loaded tree and their rooms are replaced. It returns false
        /// when the server reports failure, the floor is not in the tree, or an exception is
        /// thrown.
        /// </summary>
        internal async Task<bool> RefreshRooms(string buildingId, string floorId = null, PropertyModel property = null)
        {
            try
            {
                if (property == null)
                {
                    property = CurrentProperty;
                }

                if (NetworkStatusManager.Instance.IsOnline)
                {
                    var result = await ServerManager.GetInstance().RequestGetRooms(property.HotelId, buildingId, floorId);

                    if (result.Item1)
                    {
                        var findBuilding = property.Buildings.FirstOrDefault(o => o.Id.Equals(buildingId));
                        var findFloor = findBuilding?.Floors.FirstOrDefault(f => f.Id.Equals(floorId));

                        if (findFloor != null)
                        {
                            findFloor.Rooms = result.Item2?.OrderBy(r => r.Name, _AlphanumComparator).ToObservableCollection();

                            foreach (var room in findFloor.Rooms)
                            {
                                // Info combines the building and floor names for display. For
                                // building "A" and floor "3F" it is "A / 3F".
                                room.Info = $"{findBuilding.Name} / {findFloor.Name}";
                            }

                            return true;
                        }
                    }
                }
                else
                {
                    // Despite its name, this variable holds the room list read from the local
                    // database.
                    var buildings = await DbManager.Instance.GetRooms(property.HotelId, buildingId, floorId, null);

                    var findBuilding = property.Buildings.FirstOrDefault(o => o.Id.Equals(buildingId));
                    var findFloor = findBuilding?.Floors.FirstOrDefault(f => f.Id.Equals(floorId));

                    if (findFloor != null)
                    {
                        findFloor.Rooms = buildings.OrderBy(r => r.Name, _AlphanumComparator).ToObservableCollection();

                        foreach (var room in findFloor.Rooms)
                        {
                            room.Info = $"{findBuilding.Name} / {findFloor.Name}";
                        }

                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Runs only against the server, one room at a time, and has no offline path. Each room
        /// gets the first key tag returned for it. If one request throws, the loop stops and
        /// returns false, and rooms handled before it keep their new tags.
        /// </summary>
        internal async Task<bool> RefreshKeyTags(FloorModel floor)
        {
            try
            {
                foreach(var room in floor.Rooms)
                {
                    var result = await ServerManager.GetInstance().RequestGetKeyTags(room.HotelId, room.BuildingId, room.FloorId, room.Id);
                    room.KeyTag = result.Item2.FirstOrDefault();
                }


                return true;
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                return false;
            }
        }

        private async Task RefreshBooking(PropertyModel property)
        {
            try
            {
                // The window starts two days before now and lasts seven days. If now is the 10th,
                // bookings are requested from the 8th to the 15th.
                var yesterday = DateTime.Now.AddDays(-2);
                var End = yesterday.AddDays(7);

                if (NetworkStatusManager.Instance.IsOnline)
                {
                    var result = await ServerManager.GetInstance().RequestGetBooking(property.HotelId, yesterday, End, "", "");

                    if (result.Item1)
                    {
                        var bookings = result.Item2;

                        foreach (var building in property.Buildings)
                        {
                            foreach (var floor in building.Floors)
                            {
                                // Online, only enabled rooms receive bookings, sorted by check-in
                                // time. Disabled rooms keep whatever reservations they already
                                // had.
                                foreach (var room in floor.Rooms.Where(o => o.IsEnable))
                                {
                                    var r = bookings.Where(o => o.Room.Id == room.Id);

                                    room.Reservations = r.OrderBy(o => o.CheckIn).ToList().ToObservableCollection();
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var building in property.Buildings)
                    {
                        // Offline, the bookings are read per building with no date range, and each
                        // room gets its matches unsorted.
                        var bookings = await DbManager.Instance.GetBooking(building.Id, null);

                        foreach (var floor in building.Floors)
                        {
                            foreach (var room in floor.Rooms)
                            {
                                room.Reservations = bookings.Where(r => r.Room.Id == room.Id).ToList().ToObservableCollection();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, $"RefreshBooking : {ex}");
            }
        }

        /// <summary>
        /// Works only online; offline, both the door list and the rooms' locks stay as they were.
        /// property.Doors set here is read later by RefreshBuildings to mark common rooms as
        /// installed.
        /// </summary>
        private async Task RefreshDoorLock(PropertyModel property)
        {
            try
            {
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    var result = await ServerManager.GetInstance().RequestDoorlock(property.HotelId, null);

                    if (result.Item1)
                    {
                        property.Doors = result.Item2;

                        foreach (var building in property.Buildings)
                        {
                            foreach (var floor in building.Floors)
                            {
                                foreach (var room in floor.Rooms)
                                {
                                    // Each room's current lock is swapped for the fresh object
                                    // that has the same Id. A room whose lock Id is absent from
                                    // the new list ends up with no lock.
                                    room.Doorlock = property.Doors.FirstOrDefault(dl => dl.Id == room.Doorlock?.Id);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, $"RefreshDoorLock : {ex}");
            }
        }

        /// <summary>
        /// 리프레시 Booking 정보
        /// </summary>
        internal async Task RefreshBookingLegacy(string buildingId, PropertyModel property = null, DateTime? start = null, DateTime? end = null)
        {
            try
            {
                if (property == null)
                {
                    property = CurrentProperty;
                }

                if (start == null)
                {
                    start = DateTime.Now.AddDays(-2);
                }

                if (end == null)
                {
                    end = start?.AddDays(7);
                }

                var findBuilding = property.Buildings.FirstOrDefault(o => o.Id.Equals(buildingId));

                if (findBuilding != null)
                {
                    // Unlike RefreshBooking, the server request here is limited to this building,
                    // and the given start and end dates are passed through.
                    if (NetworkStatusManager.Instance.IsOnline)
                    {
                        var result = await ServerManager.GetInstance().RequestGetBooking(property.HotelId, start, end, buildingId, "");

                        if (result.Item1)
                        {
                            var bookings = result.Item2;

                            foreach (var floor in findBuilding.Floors)
                            {
                                foreach (var room in floor.Rooms.Where(o => o.IsEnable))
                                {
                                    var r = bookings.Where(o => o.Room.Id == room.Id);

                                    room.Reservations = r.OrderBy(o => o.CheckIn).ToList().ToObservableCollection();
                                }
                            }
                        }
                    }
                    else
                    {
                        var bookings = await DbManager.Instance.GetBooking(findBuilding.Id, null);

                        foreach (var floor in findBuilding.Floors)
                        {
                            foreach (var room in floor.Rooms)
                            {
                                room.Reservations = bookings.Where(r => r.Room.Id == room.Id).ToList().ToObservableCollection();
                            }
                        }
                    }
                }


                // Door locks are requested only for this building. Offline, the rooms keep their
                // current lock objects.
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    var result = await ServerManager.GetInstance().RequestDoorlock(property.HotelId, findBuilding.Id);

                    if (result.Item1)
                    {
                        var plocks = result.Item2;

                        foreach (var floor in findBuilding.Floors)
                        {
                            foreach (var room in floor.Rooms)
                            {
                                room.Doorlock = plocks.FirstOrDefault(dl => dl.Id == room.Doorlock?.Id);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
            }
        }

        /// <summary>
        /// 리프레시 호텔 정보
        /// </summary>
        internal async Task<bool> RefreshProperty()
        {
            // Unlike the other loaders, which read IsOnline as it stands, this method awaits
            // CheckStatus before it chooses between server and database.
            var isOnline = await NetworkStatusManager.Instance.CheckStatus();
            L.Debug(L.T.APP, $"BindingDataService isOnline({isOnline})");

            try
            {
                if (isOnline)
                {
                    var result = await ServerManager.GetInstance().RequestHotels();

                    if (result.Item1)
                    {
                        // Replacing Properties raises a change notification, so bound views see
                        // the new hotel list. If the server reports failure, the method returns
                        // false and Properties is left as it was.
                        Properties = result.Item2.OrderBy(o => o.Name, _AlphanumComparator).ToObservableCollection();

                        int visualIndex = 1;
                        foreach (var property in Properties)
                        {
                            property.VisualIndex = visualIndex;
                            visualIndex++;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    var properties = await DbManager.Instance.GetProperties();

                    Properties = properties.OrderBy(o => o.Name, _AlphanumComparator).ToObservableCollection();
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                return false;
            }

            // The new list holds new hotel objects, so the current selection is found again by
            // HotelId. If the previous hotel is gone, or none was selected, CurrentProperty
            // becomes null.
            var currentHotelId = CurrentProperty?.HotelId;

            CurrentProperty = Properties.FirstOrDefault(hotel => hotel.HotelId == currentHotelId);

            return true;
        }

       

        internal async Task RefreshCommonRooms(PropertyModel property)
        {
            if (NetworkStatusManager.Instance.IsOnline)
            {
                var result = await ServerManager.GetInstance().RequestCommonDoors(property.HotelId);

                if (result.Item1)
                {
                    // Online, the existing collection is cleared and refilled, so views bound to
                    // it stay attached. Offline, the collection is replaced by a new one.
                    property.CommonRooms.Clear();
                    property.CommonRooms.AddRange(result.Item2);
                }
            }
            else
            {
                property.CommonRooms = await DbManager.Instance.GetCommonRooms(property.HotelId);
            }
        }

        internal async Task RefreshHouseType()
        {
            if (NetworkStatusManager.Instance.IsOnline)
            {
                var result = await ServerManager.GetInstance().RequestBuildingType();

                if (result.Item1)
                {
                    // Online results are merged by Id: a house type already present is not added
                    // again and is not updated.
                    foreach (var item in result.Item2)
                    {
                        if (!HouseTypes.Any(o => o.Id == item.Id))
                        {
                            HouseTypes.Add(item);
                        }
                    }
                }
            }
            else
            {
                var items = await DbManager.Instance.GetBuildingTypes();
                // Offline, the list is replaced through the private setter, which raises no change
                // notification.
                HouseTypes = items.ToObservableCollection();
            }
        }

        /// <summary>
        /// 단일 Property 정보 업데이트
        /// </summary>
        internal async Task RefreshProperty(string hotelId, bool force = false)
        {
            // A hotel counts as loaded once it has at least one building. Unless force is set, a
            // loaded hotel is not refreshed again. For a hotel that is not in Properties, the
            // RefreshBuildings call simply returns false.
            var property = Properties.FirstOrDefault(p => p.HotelId.Equals(hotelId) && p.Buildings.Count > 0);

            if (force || property == null)
            {
                await RefreshBuildings(hotelId);
            }
        }

        /// <summary>
        /// 전체 Property 정보 업데이트
        /// </summary>
        internal async Task RefreshData(bool force = false)
        {
            var isOnline = NetworkStatusManager.Instance.IsOnline;
            L.Info(L.T.APP, $"[🎯 Profile] RefreshData.START Properties.Count({Properties.Count}), force({force}), isOnline({isOnline})");
           


            // Runs only when no hotels are loaded or force is set. Clearing first means that a
            // failed reload leaves Properties empty, and the building loop below then does
            // nothing.
            if (Properties.Count <= 0 || force)
            {
                Properties.Clear();


                bool refreshed = await RefreshProperty();
                if (refreshed)
                {
                    L.Info(L.T.APP, $"🔃🔃🔃 Save Property Data: RoomCount({Properties.FirstOrDefault()?.RoomCount})");

                    // db 백업
                    SydeLix.MultiFamily.Database.DbManager.BackupDbFile();
                }

                int group = 4;
                // Hotels are loaded in batches of four, and each batch finishes before the next
                // starts. For 9 hotels, max = ceil(9 / 4) = 3 batches, of 4, 4 and 1 hotels.
                int max = (int)Math.Ceiling(Properties.Count / (double)group);
                for (int ii = 0; ii < max; ii++)
                {
                    await Task.WhenAll(Properties.Skip(ii * group).Take(group).Select(p => RefreshBuildings(p.HotelId)));
                }

                // IsOnline is read again here instead of reusing the value logged at the start,
                // because RefreshProperty checks the status again while the refresh runs.
                if (refreshed && NetworkStatusManager.Instance.IsOnline)
                {
                    // The local database is wiped only after a successful online reload, since
                    // otherwise it is the only data source the app can read from.
                    await DbManager.Instance.ClearDB(); //오프라인 가고 있는 것 같애. 오프라인 모드면 지우면 안돼.
                }

                // The freshly loaded tree is written to the local database so it is there for
                // later offline use; a failed reload leaves the stored tree as it was.
                if (refreshed)
                {
                    await DbManager.Instance.InsertPropertyAsync(Properties.ToList());
                }
                // The house types currently in memory are stored before the list is cleared.
                // Online, the reload then merges the server list into the empty collection;
                // offline, it reads back what was just stored.
                await DbManager.Instance.InsertHouseTypes(HouseTypes.ToList());
                HouseTypes.Clear();

                await RefreshHouseType();

                UpdateRefreshDataDate(DateTime.Now);
            }
        }

        public RoomModel FindRoomById(string roomId)
        {
            // Hotels are searched in list order, and the first room found is returned. If no hotel
            // holds the room, or none are loaded, the result is null.
            var findRoom = Properties.Select(property => property.FindRoom(roomId)).FirstOrDefault(room => room != null);

            return findRoom;
        }
    }
}
