using System;
using System.IO;

namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Master card (supervisor, open or emergency, by its type). Fields after the common ones: user
    /// id (4), then the morning and afternoon windows as minutes of the day (2 bytes each: am from,
    /// am to, pm from, pm to).
    /// </summary>
    public class CardMaster : BaseCard
    {
        private uint userId;
        private TimeSpan amFrom;
        private TimeSpan amTo;
        private TimeSpan pmFrom;
        private TimeSpan pmTo;

        public CardMaster(CardType type, uint hotelPassword, uint cardNumber, byte seq, uint userId)
            : base(type, hotelPassword, cardNumber, seq, 0)
        {
            this.userId = userId;
        }

        public void SetAm(TimeSpan from, TimeSpan to)
        {
            amFrom = from;
            amTo = to;
        }

        public void SetPm(TimeSpan from, TimeSpan to)
        {
            pmFrom = from;
            pmTo = to;
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(userId);
            foreach (TimeSpan time in new[] { amFrom, amTo, pmFrom, pmTo })
            {
                writer.Write(checked((ushort)time.TotalMinutes));
            }
        }

        protected override void ReadFields(BinaryReader reader)
        {
            userId = reader.ReadUInt32();
            amFrom = TimeSpan.FromMinutes(reader.ReadUInt16());
            amTo = TimeSpan.FromMinutes(reader.ReadUInt16());
            pmFrom = TimeSpan.FromMinutes(reader.ReadUInt16());
            pmTo = TimeSpan.FromMinutes(reader.ReadUInt16());
        }
    }
}
