// Stand-in for the maker's engineer code check (Nyquest.Core). The engineer codes are the maker's
// secret, which this project does not hold, so this stand-in refuses every code.
namespace Nyquest.Core
{
    public enum SecretCodeLevel
    {
        None,
        Engineer,
        InternalEngineer
    }

    public static class SecretCode
    {
        public static SecretCodeLevel Verify(string clientName, string code)
        {
            return SecretCodeLevel.None;
        }
    }
}
