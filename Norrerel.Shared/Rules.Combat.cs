using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Norrerel.Shared;

// =====================================================================
// Rules — pure game logic: no DOM, no timers, no storage. Every function
// here takes its state and clock as arguments and returns its results, or mutates
// exactly what its name says it does.
// =====================================================================

public static partial class Rules
{
    /// <summary>applyDepot — route one depot action to the command that carries it out;
    ///   an action nobody handles fails as an unknown item.</summary>
    public static DepotResult ApplyDepot(DepotContext context, DepotAction action)
    {
      switch (action)
      {
        case DepotActionBuyShip buyShip: return DepotCommands.BuyShip(context, buyShip.Id);
        case DepotActionBuyModule buyModule: return DepotCommands.BuyModule(context, buyModule.Id);
        case DepotActionBuyRocket buyRocket: return DepotCommands.BuyRockets(context, buyRocket.Count);
        case DepotActionBuyLaser buyLaser: return DepotCommands.BuyLaserRounds(context, buyLaser.Tier, buyLaser.Count);
        case DepotActionSwitchShip switchShip: return DepotCommands.ChangeShip(context, switchShip.Id);
        case DepotActionUpgradeShip _: return DepotCommands.UpgradeShip(context);
        case DepotActionSwitchRace switchRace: return DepotCommands.SwitchRace(context, switchRace.To);
        case DepotActionStow _: return DepotCommands.StowHold(context);
        case DepotActionMainFit mainFit: return DepotCommands.FitPiece(context, mainFit.Uid, true);
        case DepotActionMainUnfit mainUnfit: return DepotCommands.FitPiece(context, mainUnfit.Uid, false);
        case DepotActionMainMerge mainMerge: return DepotCommands.MergePiece(context, mainMerge.Uid);
        case DepotActionMainCraft mainCraft: return DepotCommands.CraftPiece(context, mainCraft.Id);
        case DepotActionMainBuy mainBuy: return DepotCommands.BuyPiece(context, mainBuy.Id, mainBuy.Level);
        // Quest actions run the quest rule on the inventory first, and the result is wrapped
        // together with the quest id.
        case DepotActionQuestTake questTake: return DepotCommands.Quest(TakeQuest(context.Inventory, questTake.Id, context.Level), questTake.Id);
        case DepotActionQuestMove questMove: return DepotCommands.Quest(MoveQuest(context.Inventory, questMove.Id, questMove.By), questMove.Id);
        case DepotActionQuestDrop questDrop: return DepotCommands.Quest(DropQuest(context.Inventory, questDrop.Id), questDrop.Id);
        case DepotActionPortalSpin portalSpin: return SpinStarPortal(context, portalSpin.Count);
        case DepotActionPortalOpen portalOpen: return OpenStarPortal(context, portalOpen.Kind);
        case DepotActionBuyCrystal buyCrystal: return BuyCrystal(context, buyCrystal.Count);
        case DepotActionHelperRent helperRent: return RentHelper(context, helperRent.Days);
        case DepotActionSkinBuy skinBuy: return BuySkin(context, skinBuy.Key);
        case DepotActionSkinWear skinWear: return WearSkin(context, skinWear.Key);
        case DepotActionClanFound clanFound: return FoundClan(context, clanFound);
        case DepotActionClanDonate clanDonate: return DonateClan(context, clanDonate.Stars, clanDonate.Crystal);
        case DepotActionDailyClaim _: return ClaimDaily(context);
        case DepotActionTaskClaim taskClaim: return ClaimTask(context, taskClaim.Id);
        case DepotActionAchievementClaim achievementClaim: return ClaimAchievement(context, achievementClaim.Id);
        case DepotActionTitleSet titleSet: return SetTitle(context, titleSet.Title);
        case DepotActionMarketList marketList: return ListOnMarket(context, marketList);
        case DepotActionMarketBuy marketBuy: return BuyFromMarket(context, marketBuy.Listing);
        case DepotActionMarketCancel marketCancel: return CancelOnMarket(context, marketCancel.Listing);
        default: return DepotCommands.Fail("unknown-item");
      }
    }

    /// <summary>DRILL_CATALOGUE — the rivals a drill may field, read live from <see cref="RivalDrill"/>.</summary>
    public static List<EnemyConfig> DrillCatalogue => RivalDrill;

