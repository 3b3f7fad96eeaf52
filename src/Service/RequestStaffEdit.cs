/*
 * Describes a staff member's edited name, role and phone number for a request body; the
 * constructor sets all three and the setters are private.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestStaffEdit
    {
        public RequestStaffEdit(string name, string role, string pn)
        {
            Name = name;
            Role = role;
            PhoneNumber = pn;
        }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; private set; }
        [JsonProperty(PropertyName = "role")]
        public string Role { get; private set; }
        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; private set; }
    }
}
