/*
 * Seven session states numbered 0 to 6, running from idle to outdated.
 */
namespace Norrerel.Client.Net
{
    public enum SessionState
    {
        Idle = 0,
        Checking = 1,
        AwaitingCredentials = 2,
        AwaitingCharacter = 3,
        Connecting = 4,
        In = 5,
        Outdated = 6,
    }
}
