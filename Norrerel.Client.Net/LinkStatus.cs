/*
 * Three link states numbered 0 to 2: connecting, live and closed.
 */
namespace Norrerel.Client.Net
{
    public enum LinkStatus
    {
        Connecting = 0,
        Live = 1,
        Closed = 2,
    }
}
