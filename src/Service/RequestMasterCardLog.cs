/*
 * Carries a master card log entry as JSON: the card number, type, validity dates, power control,
 * weekday and prohibited card lists, and the hotel password. HotelId is kept off the JSON.
 */
using System;
using System.Collections.Generic;
using SydeLix.MultiFamily.Commons;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestMasterCardLog
    {
        [JsonIgnore]
        public string HotelId { get; set; }

        [JsonProperty(PropertyName = "hotel_password")]
        public string HotelPassword { get; set; }

        [JsonProperty(PropertyName = "card_no")]
        public string CardNo { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "fromdatetime")]
        public DateTime FromDate { get; set; }

        /// <summary>
        /// The four time strings are four-digit hour-minute values with private setters, so every
        /// request sends the same fixed window: morning 0000 to 2359, afternoon 0000 to 0000.
        /// </summary>
        [JsonProperty(PropertyName = "fromtime_am")]
        public string fromtime_am { get; private set; } = "0000";

        [JsonProperty(PropertyName = "untildatetime")]
        public DateTime ToDate { get; set; }

        [JsonProperty(PropertyName = "untiltime_am")]
        public string untiltime_am { get; private set; } = "2359";

        [JsonProperty(PropertyName = "fromtime_pm")]
        public string fromtime_pm { get; private set; } = "0000";

        [JsonProperty(PropertyName = "untiltime_pm")]
        public string untiltime_pm { get; private set; } = "0000";

        /// <summary>
        /// These lists have no default and stay null unless the caller assigns them.
        /// </summary>
        [JsonProperty(PropertyName = "power_control_bits")]
        public List<int> power_control_bits { get; set; }

        [JsonProperty(PropertyName = "weekday_bits")]
        public List<int> weekday_bits { get; set; }

        [JsonProperty(PropertyName = "prohibit_card_nos")]
        public List<string> prohibit_card_nos { get; set; }
    }
}
