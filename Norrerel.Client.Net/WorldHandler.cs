/*
 * Callback type taking an int tick with read-only ship and hostile snapshot lists.
 */
using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    public delegate void WorldHandler(int tick, IReadOnlyList<ShipSnapshot> ships, IReadOnlyList<HostileSnapshot> hostiles);
}
