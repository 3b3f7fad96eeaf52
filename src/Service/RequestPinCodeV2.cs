/*
 * Collects PIN code request fields through internal setters; check-in and check-out can be written
 * only by SetCheckInOut, which turns dates into strings. Members left unset serialize as null or
 * false.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    class RequestPinCodeV2
    {
        [JsonProperty(PropertyName = "phone_number")]
        internal string Phone { get; set; }
        [JsonProperty(PropertyName = "user_name")]
        internal string UserName { get; set; }
        [JsonProperty(PropertyName = "type")]
        internal string Type { get; set; }
        [JsonProperty(PropertyName = "checkin_at")]
        internal string Checkin { get; private set; }
        [JsonProperty(PropertyName = "checkout_at")]
        internal string Checkout { get; private set; }
        [JsonProperty(PropertyName = "is_new")]
        internal bool IsNew { get; set; }
        [JsonProperty(PropertyName = "is_sync")]
        internal bool IsSync { get; set; }
        [JsonProperty(PropertyName = "need_qr")]
        internal bool RequestQr { get; set; }

        /// <summary>
        /// Formats each present date with Toiso8601 and maps a missing one to null, so (date, null)
        /// fills only Checkin; each call overwrites both values.
        /// </summary>
        public void SetCheckInOut(System.DateTime? start, System.DateTime? end)
        {
            Checkin = start.HasValue ? start.Value.Toiso8601() : null;
            Checkout = end.HasValue ? end.Value.Toiso8601() : null;
        }

    }

}
