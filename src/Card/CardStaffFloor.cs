using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Staff floor card for one building (BuildingId). Fields after the common ones: user id (4),
    /// common door bits (32), then 64 floor slots (1 byte each, the floor index, 0 when unused).
    /// </summary>
    public class CardStaffFloor : BaseCard
    {
        private const int FloorSlots = 64;

        private uint userId;
        private byte[] commonDoorBits = new byte[BitSetSize];
        private readonly StaffFloor[] floors = new StaffFloor[FloorSlots];

        public CardStaffFloor(uint userId, uint hotelPassword, uint cardNumber, byte seq, byte buildingIndex)
            : base(CardType.IG_WRITE_STAFF_FLOOR, hotelPassword, cardNumber, seq, buildingIndex)
        {
            this.userId = userId;
            for (int i = 0; i < FloorSlots; i++)
            {
                floors[i] = new StaffFloor(0);
            }
        }

        /// <summary>
        /// The card indexes of the common doors the card opens; null gives none.
        /// </summary>
        public void SetCommonDoor(IEnumerable<byte> doors)
        {
            commonDoorBits = ToBitSet(doors?.Select(o => (int)o));
        }

        public void SetFloor(uint slot, StaffFloor floor)
        {
            floors[slot] = floor;
        }

        /// <summary>
        /// All slots, unused ones (FloorId 0) included.
        /// </summary>
        public override StaffFloor[] getFloors()
        {
            return floors.ToArray();
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(userId);
            writer.Write(commonDoorBits);
            foreach (StaffFloor floor in floors)
            {
                writer.Write(floor.FloorId);
            }
        }

        protected override void ReadFields(BinaryReader reader)
        {
            userId = reader.ReadUInt32();
            commonDoorBits = ReadBytes(reader, BitSetSize);
            for (int i = 0; i < FloorSlots; i++)
            {
                floors[i] = new StaffFloor(reader.ReadByte());
            }
        }
    }
}