    /// <summary>DrillRuns.HullOfRival — the player-flown ship a rival's reference model
    ///   stands for, matched by model rather than by rank. Null when no fitted hull
    ///   carries it.</summary>
    public static ShipConfig HullOfRival(EnemyConfig rival) => Ships.FirstOrDefault(hull => hull.Model == rival.Model);

    /// <summary>
    /// Alive starts equal to Total, so a fresh tally counts every rival as still standing.
    /// </summary>
    public static DrillTally CreateTally(double total = 0) => new DrillTally { Elapsed = 0, Dealt = 0, Taken = 0, Kills = 0, Deaths = 0, Shots = 0, Hits = 0, Alive = total, Total = total };

    /// <summary>resetTally — reset IN PLACE: the harness walks a run by reference.</summary>
    public static void ResetTally(DrillTally tally, double total = 0)
    {
      tally.Elapsed = 0;
      tally.Dealt = 0;
      tally.Taken = 0;
      tally.Kills = 0;
      tally.Deaths = 0;
      tally.Shots = 0;
      tally.Hits = 0;
      tally.Alive = total;
      tally.Total = total;
    }

    /// <summary>
    /// These rates return 0 before any time has elapsed or any shot is fired, rather than dividing
    /// by zero.
    /// </summary>
    public static double DealtPerSecond(DrillTally tally) => tally.Elapsed > 0 ? tally.Dealt / tally.Elapsed : 0;
    public static double TakenPerSecond(DrillTally tally) => tally.Elapsed > 0 ? tally.Taken / tally.Elapsed : 0;
    public static double AccuracyOf(DrillTally tally) => tally.Shots > 0 ? tally.Hits / tally.Shots : 0;

    /// <summary>
    /// The per-rival count is floored, summed across duplicate entries and capped at 12. The whole
    /// drill is capped at 24 and filled in catalogue order, not entry order. Entries naming no
    /// catalogue rival, or with a count that is non-finite or not above zero, are dropped.
    /// </summary>
    public static DrillSpec SanitiseDrill(List<DrillEntry> entries, SanitiseDrillOptions? options=null)
    {
      if(options==null)options=new SanitiseDrillOptions();
      Dictionary<string, double> counts= new Dictionary<string, double>();
      Dictionary<string, double> levels= new Dictionary<string, double>();
      foreach (var entry in entries)
      {
        if (entry?.Id == null || !DrillCatalogue.Any(rival => rival.Id == entry.Id)) continue;
        double raw=Math.Floor(entry.Count);
        if (!double.IsFinite(raw) || raw <= 0) continue;
        // Duplicates add before the cap, so entries of 8 and 7 for one rival yield 12.
        counts[entry.Id] = Math.Min(12, (counts.TryGetValue(entry.Id, out var prevC)?prevC:0) + raw);
        double? lv=entry.Level;
        // Only the first finite level given for a rival is kept, clamped to 1..30. A 45 becomes 30
        // and a 0 becomes 1.
        if(lv is not null){double lvRaw=Math.Floor((double)lv);if(double.IsFinite(lvRaw)&&!levels.ContainsKey(entry.Id))levels[entry.Id]=Math.Max(1,Math.Min(30,lvRaw));}
      }
      var list = new List<DrillEntry>();
      double total = 0;
      foreach (var rival in DrillCatalogue)
      {
        // This is the remaining budget out of 24. If two earlier rivals already hold 12 each,
        // every later rival gets 0 and is skipped.
        double count=Math.Min(counts.TryGetValue(rival.Id, out var prevCount)?prevCount:0,24-total);
        if (count <= 0) continue;
        list.Add(levels.TryGetValue(rival.Id, out var lvl)? new DrillEntry { Id=rival.Id,Count=count,Level=lvl }: new DrillEntry { Id=rival.Id,Count=count });
        total += count;
      }
      double? sd=options.Seed;
      double rawSeed=sd is null?double.NaN:Math.Floor((double)sd);
      // A missing or non-finite seed becomes 0.
      double seedV=double.IsFinite(rawSeed)?JsNumbers.ToUint32(rawSeed):0;
      return new DrillSpec
      {
        Entries=list,Respawn=options.Respawn!=null?(bool)options.Respawn:false,Seed=(uint)(seedV),Pilot=options.Pilot==null?RookiePilot.Clone():SanitiseRivalPilot(options.Pilot),
      };
    }

    public static double DrillCount(DrillSpec spec) { double total = 0; foreach (var entry in spec.Entries) total += entry.Count; return total; }
    /// <summary>
    /// A null spec counts as empty.
    /// </summary>
    public static bool IsDrillEmpty(DrillSpec? spec) => spec == null || DrillCount(spec) == 0;

