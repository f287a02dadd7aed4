using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    /// <summary>The depot's words on the wire and back: an action as the command that
    /// carries it, and the server's refusal code as a line for the player.</summary>
    public static class DepotText
    {
        public static DepotCommand Command(DepotAction action) => new DepotCommand { Act = action };

        /// <summary>A refusal, read in the light of the action it answers when that is known.</summary>
        public static string Failure(string reason, DepotAction act = null)
        {
            // Action-specific wording comes first. A null action, or a case whose guard fails,
            // falls through to the generic table below.
            switch (act)
            {
                case DepotActionMarketList or DepotActionMarketBuy or DepotActionMarketCancel:
                    return Strings.Bazaar.Refusal(reason);
                case DepotActionClanFound or DepotActionClanDonate:
                    return Strings.Clan.Refusal(reason);
                // Portal-side actions use portal wording only when it knows the reason; otherwise
                // the generic table answers.
                case DepotActionPortalSpin or DepotActionPortalOpen or DepotActionHelperRent or DepotActionBuyCrystal
                    when Strings.StarPortal.TryDepotRefusal(reason, out var portal):
                    return portal;
                case DepotActionBuyModule module when reason == "level-too-low":
                    // An unknown module id asks for level 0.
                    return Strings.Events.NeedLevel((int)(Rules.SideModuleById(module.Id)?.MinLevel ?? 0));
                case DepotActionQuestTake when reason == "level-too-low":
                    return Strings.Depot.Quests.LevelTooLow;
                case DepotActionMainFit or DepotActionMainUnfit when reason == "needs-sanctuary":
                    return Strings.Depot.Pieces.NeedsSanctuary;
                case DepotActionSwitchRace when reason == "needs-sanctuary":
                    return Strings.Depot.Pilot.DefectNeedsSanctuary;
            }
            // An unknown reason, including null, gives the general refusal.
            switch (reason)
            {
                case "too-poor": return Strings.Events.NotEnoughYeng;
                // These reasons reuse bazaar wording even when no market action is known.
                case "not-enough-crystal": return Strings.Bazaar.Refusal(reason);
                case "wrong-class": return Strings.Events.WrongClass;
                case "not-for-sale": return Strings.Events.NotForSale;
                case "needs-base": return Strings.Events.StowNeedsBase;
                case "hold-empty": return Strings.Events.HoldEmpty;
                case "needs-sanctuary": return Strings.Depot.SanctuaryOnly;
                case "already-owned": return Strings.Bazaar.Refusal(reason);
                case "piece-cap": return Strings.Depot.Pieces.CapReached;
                case "max-level": return Strings.Depot.Pieces.MaxLevel;
                case "not-enough-materials": return Strings.Depot.Pieces.NoMaterials;
                case "slots-full": return Strings.Depot.Pieces.SlotsFull;
                case "quests-full": return Strings.Depot.Quests.Full;
                case "quest-taken": return Strings.Depot.Quests.AlreadyTaken;
                case "quest-done": return Strings.Depot.Quests.AlreadyDone;
                default: return Strings.Events.DepotRefused;
            }
        }
    }
}
