namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Turn piece set-up card: the common fields only.
    /// </summary>
    public class CardTurnPiece : BaseCard
    {
        public CardTurnPiece(uint hotelPassword, uint cardNumber, byte seq)
            : base(CardType.IG_WRITE_SETUP_TURNPIECE, hotelPassword, cardNumber, seq, 0)
        {
        }
    }
}
