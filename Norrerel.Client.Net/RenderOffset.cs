/*
 * Mutable pair of double coordinates, X and Z, held as public fields.
 */
namespace Norrerel.Client.Net
{
    public struct RenderOffset
    {
        public double X;
        public double Z;
    }
}
