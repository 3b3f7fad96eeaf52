/*
 * Builds a key-tag settings body from a name alone; the constructor gives every other setting a
 * fixed default. All members are private readonly fields, which Newtonsoft.Json still writes
 * because each carries JsonProperty.
 */
using Newtonsoft.Json;
namespace SydeLix.MultiFamily.Service
{
    class RequestKeyTag
    {
        [JsonProperty(PropertyName = "name")]
        private readonly string Name;
        [JsonProperty(PropertyName = "keytag_op_mode")]
        private readonly int UseKeyTag;
        [JsonProperty(PropertyName = "delay_ms")]
        private readonly int DelayTime;
        [JsonProperty(PropertyName = "enter_alarm_count")]
        private readonly int EnterRepeat;
        [JsonProperty(PropertyName = "enter_waiting_sec")]
        private readonly int EnterDuration;
        [JsonProperty(PropertyName = "exit_alarm_count")]
        private readonly int ExitRepeat;
        [JsonProperty(PropertyName = "exit_waiting_sec")]
        private readonly int ExitDuration;
        [JsonProperty(PropertyName = "allow_sound")]
        private readonly bool UseSound;
        [JsonProperty(PropertyName = "sound_volume")]
        private readonly int Volume;
        [JsonProperty(PropertyName = "language_type")]
        private readonly int Language;
        [JsonProperty(PropertyName = "is_mobilekey_issuable")]
        private readonly bool EnableIssuable;

        /// <summary>
        /// Only Name varies between instances; the readonly fields can be assigned nowhere else, so
        /// a different default means editing this constructor.
        /// </summary>
        public RequestKeyTag(string name)
        {
            Name = name;
            UseKeyTag = 1;
            // Going by the key names, 15000 in delay_ms is 15 seconds, and the enter and exit
            // waits below are 10 and 30 seconds.
            DelayTime = 15000;
            EnterRepeat = 3;
            EnterDuration = 10;
            ExitRepeat = 2;
            ExitDuration = 30;
            UseSound = true;
            Volume = 60;
            Language = 3;
            EnableIssuable = false;
        }
    }
}