    /// <summary>drillModels — the models this drill fights, each once, in the order
    ///   of the drill's entries.</summary>
    public static List<string> DrillModels(DrillSpec spec)
    {
      var models= new List<string>();
      var seen= new HashSet<string>();
      foreach (var entry in spec.Entries)
      {
        var rival = DrillCatalogue.FirstOrDefault(candidate => candidate.Id == entry.Id);
        // Ids missing from the catalogue are skipped, and models are de-duplicated across rivals
        // that share one.
        if (rival != null && seen.Add(rival.Model)) models.Add(rival.Model);
      }
      return models;
    }

    /// <summary>arenaReturn — where the way back lands in a non-native sector: the portal
    ///   nearest the fight, pulled in toward the sector centre and turned to face it.
    ///   Returns the origin rather than throwing when a sector has no portal.</summary>
    public static (double, double, double) ArenaReturn(SectorConfig sector, double x, double z)
    {
      const double PULL = 54;
      var portals = sector.Portals;
      PortalConfig portal = portals.Count > 0 ? portals[0] : null;
      double best = double.PositiveInfinity;
      foreach (var candidate in portals)
      {
        double d = JsNumbers.Hypot(candidate.X - x, candidate.Z - z);
        if (d < best) { portal = candidate; best = d; }
      }
      // This is null only when the sector has no portals, because the search starts from the first
      // portal.
      if (portal == null) return (0, 0, 0);
      // The landing point is pulled 54 units toward the centre along the portal's radius. For a
      // portal at (300, 400), r is 500 and the point lands at (267.6, 356.8).
      double r = JsNumbers.Hypot(portal.X, portal.Z);
      // This guards the divide for a portal sitting on the centre or with NaN coordinates.
      if (r == 0 || double.IsNaN(r)) r = 1;
      return (
        portal.X - (portal.X / r) * PULL,
        portal.Z - (portal.Z / r) * PULL,
        Math.Atan2(-portal.X, -portal.Z)
      );
    }

    /// <summary>
    /// The spawn plan is deterministic for a given spec and sector because the generator is seeded
    /// from the drill seed XOR the spec seed. Each copy draws first inside Place and then once for
    /// its phase, so adding or reordering draws shifts every later spawn.
    /// </summary>
    public static List<SpawnPlan> PlanDrill(DrillSpec spec, SectorConfig sector)
    {
      var bounds= BoundsOf(sector);
      var prng= Mulberry32(JsNumbers.ToInt32(SpawnPlacement.DrillSeed) ^ JsNumbers.ToInt32(spec.Seed));
      var plan= new List<SpawnPlan>();
      var avoid= sector.Portals.Select(portal => (portal.X, portal.Z, SpawnPlacement.GateClearance)).ToList();
      foreach (var entry in spec.Entries)
      {
        /* a rival a stale save names fights nobody — the roster is the vocabulary */
        double raw=RosterIndexOf(entry.Id);
        if (raw < 0) continue;
        var rival = DrillCatalogue.FirstOrDefault(candidate => candidate.Id == entry.Id);
        var hull = rival != null ? HullOfRival(rival) : null;
        double? lvl=entry.Level;
        // A per-entry level yields an estimated pilot only when the rival maps to a player hull.
        // Otherwise the spec's pilot is used, and the rookie pilot when the spec has none.
        RivalPilot pilot = lvl is not null&&hull!=null?EstimatePilot((double)lvl):spec.Pilot??RookiePilot;
        // Counts from SanitiseDrill are whole numbers, so this loop spawns exactly Count copies.
        for (int copy = 0; copy < entry.Count; copy++)
        {
          // Placement also steers clear of the spawns already in the plan, and the portal
          // clearances in avoid.
          var position = SpawnPlacement.Place(prng, bounds, avoid, plan);
          plan.Add(new SpawnPlan
          {
            Kind=raw,
            Elite=false,
            X=position.Item1,Z=position.Item2,
            /* a scattered fleet, not a squadron marching in step */
            Phase=prng() * Math.PI * 2,
            Pilot=pilot
          });
        }
      }
      return plan;
    }

    // =================================================================
    // Effect state: the live list plus the derived controller modifiers
    // computed from it each world tick.
    // =================================================================

