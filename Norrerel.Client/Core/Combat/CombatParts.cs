using Norrerel.Client.Fx;
using Norrerel.Client.UI;

namespace Norrerel.Client.Core.Combat
{
    /// The panels and world pieces the fight reaches into, filled in by the
    /// game as they are built; any of them may be missing.
    public sealed class CombatParts
    {
        /// <summary>
        /// Any field here may stay null, so every reader checks the one it uses.
        /// </summary>
        public ShopController Shop;
        public GalaxyMapController Galaxy;
        public MinimapController Minimap;
        public LootField Loot;
        public MainStripController MainStrip;
        public DrillController Drill;
        /// <summary>
        /// The game reassigns Portals and Loot every frame, because a sector change replaces them.
        /// </summary>
        public Portals Portals;
    }
}
