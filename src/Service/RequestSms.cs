/*
 * Pairs a phone number with message text for an SMS request body; both are fixed once the
 * constructor runs.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestSms
    {
        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; private set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; private set; }
        
        public RequestSms(string pn, string message)
        {
            PhoneNumber = pn;
            Message = message;
        }
    }
}
