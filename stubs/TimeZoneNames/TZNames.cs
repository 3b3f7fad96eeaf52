// Stand-in for the TimeZoneNames package, which is not served: the display name of a time zone,
// handed on to TimeZoneConverter and TimeZoneInfo (the system's own names, in the system's language).
using System;
using TimeZoneConverter;

namespace TimeZoneNames
{
    public static class TZNames
    {
        public static string GetDisplayNameForTimeZone(string timeZoneId, string languageCode)
        {
            if (string.IsNullOrEmpty(timeZoneId)) return null;
            try
            {
                var info = TZConvert.GetTimeZoneInfo(timeZoneId);
                var name = info.DisplayName;
                if (string.IsNullOrEmpty(name) || name == info.Id)
                {
                    var offset = info.BaseUtcOffset;
                    name = $"(UTC{(offset < TimeSpan.Zero ? "-" : "+")}{offset.Duration():hh\\:mm}) {timeZoneId}";
                }
                return name;
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
        }
    }
}
