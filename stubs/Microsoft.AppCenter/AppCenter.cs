// Stand-in for the AppCenter telemetry service (Microsoft.AppCenter, .Analytics, .Crashes), which
// is not served and has been retired: it sends nothing. Start records the services it was given,
// and TrackError is a no-op.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string CountryCode { get; private set; }
        public static IReadOnlyList<Type> Services { get; private set; } = new Type[0];

        public static void SetCountryCode(string countryCode) => CountryCode = countryCode;

        public static void Start(string appSecret, params Type[] services) => Services = services;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) { }
    }
}