    /// <summary>EFFECT_CLEAR — the no-effects modifier block, COPIED for every creature.
    ///   Never mutate the shared block in place.</summary>
    public static EffectMods ClearMods() => EffectCatalog.Clear.Clone();

    public static EffectSet CreateEffects() => new EffectSet();
    /// <summary>
    /// The clear values are copied into the existing Mods object rather than swapping in the shared
    /// block. Holders of Mods see the reset, and the shared block stays untouched.
    /// </summary>
    public static void ClearEffects(EffectSet set) { set.Active.Clear();set.Due.Clear();set.Expired.Clear();set.Mods.Assign(EffectCatalog.Clear); }

    /// <summary>applyEffect — put an effect on a creature. Stacking obeys the registry's
    ///   mode: `refresh` keeps one instance and takes the longer clock / stronger
    ///   magnitude; any other mode adds a fresh instance up to maxStacks, the oldest
    ///   falling off first. Magnitude and duration override the registry defaults for
    ///   THIS application; `source` names the applier.</summary>
    public static EffectInstance ApplyEffect(EffectSet set, EffectDef def, ApplyOptions? options=null)
    {
      if(options==null)options=new ApplyOptions();
      // -1 stands for "no applier".
      double source=options.Source??-1;
      double magnitude=options.Magnitude??def.Magnitude;
      double duration=options.Duration??def.Duration;
      // A refresh effect that is already present returns before the global cap, so it never evicts
      // anything. The stronger magnitude also takes over the source.
      if (def.Stack == "refresh")
      {
        EffectInstance? existing = null;
        foreach (var entry in set.Active) if (entry.Def.Id == def.Id) { existing = entry; break; }
        if (existing != null)
        {
          existing.Remaining = Math.Max(existing.Remaining, duration);
          if (magnitude > existing.Magnitude) { existing.Magnitude = magnitude; existing.Source = source; }
          return existing;
        }
      }
      else
      {
        /* the cap is the registry's ceiling, 5 when it sets none */
        double cap = def.MaxStacks ?? 5;
        double own=0;foreach (var entry in set.Active) if (entry.Def.Id == def.Id) own++;
        if (own >= cap)
        {
          // The oldest instance of this def goes first, since instances are appended. The index
          // check covers a cap of 0 with no instance present.
          int oldest= set.Active.FindIndex(entry => entry.Def.Id == def.Id);
          if(oldest>=0)set.Active.RemoveAt(oldest);
        }
      }
      /* A reaction storm must not grow the list without limit: past the cap,
         the oldest stack falls off first. */
      if (set.Active.Count >= 12) set.Active.RemoveAt(0);
      EffectInstance instance = new EffectInstance(def) { Remaining = duration, Magnitude = magnitude, Source = source, Pending = 0, Since = 0 };
      set.Active.Add(instance);
      return instance;
    }

    /// <summary>removeEffect — strip every instance of an effect from a creature (a dispel,
    ///   a cleanse). Returns how many fell off.</summary>
    public static double RemoveEffect(EffectSet set, string defId)
    {
      double removed = 0;
      // This walks backward so that removals do not shift entries still to be checked.
      for (int i = set.Active.Count - 1; i >= 0; i--) if (set.Active[i].Def.Id == defId) { set.Active.RemoveAt(i); removed++; }
      return removed;
    }

    /// <summary>spendEffect — take ONE instance of an effect out of play, handing
    ///   back its magnitude. 0 when the creature is not carrying the effect.</summary>
    public static double SpendEffect(EffectSet set, string defId)
    {
      // The first match is the oldest instance, since new instances are appended.
      int index= set.Active.FindIndex(entry => entry.Def.Id == defId);
      if (index < 0) return 0;
      var spent = set.Active[index];
      set.Active.RemoveAt(index);
      return spent.Magnitude;
    }

    /// <summary>hasEffect — is a creature carrying at least one instance of an
    ///   effect KIND? Read by the duel agent to gate a reaction: repeating a skill
    ///   on top of an effect already in force wastes its turn.</summary>
    public static bool HasEffect(EffectSet set, string kind)
    {
      foreach (var entry in set.Active) if (entry.Def.Kind == kind) return true;
      return false;
    }

    /// <summary>hasEffectId — is a creature carrying an effect BY DEF ID? Distinct from
    ///   <see cref="HasEffect"/> (which checks the KIND): two defs can share a kind.</summary>
    public static bool HasEffectId(EffectSet set, string defId)
    {
      foreach (var entry in set.Active) if (entry.Def.Id == defId) return true;
      return false;
    }

