// Stand-in for the multifamily web API (v2) at Settings.BaseURL: the HTTP side. It listens with
// HttpListener, matches the routes ServerManager calls, checks the bearer api_key, parses JSON
// bodies and writes JSON replies; errors go out as {"code":"<status>","message":"..."}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>An error reply: the status goes out as the code of the error body.</summary>
    public class ApiError : Exception
    {
        public int Status { get; }
        public ApiError(int status, string message) : base(message) { Status = status; }
    }

    /// <summary>One request as the handlers see it.</summary>
    public class Req
    {
        public string Method;
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public NameValueCollection Query;
        public JObject Body = new JObject();
        public string Consumer;
        public string ApiKey;
        public Account Me;
        public Hotel Hotel;
        public Perm Perm;

        public string this[string name] => Args[name];

        public bool Has(string name) => Body[name] != null && Body[name].Type != JTokenType.Null;

        public string Str(string name, bool required = true)
        {
            var v = Has(name) ? Read(name, t => (string)t) : null;
            if (required && string.IsNullOrWhiteSpace(v)) throw new ApiError(400, $"{name} is required");
            return v;
        }

        public bool Bool(string name) => Has(name) && Read(name, t => (bool)t);

        public int Int(string name) => Has(name) ? Read(name, t => (int)t) : 0;

        T Read<T>(string name, Func<JToken, T> convert)
        {
            try { return convert(Body[name]); }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
            { throw new ApiError(400, $"{name} has the wrong type"); }
        }

        public DateTime Time(string name)
        {
            var v = Str(name);
            return Server.ParseTime(v) ?? throw new ApiError(400, $"{name} is not a date: {v}");
        }

        public List<string> Strs(string name)
        {
            if (!Has(name)) return new List<string>();
            if (Body[name] is JArray a && a.All(t => t.Type == JTokenType.String)) return a.Select(t => (string)t).ToList();
            throw new ApiError(400, $"{name} must be a list of text");
        }
    }

    public partial class Server
    {
        readonly List<(string Method, string[] Parts, bool Auth, Func<Req, JToken> Handler)> _routes =
            new List<(string, string[], bool, Func<Req, JToken>)>();
        readonly object _gate = new object();
        readonly Random _random = new Random();
        HttpListener _listener;
        string _basePath = "/";

        /// <summary>The address to put in Settings.BaseURL.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Every SMS the real service would have sent (verification codes, keys, notices).</summary>
        public List<KeyValuePair<string, string>> Outbox { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>Raised for each SMS; the console host prints them.</summary>
        public event Action<string, string> SmsSent;

        public Server()
        {
            MapAccount();
            MapProperty();
            MapBookings();
            MapStaff();
        }

        /// <summary>Starts listening; prefix like "http://127.0.0.1:5080/" (a path such as "v2/" may follow).</summary>
        public void Start(string prefix)
        {
            if (!prefix.EndsWith("/")) prefix += "/";
            _basePath = new Uri(prefix).AbsolutePath;
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            BaseUrl = prefix;
            Task.Run(Loop);
        }

        public void Stop()
        {
            try { _listener?.Stop(); _listener?.Close(); } catch (ObjectDisposedException) { }
            _listener = null;
        }

        async Task Loop()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Map(string method, string template, Func<Req, JToken> handler, bool auth = true)
            => _routes.Add((method, template.Split('/'), auth, handler));

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            JToken reply;
            try
            {
                reply = Dispatch(ctx.Request);
            }
            catch (ApiError e)
            {
                status = e.Status;
                reply = new JObject { ["code"] = e.Status.ToString(CultureInfo.InvariantCulture), ["message"] = e.Message };
            }
            catch (Exception e)
            {
                status = 500;
                reply = new JObject { ["code"] = "500", ["message"] = e.Message };
                Console.Error.WriteLine(e);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { /* the client went away */ }
        }

        JToken Dispatch(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            if (!path.StartsWith(_basePath, StringComparison.Ordinal)) throw new ApiError(404, "no such route");
            var parts = path.Substring(_basePath.Length).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();

            var req = new Req
            {
                Method = request.HttpMethod.ToUpperInvariant(),
                Query = request.QueryString,
                Consumer = request.Headers["X-Consumer"] ?? "",
            };
            // Literal segments win over placeholders, so "hotels/buildingtypes" and "staffs/keys"
            // never reach "hotels/{hotelId}" or "staffs/{permissionId}".
            var route = _routes
                .Where(r => r.Method == req.Method && Match(r.Parts, parts, null))
                .OrderByDescending(r => r.Parts.Count(p => !p.StartsWith("{")))
                .FirstOrDefault();
            if (route.Handler == null) throw new ApiError(404, $"no route {req.Method} {string.Join("/", parts)}");
            Match(route.Parts, parts, req.Args);

            ApiError badBody = null; // reported after the bearer check
            if (request.HasEntityBody)
            {
                string text;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try
                    {
                        var body = JsonConvert.DeserializeObject<JToken>(text,
                            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                        req.Body = body as JObject ?? new JObject();
                        if (!(body is JObject)) badBody = new ApiError(400, "body must be a JSON object");
                    }
                    catch (JsonException e) { badBody = new ApiError(400, "body is not JSON: " + e.Message); }
                }
            }

            var auth = request.Headers["Authorization"] ?? "";
            if (auth.StartsWith("Bearer ", StringComparison.Ordinal)) req.ApiKey = auth.Substring(7).Trim();

            lock (_gate)
            {
                if (route.Auth)
                {
                    if (string.IsNullOrEmpty(req.ApiKey) || !_sessions.TryGetValue(req.ApiKey, out var accountId)
                        || !_accounts.TryGetValue(accountId, out req.Me))
                        throw new ApiError(401, "a valid bearer api_key is required");
                    if (req.Args.TryGetValue("hotelId", out var hotelId)) Enter(req, hotelId);
                }
                if (badBody != null) throw badBody;
                return route.Handler(req) ?? new JObject();
            }
        }

        static bool Match(string[] template, string[] parts, Dictionary<string, string> args)
        {
            if (template.Length != parts.Length) return false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (template[i].StartsWith("{")) { if (parts[i].Length == 0) return false; if (args != null) args[template[i].Trim('{', '}')] = parts[i]; }
                else if (template[i] != parts[i]) return false;
            }
            return true;
        }

        /// <summary>The hotel of the route, which the caller must hold a permission in.</summary>
        void Enter(Req r, string hotelId)
        {
            if (!_hotels.TryGetValue(hotelId, out r.Hotel)) throw new ApiError(404, "no such hotel");
            r.Perm = _perms.Values.FirstOrDefault(p => p.HotelId == hotelId && p.Phone == r.Me.Phone)
                ?? throw new ApiError(403, "no permission in this hotel");
        }

        // ---- small helpers shared by the handlers ----

        internal static string NewId() => Guid.NewGuid().ToString("N");

        internal static DateTime Now => DateTime.UtcNow;

        internal static string Iso(DateTime t) =>
            t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        internal static JToken Iso(DateTime? t) => t.HasValue ? (JToken)Iso(t.Value) : JValue.CreateNull();

        /// <summary>ISO text to UTC; text without an offset is taken as local time. Null if it does not parse.</summary>
        internal static DateTime? ParseTime(string text)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out var t))
                return DateTime.SpecifyKind(t, DateTimeKind.Utc);
            return null;
        }

        internal string Digits(int count)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++) sb.Append((char)('0' + _random.Next(10)));
            return sb.ToString();
        }

        internal string Letters(int count)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++) sb.Append(chars[_random.Next(chars.Length)]);
            return sb.ToString();
        }

        internal void SendSms(string phone, string text)
        {
            Outbox.Add(new KeyValuePair<string, string>(phone, text));
            SmsSent?.Invoke(phone, text);
        }

        static T Find<T>(Dictionary<string, T> map, string id, string what) where T : class
            => id != null && map.TryGetValue(id, out var v) ? v : throw new ApiError(404, $"no such {what}: {id}");
    }
}
