using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Tenant prohibit card: the tenant cards it bars. It has no write type and is written as its
    /// read type. Fields after the common ones: action (1), then 32 card numbers (2 bytes each, 0
    /// for an empty slot).
    /// </summary>
    public class CardTenantProhibit : BaseCard
    {
        private const int NumberSlots = 32;

        private byte action;
        private ushort[] numbers = new ushort[NumberSlots];

        public CardTenantProhibit(uint hotelId, uint cardNo)
            : base(CardType.IG_READ_TENANT_PROHIBIT, hotelId, cardNo, 0, 0)
        {
        }

        public void SetAction(byte action)
        {
            this.action = action;
        }

        public byte GetAction()
        {
            return action;
        }

        /// <summary>
        /// Up to 32 numbers; more throws.
        /// </summary>
        public void SetProhibitCard(List<ushort> cards)
        {
            if (cards.Count > NumberSlots)
                throw new ArgumentException($"at most {NumberSlots} cards", nameof(cards));
            numbers = cards.Concat(Enumerable.Repeat((ushort)0, NumberSlots - cards.Count)).ToArray();
        }

        /// <summary>
        /// All 32 slots; 0 is an empty slot.
        /// </summary>
        public ushort[] GetProhibitCards()
        {
            return numbers.ToArray();
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(action);
            foreach (ushort number in numbers)
            {
                writer.Write(number);
            }
        }

        protected override void ReadFields(BinaryReader reader)
        {
            action = reader.ReadByte();
            for (int i = 0; i < NumberSlots; i++)
            {
                numbers[i] = reader.ReadUInt16();
            }
        }
    }
}
