namespace PortablePersonality.Protocol
{
    /// <summary>
    /// A user account associated with this service.
    /// </summary>
    public class P2UserAccount
    {
        public P2UserAccount(string accountName, string password)
        {
            this.AccountName = accountName;
            this.Password = password;
        }

        public string AccountName { get; private set; }
        public string Password { get; private set; }
    }
}
