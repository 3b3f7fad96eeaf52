/*
 * Holds a session record read from snake_case JSON keys through Newtonsoft attributes and exposes
 * it for data binding. Only Name and LoginDate raise change notifications. LoginDate is not mapped
 * from JSON; UpdateLoginDate builds it from a timestamp.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace SydeLix.MultiFamily.Service
{
    public class Session : ObservableObject
    {
        private string _Name;
        private string _loginDate;

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; private set; }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get { return _Name; }
            // Set raises PropertyChanged for Name only when the new value differs.
            set { Set(ref _Name, value); }
        }

        [JsonProperty(PropertyName = "desc")]
        public string Description { get; private set; }

        [JsonProperty(PropertyName = "permissions")]
        public List<string> Permissions { get; private set; }

        [JsonProperty(PropertyName = "api_key")]
        public string ApiKey { get; set; }

        /// <summary>
        /// IsoDateTimeConverter reads and writes this value as ISO 8601 text.
        /// </summary>
        [JsonProperty(PropertyName = "created_at")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "updated_at")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime UpdateDate { get; set; }
        /// <summary>
        /// Stays null until UpdateLoginDate is first called.
        /// </summary>
        public string LoginDate { get { return _loginDate; } }

        public void UpdateLoginDate(DateTime dateTime)
        {
            var date = dateTime.ToLocalTime().ToShortDateString();
            var time = dateTime.ToLocalTime().ToShortTimeString();

            // The name is passed explicitly because this method is not the LoginDate property.
            // Date and time use the current culture's short formats.
            Set(ref _loginDate, $"{date} {time}", nameof(LoginDate));
        }
    }
}
