/*
 * Callback type taking a loot list, purse, haul event and a boolean flag.
 */
using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    public delegate void EconomyHandler(IReadOnlyList<LootSnapshot> loot, PurseSnapshot purse, HaulEvent haul, bool full);
}
