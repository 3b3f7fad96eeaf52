namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// One floor slot of a staff floor card; a FloorId of 0 marks an unused slot.
    /// </summary>
    public class StaffFloor
    {
        public StaffFloor(byte value)
        {
            FloorId = value;
        }

        public byte FloorId { get; }
    }
}
