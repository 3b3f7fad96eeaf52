/*
 * Reads the card sequence number into a private int that Json.NET fills through JsonProperty, and
 * returns it as a byte. Convert.ToByte throws OverflowException for values outside 0–255.
 */
using System;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class ResponseSetupBleCard : ResponseCardBase
    {
        [JsonProperty(PropertyName = "seq_num")]
        private int cardIndex { get; set; }

        public Byte CardIndex
        {
            get
            {
                return Convert.ToByte(cardIndex);
            }
        }
    }
}
