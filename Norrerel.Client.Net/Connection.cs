using System;
using Norrerel.Shared;
using Js = Norrerel.Shared.JsNumbers;

namespace Norrerel.Client.Net
{
    /// Who this client is, declared once at the door. Credentials are a member
    /// who can be recognised next time; a name is a guest.
    ///
    /// `Pilot` is the member's chosen face and colours, or null.
    public sealed class Identity
    {
        public Credentials Auth;
        public string Name;
        public PilotChoice Pilot;
        public string Look;

        public static Identity WithCredentials(Credentials auth, PilotChoice pilot = null)
            => new Identity { Auth = auth, Pilot = pilot };

        public static Identity WithName(string name, PilotChoice pilot = null)
            => new Identity { Name = name, Pilot = pilot };

        public Identity WithPilot(PilotChoice pilot)
            => new Identity { Auth = Auth, Name = Name, Pilot = pilot, Look = Look };
    }

    /// One battle-server connection managed over the [ISocketTransport].
    ///
    /// Owns the outbound sequence numbers and the 1Hz ping that keeps the
    /// latency readout alive. Inbound frames are delivered to `onMessage` one
    /// at a time, in arrival order, and may call straight back into the owner
    /// before the next one lands.
    ///
    /// Create one per battle; construction does not touch the network. A
    /// connection that fails to open reports through `onClosed` rather than
    /// throwing, so a server that is not running cannot take the client down
    /// with it.
    public sealed partial class Connection
    {
        /// How often the client asks for the latency readout.
        public const double PingInterval = 1000.0; // ms

        /// How fast the readout settles onto a new value.
        public const double RttSmoothing = 0.15;

        public ConnectionState State;

        /// Latest smoothed round-trip time, in milliseconds; null until the
        /// first pong returns.
        public double? Rtt;

        private ISocketTransport socket;
        private readonly string url;
        private readonly Identity identity;
        private readonly Action<ServerMessage> onMessage;
        private readonly Action<string> onClosed;
        private SnapshotDecoder snapshots = new SnapshotDecoder();
        private int seq;
        private double? pingDue;

        private readonly Func<ISocketTransport> transportFactory;
        /// <summary>
        /// Negative infinity accepts every pong until ForgetPingsInFlight first moves the cutoff.
        /// </summary>
        private double pingsValidFrom = double.NegativeInfinity;

        public Connection(string url, Identity identity,
            Action<ServerMessage> onMessage, Action<string> onClosed, Func<ISocketTransport> transportFactory = null)
        {
            this.url = url;
            this.identity = identity;
            this.onMessage = onMessage;
            this.onClosed = onClosed;
            // With no factory, DefaultTransport is used. While it is unset it throws, and Open
            // reports that message through onClosed instead of letting it escape.
            this.transportFactory = transportFactory ?? DefaultTransport;
        }

        /// Opens the socket. Every failure, including one thrown synchronously
        /// while the address is still being parsed, leaves through `onClosed`
        /// exactly as a dropped connection does.
        public void Open()
        {
            try
            {
                // Handlers are attached before Open(url), so events the transport raises during
                // Open still reach them.
                var open = transportFactory();
                open.Opened += HandleOpen;
                open.Message += HandleMessage;
                open.Error += HandleError;
                open.Closed += HandleClose;
                // Assigned before Open so that a synchronous Opened can already Send the hello
                // through it.
                socket = open;
                open.Open(url);
            }
            catch (Exception ex)
            {
                // Nulled so Shutdown has no transport to unhook or close.
                socket = null;
                // A reason is never empty: an exception without a message still gives onClosed
                // something to show.
                Shutdown(string.IsNullOrEmpty(ex.Message) ? "bad server address" : ex.Message);
                return;
            }
            // Only reached when nothing threw, so each opened socket starts its snapshot stream
            // with an empty decoder.
            snapshots = new SnapshotDecoder();
        }

        /// Pumps inbound traffic and the ping timer. Call once per game tick,
        /// before ticking sim, while the connection is established.
        public void Update()
        {
            // Polls before the state check, so a socket that is still connecting keeps being
            // pumped.
            socket?.Poll();

            if (State != ConnectionState.Open) return;
            if (!pingDue.HasValue || Js.PerformanceNow() < pingDue.Value) return;

            // Reschedule from the deadline, not from now, so the cadence holds
            // across a late frame; then step past anything already missed.
            pingDue = pingDue.Value + PingInterval;
            double now = Js.PerformanceNow();
            // Example: with pingDue at 1000 and a frame arriving at 3500, the deadline becomes
            // 2000, which is already past, so it moves to 4500. One ping goes out, not a burst of
            // three.
            if (pingDue.Value < now) pingDue = now + PingInterval;
            Ping();
        }

