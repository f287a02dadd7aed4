namespace Norrerel.Client.UI
{
    /// <summary>How a <see cref="SignInRequest"/> signs in: with a password, or by registering.</summary>
    public enum SignInKind
    {
        /// <summary>
        /// Signs in to an existing account with a password.
        /// </summary>
        Password,
        /// <summary>
        /// Signs in by registering a new account.
        /// </summary>
        Register,
    }
}
