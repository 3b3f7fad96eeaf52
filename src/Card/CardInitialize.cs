namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Initialize card: the common fields only.
    /// </summary>
    public class CardInitialize : BaseCard
    {
        public CardInitialize(uint hotelPassword, uint cardNumber, byte seq)
            : base(CardType.IG_WRITE_INITIALIZE_CARD, hotelPassword, cardNumber, seq, 0)
        {
        }
    }
}
