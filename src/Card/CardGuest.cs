using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Guest key. Fields after the common ones: power control bits (1), common door bits (32), then
    /// 8 room slots (GuestRoom, 5 bytes each).
    /// </summary>
    public class CardGuest : BaseCard
    {
        private const int RoomSlots = 8;

        private byte powerBits;
        private byte[] commonDoorBits = new byte[BitSetSize];
        private readonly GuestRoom[] rooms = new GuestRoom[RoomSlots];

        public CardGuest(uint hotelId, uint cardNo, byte buildingIdx, byte powerBits)
            : base(CardType.IG_WRITE_GUEST, hotelId, cardNo, 0, buildingIdx)
        {
            this.powerBits = powerBits;
            for (int i = 0; i < RoomSlots; i++)
            {
                rooms[i] = new GuestRoom(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// The card indexes of the common doors the card opens; null gives none.
        /// </summary>
        public void SetCommonDoor(IEnumerable<byte> doors)
        {
            commonDoorBits = ToBitSet(doors?.Select(o => (int)o));
        }

        public byte[] getCommonDoorBits()
        {
            return (byte[])commonDoorBits.Clone();
        }

        public void SetRoom(int slot, GuestRoom room)
        {
            rooms[slot] = room;
        }

        /// <summary>
        /// All slots, unused ones (FloorId 0) included.
        /// </summary>
        public IEnumerable<GuestRoom> getRoom()
        {
            return rooms.ToArray();
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(powerBits);
            writer.Write(commonDoorBits);
            foreach (GuestRoom room in rooms)
            {
                room.Write(writer);
            }
        }

        protected override void ReadFields(BinaryReader reader)
        {
            powerBits = reader.ReadByte();
            commonDoorBits = ReadBytes(reader, BitSetSize);
            for (int i = 0; i < RoomSlots; i++)
            {
                rooms[i] = GuestRoom.Read(reader);
            }
        }
    }
}
