namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// The kind of a card. A card stores its read value; each write value is its read value plus
    /// 0x80, so a card written as IG_WRITE_x reads back as IG_READ_x. Setup-particular and tenant
    /// prohibit cards have no write value and are written with their read value.
    /// </summary>
    public enum CardType
    {
        IG_ERASE = 0x00,

        IG_READ_MASTER_INIT_CARD = 0x01,
        IG_READ_INITIALIZE_CARD = 0x02,
        IG_READ_GUEST = 0x03,
        IG_READ_STAFF_MAINTENANCE = 0x04,
        IG_READ_MASTER_EMERGENCY = 0x05,
        IG_READ_MASTER_SUPERVISOR = 0x06,
        IG_READ_MASTER_OPEN = 0x07,
        IG_READ_SETUP_BLE = 0x08,
        IG_READ_SETUP_TURNPIECE = 0x09,
        IG_READ_STAFF_BUILDING = 0x0A,
        IG_READ_STAFF_FLOOR = 0x0B,
        IG_READ_STAFF_CLEANDONE = 0x0C,
        IG_READ_SETUP_PARTICULAR = 0x0D,
        IG_READ_TENANT_PROHIBIT = 0x0E,

        IG_WRITE_MASTER_INIT_CARD = 0x81,
        IG_WRITE_INITIALIZE_CARD = 0x82,
        IG_WRITE_GUEST = 0x83,
        IG_WRITE_STAFF_MAINTENANCE = 0x84,
        IG_WRITE_MASTER_EMERGENCY = 0x85,
        IG_WRITE_MASTER_SUPERVISOR = 0x86,
        IG_WRITE_MASTER_OPEN = 0x87,
        IG_WRITE_SETUP_BLE = 0x88,
        IG_WRITE_SETUP_TURNPIECE = 0x89,
        IG_WRITE_STAFF_BUILDING = 0x8A,
        IG_WRITE_STAFF_FLOOR = 0x8B,
        IG_WRITE_CLEAN_DONE = 0x8C,
    }
}
