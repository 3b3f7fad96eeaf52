/*
 * Sends a phone number, a new password and a verification token as a password reset body.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestPasswordReset
    {
        /// <summary>
        /// Private fields without accessors; they reach the JSON only through their JsonProperty
        /// attributes.
        /// </summary>
        [JsonProperty(PropertyName = "phone_number")]
        private string phoneNumber;
        [JsonProperty(PropertyName = "password")]
        private string password;
        [JsonProperty(PropertyName = "verification_token")]
        private string token;

        public RequestPasswordReset(string phoneNumber, string password, string token)
        {
            this.phoneNumber = phoneNumber;
            this.password = password;
            this.token = token;
        }
    }
}
