/*
 * Three connection states with fixed values: connecting 0, open 1, closed 2.
 */
namespace Norrerel.Client.Net
{
    public enum ConnectionState
    {
        Connecting = 0,
        Open = 1,
        Closed = 2,
    }
}
