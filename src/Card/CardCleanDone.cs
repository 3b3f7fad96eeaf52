namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// Clean-done card: the common fields only.
    /// </summary>
    public class CardCleanDone : BaseCard
    {
        public CardCleanDone(uint hotelPassword, uint cardNumber)
            : base(CardType.IG_WRITE_CLEAN_DONE, hotelPassword, cardNumber, 0, 0)
        {
        }
    }
}
