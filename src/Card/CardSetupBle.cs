namespace SydeLix.MultiFamily.Card
{
    /// <summary>
    /// BLE set-up card: the common fields only.
    /// </summary>
    public class CardSetupBle : BaseCard
    {
        public CardSetupBle(uint hotelPassword, uint cardNumber, byte seq)
            : base(CardType.IG_WRITE_SETUP_BLE, hotelPassword, cardNumber, seq, 0)
        {
        }
    }
}
