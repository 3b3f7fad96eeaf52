/*
 * Holds one guest room slot. Write and Read use the same byte order, so CardGuest can stream its
 * eight slots back to back and read them again.
 */
using System.IO;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// One room slot of a guest card: 5 bytes, floor, room, sub-room bits, sequence, corridor. A
    /// FloorId of 0 marks an unused slot.
    /// </summary>
    public class GuestRoom
    {
        private readonly byte subRoomBits;
        /// <summary>
        /// Not readonly: SetCorridor and Read set it after construction. It is 0 until one of them
        /// does.
        /// </summary>
        private byte corridor;

        public GuestRoom(byte floor, byte room, byte subRoomBits, byte seq)
        {
            FloorId = floor;
            RoomId = room;
            this.subRoomBits = subRoomBits;
            SequenceNumber = seq;
        }

        public byte FloorId { get; }
        public byte RoomId { get; }
        public byte SequenceNumber { get; }

        public void SetCorridor(byte corridor)
        {
            this.corridor = corridor;
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(FloorId);
            writer.Write(RoomId);
            writer.Write(subRoomBits);
            writer.Write(SequenceNumber);
            writer.Write(corridor);
        }

        internal static GuestRoom Read(BinaryReader reader)
        {
            // C# evaluates arguments left to right, so the four reads fill floor, room, sub-room
            // bits and sequence in stream order.
            var room = new GuestRoom(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            // The corridor is not a constructor argument, so it is read fifth and assigned here,
            // matching Write.
            room.corridor = reader.ReadByte();
            return room;
        }
    }
}