    /// <summary>effectLeft — the longest clock left on any instance of an effect ID
    ///   (0 = not carrying one). Matched by def id, not by kind.</summary>
    public static double EffectLeft(EffectSet set, string defId)
    {
      double left = 0;
      // The longest remaining clock across stacks is taken, not a sum.
      foreach (var entry in set.Active) if (entry.Def.Id == defId) left = Math.Max(left, entry.Remaining);
      return left;
    }

    /// <summary>stepEffects — advance every effect by `dt` seconds (world clock):
    ///   tick-based kinds queue their damage in `set.Due` for the caller to apply
    ///   under whatever rules the mode uses, expired effects retire with their ids
    ///   in `set.Expired`, and the survivors fold into `set.Mods`, the controller
    ///   modifiers the caller reads back. Call once per world tick.</summary>
    public static void StepEffects(EffectSet set, double dt)
    {
      set.Due.Clear();
      set.Expired.Clear();
      double mobility = 1;
      bool stunned = false;
      double incoming = 1;
      double outgoing = 1;
      double hullPerSecond = 0;
      double shieldPerSecond = 0;
      double taken = 1;
      double breach = 0;
      double regen = 0;
      bool elusive = false;
      bool immune = false;
      double laser = 0;
      double leech = 0;
      bool rooted = false;
      bool blind = false;
      double tauntBy = -1;
      // This walks backward so that RemoveAt at the bottom of the loop never skips the next entry.
      // An effect that expires this tick still folds into this tick's mods, because the switch
      // runs before removal.
      for (int i = set.Active.Count - 1; i >= 0; i--)
      {
        var entry = set.Active[i];
        // Only the time actually left counts toward a burn on its last tick. For example, with 0.3
        // s remaining and dt 0.5, a magnitude-10 burn queues 3, not 5.
        double applied = Math.Min(dt, entry.Remaining);
        entry.Remaining -= dt;
        if (entry.Remaining < EffectCatalog.ExpiryEpsilon) entry.Remaining = 0;
        switch (entry.Def.Kind)
        {
          case "slow": mobility *= 1 - Clamp(entry.Magnitude, 0, 1); break;
          case "stun": stunned = true; break;
          case "guard": incoming *= 1 - Clamp(entry.Magnitude, 0, 1); break;
          case "mend": hullPerSecond += entry.Magnitude; break;
          case "charge": shieldPerSecond += entry.Magnitude; break;
          case "haste": mobility *= 1 + Math.Max(0, entry.Magnitude); break;
          case "weaken": outgoing *= 1 - Clamp(entry.Magnitude, 0, 1); break;
          case "expose": taken += Math.Max(0, entry.Magnitude); break;
          // Breach and leech take the strongest single instance rather than summing the stacks.
          case "breach": breach = Math.Max(breach, Clamp(entry.Magnitude, 0, 1)); break;
          case "regen": regen += Math.Max(0, entry.Magnitude); break;
          case "elusive": elusive = true; break;
          case "immune": immune = true; break;
          case "empower": laser += Math.Max(0, entry.Magnitude); break;
          case "dull": laser -= Clamp(entry.Magnitude, 0, 1); break;
          case "leech": leech = Math.Max(leech, Clamp(entry.Magnitude, 0, 1)); break;
          case "root": rooted = true; break;
          case "blind": blind = true; break;
          // Walking backward, the first taunt found is the most recently applied one. A taunt with
          // a negative source leaves the slot open for an older one.
          case "taunt": if (tauntBy < 0) tauntBy = entry.Source; break;
          case "burn":
            entry.Pending += entry.Magnitude * applied;
            entry.Since += applied;
            double interval = entry.Def.Interval ?? 1;
            bool lapsed = entry.Remaining <= 0;
            // A lapsing burn flushes whatever is pending even before a full interval has passed,
            // so its final partial tick is not lost.
            if ((entry.Since >= interval || lapsed) && entry.Pending > 0)
            {
              set.Due.Add(new EffectDamage
              {
                Amount=entry.Pending,Source=entry.Source,DefId=entry.Def.Id,
                /* the registry marks the burns whose ticks fall on the hull behind an intact shield. */
                Direct=entry.Def.Direct==true
              });
              entry.Pending = 0;
              entry.Since = 0;
            }
            break;
          case "hex": break;
        }
        if (entry.Remaining <= 0) { set.Expired.Add(entry.Def.Id); set.Active.RemoveAt(i); }
      }
      // Stun or root zeroes mobility outright. Otherwise slows multiply and hit a floor. Two 0.5
      // slows give 0.25, and three would give 0.125, which is raised to 0.2.
      set.Mods.Mobility = stunned || rooted ? 0 : Math.Max(0.2, mobility);
      set.Mods.Stunned = stunned;
      set.Mods.Incoming = Math.Max(MinIncoming, incoming);
      set.Mods.Outgoing = Math.Max(0.4, outgoing);
      set.Mods.HullPerSecond = hullPerSecond;
      set.Mods.ShieldPerSecond = shieldPerSecond;
      set.Mods.Taken = Math.Min(1.5, taken);
      set.Mods.Breach = breach;
      set.Mods.Regen = regen;
      set.Mods.Elusive = elusive;
      set.Mods.Immune = immune;
      set.Mods.Laser = Math.Max(-0.9, laser);
      set.Mods.Leech = leech;
      set.Mods.Rooted = rooted;
      set.Mods.Blind = blind;
      set.Mods.TauntBy = tauntBy;
    }

