/*
 * Describes a PIN code request for one house and checks the requested window. The one-argument
 * form fixes a six-digit length and leaves start and end empty, so Disposable is true. The
 * start-end form adds UTC times. The typed form also sets Type, IsNew and a Duration in the unit
 * of the type, and decides IsValid.
 */
using System;
using Newtonsoft.Json;
using IssueKeyTimeType = Enums.IssueKeyTimeType;

namespace SydeLix.MultiFamily.Service
{
    public class RequestPinCode
    {
        internal static readonly int PINCODE_ONE_TIME = 0;
        private static readonly int PINCODE_LENGTH = 6;

        private readonly DateTime? ps;
        private readonly DateTime? pt;

        [JsonIgnore]
        public readonly string HouseId;

        /// <summary>
        /// Only the typed constructor assigns this, so the other two leave it false.
        /// </summary>
        [JsonIgnore]
        public readonly bool IsValid;

        [JsonProperty(PropertyName = "pincode_length")]
        public int Length { get; }

        /// <summary>
        /// The first two constructors leave this at 0, the same value as PINCODE_ONE_TIME.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public int Type { get; }

        [JsonProperty(PropertyName = "duration")]
        public double Duration { get; }

        [JsonProperty(PropertyName = "start_at")]
        public DateTime? Start => ps;

        [JsonProperty(PropertyName = "end_at")]
        public DateTime? End => pt;

        [JsonProperty(PropertyName = "is_new")]
        public bool IsNew { get; }

        [JsonIgnore]
        public bool Disposable => !Start.HasValue && !End.HasValue;

        public RequestPinCode(string houseId)
        {
            Length = PINCODE_LENGTH;
            HouseId = houseId;
        }

        public RequestPinCode(string houseId, DateTime start, DateTime end) : this(houseId)
        {
            ps = start.ToUniversalTime();
            pt = end.ToUniversalTime();
        }

        public RequestPinCode(
            string houseId, 
            IssueKeyTimeType type, 
            DateTime start,
            DateTime end, 
            bool isNew = false
        ) : this(houseId)
        {
            Type = (int)type;
            IsNew = isNew;
            // The end is never stored in this form, so end_at stays null and the window goes out
            // as a start plus a Duration.
            ps = start.ToUniversalTime();

            var pe = end.ToUniversalTime();
            switch (type) {
                case IssueKeyTimeType.DAY:
                    // Durations may be fractional: one day and twelve hours gives 1.5, which
                    // passes the 1 to 16 day check.
                    Duration = (pe - Start)?.TotalDays ?? 0;
                    IsValid = Duration >= 1 && Duration <= 16;
                    break;
                case IssueKeyTimeType.HOUR:
                case IssueKeyTimeType.HOUR_H:
                    Duration = (pe - Start)?.TotalHours ?? 0;
                    IsValid = Duration >= 1 && Duration <= 24;
                    break;
                case IssueKeyTimeType.MINUTE:
                    Duration = (pe - Start)?.TotalMinutes ?? 0;
                    // Minutes must be a multiple of 10 from 10 to 300: 90 passes, while 95 leaves
                    // 5 and fails.
                    IsValid = Duration % 10 == 0 && Duration >= 10 && Duration <= 300;
                    break;
                default:
                    IsValid = false;
                    break;
            }
        }
    }
}
