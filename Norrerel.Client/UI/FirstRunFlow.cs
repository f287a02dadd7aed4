using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    // What the sign-in panel asks for: sign in, or create an account with its details.
    public sealed class SignInRequest
    {
        public SignInKind Kind;
        public string Username;
        public string Password;
        /// <summary>
        /// Details go with creating an account, per the panel's request shape.
        /// </summary>
        public AccountDetails Details;
    }
}
