/*
 * Two sector causes numbered from zero: jump, then handshake.
 */
namespace Norrerel.Client.Net
{
    public enum SectorCause
    {
        Jump = 0,
        Handshake = 1,
    }
}
