/*
 * Carries a login flag that only the constructor sets and that is read-only afterward.
 */
namespace SydeLix.MultiFamily.MessengerClass
{
    public class LoginMessage
    {
        public LoginMessage(bool result)
        {
            IsLogin = result;
        }

        public bool IsLogin { get; private set; }
    }
}
