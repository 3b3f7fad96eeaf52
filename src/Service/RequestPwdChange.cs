/*
 * Holds the new and old passwords for a password change body; the constructor takes the new one
 * first.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestPwdChange
    {

        [JsonProperty(PropertyName = "password_new")]
        public string newPwd { get; private set; }
        [JsonProperty(PropertyName = "password_old")]
        public string oldPwd { get; private set; }

        public RequestPwdChange(string n, string o)
        {
            newPwd = n;
            oldPwd = o;
        }
    }
}
