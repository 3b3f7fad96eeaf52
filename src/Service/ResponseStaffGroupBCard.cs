/*
 * Maps a staff card response that grants ranges of rooms per floor. It carries the same card
 * fields as the floor card: private values filled from JSON, byte and hex conversions on read, and
 * bitmasks built from bit-position lists. Each GroupB entry gives a floor and a start and end room
 * index. The time-window properties keep fixed initial values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace SydeLix.MultiFamily.Service
{
    public class ResponseStaffGroupBCard : ResponseCardBase
    {
        [JsonProperty(PropertyName = "carduser_id")]
        private string _userId { get; set; }
        /// <summary>
        /// Parses the hex string in base 16, so "FF" gives 255. A null string gives 0, and text
        /// that is not hex throws FormatException.
        /// </summary>
        public UInt32 UserId
        {
            get
            {
                return Convert.ToUInt32(_userId, 16);
            }
        }
        [JsonProperty(PropertyName = "roomgroup_b")]
        public List<GroupB> RoomGroupB { get; set; }
        [JsonProperty(PropertyName = "building_index")]
        private int buildingIndex { get; set; }
        /// <summary>
        /// Converts on every read and throws OverflowException if the stored int is outside 0–255;
        /// CardIndex works the same way.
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
        /// Set once by ResponseCardBase.ParseTime from fixed strings. The private setters and
        /// JsonIgnore mean neither JSON nor this class changes them afterwards.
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
        /// Sums 2^position for each listed bit, so [1, 2] gives 2 + 4 = 6. An empty list gives 0, a
        /// null list throws, and a repeated bit is added twice.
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
        /// Uses the same sum over weekDayBits, so [0, 6] gives 1 + 64 = 65.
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


        /// <summary>
        /// Each index is stored as a private int filled from JSON and converted to a byte on read,
        /// throwing OverflowException outside 0–255. FromIndex and ToIndex are returned as stored,
        /// without being ordered.
        /// </summary>
        public class GroupB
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

            [JsonProperty(PropertyName = "start_room_index")]
            private int _fromIndex { get; set; }

            public Byte FromIndex
            {
                get
                {
                    return Convert.ToByte(_fromIndex);
                }
            }

            [JsonProperty(PropertyName = "end_room_index")]
            private int _toIndex { get; set; }

            public Byte ToIndex
            {
                get
                {
                    return Convert.ToByte(_toIndex);
                }
            }
        }
    }
}
