namespace SydeLix.MultiFamily.MessengerClass
{
    /// <summary>
    /// The message that asks MainViewModel to go back to the main (property) page.
    /// </summary>
    public interface INavigateMain
    {
    }
}