        /// Sends one input. The returned sequence number is the one the answer
        /// is reconciled against.
        public int Command(Command cmd, int tick)
        {
            // seq starts at 0, so the first command is 1. Unchecked makes it wrap at int.MaxValue
            // instead of throwing in a checked build.
            unchecked { seq++; }
            Send(new CommandMessage { Seq = seq, Tick = tick, Cmd = cmd });
            return seq;
        }

        public void Look(string look) => Send(new LookMessage { Look = look });

        public void Board(string kind) => Send(new BoardRequestMessage { Kind = kind });
        public void Clan(ClanAction act) => Send(new ClanMessage { Act = act });
        public void Bazaar() => Send(new BazaarRequestMessage());

        public void Close() => Shutdown("closed by client");

        private void HandleMessage(byte[] data, bool binary)
        {
            // Frames delivered after shutdown are dropped.
            if (State == ConnectionState.Closed) return;
            if (binary)
            {
                SnapshotMessage snapshot;
                try { snapshot = snapshots.Decode(data); }
                catch (Exception ex)
                {
                    // Each frame leans on the one before it, so past a bad
                    // frame there is no prediction left worth trusting. A fresh
                    // connection costs less than a field full of wrong hulls.
                    NetLog.Warn($"snapshot unreadable, reconnecting: {ex.Message}");
                    Shutdown("snapshot stream broken");
                    return;
                }
                onMessage(snapshot);
                return;
            }

            // Text frames are UTF-8 JSON. Anything that does not decode to a ServerMessage is
            // dropped.
            var decoded = Rules.Decode(System.Text.Encoding.UTF8.GetString(data)) as ServerMessage;
            if (decoded == null) return; // Future variant or foreign JSON; ignore.
            if (decoded is PongMessage pong)
            {
                // Sent is this client's own clock, so the difference is the round trip. Pongs are
                // consumed here and never reach onMessage.
                if (pong.Sent >= pingsValidFrom) Sample(Js.PerformanceNow() - pong.Sent);
                return;
            }
            onMessage(decoded);
        }

        private void HandleError(string detail)
        {
            // The close callback that follows carries the usable reason.
            if (State != ConnectionState.Closed) Shutdown("connection failed");
        }

        private void HandleClose(string reason)
        {
            Shutdown(string.IsNullOrEmpty(reason) ? "connection closed" : reason);
        }

        private void Ping()
        {
            Send(new PingMessage { Sent = Js.PerformanceNow() });
        }

        /// Pings still in flight belong to the old link; without this the next
        /// answer to arrive reports however long the switch took.
        public void ForgetPingsInFlight() => pingsValidFrom = Js.PerformanceNow();

        private void Sample(double sample)
        {
            // Exponential average. Example: Rtt 100 and a sample of 200 give 100 + 100 × 0.15 =
            // 115.
            Rtt = Rtt.HasValue ? Rtt.Value + (sample - Rtt.Value) * RttSmoothing : sample;
        }

        private void Send(ClientMessage message)
        {
            // No queue: a message sent before open or after shutdown is lost, though Command still
            // advances and returns seq.
            if (socket == null || !socket.IsOpen) return;
            socket.SendText(Rules.Encode(message));
        }

        private void Shutdown(string reason)
        {
            // Idempotent, so onClosed fires at most once however many error, close and client
            // paths lead here.
            if (State == ConnectionState.Closed) return;
            State = ConnectionState.Closed;
            pingDue = null;
            var dying = socket;
            // Cleared before Close so anything that runs meanwhile finds no socket and Send drops.
            socket = null;
            if (dying != null)
            {
                // Unhooked first so the transport's own error and close events cannot re-enter
                // this method.
                dying.Opened -= HandleOpen;
                dying.Message -= HandleMessage;
                dying.Error -= HandleError;
                dying.Closed -= HandleClose;
                dying.Close();
                dying.Poll(); // Drains whatever the transport already queued.
            }
            // Runs last, once state is settled, because the owner may react by building a new
            // connection.
            onClosed(reason);
        }

        /// The transport of the platform the client is running on. NetUnity
        /// sets this at startup in a player.
        public static Func<ISocketTransport> DefaultTransport = () =>
            throw new InvalidOperationException(
                "Connection.DefaultTransport is not set (NetUnity sets it in a player).");
    }
}
