/*
 * Turns the app's calls into authenticated JSON HTTP requests against a REST API for staff
 * accounts, hotels, buildings, floors, rooms, key tags, bookings, cards, PIN codes, door locks and
 * reports. One shared instance from GetInstance holds the RestClient and the current Session,
 * whose ApiKey becomes the bearer header, so Session must be set before any call that passes auth.
 * Each Request method fills a route template through CreateRequest, sends it through
 * ExecuteTaskAsync, and maps the outcome to a bool, a tuple with a parsed model, or an error code
 * from GetErrorCode. ExecuteTaskAsync applies a 30-second limit, masks secrets in the request
 * text, and can mark the network offline. It returns null instead of throwing, which is why
 * callers test response?.IsSuccessful. Two methods page through results, one by offset and one by
 * cursor token.
 */
#nullable enable
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SydeLix.MultiFamily.Service
{
    /// <summary>
    /// Shared API client. It is reached through GetInstance, and its private constructor keeps
    /// other code from building a second one with different settings.
    /// </summary>
    public class ServerManager
    {
        /// <summary>
        /// The instance returned by GetInstance. DeleteInstance sets it back to null, so the next
        /// GetInstance builds a fresh RestClient and reads BASE_URL again.
        /// </summary>
        private static ServerManager? _sServerManger = null;

        /// <summary>
        /// The base address is fixed when the client is built, so a change to the staging setting
        /// takes effect only after DeleteInstance followed by GetInstance.
        /// </summary>
        private readonly RestClient _restClient;
        /// <summary>
        /// Backing store for Session. It is null while signed out, and in that state requests built
        /// with auth still carry a bearer header with nothing after it.
        /// </summary>
        private Session? _session = null;

        /// <summary>
        /// Known base addresses. BASE_URL reads only Staging from them. Each ends in a slash so the
        /// relative routes below append directly.
        /// </summary>
        private struct Environment
        {
            public const string Production = "https://api.hospitality.example/v2/";
            public const string Staging = "https://staging.api.hospitality.example/v2/";
            public const string Development = "https://dev.api.hospitality.example/v2/";
            public const string ObmevanProduction = "https://site.resort.example:12485/v2/";
            public const string ObmevanStaging = "https://site.resort.example:12485/v2/";
            public const string ObmevanDevelopment = "https://site-test.resort.example:12485/v2/";
        }

        #region API Endpoints

        /// <summary>
        /// Routes are relative to the base address and built by nesting. In an interpolated
        /// verbatim string, doubled braces leave a literal {name} placeholder, which CreateRequest
        /// later fills by name. For example, ROOM expands to
        /// multifamily/hotels/{hotelId}/buildings/{buildingId}/floors/{floorId}/rooms/{roomId}.
        /// </summary>
        private static readonly string STAFF = @"multifamily/staff";
        /// <summary>
        /// Static field initializers run in textual order, so a template must sit below every
        /// template it embeds. One declared later would still be null here and would interpolate as
        /// empty text.
        /// </summary>
        private static readonly string SESSION = $@"{STAFF}/session";

        private static readonly string SIGNOUT = $@"{STAFF}/signout";

        private static readonly string REQUESTVERIFICATIONCODE = $@"{STAFF}/verification_code";
        private static readonly string REQUESTVERIFICATIONTOKEN = $@"{STAFF}/verification_token";

        private static readonly string PASSWORDRESET = $@"{STAFF}/password_reset";

        // 비밀번호 변경
        private static readonly string PASSWORD = $@"{STAFF}/password";
        // 전화번호 변경
        private static readonly string PHONENUMBERCHANGE = $@"{STAFF}/phone_number";
        private static readonly string HOTELS = @"multifamily/hotels";
        /// <summary>
        /// Every route under a hotel inherits the {hotelId} placeholder, so each call on those
        /// routes must pass a hotelId pair to CreateRequest.
        /// </summary>
        private static readonly string HOTELS_ID = $@"{HOTELS}/{{hotelId}}";

        // 객실 스태프 관리
        private static readonly string STAFFLIST = $@"{HOTELS_ID}/staffs";
        /// <summary>
        /// Needs both a hotelId pair and a permissionId pair to resolve.
        /// </summary>
        private static readonly string HOTELSTAFF = $@"{STAFFLIST}/{{permissionId}}";

        // 건물 관련
        private static readonly string BUILDINGS = $@"{HOTELS_ID}/buildings";
        /// <summary>
        /// Routes deeper in the chain need one pair per level. FLOOR needs hotelId, buildingId and
        /// floorId, and KEYTAG needs five pairs.
        /// </summary>
        private static readonly string BUILDING = $@"{BUILDINGS}/{{buildingId}}";

        // 층 관련
        private static readonly string FLOORS = $@"{BUILDING}/floors";
        private static readonly string FLOOR = $@"{FLOORS}/{{floorId}}";

        // 호수 관련
        private static readonly string ROOMS = $@"{FLOOR}/rooms";
        private static readonly string ROOM = $@"{ROOMS}/{{roomId}}";

        // 키태그 관련
        private static readonly string KEYTAGS = $@"{ROOM}/keytags";
        private static readonly string KEYTAG = $@"{KEYTAGS}/{{keytagId}}";

        // 예약
        private static readonly string BOOKINGS = $@"{HOTELS_ID}/bookings";
        /// <summary>
        /// The booking routes below all need a hotelId pair and a bookingId pair, plus one more
        /// pair where a further placeholder is added.
        /// </summary>
        private static readonly string BOOKING_ID = $@"{BOOKINGS}/{{bookingId}}";

        //교환권 발급
        private static readonly string BOOKING_EXCHANGEKEY = $@"{BOOKING_ID}/exchangekeys";
        //교환권 재발급
        private static readonly string BOOKING_EXCHANGEKEY_AGAIN = $@"{BOOKING_EXCHANGEKEY}/{{exchangeKey}}";

        // 기존 예약 모바일키 관리
        private static readonly string BOOKING_MOBILE = $@"{BOOKING_ID}/mobilekeys/{{userId}}";

        //숙박객 RF 카드 발급
        private static readonly string BOOKING_GUESTS = $@"{BOOKING_ID}/cardkeys";
        private static readonly string BOOKING_GUEST = $@"{BOOKING_GUESTS}/{{cardNo}}";

        //숙박객 PIN CODE 발급
        private static readonly string BOOKING_PINCODES = $@"{BOOKING_ID}/pincodes";
        private static readonly string BOOKING_PINCODE = $@"{BOOKING_PINCODES}/{{pinCodeId}}";
        /// <summary>
        /// Starts with a slash so it can be appended straight onto a resource route.
        /// BOOKING_NOTIFY_MOBILEKEY becomes .../bookings/{bookingId}/mobilekeys/{userId}/notify,
        /// and BOOKING_NOTIFY_PINCODE becomes .../pincodes/{pinCodeId}/notify.
        /// </summary>
        private static readonly string BOOKING_NOTIFY = $@"/notify";
        private static readonly string BOOKING_NOTIFY_MOBILEKEY = $@"{BOOKING_MOBILE}{BOOKING_NOTIFY}";
        private static readonly string BOOKING_NOTIFY_PINCODE = $@"{BOOKING_PINCODE}{BOOKING_NOTIFY}";

        // 스태프키
        private static readonly string STAFFKEYLIST = $@"{STAFFLIST}/keys";
        /// <summary>
        /// Staff key routes sit under STAFFLIST and give multifamily/hotels/{hotelId}/staffs/keys.
        /// Only STAFFKEY adds a second placeholder, keyId.
        /// </summary>
        private static readonly string STAFFKEY = $@"{STAFFKEYLIST}/{{keyId}}";
        /// <summary>
        /// The card issuing routes are fixed names under the key list, so only hotelId is filled.
        /// The staff member is named in the request body instead.
        /// </summary>
        private static readonly string STAFFKEY_MASTER = $@"{STAFFKEYLIST}/cardkey_master";
        private static readonly string STAFFKEY_OPENING = $@"{STAFFKEYLIST}/cardkey_opening";
        private static readonly string STAFFKEY_BUILDING = $@"{STAFFKEYLIST}/cardkey_building";
        private static readonly string STAFFKEY_FLOOR = $@"{STAFFKEYLIST}/cardkey_floor";
        private static readonly string STAFFKEY_CLEAN_DONE = $@"{STAFFKEYLIST}/cardkey_cleandone";
        private static readonly string STAFFKEY_BLE = $@"{STAFFKEYLIST}/cardkey_ble";
        private static readonly string STAFFKEY_RESET = $@"{STAFFKEYLIST}/cardkey_init";
        private static readonly string STAFFKEY_DELETE_PIN_CODE = $@"{STAFFKEYLIST}/cardkey_pincode_delete";
        private static readonly string STAFFKEY_PINCODE_LOCK_CLEAR = $@"{STAFFKEYLIST}/cardkey_pincode_lock_clear";
        private static readonly string STAFFKEY_MOBILE = $@"{STAFFKEYLIST}/mobilekey";

        // 투숙객 무단 출입 방법
        private static readonly string TENANT_PROHIBIT = $@"{HOTELS_ID}/tenants/cards/prohibit";

        //BuildingType
        private static readonly string BuildingType = $@"{HOTELS}/buildingtypes";

        private static readonly string SMS = $@"{HOTELS_ID}/sms";

        private static readonly string DOORLOCK = $@"{HOTELS_ID}/doorlocks";

        /// <summary>
        /// Route for the hotel's common rooms, read by RequestCommonDoors.
        /// </summary>
        private static readonly string CommonDoor = $@"{HOTELS_ID}/commonrooms";

        /// <summary>
        /// Assignment route under a single booking. It needs hotelId and bookingId pairs.
        /// </summary>
        private static readonly string ASSIGN = $@"{BOOKING_ID}/assignment";

        /// <summary>
        /// {report_type} is filled from the type argument of the private RequestReport overload.
        /// </summary>
        private static readonly string REPORT = $@"{HOTELS_ID}/reports/{{report_type}}";

        #endregion

        /// <summary>
        /// Shared by the RestClient serializer, JsonSerialize and JsonDeserialize. Null members are
        /// left out when writing, so an optional request field that stays null is not sent at all.
        /// </summary>
        private static readonly JsonSerializerSettings _sJsonSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// The staging switch picks the Environment staging address; otherwise the BaseURL
        /// setting (the production or default address) is used.
        /// </summary>
        private static string BASE_URL
        {
            get
            {
                // Read each time the property is used, so both reads in the constructor see the
                // same setting unless it changes in between.
                return Properties.Settings.Default.IsStaging ? Environment.Staging : Properties.Settings.Default.BaseURL;
            }
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on later calls until
        /// DeleteInstance clears it.
        /// </summary>
        internal static ServerManager GetInstance()
        {
            if (_sServerManger != null)
            {
                return _sServerManger;
            }

            _sServerManger = new ServerManager();
            return _sServerManger;
        }

        /// <summary>
        /// Clears the session before dropping the instance. The setter runs with null, so no login
        /// date is stamped.
        /// </summary>
        internal static void DeleteInstance()
        {
            _sServerManger?.DestroySession();
            _sServerManger = null;
        }

        /// <summary>
        /// Writes compact JSON with the shared settings. Here it is used only to render request
        /// bodies for ToRequestLog.
        /// </summary>
        private static string JsonSerialize(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None,
                _sJsonSerializerSettings);
        }

        /// <summary>
        /// Parses with the shared settings. A null input is replaced by empty text before parsing.
        /// Callers pass either a whole response body or the text of a token selected from it.
        /// </summary>
        internal static T JsonDeserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value ?? "", _sJsonSerializerSettings);
        }

        public Session? Session
        {
            get => _session;
            // Every non-null assignment stamps the session's login date with the local clock,
            // including reassigning the same object. Assigning null only clears the field.
            set
            {
                _session = value;
                _session?.UpdateLoginDate(DateTime.Now);
            }
        }

        /// <summary>
        /// Goes through the property rather than the field. The null-conditional stamp call is
        /// skipped, and any future setter logic stays in one place.
        /// </summary>
        internal void DestroySession()
        {
            this.Session = null;
        }

        private ServerManager()
        {
            // A process-wide ServicePointManager setting that caps concurrent connections per
            // endpoint at 16. It is written again each time an instance is built.
            ServicePointManager.DefaultConnectionLimit = 16;
            // The serializer hook makes RestSharp's JSON bodies use Newtonsoft with the shared
            // settings, so AddJsonBody drops null members just as JsonSerialize does.
            _restClient = new RestClient(
                new RestClientOptions(BASE_URL),
                null,
                s => { s.UseNewtonsoftJson(_sJsonSerializerSettings); }, false);

            L.Warn(L.T.API, "➡️➡️➡️ BASE_URL: " + BASE_URL);
        }

        /// <summary>
        /// Renders every parameter as name = value, joined by commas. Bodies are serialized and
        /// passed through MaskSecrets, and the Authorization header shows as ***. URL segments,
        /// query parameters and other headers appear as given. A GET on STAFFLIST yields text such
        /// as X-Consumer = IGRMS, Authorization = ***, hotelId = h1.
        /// </summary>
        private static string ToRequestLog(RestRequest request)
        {
            return string.Join(", ", request.Parameters.Select(parameter =>
                (parameter.Type == ParameterType.RequestBody)
                   ? $"{parameter.Type} = {MaskSecrets(JsonSerialize(parameter.Value))}"
                   : (parameter.Name == "Authorization")
                      ? $"{parameter.Name} = ***"
                      : $"{parameter.Name} = {parameter.Value}"));
        }

        /// <summary>
        /// Replaces the value of every JSON property whose name contains password or token, in any
        /// letter case and at any depth, with ***. For example, {"name":"a","old_password":"b"}
        /// becomes {"name":"a","old_password":"***"}.
        /// </summary>
        private static string MaskSecrets(string json)
        {
            try
            {
                // The cast fails for JSON that is neither an object nor an array, such as a bare
                // string. That throw and any parse error fall to the catch, which returns the
                // input unchanged.
                var token = (JContainer)JToken.Parse(json);
                // ToList takes a snapshot first, because assigning property.Value swaps nodes in
                // the tree that Descendants is walking.
                foreach (var property in token.Descendants().OfType<JProperty>().ToList())
                {
                    // Lower-casing makes Password, PASSWORD and VerificationToken all match the
                    // checks below.
                    var name = property.Name.ToLowerInvariant();
                    if (name.Contains("password") || name.Contains("token"))
                    {
                        property.Value = "***";
                    }
                }
                return token.ToString(Formatting.None);
            }
            catch (Exception)
            {
                return json;
            }
        }

        /// <summary>
        /// Builds a JSON request for a route template. The argument parameter holds placeholder
        /// names and values in pairs. For example, "hotelId", "h1", "buildingId", "b2" fills both
        /// placeholders of BUILDING. A placeholder with no pair stays unfilled in the route.
        /// </summary>
        private RestRequest CreateRequest(Method method,
            string resource,
            bool auth = false,
            params string[] argument)
        {
            var request = new RestRequest(resource, method)
            {
                RequestFormat = DataFormat.Json
            };

            // Every request carries this fixed consumer header, whether authenticated or not.
            request.AddHeader("X-Consumer", "IGRMS");
            // argument.Count() / 2 * 2 rounds down to an even count, so a trailing name without a
            // value is ignored. With five strings, i is 4 and only pairs 0-1 and 2-3 are applied.
            for (int i = argument.Count() / 2 * 2, j = 0; j < i; j += 2)
            {
                // The true flag URL-encodes the value, so an id containing a slash or a space
                // stays inside one path segment.
                request.AddUrlSegment(argument[j], argument[j + 1], true);
            }

            if (auth)
            {
                // The key is read when the request is built, not when it is sent. A session set or
                // cleared afterwards does not change a request already created.
                request.AddHeader("Authorization", $"Bearer {Session?.ApiKey}");
            }

            return request;
        }

        /// <summary>
        /// Sends the request and returns the raw response. On timeout or any exception it returns
        /// null and does not throw. callerMemberName is filled automatically with the calling
        /// method's name and goes into the request line. check decides whether a failed HTTP status
        /// may mark the network offline.
        /// </summary>
        private async Task<RestResponse> ExecuteTaskAsync(RestRequest request,
            bool check = false,
            [CallerMemberName] string callerMemberName = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            // Eight hex digits of the request's hash code tag its request and response lines so
            // they can be paired. The tag is not guaranteed to be unique across requests.
            var rqid = $"{request.GetHashCode():X8}";
            L.Info(L.T.API,
                $"[➡️ {callerMemberName}.{request.Method}] {rqid}[{request.Resource}]>{ToRequestLog(request)}");

            try
            {
                // No cancellation token is passed, so the HTTP call keeps running if the timer
                // below wins. Its later result is ignored.
                var request_task = _restClient.ExecuteAsync(request, default);
                // Races the call against a 30-second delay. WhenAny hands back whichever task
                // finishes first.
                var completeTask = await Task.WhenAny(request_task, Task.Delay(30000));
                if (request_task == completeTask)
                {
                    // Reading Result does not block here, because request_task has already
                    // completed.
                    var response = request_task.Result;

                    // Only non-GET calls get a response line, holding the status, the body size in
                    // thousands of bytes (2500 bytes shows as 2K by integer division) and the body
                    // itself.
                    if (request.Method != Method.Get)
                    {
                        L.Info(L.T.API,
                            $"[⬅️ {request.Method}] {rqid}[{request.Resource}]<[{(int)response!.StatusCode}:{response?.StatusDescription}] " +
                                $"({response?.RawBytes.Length / 1000}K) {response?.Content}");
                    }
                    // RestSharp reports transport failures as a response with status 0 rather than
                    // throwing, so those failures land in this branch along with non-success HTTP
                    // answers.
                    if (response?.IsSuccessful != true)
                    {
                        if (check)
                        {
                            var code = (int)response.StatusCode;
                            // Status 0 means no HTTP answer arrived, and 5xx means the server
                            // failed. Either marks the network offline, while a 4xx answer leaves
                            // it as it was. For example, 503 goes offline and 404 changes nothing.
                            if (code >= 500 || code == 0)
                            {
                                NetworkStatusManager.Instance.SetOffLine();

                            }
                        }
                    }
                    return response;
                }

                // Reached only when the delay won. Throwing sends the timeout through the same
                // catch as any other failure.
                throw new TimeoutException();
            }
            catch (Exception e)
            {
                L.Error(L.T.API, $"[{request.Method}] {rqid}[{request.Resource}] ExecuteTaskAsync : [exception] ${e}");

                // Every exception, the timeout included, marks the network offline whatever check
                // says.
                NetworkStatusManager.Instance.SetOffLine();

                // Returns null despite the non-nullable return type. Callers here read the result
                // with ?. or hand it to GetErrorCode, which turns null into a fixed text.
                return null;
            }
        }


        #region API Server

        /// <summary>
        /// Treats the server as up when any HTTP answer below 500 arrives: 200 and 401 both return
        /// true, while 503 or no response at all (code 0) return false. Passing check lets a 5xx or
        /// status-0 result also mark the network offline.
        /// </summary>
        internal async Task<bool> RequestServerAlive()
        {
            var request = CreateRequest(Method.Get, STAFF, true);
            var response = await ExecuteTaskAsync(request, true);

            var code = (int)(response?.StatusCode ?? 0);
            return (response?.IsSuccessful == true) || (code < 500 && code != 0);
        }

        #endregion

        #region API Session

        /// <summary>
        /// Unauthenticated. The body model carries the id and password, and the raw response is
        /// handed back for the caller to read.
        /// </summary>
        internal async Task<RestResponse> RequestSignIn(string id, string password)
        {
            var request = CreateRequest(Method.Post, SESSION);

            var body = new RequestSession(id, password);
            request.AddJsonBody(body);

            return await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Same route as RequestServerAlive but without check, so a 5xx here leaves the network
        /// status alone. The raw response goes back to the caller.
        /// </summary>
        internal async Task<RestResponse> RequestSession()
        {
            var request = CreateRequest(Method.Get, STAFF, true);

            return await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// When expired_at is given, it is converted to UTC before formatting. When absent, an
        /// empty string rather than null goes into the body model.
        /// </summary>
        internal async Task<RestResponse> RequestVerificationCode(string phoneNumber,
            DateTime? expired_at = null,
            bool IsTest = false,
            bool needSignUp = true)
        {
            var request = CreateRequest(Method.Post, REQUESTVERIFICATIONCODE);
            var expired_atValue = string.Empty;
            if (expired_at.HasValue)
            {
                expired_atValue = expired_at?.ToUniversalTime().Toiso8601();
            }

            var data = new RequestVerifyCode(phoneNumber, expired_atValue, IsTest, needSignUp);
            request.AddJsonBody(data);

            return await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Same expiry handling as RequestVerificationCode. The code argument travels in the body
        /// next to the phone number.
        /// </summary>
        internal async Task<RestResponse> RequestVerificationToken(string phoneNumber, string code,
            DateTime? expired_at = null)
        {
            var request = CreateRequest(Method.Post, REQUESTVERIFICATIONTOKEN);
            var expired_atValue = string.Empty;
            if (expired_at.HasValue)
            {
                expired_atValue = expired_at?.ToUniversalTime().Toiso8601();
            }

            var data = new RequestVerifyToken(phoneNumber, expired_atValue, code);
            request.AddJsonBody(data);

            return await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Unauthenticated. The token, name, phone number and password go in one body, and any of
        /// them whose JSON name contains password or token is masked in the request text.
        /// </summary>
        internal async Task<RestResponse> RequestRegistStaff(string token, string name, string phoneNumber,
            string password)
        {
            var request = CreateRequest(Method.Post, STAFF);

            var data = new RequestRegistStaff(token, name, phoneNumber, password);
            request.AddJsonBody(data);

            return await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Unauthenticated. The phone number, new password and token are sent together in one body.
        /// </summary>
        internal async Task<RestResponse> RequestPasswordRest(string phoneNumber, string password, string token)
        {
            var request = CreateRequest(Method.Post, PASSWORDRESET);

            var data = new RequestPasswordReset(phoneNumber, password, token);
            request.AddJsonBody(data);

            return await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Deletes the session on the server only. The local Session field is left as it was.
        /// </summary>
        internal async Task<RestResponse> RequestLogOut()
        {
            var request = CreateRequest(Method.Delete, SESSION, true);

            return await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Unlike RequestLogOut, this sends a DELETE that carries a JSON body holding the password.
        /// It returns the raw body on success or the server's error code on failure. A timed-out
        /// call yields the text response is Null through GetErrorCode.
        /// </summary>
        internal async Task<(bool, string?)> RequestSignOut(string password)
        {

            try
            {
                var request = CreateRequest(Method.Delete, SIGNOUT, true);
                var data = new RequestSignOut(password);
                request.AddJsonBody(data);

                var response = await ExecuteTaskAsync(request);

                if (response?.IsSuccessful == true)
                {
                    return (true, response.Content);
                }
                else
                {
                    return (false, GetErrorCode(response!));
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.API, ex.ToString());

                return (false, null);
            }
        }

        #endregion

        #region API Hotel

        /// <summary>
        /// Expects a body like {"items":[...]} and parses only the items array. SelectToken with
        /// true throws when items is missing, and the catch turns that into (false, null).
        /// </summary>
        internal async Task<(bool, List<PropertyModel>?)> RequestHotels()
        {
            try
            {
                var request = CreateRequest(Method.Get, HOTELS, true);

                var response = await ExecuteTaskAsync(request);

                if (response?.IsSuccessful == true)
                {
                    var json = JsonDeserialize<List<PropertyModel>>(JObject.Parse(response.Content).SelectToken("items", true).ToString());
                    return (true, json);
                }
                else
                {
                    return (false, default);
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.API, ex.ToString());

                return (false, default);
            }
        }

        /// <summary>
        /// Unlike its neighbours, this rethrows any exception caught here. ExecuteTaskAsync itself
        /// does not throw, so only building the request can reach this catch.
        /// </summary>
        internal async Task<RestResponse> RequestCreateHotel(RequestCreateHotel service)
        {
            try
            {
                var request = CreateRequest(Method.Post, HOTELS, true);
                request.AddJsonBody(service);

                return (await ExecuteTaskAsync(request));
            }
            catch (Exception ex)
            {
                L.Error(L.T.API, ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// A PUT on the hotel's own route that reuses the create body model. The raw response goes
        /// back to the caller.
        /// </summary>
        internal async Task<RestResponse> RequestUpdateHotel(RequestCreateHotel service, string hotelId)
        {
            var request = CreateRequest(Method.Put, HOTELS_ID, true, "hotelId", hotelId);
            request.AddJsonBody(service);

            return await ExecuteTaskAsync(request);
        }

        internal async Task<RestResponse> RequestDeleteHotel(string hotelId)
        {
            var request = CreateRequest(Method.Delete, HOTELS_ID, true, "hotelId", hotelId);

            return await ExecuteTaskAsync(request);
        }

        #endregion

        #region API Staff

        /// <summary>
        /// Same items-envelope parsing and catch-all as RequestHotels. Any failure gives (false,
        /// null).
        /// </summary>
        internal async Task<(bool, List<StaffModel>?)> RequestStaffList(string hotelId)
        {
            try
            {
                var request = CreateRequest(Method.Get, STAFFLIST, true, "hotelId", hotelId);

                var response = await ExecuteTaskAsync(request);

                if (response?.IsSuccessful == true)
                {
                    var json = JsonDeserialize<List<StaffModel>>(JObject.Parse(response.Content).SelectToken("items", true).ToString());
                    return (true, json);
                }
                else
                {
                    return (false, default);
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.API, ex.ToString());

                return (false, default);
            }
        }

        /// <summary>
        /// Only a bool reaches the caller. The error code read from a failed body is used in the
        /// debug text alone.
        /// </summary>
        internal async Task<bool> RequestStaffAdd(string hotelId,
            string phoneNumber, string name, string role)
        {
            try
            {
                var request = CreateRequest(Method.Post, STAFFLIST, true, "hotelId", hotelId);
                var data = new RequestStaff(name, role, phoneNumber);
                request.AddJsonBody(data);

                var response = await ExecuteTaskAsync(request);

                if (response?.IsSuccessful == true)
                {
                    return true;

                }

                L.Debug(L.T.API, "Staff Add Response Error code : " + GetErrorCode(response!));

                return false;

            }
            catch (Exception ex)
            {
                L.Error(L.T.API, ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// Returns the raw body on success and the error code on failure. Exceptions give (false,
        /// null).
        /// </summary>
        internal async Task<(bool, string?)> RequestStaffEdit(string hotelId, string phoneNumber,
            string name, string role, string permissionId)
        {
            try
            {

                var request = CreateRequest(Method.Put, HOTELSTAFF, true, "hotelId", hotelId
                , "permissionId", permissionId);

                var data = new RequestStaffEdit(name, role, phoneNumber);
                request.AddJsonBody(data);

                var response = await ExecuteTaskAsync(request);

                if (response?.IsSuccessful == true)
                {
                    return (true, response.Content);
                }
                else
                {
                    return (false, GetErrorCode(response!));
                }

            }
            catch (Exception ex)
            {
                L.Error(L.T.API, ex.ToString());

                return (false, null);
            }
        }

        /// <summary>
        /// There is no try block here, so an exception while building the request reaches the
        /// caller.
        /// </summary>
        internal async Task<bool> RequestStaffDelete(string hotelId, string permissionId)
        {
            var request = CreateRequest(Method.Delete, HOTELSTAFF, true, "hotelId", hotelId, "permissionId", permissionId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "Staff delete Response Error code : " + GetErrorCode(response!));

            return false;
        }

        #endregion

        #region API BUILDING

        /// <summary>
        /// Uses the items envelope like RequestHotels but has no try block. A success body lacking
        /// items therefore throws to the caller.
        /// </summary>
        internal async Task<(bool, List<BuildingModel>?)> RequestBuildings(string hotelId)
        {
            L.Debug(L.T.API, "hotelId: " + hotelId);
            var request = CreateRequest(Method.Get, BUILDINGS, true, "hotelId", hotelId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<List<BuildingModel>>(JObject.Parse(response.Content).SelectToken("items", true).ToString());
                return (true, json);
            }

            L.Debug(L.T.API, "get building Response Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Success carries no data. Failure returns the error code read from the response body.
        /// </summary>
        internal async Task<(bool, string?)> RequestBuildingAdd(string hotelId,
            string name, List<CommonDoorModel> commonDoors, string buildTypeId)
        {
            var request = CreateRequest(Method.Post, BUILDINGS, true, "hotelId", hotelId);

            var data = new RequestBuilding(name, commonDoors, buildTypeId);
            request.AddJsonBody(data);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, null);

            }

            L.Debug(L.T.API, "building add Response Error code : " + response?.Content);

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// Same body and result shape as RequestBuildingAdd, sent as a PUT on the single building
        /// route.
        /// </summary>
        internal async Task<(bool, string?)> RequestBuildingEdit(string hotelId,
            string buildingId, string name, List<CommonDoorModel> commonDoore, string buildTypeId)
        {
            var request = CreateRequest(Method.Put, BUILDING, true, "hotelId", hotelId,
                "buildingId", buildingId);

            var data = new RequestBuilding(name, commonDoore, buildTypeId);
            request.AddJsonBody(data);

            var response = await ExecuteTaskAsync(request);
            if (response?.IsSuccessful == true)
            {
                return (true, null);
            }

            L.Debug(L.T.API, "building add Response Error code :  " + response?.Content);

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// On failure GetErrorCode parses the body twice, once for the debug text and once for the
        /// result. Both parses give the same value.
        /// </summary>
        internal async Task<(bool, string?)> RequestBuildingDelete(string hotelId, string buildingId)
        {
            var request = CreateRequest(Method.Delete, BUILDING, true, "hotelId", hotelId
                , "buildingId", buildingId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, null);

            }

            L.Debug(L.T.API, "building add Response Error code : " + GetErrorCode(response!));

            return (false, GetErrorCode(response!));
        }

        #endregion

        #region API FLOOR

        /// <summary>
        /// Unlike most list calls here, this parses the whole body as a JSON array rather than an
        /// items envelope.
        /// </summary>
        internal async Task<(bool, List<FloorModel>?)> RequestFloors(string hotelId,
            string buildingId)
        {
            var request = CreateRequest(Method.Get, FLOORS, true, "hotelId", hotelId, "buildingId", buildingId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<List<FloorModel>>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "Get Floor Response Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// The caller builds the body. Success returns the created floor parsed from the response.
        /// </summary>
        internal async Task<(bool, FloorModel?)> RequestFloorAdd(string hotelId,
            string buildingId, RequestName body)
        {
            var request = CreateRequest(Method.Post, FLOORS, true, "hotelId", hotelId, "buildingId", buildingId);
            request.AddJsonBody(body);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var result = JsonDeserialize<FloorModel>(response.Content);
                return (true, result);
            }

            L.Debug(L.T.API, "Add Floor Response Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Needs all three placeholders filled. Only a bool reaches the caller.
        /// </summary>
        internal async Task<bool> RequestFloorEdit(string hotelId, string buildingId,
            string floorId, RequestName body)
        {
            var request = CreateRequest(Method.Put, FLOOR, true, "hotelId", hotelId, "buildingId",
                buildingId, "floorId", floorId);
            request.AddJsonBody(body);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }
            L.Debug(L.T.API, "Edit Floor Response Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// Failure returns the error code so the caller can tell why a delete was refused.
        /// </summary>
        internal async Task<(bool, string?)> RequestFloorDelete(string hotelId, string buildingId,
            string floorId)
        {
            var request = CreateRequest(Method.Delete, FLOOR, true, "hotelId", hotelId, "buildingId",
                buildingId, "floorId", floorId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, null);
            }
            L.Debug(L.T.API, "Delete Floor Response Error code : " + GetErrorCode(response!));
            return (false, GetErrorCode(response!));
        }

        #endregion

        #region API ROOM

        /// <summary>
        /// Reads the items envelope, with no try block, so a missing items member throws to the
        /// caller.
        /// </summary>
        internal async Task<(bool, List<RoomModel>?)> RequestGetRooms(string hotelId,
            string buildingId, string floorId)
        {
            var request = CreateRequest(Method.Get, ROOMS, true, "hotelId", hotelId, "buildingId", buildingId
                , "floorId", floorId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var responseObj = JObject.Parse(response.Content);

                var json = JsonDeserialize<List<RoomModel>>(responseObj.SelectToken("items", true).ToString());
                return (true, json);
            }

            L.Debug(L.T.API, "get rooms Response Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Parses the whole body as one room. It needs all four placeholders filled.
        /// </summary>
        internal async Task<(bool, RoomModel?)> RequestGetRoom(string hotelId, string buildingId,
            string floorId, string roomId)
        {
            var request = CreateRequest(Method.Get, ROOM, true, "hotelId", hotelId, "buildingId",
                buildingId, "floorId", floorId, "roomId", roomId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<RoomModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "get room Response Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Sends only a name wrapped in RequestName. RequestRoomEdit sends the fuller RequestRoom
        /// body.
        /// </summary>
        internal async Task<bool> RequestRoomAdd(string hotelId, string buildingId,
            string floorId, string name)
        {
            var request = CreateRequest(Method.Post, ROOMS, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId);

            var body = new RequestName(name);
            request.AddJsonBody(body);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestRoomAdd Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// The caller builds the RequestRoom body, which is sent as a PUT on the single room route.
        /// </summary>
        internal async Task<bool> RequestRoomEdit(string hotelId, string buildingId,
            string floorId, string RoomId, RequestRoom room)
        {
            var request = CreateRequest(Method.Put, ROOM, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId, "roomId", RoomId);
            request.AddJsonBody(room);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestRoomEdit Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// The debug text carries the raw body, while the caller receives only the parsed error
        /// code.
        /// </summary>
        internal async Task<(bool, string?)> RequestRoomDelete(string hotelId, string buildingId,
            string floorId, string RoomId)
        {
            var request = CreateRequest(Method.Delete, ROOM, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId, "roomId", RoomId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, null);
            }

            L.Debug(L.T.API, "RequestRoomDelete Error code : " + response?.Content);

            return (false, GetErrorCode(response!));
        }

        #endregion

        #region API KeyTag

        /// <summary>
        /// Uses the typed ResponseItem wrapper and returns its Items, instead of selecting items by
        /// hand.
        /// </summary>
        internal async Task<(bool, List<KeyTagModel>?)> RequestGetKeyTags(string hotelId, string buildingId, string floorId, string roomId)
        {
            var request = CreateRequest(Method.Get, KEYTAGS, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId, "roomId", roomId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<ResponseItem<KeyTagModel>>(response.Content);
                return (true, json.Items);
            }

            L.Debug(L.T.API, "RequestGetKeyTags Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Needs five placeholder pairs. Parses the whole body as one key tag.
        /// </summary>
        internal async Task<(bool, KeyTagModel?)> RequestGetKeyTag(string hotelId, string buildingId,
            string floorId, string roomId, string keytagId)
        {
            var request = CreateRequest(Method.Get, KEYTAG, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId, "roomId", roomId, "keytagId", keytagId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<KeyTagModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestGetKeyTag Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// The caller builds the key tag body, which is posted under the room's key tag list.
        /// </summary>
        internal async Task<bool> RequestKeyTagAdd(string hotelId, string buildingId,
            string floorId, string roomId, RequestKeyTag keytag)
        {
            var request = CreateRequest(Method.Post, KEYTAGS, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId, "roomId", roomId);

            request.AddJsonBody(keytag);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestKeyTagAdd Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// Same body model as RequestKeyTagAdd, sent as a PUT on one key tag.
        /// </summary>
        internal async Task<bool> RequestKeyTagEdit(string hotelId, string buildingId,
            string floorId, string roomId, string keyTagId, RequestKeyTag keytag)
        {
            var request = CreateRequest(Method.Put, KEYTAG, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId, "roomId", roomId, "keytagId", keyTagId);

            request.AddJsonBody(keytag);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestKeyTagEdit Error code : " + GetErrorCode(response!));

            return false;
        }

        internal async Task<(bool, string?)> RequestKeyTagDelete(string hotelId, string buildingId,
            string floorId, string roomId, string keytagId)
        {
            var request = CreateRequest(Method.Delete, KEYTAG, true, "hotelId", hotelId,
                "buildingId", buildingId, "floorId", floorId, "roomId", roomId, "keytagId", keytagId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, null);
            }

            L.Debug(L.T.API, "RequestKeyTagDelete Error code : " + response?.Content);

            return (false, GetErrorCode(response!));
        }

        #endregion

        #region API Change Account

        /// <summary>
        /// Renames the signed-in staff member. The route has no id, so the target comes from the
        /// bearer token.
        /// </summary>
        internal async Task<bool> RequestChangeAccountInfo(string name)
        {
            var request = CreateRequest(Method.Put, STAFF, true);

            var body = new RequestName(name);
            request.AddJsonBody(body);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestChangeAccountInfo Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// The body model takes the new password first and the old one second, the reverse of this
        /// method's parameters.
        /// </summary>
        internal async Task<bool> RequestChangePassword(string old, string newPwd)
        {
            var request = CreateRequest(Method.Put, PASSWORD, true);

            var body = new RequestPwdChange(newPwd, old);
            request.AddJsonBody(body);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestChangePassword Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// The token is sent with the new number in the same body.
        /// </summary>
        internal async Task<bool> RequestChangePhoneNumber(string phone, string token)
        {
            var request = CreateRequest(Method.Put, PHONENUMBERCHANGE, true);

            var body = new RequestPhoneChange(phone, token);
            request.AddJsonBody(body);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestChangePhoneNumber Error code : " + GetErrorCode(response!));

            return false;
        }

        #endregion

        #region API StaffKey

        /// <summary>
        /// Reads the items envelope without a try block, like the other staff and building list
        /// calls.
        /// </summary>
        internal async Task<(bool, List<StaffKeyModel>?)> RequestStaffKeys(string hotelId)
        {

            var request = CreateRequest(Method.Get, STAFFKEYLIST, true, "hotelId", hotelId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<List<StaffKeyModel>>(JObject.Parse(response.Content).SelectToken("items", true).ToString());
                return (true, json);
            }
            L.Debug(L.T.API, "RequestStaffKeys Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Deletes one staff key by id. Failure returns the parsed error code.
        /// </summary>
        internal async Task<(bool, string?)> RequestStaffKeysDelete(string hotelId, string keyId)
        {
            var request = CreateRequest(Method.Delete, STAFFKEY, true, "hotelId", hotelId, "keyId", keyId);
            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, null);
            }

            L.Debug(L.T.API, "RequestStaffKeysDelete Error code : " + GetErrorCode(response!));

            return (false, GetErrorCode(response!));
        }
        /// <summary>
        /// Four card kinds, namely master, opening, BLE and init, build the card body here from
        /// permission, times and IsNew. Building, floor and clean-done cards take a body built by
        /// the caller. The two PIN code cards use the body without IsNew. Each returns the issued
        /// key parsed from the response.
        /// </summary>
        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffMasterCard(string hotelId,
            string permissionId, DateTime start, DateTime end, bool IsNew)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_MASTER, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestStaffCard(permissionId, start.Toiso8601(), end.Toiso8601(), IsNew));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestStaffMasterCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffOpeningCard(string hotelId,
            string permissionId, DateTime start, DateTime end, bool IsNew)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_OPENING, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestStaffCard(permissionId, start.Toiso8601(), end.Toiso8601(), IsNew));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestStaffOpeningCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Takes a prepared card body instead of building one from separate arguments.
        /// </summary>
        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffBuildingCard(string hotelId, RequestStaffCard staff)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_BUILDING, true, "hotelId", hotelId);

            request.AddJsonBody(staff);
            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }
            L.Debug(L.T.API, "RequestStaffBuildingCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffFloorCard(string hotelId, RequestStaffCard staff)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_FLOOR, true, "hotelId", hotelId);

            request.AddJsonBody(staff);
            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }
            L.Debug(L.T.API, "RequestStaffFloorCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Same prepared-body form as the building and floor cards, posted to the clean-done route.
        /// </summary>
        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffCleanDone(string hotelId, RequestStaffCard staff)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_CLEAN_DONE, true, "hotelId", hotelId);

            request.AddJsonBody(staff);
            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }
            L.Debug(L.T.API, "RequestStaffCleanDone Error code : " + GetErrorCode(response!));

            return (false, default);
        }
        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffBleCard(string hotelId,
            string permissionId, DateTime start, DateTime end, bool IsNew)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_BLE, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestStaffCard(permissionId, start.Toiso8601(), end.Toiso8601(), IsNew));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestStaffBleCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffInitCard(string hotelId,
            string permissionId, DateTime start, DateTime end, bool IsNew)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_RESET, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestStaffCard(permissionId, start.Toiso8601(), end.Toiso8601(), IsNew));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }
            L.Debug(L.T.API, "RequestStaffInitCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }


        /// <summary>
        /// Uses the card body constructor without IsNew, so the model's own default for that field
        /// applies.
        /// </summary>
        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffDeletePinCodeCard(string hotelId,
            string permissionId, DateTime start, DateTime end)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_DELETE_PIN_CODE, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestStaffCard(permissionId, start.Toiso8601(), end.Toiso8601()));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }
            L.Debug(L.T.API, "RequestStaffDeletePinCodeCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }


        /// <summary>
        /// Same shape as the PIN code delete card. Only the route differs.
        /// </summary>
        internal async Task<(bool status, StaffKeyModel? data)> RequestStaffPinCodeLockClearCard(string hotelId,
            string permissionId, DateTime start, DateTime end)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_PINCODE_LOCK_CLEAR, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestStaffCard(permissionId, start.Toiso8601(), end.Toiso8601()));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<StaffKeyModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestStaffPinCodeLockClearCard Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        #endregion

        #region API Booking

        /// <summary>
        /// Returns a BookingModel on success and the error code string on failure, both typed as
        /// object, so callers must check the flag before casting. Times are formatted as given,
        /// without the UTC conversion that the verification calls apply.
        /// </summary>
        internal async Task<(bool, object?)> RequestBookingCreate(string hotelId,
            string userName, string email, string phone, string desc,
            List<string> roomIdList, DateTime checkin, DateTime checkout, bool overwrite = false)
        {
            var request = CreateRequest(Method.Post, BOOKINGS, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestCreateBooking(userName, email, phone, desc,
                roomIdList, checkin.Toiso8601(), checkout.Toiso8601(), overwrite));
            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<BookingModel>(response.Content);
                return (true, json);
            }


            L.Debug(L.T.API, "RequestBookingCreate Error code : " + GetErrorCode(response!));

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// Each optional filter becomes a query parameter only when it is set.
        /// </summary>
        internal async Task<(bool, List<BookingModel>?)> RequestGetBooking(string hotelId,
            DateTime? start = null, DateTime? end = null, string buildingId = "", string roomId = "")
        {
            var request = CreateRequest(Method.Get, BOOKINGS, true, "hotelId", hotelId);

            if (start.HasValue)
            {
                // Widens the window by one second on each side. A start of 10:00:00 is sent as
                // 09:59:59, and an end of 12:00:00 as 12:00:01.
                request.AddParameter("start_at", (start.Value.AddSeconds(-1)).Toiso8601(),
                    true);
            }
            if (end.HasValue)
            {
                request.AddParameter("end_at", (end.Value.AddSeconds(1)).Toiso8601(),
                    true);
            }
            // Empty or whitespace ids count as no filter, so the default empty strings add
            // nothing.
            if (!string.IsNullOrWhiteSpace(buildingId))
            {
                request.AddParameter("building_id", buildingId, true);
            }
            if (!string.IsNullOrWhiteSpace(roomId))
            {
                request.AddParameter("room_id", roomId, true);
            }

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<List<BookingModel>>(JObject.Parse(response.Content).SelectToken("items", true).ToString());
                return (true, json);
            }

            L.Debug(L.T.API, "RequestGetBooking Error code : " + GetErrorCode(response!));

            return (false, default);
        }

        /// <summary>
        /// Same object-typed result as RequestBookingCreate: a BookingModel or an error code
        /// string.
        /// </summary>
        internal async Task<(bool, object?)> RequestBookingDetail(string hotelId, string bookingId)
        {
            var request = CreateRequest(Method.Get, BOOKING_ID, true, "hotelId", hotelId, "bookingId", bookingId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<BookingModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestUpdateBooking Error code : " + GetErrorCode(response!));

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// Reuses the create body without the overwrite argument, so the model's default applies.
        /// Success returns no data.
        /// </summary>
        internal async Task<(bool, object?)> RequestUpdateBooking(string hotelId,
            string bookingId, string userName, string email, string phone, string desc,
            List<string> roomIdList, DateTime checkin, DateTime checkout)
        {
            var request = CreateRequest(Method.Put, BOOKING_ID, true, "hotelId", hotelId,
                "bookingId", bookingId);

            request.AddJsonBody(new RequestCreateBooking(userName, email, phone, desc,
                roomIdList, checkin.Toiso8601(), checkout.Toiso8601()));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, null);
            }

            L.Debug(L.T.API, "RequestUpdateBooking Error code : " + GetErrorCode(response!));

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// Only a bool reaches the caller. The error code is read for the debug text alone.
        /// </summary>
        internal async Task<bool> RequestDeleteBooking(string hotelId, string bookingId)
        {
            var request = CreateRequest(Method.Delete, BOOKING_ID, true, "hotelId", hotelId,
                "bookingId", bookingId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestDeleteBooking Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// expire is optional here. When it is absent, expire_at stays null, and the shared
        /// settings leave a null member out of the JSON. Success gives a ResultExchangeKeyModel and
        /// failure the error code, both typed as object.
        /// </summary>
        internal async Task<(bool, object)> RequestExchageKey(string hotelId, string bookingId,
            string userNname, string phone, bool isNew, DateTime checkin, DateTime checkout,
            DateTime? expire = null, bool isSms = false)
        {
            var request = CreateRequest(Method.Post, BOOKING_EXCHANGEKEY, true, "hotelId", hotelId,
                "bookingId", bookingId);
            string? expire_at = null;
            if (expire != null)
            {
                expire_at = expire.Value.Toiso8601();
            }

            request.AddJsonBody(new RequestExchageKey(userNname, phone, isNew, isSms, expire_at,
                checkin.Toiso8601(), checkout.Toiso8601()));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<ResultExchangeKeyModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestExchageKey Error code : " + GetErrorCode(response!));

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// The reissue form makes expire required, and the existing exchangeKey fills the route.
        /// </summary>
        internal async Task<bool> RequestExchageKeyAgain(string hotelId, string bookingId,
            string exchangeKey, string userNname, string phone, bool isNew, DateTime checkin,
            DateTime checkout, DateTime expire, bool isSms = false)
        {
            var request = CreateRequest(Method.Put, BOOKING_EXCHANGEKEY_AGAIN, true, "hotelId", hotelId,
                "bookingId", bookingId, "exchangeKey", exchangeKey);

            request.AddJsonBody(new RequestExchageKey(userNname, phone, isNew, isSms,
                expire.Toiso8601(), checkin.Toiso8601(), checkout.Toiso8601()));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestExchageKeyAgain Error code : " + GetErrorCode(response!));

            return false;
        }

        /// <summary>
        /// Removes one user's mobile key from a booking. The user id fills the route, and no body
        /// is sent.
        /// </summary>
        internal async Task<bool> RequestMobileKeyDelete(string hotelId, string bookingId, string userId)
        {
            var request = CreateRequest(Method.Delete, BOOKING_MOBILE, true, "hotelId", hotelId,
                "bookingId", bookingId, "userId", userId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestMobileKeyDelete Error code : " + response?.Content);

            return false;
        }

        /// <summary>
        /// Object-typed result again: a ResponseGuestCard on success, or the error code string.
        /// </summary>
        internal async Task<(bool, object)> RequestGuestCard(string hotelId, string bookingId,
            string userName, string phone, bool isNew, DateTime checkin, DateTime checkout)
        {
            var request = CreateRequest(Method.Post, BOOKING_GUESTS, true, "hotelId", hotelId,
                "bookingId", bookingId);

            request.AddJsonBody(new RequestGuestCard(userName, phone, isNew,
                checkin.Toiso8601(), checkout.Toiso8601()));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<ResponseGuestCard>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestGuestCard Error code : " + response?.Content);

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// Unlike RequestGuestCard, failure returns (false, null) rather than the error code.
        /// </summary>
        internal async Task<(bool, ResponseGuestCard?)> RequestGuestCardEdit(string hotelId,
            string bookingId, string cardNo, string userName, string phone, bool isNew,
            DateTime checkin, DateTime checkout, List<string> commonRooms)
        {
            var request = CreateRequest(Method.Put, BOOKING_GUEST, true, "hotelId", hotelId,
                "bookingId", bookingId, "cardNo", cardNo);

            request.AddJsonBody(new RequestGuestCard(userName, phone, isNew,
                checkin.Toiso8601(), checkout.Toiso8601()));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<ResponseGuestCard>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestGuestCardEdit Error code : " + response?.Content);

            return (false, null);
        }

        /// <summary>
        /// Deletes one card by number. It needs hotelId, bookingId and cardNo pairs.
        /// </summary>
        internal async Task<bool> RequestGuestCardDelete(string hotelId,
            string bookingId, string cardNo)
        {
            var request = CreateRequest(Method.Delete, BOOKING_GUEST, true, "hotelId", hotelId,
                "bookingId", bookingId, "cardNo", cardNo);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestGuestCardDelete Error code : " + response?.Content);

            return false;
        }

        /// <summary>
        /// The result is parsed into ResultExchangeKeyModel, the same model the exchange key call
        /// uses. Failure returns the error code.
        /// </summary>
        internal async Task<(bool, object?)> RequestPincodeIssue(string hotelId, string bookingId,
            RequestPinCodeV2 pinCodeV2)
        {
            var request = CreateRequest(Method.Post, BOOKING_PINCODES, true, "hotelId", hotelId,
                "bookingId", bookingId);

            request.AddJsonBody(pinCodeV2);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<ResultExchangeKeyModel>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestPincodeIssue Error code : " + response?.Content);

            return (false, GetErrorCode(response!));
        }

        /// <summary>
        /// The caller builds the body. The pinCodeId pair fills the last route placeholder.
        /// </summary>
        internal async Task<bool> RequestPincodeEdit(string hotelId, string bookingId,
            string pincodeId, RequestPinCodeV2 pinCodeV2)
        {
            var request = CreateRequest(Method.Put, BOOKING_PINCODE, true, "hotelId", hotelId,
                "bookingId", bookingId, "pinCodeId", pincodeId);

            request.AddJsonBody(pinCodeV2);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestPincodeEdit Error code : " + response?.Content);

            return false;
        }

        /// <summary>
        /// Posts a phone number and a message to the hotel's SMS route. Only a bool comes back.
        /// </summary>
        internal async Task<bool> RequestSMS(string hotelId, string PhoneNumber, string Message)
        {
            var request = CreateRequest(Method.Post, SMS, true, "hotelId",
                hotelId);

            request.AddJsonBody(new RequestSms(PhoneNumber, Message));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestSMS Error code : " + response?.Content);

            return false;
        }

        #endregion

        #region API BookingNotify
        /// <summary>
        /// A POST with no body to the notify route of one user's mobile key.
        /// </summary>
        internal async Task<bool> RequestNotifyMobileKey(string hotelId, string bookingId, string userId)
        {
            var request = CreateRequest(Method.Post, BOOKING_NOTIFY_MOBILEKEY, true, "hotelId",
                hotelId, "bookingId", bookingId, "userId", userId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestNotifyMobileKey Error code : " + response?.Content);

            return false;
        }
        /// <summary>
        /// A body is attached only when commonRoomBits is given. In that case RequestAssign carries
        /// only its third list, and the first two stay null and are left out of the JSON by the
        /// shared settings.
        /// </summary>
        internal async Task<bool> RequestNotifyPinCode(string hotelId, string bookingId,
            string pinCodeId, List<string>? commonRoomBits = null)
        {
            var request = CreateRequest(Method.Post, BOOKING_NOTIFY_PINCODE, true, "hotelId",
                hotelId, "bookingId", bookingId, "pinCodeId", pinCodeId);

            if (commonRoomBits != null)
            {
                request.AddJsonBody(new RequestAssign(null, null, commonRoomBits));
            }

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestNotifyPinCode Error code : " + response?.Content);

            return false;
        }
        #endregion

        #region API DOORLOCK
        /// <summary>
        /// Parses the whole body as an array. building_id is added as a query filter only when it
        /// is not blank.
        /// </summary>
        internal async Task<(bool status, List<DoorLockModel>? data)> RequestDoorlock(string hotelId, string? buildingId = null)
        {
            var request = CreateRequest(Method.Get, DOORLOCK, true, "hotelId", hotelId);

            if (!string.IsNullOrWhiteSpace(buildingId))
            {
                request.AddParameter("building_id", buildingId, true);
            }

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<List<DoorLockModel>>(response.Content!);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestDoorlock Error code : " + response?.Content!);

            return (false, default);
        }
        #endregion

        #region API STAFF MOBILE KEY
        /// <summary>
        /// The caller supplies both room lists, which are sent with the staff permission and times.
        /// Failure returns (false, null), not an error code.
        /// </summary>
        internal async Task<(bool, ResultExchangeKeyModel?)> RequestStaffMobileKey(string hotelId,
            string permissionId, DateTime checkin, DateTime checkout,
            bool isNew, List<string> rooms, List<string> commonRooms)
        {
            var request = CreateRequest(Method.Post, STAFFKEY_MOBILE, true, "hotelId", hotelId);

            request.AddJsonBody(new RequestStaffMobilKey(permissionId, checkin.Toiso8601(), checkout.Toiso8601(),
                isNew, rooms, commonRooms));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<ResultExchangeKeyModel>(response.Content);
                return (true, (json));
            }

            L.Debug(L.T.API, "RequestStaffMobileKey Error code : " + response?.Content);
            return (false, null);
        }
        #endregion

        #region API Common Doors
        /// <summary>
        /// Reads the items envelope. The common doors returned here are the kind the building calls
        /// take as input.
        /// </summary>
        internal async Task<(bool status, List<CommonDoorModel>? data)> RequestCommonDoors(string hotelId)
        {

            var request = CreateRequest(Method.Get, CommonDoor, true, "hotelId", hotelId);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<List<CommonDoorModel>>(JObject.Parse(response.Content).SelectToken("items", true).ToString());
                return (true, json);
            }

            L.Debug(L.T.API, "RequestStaffMobileKey Error code : " + response?.Content);

            return (false, default);
        }
        #endregion

        #region API TenantProhibit
        /// <summary>
        /// The route's hotelId is taken from the body model, and that same model is then sent as
        /// the body.
        /// </summary>
        internal async Task<(bool, ResponseTenantProhibit?)> RequestTenantProhibitCard(
            RequestTenantProhibit prohibit)
        {
            var request = CreateRequest(Method.Post, TENANT_PROHIBIT, true,
                "hotelId", prohibit.HotelId);

            request.AddJsonBody(prohibit);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, JsonDeserialize<ResponseTenantProhibit>(response.Content));
            }

            L.Debug(L.T.API, "RequestTenantProhibitCard Error code : " + response?.Content);

            return (false, default);
        }

        /// <summary>
        /// Pages through prohibited tenant cards up to 500 items. total is the smaller of 500 and
        /// the server's Total, and d counts the items held so far, also capped at total. Each next
        /// page is requested at offset d. Example: Total 1200 with 100 items per page gives total
        /// 500, requests at offsets 100, 200, 300 and 400, and the loop ends at d 500.
        /// </summary>
        internal async Task<(bool, ResponseItem<ResponseTenantProhibit>?)> GetTenantProhibitCard(
            string hotelId)
        {
            const uint max = 500U;
            var result = await GetTenantProhibitCard(hotelId, 0);
            if (result.Item1)
            {
                var total = Math.Min(max, result.Item2!.Total);
                // If the first page already holds total items, as with Total 30 and 30 items, d
                // equals total and no further page is requested.
                var d = Math.Min(result.Item2.Items.Count, total);
                // Pages are fetched until enough items arrive, or until a page comes back empty.
                while (d < total)
                {
                    var r = await GetTenantProhibitCard(hotelId, d);
                    if (!r.Item1 || r.Item2!.Items.Count == 0)
                    {
                        // A failed or empty later page stops paging. The partial list gathered so
                        // far is still returned with success = true.
                        break;
                    }
                    result.Item2!.Items.AddRange(r.Item2!.Items);
                    // The cap only ends the loop. A last page that overshoots is kept whole, so
                    // the list can exceed total while d stops at total.
                    d = Math.Min(result.Item2!.Items.Count, total);
                }
            }
            // A failed first call is returned as it is, with no data.
            return result;
        }

        /// <summary>
        /// Fetches one page. An offset of 0 is left off the query, so the first page uses the
        /// server's default start.
        /// </summary>
        private async Task<(bool, ResponseItem<ResponseTenantProhibit>?)> GetTenantProhibitCard(
            string hotelId, long offset)
        {
            var request = CreateRequest(Method.Get, TENANT_PROHIBIT, true, "hotelId", hotelId);

            if (offset > 0)
            {
                request.AddParameter("offset", offset, true);
            }

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return (true, JsonDeserialize<ResponseItem<ResponseTenantProhibit>>(response.Content));
            }

            L.Debug(L.T.API, "GetTenantProhibitCard Error code : " + response?.Content);

            return (false, default);
        }

        #endregion API TenantProhibit

        /// <summary>
        /// Requests building types in the language LanguageManager reports as current, sent as
        /// language_code. The whole body is parsed as an array.
        /// </summary>
        internal async Task<(bool, List<HouseTypeModel>?)> RequestBuildingType()
        {
            var request = CreateRequest(Method.Get, BuildingType, true);

            request.AddParameter("language_code", LanguageManager.Instance.GetCurrentLanguageCode()
                , true);

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<List<HouseTypeModel>>(response.Content);
                return (true, json);
            }

            L.Debug(L.T.API, "RequestBuildingType Error code : " + response?.Content);

            return (false, default);
        }

        /// <summary>
        /// The body carries the common door and room lists, with the third list null. rooms may be
        /// left null, in which case it is dropped from the JSON.
        /// </summary>
        internal async Task<bool> RequestAssign(string hotelId, string bookingId,
            List<string> commonDoors, List<string> rooms = null)
        {
            var request = CreateRequest(Method.Post, ASSIGN, true, "hotelId", hotelId, "bookingId", bookingId);

            request.AddJsonBody(new RequestAssign(commonDoors, rooms, null));

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                return true;
            }

            L.Debug(L.T.API, "RequestAssign Error code : " + response?.Content);

            return false;
        }


        /// <summary>
        /// Cursor paging. After the first page, it keeps requesting with the previous page's next
        /// token until the server returns no token or a page fails. A failed later page stops the
        /// loop but keeps success true with what was gathered. The nextToken returned is the first
        /// page's token, not the last one.
        /// </summary>
        internal async Task<(bool result, List<ReportModel>? reportList, string? nextToken)> RequestReport(string hotelId, string type)
        {
            var result = await RequestReport(hotelId, type, null);

            if (result.Item1)
            {
                // The loop starts from the first page's token, and a null token skips it entirely.
                for (var offset = result.Item3; offset != null;)
                {
                    var r = await RequestReport(hotelId, type, offset);
                    if (!r.Item1)
                    {
                        break;
                    }
                    offset = r.Item3;
                    // Later pages are appended to the first page's list, which the returned tuple
                    // holds.
                    result.Item2!.AddRange(r.Item2!);
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches one page. period is always month, and next_token is added only for later pages.
        /// </summary>
        private async Task<(bool, List<ReportModel>?, string?)> RequestReport(string hotelId, string type,
            string? offset)
        {
            var request = CreateRequest(Method.Get, REPORT, true, "hotelId", hotelId,
                "report_type", type);

            request.AddParameter("period", "month", true);

            if (offset != null)
            {
                request.AddParameter("next_token", offset, true);
            }

            var response = await ExecuteTaskAsync(request);

            if (response?.IsSuccessful == true)
            {
                var json = JsonDeserialize<ResponseItem<ReportModel>>(response.Content);
                return (true, json.Items, json.NextToken);
            }

            L.Debug(L.T.API, "RequestReport Error code : " + response?.Content);

            return (false, null, null);
        }

        #region API Default

        /// <summary>
        /// Reads the Code member of the error body. A null response, as ExecuteTaskAsync returns on
        /// timeout or exception, yields the text response is Null. Any throw while parsing the body
        /// or reading Code yields null.
        /// </summary>
        internal string? GetErrorCode(RestResponse res)
        {
            try
            {
                var result = res == null ? "response is Null" :
                    JsonDeserialize<ResponseMessage>(res.Content!).Code;

                return result;
            }
            catch (Exception) { return null; }

        }

        #endregion
    }
}
