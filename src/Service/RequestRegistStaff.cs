/*
 * Holds a verification token, name, phone number and password for a staff registration body, all
 * read-only after construction.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    /// <summary>
    /// Has default internal access, so only code in this assembly can build the request.
    /// </summary>
    class RequestRegistStaff
    {
        [JsonProperty(PropertyName = "verification_token")]
        public string token { get; }
        [JsonProperty(PropertyName = "name")]
        public string name { get; }
        [JsonProperty(PropertyName = "phone_number")]
        public string phoneNumber { get; }
        [JsonProperty(PropertyName = "password")]
        public string password { get; }

        public RequestRegistStaff(string token, string name, string phoneNumber, string password)
        {
            this.token = token;
            this.name = name;
            this.phoneNumber = phoneNumber;
            this.password = password;
        }
    }
}
