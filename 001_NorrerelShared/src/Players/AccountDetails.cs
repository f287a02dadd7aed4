namespace Norrerel.Shared
{
    public sealed class AccountDetails
    {
        public string FirstName = "";
        public string LastName = "";
        public string BirthDate = "";
        public string Email = "";
        public string Phone = "";
    }
}
