using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    public sealed partial class Connection
    {
        /// The socket is up: start the ping timer and introduce this client
        /// with the wire version and the identity it was made with.
        private void HandleOpen()
        {
            State = ConnectionState.Open;
            // The first ping goes out one interval after opening. Until its pong returns, Rtt
            // stays null and Link holds the lead at its safety ticks.
            pingDue = JsNumbers.PerformanceNow() + PingInterval;
            Send(new HelloMessage
            {
                Version = Rules.ProtocolVersion,
                Auth = identity.Auth,
                Name = identity.Name,
                Pilot = identity.Pilot,
                Look = identity.Look,
            });
        }
    }
}