    /// <summary>movementUnder — the movement config for one tick: the base config with
    ///   the effect modifier's slow/haste applied. brake and arriveRadius pass through.</summary>
    public static MovementConfig MovementUnder(MovementConfig @base, EffectMods mods, MovementConfig into)
    {
      // Mobility scales turning as well as speed, so a stun also freezes the heading. This writes
      // into the caller's scratch config and returns that same object.
      into.MaxSpeed = @base.MaxSpeed * mods.Mobility;
      into.Accel = @base.Accel * mods.Mobility;
      into.TurnRate = @base.TurnRate * mods.Mobility;
      into.Brake = @base.Brake;
      into.ArriveRadius = @base.ArriveRadius;
      return into;
    }

    /// <summary>The per-frame scratch movement config the duel agent reuses.</summary>
    public static MovementConfig ScratchMovement() => new MovementConfig { MaxSpeed = 0, Accel = 0, Brake = 0, TurnRate = 0, ArriveRadius = 0 };

    /// <summary>effectBits — a bitmask of the visible effect KINDS a creature carries:
    ///   the marks the shared scene draws near the model so every player SEES a freeze,
    ///   mend ring or marked target. 31 is the ceiling — Int32.</summary>
    public static double EffectBits(EffectSet set)
    {
      int bits = 0;
      foreach (var entry in set.Active)
      {
        /* a shield or bare-role defence is a status bar, not a mark */
        if (entry.Def.Hidden == true || BareEffects.Contains(entry.Def.Id)) continue;
        int bit = EffectKinds.IndexOf(entry.Def.Kind);
        // The bit stops at 30 so that 1 << bit never reaches the sign bit of an Int32. Kinds
        // indexed 31 and up draw no mark.
        if (bit >= 0 && bit < 31) bits |= 1 << bit;
      }
      return bits;
    }

    /// <summary>effectView — the agent's effect list as PASSIVE DATA for the shared
    ///   scene: one entry per def, LONGEST clock left, magnitudes of stacked
    ///   instances added. k indexes the effect kinds; d is the def id.
    ///   With nothing visible the shared empty list comes back.</summary>
    public static List<EffectView> EffectView(EffectSet set)
    {
      // The shared NoEffects list comes back here. Callers must not add to it.
      if (set.Active.Count == 0) return EffectCatalog.NoEffects;
      bool anyVisible = false;
      foreach (var entry in set.Active) if (entry.Def.Hidden != true) { anyVisible = true; break; }
      if (!anyVisible) return EffectCatalog.NoEffects;
      var views = new List<EffectView>();
      foreach (var entry in set.Active)
      {
        if (entry.Def.Hidden == true) continue;
        EffectView? folded=null;
        foreach (var section in views)if(section.D==entry.Def.Id){folded=section;break;}
        if (folded != null)
        {
          // Stacks of one def fold into one view. Two burn stacks of 0.25 show as M 0.5 and N 2,
          // with the longer of their clocks.
          folded.T = Math.Max(folded.T, EffectCatalog.Round1(entry.Remaining));
          folded.M = EffectCatalog.Round2(folded.M + entry.Magnitude);
          folded.N++;
          continue;
        }
        // K is -1 when the kind is absent from EffectKinds.
        views.Add(new EffectView { K=EffectKinds.IndexOf(entry.Def.Kind), D=entry.Def.Id, T=EffectCatalog.Round1(entry.Remaining), M=EffectCatalog.Round2(entry.Magnitude), N=1 });
      }
      return views;
    }

