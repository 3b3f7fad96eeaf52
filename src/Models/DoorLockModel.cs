/*
 * A door lock record read from the server's JSON. RefId and Type link it to a room or a common
 * door, and IsInstalled is derived from the status string.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Models
{
    public class DoorLockModel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        /// <summary>
        /// The id of the room or common door the lock is on.
        /// </summary>
        [JsonProperty(PropertyName = "ref_id")]
        public string RefId { get; set; }
        /// <summary>
        /// "room" or "commonroom".
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
        [JsonProperty(PropertyName = "dl_serial")]
        public string DlSerial { get; set; }
        [JsonProperty(PropertyName = "pincode_length")]
        public int PincodeLength { get; set; }
        [JsonProperty(PropertyName = "pincode_version")]
        public string PincodeVersion { get; set; }
        [JsonProperty(PropertyName = "pincode_day_type_offset")]
        public string PincodeDayTypeOffset { get; set; }

        /// <summary>
        /// The comparison is exact and case-sensitive: "Installed" or a null Status gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsInstalled => Status == "installed";
    }
}
