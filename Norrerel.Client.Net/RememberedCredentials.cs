namespace Norrerel.Client.Net
{
    /// <summary>A saved login, as stored under SessionStorage.RememberKey.</summary>
    public sealed class RememberedCredentials
    {
        /// <summary>
        /// Empty rather than null defaults, so a new instance passes the null checks in
        /// SessionStorage.StoredCredentials.
        /// </summary>
        public string Username = "";
        public string Password = "";
    }
}