    /// <summary>EFFECT_BY_ID — the def for an id (registry scan, memoised; missing = null).</summary>
    public static EffectDef? EffectById(string id)
    {
      // The map is built once, on first use. A later def with the same id overwrites an earlier
      // one, and registry changes made after the first call are not picked up.
      if (EffectCatalog.ById == null) { var byId = new Dictionary<string, EffectDef>(); foreach (var def in Effects) byId[def.Id] = def; EffectCatalog.ById = byId; }
      return EffectCatalog.ById.TryGetValue(id, out var found) ? found : null;
    }

    // =====================================================================
    // Roster data.
    // =====================================================================

    /// <summary>The valid base species.</summary>
    public static List<string> CreatureSpecies => EnemyAi.CreatureSpecies;
    /// <summary>Unprefixed variant tokens.</summary>
    public static List<string> CreatureVariants => EnemyAi.CreatureVariants;
    /// <summary>Base name per species (catalogue display names).</summary>
    public static Dictionary<string, string> CreatureNames => EnemyAi.CreatureNames;
    /// <summary>Prefix per variant token.</summary>
    public static Dictionary<string, string> VariantPrefix => EnemyAi.VariantPrefix;
    /// <summary>Flat hull multiplier per variant.</summary>
    public static Dictionary<string, double> VariantMultiplier => EnemyAi.VariantMultiplier;

    public static string CreatureDisplayName(string species, string variant)
    { var name=CreatureNames[species];return string.IsNullOrEmpty(variant)?name:$"{VariantPrefix[variant]} {name}"; }

    /// <summary>valueIsCreatureSpecies — unknown or null = false.</summary>
    public static bool IsCreatureSpecies(string? value) => value != null && CreatureSpecies.Contains(value);
    /// <summary>
    /// A JSON value that is not a string is never a species.
    /// </summary>
    public static bool IsCreatureSpecies(JsonElement value) => value.ValueKind == JsonValueKind.String && IsCreatureSpecies(value.GetString()!);
    public static bool IsCreatureVariant(string? value) => value != null && CreatureVariants.Contains(value);
    public static bool IsCreatureVariant(JsonElement value) => value.ValueKind == JsonValueKind.String && IsCreatureVariant(value.GetString()!);

    /// <summary>creatureKind — DECODE. Null when the config names no species.</summary>
    public static CreatureKind? CreatureKind(EnemyConfig cfg)=>string.IsNullOrEmpty(cfg.Species)?null:new CreatureKind{Species=cfg.Species,Variant=cfg.Variant};

    /// <summary>The species whose reward is split.</summary>
    public static List<string> SplitRewardSpecies => EnemyAi.SplitRewardSpecies;
    public static bool SplitsReward(EnemyConfig cfg) => cfg.Species != null && SplitRewardSpecies.Contains(cfg.Species);

    public static EnemyConfig EliteConfig(EnemyConfig cfg)
    {
      var spawn = cfg.Clone();
      spawn.Elite = true;
      /* The hull and the weapon both double. */
      spawn.MaxHealth = cfg.MaxHealth * 2;
      /* DeepCopy before editing: Clone's Weapon is shared with the source. */
      var strong = EnemyAi.CopyWeapon(cfg.Weapon);
      strong.Damage = cfg.Weapon.Damage * 2;
      spawn.Weapon = strong;
      return spawn;
    }

