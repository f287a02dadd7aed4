using System;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    /// <summary>Everything the Session keeps between visits, under the keys "norrerel.session",
    /// "norrerel.pilot" and "norrerel.remember".</summary>
    /// <remarks>
    /// Every read and write swallows a store that refuses: a failed store is not worth losing the
    /// connection over.
    /// </remarks>
    public sealed class SessionStorage
    {
        /// <summary>Stored reconnect token.</summary>
        public const string TokenKey = "norrerel.session";

        /// <summary>Stored character choice.</summary>
        public const string ChoiceKey = "norrerel.pilot";

        /// <summary>Saved login.</summary>
        public const string RememberKey = "norrerel.remember";

        private readonly ISessionStore store;

        public SessionStorage(ISessionStore store)
        {
            this.store = store;
        }

        /// <summary>Null when nothing is stored.</summary>
        public string StoredToken()
        {
            return Try(() => store.Get(TokenKey));
        }

        /// <summary>Stores the reconnect token.</summary>
        public void Remember(string token)
        {
            Try(() => store.Set(TokenKey, token));
        }

        public void Forget()
        {
            Try(() => store.Remove(TokenKey));
        }

        /// <summary>The saved login, or null when nothing usable is stored.</summary>
        public RememberedCredentials StoredCredentials()
        {
            return Try(() =>
            {
                string raw = store.Get(RememberKey);
                if (string.IsNullOrEmpty(raw)) return null;
                RememberedCredentials credentials = Json.Parse<RememberedCredentials>(raw);
                if (credentials == null || credentials.Username == null || credentials.Password == null) return null;
                return credentials;
            });
        }

        /// <summary>Saves the name the player asked to be remembered; the password is not kept.</summary>
        public void RememberCredentials(string username)
        {
            Try(() => store.Set(RememberKey, Json.Stringify(new RememberedCredentials { Username = username })));
        }

        public void ForgetCredentials()
        {
            Try(() => store.Remove(RememberKey));
        }

        /// <summary>
        /// The stored character choice, with the race canonicalised. A choice that is not a known
        /// race and ship class is discarded rather than replayed, so a reconnect never resumes as
        /// something unexpected; missing a stored choice only costs one pick.
        /// </summary>
        public PilotChoice StoredChoice()
        {
            return Try(() =>
            {
                string raw = store.Get(ChoiceKey);
                if (string.IsNullOrEmpty(raw)) return null;
                PilotChoice choice = Json.Parse<PilotChoice>(raw);
                if (choice != null) choice.Race = Rules.CanonicalRace(choice.Race);
                if (choice == null || !Rules.IsRace(choice.Race) || !Rules.IsShipClass(choice.ShipClass)) return null;
                return choice;
            });
        }

        public void RememberChoice(PilotChoice choice)
        {
            Try(() => store.Set(ChoiceKey, Json.Stringify(choice)));
        }

        /// <summary>Swallows a store failure: a null from an empty cell and a null from a refusing
        /// store are the same absent answer.</summary>
        private static T Try<T>(Func<T> read) where T : class
        {
            try { return read(); }
            catch (Exception) { return null; }
        }

        private static void Try(Action write)
        {
            try { write(); }
            catch (Exception) { /* a store that refuses to write is not worth losing the connection over */ }
        }
    }
}
