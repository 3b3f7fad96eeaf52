/*
 * Maps a staff floor card response from JSON. Most raw values land in private properties, which
 * Json.NET fills because they carry JsonProperty, and public getters convert them each time they
 * are read. Numbers become bytes, the user id is parsed as hex, and bit-position lists become
 * bitmasks. The four time-window properties are never read from JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace SydeLix.MultiFamily.Service
{
    public class ResponseStaffFloorCard : ResponseCardBase
    {
        [JsonProperty(PropertyName = "floors")]
        public List<Floor> Floors { get; set; }
        [JsonProperty(PropertyName = "carduser_id")]
        private string _userId { get; set; }
        /// <summary>
        /// Parses _userId in base 16, so "1A" gives 26. A null id gives 0, and non-hex text throws
        /// FormatException.
        /// </summary>
        public UInt32 UserId
        {
            get
            {
                return Convert.ToUInt32(_userId, 16);
            }
        }
        [JsonProperty(PropertyName = "building_index")]
        private int buildingIndex { get; set; }
        /// <summary>
        /// Convert.ToByte(int) throws OverflowException below 0 or above 255, and CardIndex and
        /// FloorIndex follow the same rule.
        /// </summary>
        public Byte BuildingIndex
        {
            get
            {
                return Convert.ToByte(buildingIndex);
            }
        }

        [JsonProperty(PropertyName = "seq_num")]
        private int cardIndex { get; set; }

        public Byte CardIndex
        {
            get
            {
                return Convert.ToByte(cardIndex);
            }
        }
        [JsonProperty(PropertyName = "fromdatetime")]
        public DateTime FromDate
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "untildatetime")]
        public DateTime ToDate
        {
            get;
            set;
        }

        /// <summary>
        /// These four values are set by ResponseCardBase.ParseTime from fixed strings when the
        /// object is created. Their setters are private and never called in this class, and
        /// JsonIgnore keeps JSON away from them, so every instance keeps these initial values.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset FromTimeAm
        {
            get;
            private set;
        } = ResponseCardBase.ParseTime("0000");

        [JsonIgnore]
        public DateTimeOffset ToTimeAm
        {
            get;
            private set;
        } = ResponseCardBase.ParseTime("2359");

        [JsonIgnore]
        public DateTimeOffset FromTimePm
        {
            get;
            private set;
        } = ResponseCardBase.ParseTime("0000");

        [JsonIgnore]
        public DateTimeOffset ToTimePm
        {
            get;
            private set;
        } = ResponseCardBase.ParseTime("0000");

        [JsonProperty(PropertyName = "power_control_bits")]
        private List<int> powerControlBits { get; set; }

        /// <summary>
        /// Each listed position adds 2^position, so [0, 1, 3] gives 1 + 2 + 8 = 11. An empty list
        /// gives 0, a null list throws, and a duplicate position is counted twice.
        /// </summary>
        public Byte PowerControlBits
        {
            get
            {
                Byte value = 0;
                foreach (int bit in powerControlBits)
                {
                    double bit2 = bit * 1.0;
                    value += (Byte)Math.Pow(2, bit2);
                }

                return value;
            }

        }

        [JsonProperty(PropertyName = "weekday_bits")]
        private List<int> weekDayBits { get; set; }

        /// <summary>
        /// Applies the same encoding to weekDayBits, so [2, 4] gives 4 + 16 = 20.
        /// </summary>
        public Byte WeekDayBits
        {
            get
            {
                Byte value = 0;
                foreach (int bit in weekDayBits)
                {
                    double bit2 = bit * 1.0;
                    value += (Byte)Math.Pow(2, bit2);
                }

                return value;
            }

        }


        public class Floor
        {
            [JsonProperty(PropertyName = "floor_index")]
            private int _floorIndex { get; set; }
            public Byte FloorIndex
            {
                get
                {
                    return Convert.ToByte(_floorIndex);
                }
            }
            [JsonProperty(PropertyName = "corridor_bits")]
            private List<int> _corridorBits { get; set; }

            /// <summary>
            /// Builds this floor's corridor mask with the same power-of-two sum, so [0] gives 1.
            /// </summary>
            public Byte CorridorBits
            {
                get
                {
                    Byte value = 0;
                    foreach (int bit in _corridorBits)
                    {
                        double bit2 = bit * 1.0;
                        value += (Byte)Math.Pow(2, bit2);
                    }

                    return value;
                }

            }
        }


        
    }
}
