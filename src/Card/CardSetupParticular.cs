using System.IO;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Per-door-lock set-up card, used to delete PIN codes (the PIN set-up field) or to clear the
    /// PIN code lock (the PIN lock field). It has no write type and is written as its read type.
    /// Fields after the common ones: PIN set-up (1 byte, the five flags in bits 0-4) and PIN lock
    /// (1 byte: bit 0 set when the lock field is on the card, bits 1-2 the lock flags, bits 3-4
    /// the lock-clear flags).
    /// </summary>
    public class CardSetupParticular : BaseCard
    {
        private byte pinCodeSetup;
        private byte pinCodeLock;

        public CardSetupParticular(uint hotelPassword, uint cardNumber, byte seq)
            : base(CardType.IG_READ_SETUP_PARTICULAR, hotelPassword, cardNumber, seq, 0)
        {
        }

        /// <summary>
        /// The five set-up flags, stored in bits 0-4 in this order.
        /// </summary>
        public void SetPinCodeSetup(bool flag0, bool flag1, bool flag2, bool flag3, bool flag4)
        {
            pinCodeSetup = Bits(flag0, flag1, flag2, flag3, flag4);
        }

        public void SetPinCodeLock(bool flag0, bool flag1)
        {
            pinCodeLock = (byte)((pinCodeLock & 0x18) | 0x01 | (Bits(flag0, flag1) << 1));
        }

        public void SetPinCodeLockClear(bool flag0, bool flag1)
        {
            pinCodeLock = (byte)((pinCodeLock & 0x06) | 0x01 | (Bits(flag0, flag1) << 3));
        }

        /// <summary>
        /// True when the card carries the PIN lock field (a lock-clear card), false for a PIN
        /// delete card.
        /// </summary>
        public bool IsPinCodeLockField()
        {
            return (pinCodeLock & 0x01) != 0;
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(pinCodeSetup);
            writer.Write(pinCodeLock);
        }

        protected override void ReadFields(BinaryReader reader)
        {
            pinCodeSetup = reader.ReadByte();
            pinCodeLock = reader.ReadByte();
        }

        private static byte Bits(params bool[] flags)
        {
            int bits = 0;
            for (int i = 0; i < flags.Length; i++)
            {
                if (flags[i])
                    bits |= 1 << i;
            }
            return (byte)bits;
        }
    }
}