    /// <summary>BossOf — a base creature scaled up to a boss: the hull by the boss's
    ///   multiplier (6 when unset), a larger body and hit sphere, doubled tenacity,
    ///   a harder-hitting weapon, elite-band aim and a long respawn.</summary>
    public static EnemyConfig BossOf(EnemyConfig @base, BossOptions boss)
    {
      var bounty = @base.Bounty;
      double hull = boss.Hull ?? 6;
      var cloned = @base.Clone();
      cloned.Bounty = null;
      cloned.Id = boss.Id;
      cloned.Label = boss.Label;
      cloned.Boss = true;
      cloned.Stance = "aggressive";
      cloned.MaxHealth = JsNumbers.Round(@base.MaxHealth * hull);
      cloned.ModelScale = @base.ModelScale * BossScale;
      cloned.HitRadius = @base.HitRadius * BossScale;
      cloned.BarHeight = @base.BarHeight * BossScale;
      cloned.AggroRange = CreatureAggroRange;
      cloned.Tenacity = @base.Tenacity * 2;
      /* Shared hull-mult scale (2.5): one constant, both bosses. */
      var weapon = EnemyAi.CopyWeapon(@base.Weapon);
      weapon.Damage = JsNumbers.Round(@base.Weapon.Damage * BossDamage);
      cloned.Weapon = weapon;
      /* the full elite accuracy; an explicit higher Aim still wins */
      cloned.Aim = Math.Max(@base.Aim ?? 0.35, 0.75);
      cloned.RespawnDelay = BossRespawn;
      // The clone's bounty was nulled above and is rebuilt here scaled by the hull multiplier.
      // With the default 6, a bounty of 100 credits and 40 xp becomes 600 and 240.
      if (bounty != null)cloned.Bounty = new Bounty { Credits=bounty.Credits*hull,Xp=bounty.Xp*hull };
      /* a world boss carries a presence below 1 so its bounty can shrink for a
         crowd; campaign bosses omit presence. */
      double presence=boss.Presence??1;
      // Presence is copied only when below 1, so a campaign boss keeps none.
      if (presence < 1) cloned.Presence = boss.Presence;
      return cloned;
    }

    /// <summary>bountyOf — a config that sets its own bounty yields a third of its
    ///   credits and its whole xp; otherwise both scale off the hull and level.</summary>
    public static Bounty BountyOf(EnemyConfig cfg)
    {
      // A config's own bounty pays a third of its credits, so 90 becomes 30.
      if (cfg.Bounty != null) return new Bounty { Credits = JsNumbers.Round(cfg.Bounty.Credits * (1.0 / 3)), Xp = cfg.Bounty.Xp };
      // Each level above 1 adds 0.6 to the factor. At MaxHealth 1000 and level 3, the factor is
      // 2.2 and credits are round(1000 × 0.05 × 2.2 / 3) = 37.
      double factor=1+(cfg.Level-1)*0.6;
      return new Bounty { Credits = JsNumbers.Round(cfg.MaxHealth * 0.05 * factor * (1.0 / 3)), Xp = JsNumbers.Round(cfg.MaxHealth * MainMasteryBonus * factor) };
    }

    // =====================================================================
    // Creature decisions — pure functions over an enemy and its config.
    // =====================================================================

    /// <summary>EnemyAgent.HOLD_DISTANCE — the firing standoff: close enough to land, never a point blank dogfight.</summary>
    public static double HoldDistance(EnemyConfig cfg) => Math.Min(cfg.Standoff, cfg.Weapon.Range * EnemyAi.HoldReach);

    /// <summary>How far out a creature pursues before breaking off: aggro range + 50%.</summary>
    public static double AggroLeash(EnemyConfig cfg) => cfg.AggroRange * 1.5;

    /// <summary>effectiveLeash — the distance a creature will give chase before it breaks off:
    ///   <see cref="AggroLeash"/>, stretched out to wherever the fight has dragged it. A PILOTED
    ///   creature is never leashed.</summary>
    public static double LeashOf(EnemyState enemy, EnemyConfig cfg)
      => cfg.Pilot != null ? double.PositiveInfinity : Math.Max(AggroLeash(cfg), enemy.Leash);

    /// <summary>stretchLeash — record how far a creature was dragged this tick. Only ever grows: once a
    ///   fight has taken it somewhere, drawing it back to its spawn does not shorten the chase.</summary>
    public static void StretchLeash(EnemyState enemy, double distance) { enemy.Leash = Math.Max(enemy.Leash, distance + 60); }

    /// <summary>Drop back to patrolling: a shorter leash, so the next shot has to earn it.</summary>
    public static void LeaveFight(EnemyState enemy) { enemy.Provoked = false; enemy.AggroFor = 0; enemy.Leash = 0; }

    /// <summary>enemyCreate.</summary>
    public static EnemyState CreateEnemyState(double kind, double x, double z, double phase)
    {
      var ship = CreateShipState(x, z, 0);
      ship.Heading = phase;
      ship.Yaw = phase;
      return new EnemyState
      {
        Ship = ship, Kind = kind, Health = 0, Shield = 0, SinceHit = 0, Orbit = phase > Math.PI ? 1 : -1, OrbitFor = 0,
        Mode = "idle", Provoked = false, AggroFor = 0, FireCooldown = 0, RocketCooldown = 0,
        AimYaw = 0, RocketYaw = 0, DeadFor = 0, LegFor = 0
      };
    }
}
