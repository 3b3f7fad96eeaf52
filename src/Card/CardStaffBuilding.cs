using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Staff building card. Fields after the common ones: user id (4), building bits (32), common
    /// door bits (32).
    /// </summary>
    public class CardStaffBuilding : BaseCard
    {
        private uint userId;
        private byte[] buildingBits = new byte[BitSetSize];
        private byte[] commonDoorBits = new byte[BitSetSize];

        public CardStaffBuilding(uint userId, uint hotelPassword, uint cardNumber, byte seq)
            : base(CardType.IG_WRITE_STAFF_BUILDING, hotelPassword, cardNumber, seq, 0)
        {
            this.userId = userId;
        }

        /// <summary>
        /// The card indexes of the buildings the card opens.
        /// </summary>
        public void SetBuilding(List<int> buildings)
        {
            buildingBits = ToBitSet(buildings);
        }

        /// <summary>
        /// The building card indexes, in ascending order.
        /// </summary>
        public override List<int> GetBuildingIndex()
        {
            return FromBitSet(buildingBits);
        }

        /// <summary>
        /// The card indexes of the common doors the card opens; null gives none.
        /// </summary>
        public void SetCommonDoor(IEnumerable<byte> doors)
        {
            commonDoorBits = ToBitSet(doors?.Select(o => (int)o));
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(userId);
            writer.Write(buildingBits);
            writer.Write(commonDoorBits);
        }

        protected override void ReadFields(BinaryReader reader)
        {
            userId = reader.ReadUInt32();
            buildingBits = ReadBytes(reader, BitSetSize);
            commonDoorBits = ReadBytes(reader, BitSetSize);
        }
    }
}
