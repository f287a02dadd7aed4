using System;
using System.Collections.Generic;
using System.Globalization;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    /// <summary>
    /// The sign-in flow in front of the game: the freshness check, the account screen, the
    /// character choice and the knock that opens a Link. A close before the roster arrives decides
    /// where the player goes next; after that every close is the game's business.
    /// </summary>
    public sealed class Session
    {
        /// <summary>The close reason given when the account has signed in elsewhere.</summary>
        public const string SignedInElsewhere = "signed in elsewhere";

        /// <summary>Where the sign-in flow stands.</summary>
        public SessionState State { get; private set; }

        /// <summary>The live connection, absent until the account screen knocks.</summary>
        public Link Link { get; private set; }

        public readonly LinkEvents Events = new LinkEvents();

        /// <summary>The address this session connects to.</summary>
        public string Url { get { return url; } }

        /// <summary>The stored login, exposed so the account and create screens can offer
        /// recovery without reaching into Link internals.</summary>
        public readonly SessionStorage Storage;

        private readonly string url;
        private readonly MovementConfig config;
        private readonly Func<ISocketTransport> transportFactory;
        private bool settled = true;
        private Identity attempt;

        /// <summary>Held until a character is chosen for a new account.</summary>
        private CredentialsRegister pendingRegistration;

        public Session(string url, MovementConfig config, ISessionStore store,
                       Func<ISocketTransport> transportFactory = null)
        {
            this.url = url;
            this.config = config;
            this.transportFactory = transportFactory;
            Storage = new SessionStorage(store);

            Events.Token += token => Storage.Remember(token);
            Events.Roster += OnRoster;
            Events.Closed += OnClosed;
        }

        /// <summary>Asks the server which protocol it speaks before the account screen opens; null
        /// skips the check.</summary>
        public Action<string, Action<double?>> ProtocolProbe;

        /// <summary>Passed to each Link to decide when a reconnect may be attempted.</summary>
        public Action<Action> ReconnectGate;

        /// <summary>Whether the page is hidden; passed to each Link.</summary>
        public Func<bool> Hidden;

        /// <summary>The look this device asks for in each hello; null or a null answer asks for none.</summary>
        public Func<string> Look;

        /// <summary>Fires when the account screen should be shown. The argument is the refusal
        /// reason, null when there is none.</summary>
        public event Action<string> CredentialsRequired;

        /// <summary>Fires once per settle, when the player reaches the room.</summary>
        public event Action SignedIn;

        /// <summary>Fires when the client is outdated. The argument is the server's version.</summary>
        public event Action<string> UpdateRequired;

        public event Action CharacterRequired;
        public event Action Connecting;

        /// <summary>
        /// Opens the account screen, after the protocol check when there is a probe. A stale client
        /// is sent to update instead; without a probe the screen opens at once.
        /// </summary>
        public void Start()
        {
            if (ProtocolProbe == null)
            {
                AskCredentials(null);
                return;
            }

            State = SessionState.Checking;
            ProtocolProbe(url, delegate (double? protocol)
            {
                if (State != SessionState.Checking) return; // already settled some other way
                if (Freshness.IsStale(protocol))
                {
                    State = SessionState.Outdated;
                    if (UpdateRequired != null)
                        UpdateRequired(protocol.Value.ToString(CultureInfo.InvariantCulture));
                    return;
                }
                AskCredentials(null);
            });
        }

        /// <summary>Game loop tick. No-op until a Link exists.</summary>
        public void Update()
        {
            if (Link != null) Link.Update();
        }

        /// <summary>Account screen's password submit. False leaves the screen where it is for a
        /// missing field, whitespace included; the refused button must never knock.</summary>
        public bool SubmitPassword(string username, string password, bool remember)
        {
            if (State != SessionState.AwaitingCredentials) return false;
            username = username == null ? "" : username.Trim();
            password = password == null ? "" : password;
            if (username.Length == 0 || password.Length == 0) return false;
            if (remember) Storage.RememberCredentials(username); else Storage.ForgetCredentials();
            Knock(Identity.WithCredentials(new CredentialsPassword { Username = username, Password = password }, Storage.StoredChoice()));
            return true;
        }

        /// <summary>Account creation. Without a choice the character screen is asked for first and
        /// the registration waits for ChooseCharacter.</summary>
        public bool SubmitRegistration(string username, string password, AccountDetails details, PilotChoice choice = null)
        {
            if (State != SessionState.AwaitingCredentials) return false;
            CredentialsRegister registered = new CredentialsRegister
            {
                Username = username == null ? "" : username.Trim(),
                Password = password == null ? "" : password,
                Details = details,
            };
            if (choice == null)
            {
                pendingRegistration = registered;
                State = SessionState.AwaitingCharacter;
                if (CharacterRequired != null) CharacterRequired();
                return true;
            }
            Register(registered, choice);
            return true;
        }

        /// <summary>Signs in with a reconnect token and the stored character choice.</summary>
        public bool SubmitToken(string token)
        {
            if (State != SessionState.AwaitingCredentials || string.IsNullOrEmpty(token)) return false;
            Knock(Identity.WithCredentials(new CredentialsToken { Token = token }, Storage.StoredChoice()));
            return true;
        }

        /// <summary>Signs in by name and the stored character choice.</summary>
        public bool SubmitName(string name)
        {
            if (State != SessionState.AwaitingCredentials || string.IsNullOrEmpty(name)) return false;
            Knock(Identity.WithName(name, Storage.StoredChoice()));
            return true;
        }

        /// <summary>The character screen's submit; ignored unless the screen is showing. The choice
        /// is stored, then either completes a pending registration or knocks again with it.</summary>
        public void ChooseCharacter(PilotChoice choice)
        {
            if (State != SessionState.AwaitingCharacter || choice == null) return;
            Storage.RememberChoice(choice);
            if (pendingRegistration != null)
            {
                CredentialsRegister registered = pendingRegistration;
                pendingRegistration = null;
                Register(registered, choice);
                return;
            }
            if (Connecting != null) Connecting();
            Knock(attempt.WithPilot(choice));
        }

        public void CancelCharacter()
        {
            if (State != SessionState.AwaitingCharacter) return;
            pendingRegistration = null;
            AskCredentials(null);
        }

        /// <summary>Forgets the stored token and closes any live connection. Idempotent: with no
        /// connection it only resets the state.</summary>
        public void SignOut()
        {
            Storage.Forget();
            var link = Link;
            State = SessionState.Idle;
            settled = true;
            if (link == null) return;
            link.Close();
        }

        private void Register(CredentialsRegister credentials, PilotChoice choice)
        {
            Storage.RememberChoice(choice);
            if (Connecting != null) Connecting();
            Knock(Identity.WithCredentials(credentials, choice));
        }

        private void AskCredentials(string refusal)
        {
            State = SessionState.AwaitingCredentials;
            if (CredentialsRequired != null) CredentialsRequired(refusal);
        }

        private void Knock(Identity identity)
        {
            identity.Look = Look?.Invoke();
            attempt = identity;
            settled = false;
            this.State = SessionState.Connecting;
            this.Link = new Link(url, identity, config, Events, transportFactory)
            {
                ReconnectGate = ReconnectGate,
                Hidden = Hidden,
            };
        }

        /// <summary>
        /// The roster is the moment that means "in the room", so it settles the knock.
        /// </summary>
        private void OnRoster(int self, IReadOnlyList<PlayerInfo> players)
        {
            if (settled) return;
            settled = true;
            State = SessionState.In;
            if (SignedIn != null) SignedIn();
        }

        private void OnClosed(string reason)
        {
            if (settled) return; // in the game — the close is the game's to pass off
            settled = true;

            if (reason == "new pilot: choose a race and class first") { State = SessionState.AwaitingCharacter; if (CharacterRequired != null) CharacterRequired(); return; }
            string required = Freshness.MismatchVersion(reason);
            if (required != null) { State = SessionState.Outdated; if (UpdateRequired != null) UpdateRequired(required); return; }
            Storage.Forget(); AskCredentials(reason);
        }
    }
}
