using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// What every card holds, and the card's byte layout (little-endian): kind (1 byte, the read
    /// value of the card type), hotel id (4), card number (4), sequence (1), building id (1),
    /// start and end (4 each, UTC seconds since 1970, 0 when not set), then the fields of the
    /// card's own class. CardId is not in the data: it is the id of the card on the encoder.
    /// </summary>
    public abstract class BaseCard
    {
        /// <summary>
        /// Door and building sets are 32 bytes: bit i (from the lowest bit of the first byte up)
        /// marks index i, for indexes 0 to 255.
        /// </summary>
        protected const int BitSetSize = 32;

        private CardType type;
        private DateTimeOffset start;
        private DateTimeOffset end;

        protected BaseCard(CardType type, uint hotelId, uint cardNumber, byte sequenceNumber, byte buildingId)
        {
            this.type = type;
            HotelId = hotelId;
            CardNumber = cardNumber;
            SequenceNumber = sequenceNumber;
            BuildingId = buildingId;
        }

        public uint HotelId { get; private set; }

        /// <summary>
        /// The hotel id as 8 lower-case hex digits, the start of the property's HotelId.
        /// </summary>
        public string HotelIdString => HotelId.ToString("x8");

        public uint CardId { get; internal set; }
        public uint CardNumber { get; private set; }
        public byte SequenceNumber { get; private set; }
        public byte BuildingId { get; private set; }

        public CardType GetCardType()
        {
            return type;
        }

        public void SetCardType(CardType type)
        {
            this.type = type;
        }

        public void SetTime(DateTimeOffset start, DateTimeOffset end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// A card read from the encoder gives its times in local time.
        /// </summary>
        public DateTimeOffset getStartTime()
        {
            return start;
        }

        public DateTimeOffset getEndTime()
        {
            return end;
        }

        public virtual List<int> GetBuildingIndex()
        {
            return new List<int>();
        }

        public virtual StaffFloor[] getFloors()
        {
            return new StaffFloor[0];
        }

        protected virtual void WriteFields(BinaryWriter writer)
        {
        }

        protected virtual void ReadFields(BinaryReader reader)
        {
        }

        internal byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)((int)type & 0x7F));
                writer.Write(HotelId);
                writer.Write(CardNumber);
                writer.Write(SequenceNumber);
                writer.Write(BuildingId);
                writer.Write(ToSeconds(start));
                writer.Write(ToSeconds(end));
                WriteFields(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The card these bytes hold, or null for a blank card, a kind that has no class here, or
        /// data too short for its kind.
        /// </summary>
        internal static BaseCard FromBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            var type = (CardType)data[0];
            BaseCard card = Create(type);
            if (card == null)
                return null;

            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data)))
                {
                    card.type = (CardType)reader.ReadByte();
                    card.HotelId = reader.ReadUInt32();
                    card.CardNumber = reader.ReadUInt32();
                    card.SequenceNumber = reader.ReadByte();
                    card.BuildingId = reader.ReadByte();
                    card.start = FromSeconds(reader.ReadUInt32());
                    card.end = FromSeconds(reader.ReadUInt32());
                    card.ReadFields(reader);
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
            return card;
        }

        private static BaseCard Create(CardType type)
        {
            switch (type)
            {
                case CardType.IG_READ_GUEST:
                    return new CardGuest(0, 0, 0, 0);
                case CardType.IG_READ_MASTER_EMERGENCY:
                case CardType.IG_READ_MASTER_SUPERVISOR:
                case CardType.IG_READ_MASTER_OPEN:
                    return new CardMaster(type, 0, 0, 0, 0);
                case CardType.IG_READ_SETUP_BLE:
                    return new CardSetupBle(0, 0, 0);
                case CardType.IG_READ_STAFF_BUILDING:
                    return new CardStaffBuilding(0, 0, 0, 0);
                case CardType.IG_READ_STAFF_FLOOR:
                    return new CardStaffFloor(0, 0, 0, 0, 0);
                case CardType.IG_READ_STAFF_CLEANDONE:
                    return new CardCleanDone(0, 0);
                case CardType.IG_READ_INITIALIZE_CARD:
                    return new CardInitialize(0, 0, 0);
                case CardType.IG_READ_SETUP_TURNPIECE:
                    return new CardTurnPiece(0, 0, 0);
                case CardType.IG_READ_SETUP_PARTICULAR:
                    return new CardSetupParticular(0, 0, 0);
                case CardType.IG_READ_TENANT_PROHIBIT:
                    return new CardTenantProhibit(0, 0);
                default:
                    return null;
            }
        }

        private static uint ToSeconds(DateTimeOffset time)
        {
            return time == default(DateTimeOffset) ? 0 : checked((uint)time.ToUnixTimeSeconds());
        }

        private static DateTimeOffset FromSeconds(uint seconds)
        {
            return seconds == 0 ? default(DateTimeOffset) : DateTimeOffset.FromUnixTimeSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// A null list gives an empty set; an index outside 0 to 255 throws.
        /// </summary>
        protected static byte[] ToBitSet(IEnumerable<int> indexes)
        {
            var bits = new byte[BitSetSize];
            foreach (int i in indexes ?? Enumerable.Empty<int>())
            {
                if (i < 0 || i >= BitSetSize * 8)
                    throw new ArgumentOutOfRangeException(nameof(indexes), i, "index outside 0 to 255");
                bits[i / 8] |= (byte)(1 << (i % 8));
            }
            return bits;
        }

        protected static List<int> FromBitSet(byte[] bits)
        {
            var indexes = new List<int>();
            for (int i = 0; i < bits.Length * 8; i++)
            {
                if ((bits[i / 8] & (1 << (i % 8))) != 0)
                    indexes.Add(i);
            }
            return indexes;
        }

        protected static byte[] ReadBytes(BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
                throw new EndOfStreamException();
            return bytes;
        }
    }
}
