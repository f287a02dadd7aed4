/*
 * Callback type taking an inventory, loadout, combat ledger and outfit outcome together.
 */
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    public delegate void OutfitHandler(Inventory inventory, Loadout loadout, CombatLedger ledger, OutfitOutcome outcome);
}
