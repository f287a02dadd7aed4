// Stand-in for the Norrerel game server (the real one is not in this repository): one sector's live
// field - hostiles from the spawn plan, bolts, hits, kills, crates, effects and abilities - each step
// done by Norrerel.Shared's rules.
using System;
using System.Collections.Generic;
using System.Linq;
using Norrerel.Shared;

namespace Norrerel.GameServer
{
    sealed class Hostile
    {
        public int Id;
        public SpawnPlan Plan;
        public EnemyConfig Config;
        public EnemyState State;
        public readonly EffectSet Effects = Rules.CreateEffects();
        public bool Dead => State.Mode == "dead";
    }

    sealed class Bolt
    {
        public ProjectileState Shot;
        public int By;
        public bool Hostile;
    }

    sealed class Crate
    {
        public int Id;
        public double X, Z;
        public string Kind = "";
    }

    sealed class Field
    {
        public SectorConfig Sector;
        public SectorBounds Bounds;
        public RoamRules Roam;
        public bool Respawn = true;
        public BonusBoxRule Bonus;
        public readonly List<Hostile> Hostiles = new List<Hostile>();
        public readonly List<Bolt> Bolts = new List<Bolt>();
        public readonly List<Crate> Crates = new List<Crate>();
        public readonly List<ShotEvent> Shots = new List<ShotEvent>();
        public readonly List<HitEvent> Hits = new List<HitEvent>();
    }

    public sealed partial class World
    {
        readonly Dictionary<string, Field> fields = new Dictionary<string, Field>();
        readonly MovementConfig hostileScratch = Rules.ScratchMovement();
        int nextCrate = 1;

        static readonly double HitPlayer = Rules.HitTargets.IndexOf("player");
        static readonly double HitHostile = Rules.HitTargets.IndexOf("hostile");

        /// <summary>The pilot's field, planned on first entry: a drill's rivals, a star portal's first
        /// wave, or the sector's own spawn plan.</summary>
        Field FieldOf(Pilot pilot)
        {
            if (fields.TryGetValue(pilot.FieldKey, out var field)) return field;
            var sector = Rules.SectorById(pilot.Sector);
            field = new Field
            {
                Sector = sector,
                Bounds = Rules.BoundsOf(sector),
                Roam = new RoamRules { KeepClear = Rules.SpawnExclusions(sector).Select(zone => new KeepClearZone { X = zone.X, Z = zone.Z, Radius = zone.Radius }).ToList() },
            };
            List<SpawnPlan> plan;
            if (pilot.Drill != null && pilot.FieldKey.StartsWith(Rules.DrillSector + "#"))
            {
                plan = Rules.PlanDrill(pilot.Drill, sector);
                field.Respawn = pilot.Drill.Respawn;
            }
            else if (Rules.MapIdOf(pilot.Sector) == Rules.StarPortalSector)
            {
                plan = Rules.PortalField(pilot.Run);
                field.Respawn = false;   // a wave stays down; the run lays the next
            }
            else
            {
                plan = Rules.PlanSpawns(sector);
                field.Bonus = new BonusBoxRule { Count = BonusBoxes, Grade = sector.Tier };
                for (int i = 0; i < field.Bonus.Count; i++) LayBonus(field);
            }
            for (int i = 0; i < plan.Count; i++)
            {
                var entry = plan[i];
                var hostile = new Hostile { Id = i, Plan = entry, Config = Rules.ConfigFor(entry) };
                Revive(hostile);
                field.Hostiles.Add(hostile);
            }
            fields[pilot.FieldKey] = field;
            return field;
        }

        static void Revive(Hostile hostile)
        {
            var plan = hostile.Plan;
            hostile.State = Rules.CreateEnemyState(plan.Kind, plan.X, plan.Z, plan.Phase);
            hostile.State.Health = Rules.EnemyMaxHull(hostile.Config);
            hostile.State.Shield = Rules.EnemyMaxShield(hostile.Config);
            hostile.State.Provoked = plan.Awake == true;
            Rules.ClearEffects(hostile.Effects);
        }

        HostileSnapshot HostileView(Hostile hostile)
        {
            var ship = hostile.State.Ship;
            return new HostileSnapshot
            {
                Id = hostile.Id,
                X = ship.X,
                Z = ship.Z,
                Heading = ship.Heading,
                Yaw = ship.Yaw,
                Vel = ship.Vel,
                M = Math.Max(0, Rules.HostileModes.IndexOf(hostile.State.Mode)),
                H = JsNumbers.Round(Math.Max(0, hostile.State.Health)),
                S = Rules.EnemyMaxShield(hostile.Config) > 0 ? JsNumbers.Round(hostile.State.Shield) : (double?)null,
                Fx = hostile.Effects.Active.Count > 0 ? Rules.EffectView(hostile.Effects) : null,
            };
        }

        void StepField(Field field)
        {
            var here = pilots.Where(p => FieldOfKey(p) == field).ToList();
            foreach (var pilot in here) StepPilot(field, pilot);
            foreach (var hostile in field.Hostiles) StepHostile(field, hostile, here);
            StepBolts(field, here);
            foreach (var pilot in here)
                if (pilot.Run != null) StepRun(field, pilot);
        }

        Field FieldOfKey(Pilot pilot) => fields.TryGetValue(pilot.FieldKey, out var field) ? field : null;

        void StepPilot(Field field, Pilot pilot)
        {
            if (pilot.Tally != null) pilot.Tally.Elapsed += Dt;
            for (int i = 0; i < pilot.Cooldowns.Length; i++) pilot.Cooldowns[i] = Math.Max(0, pilot.Cooldowns[i] - Dt);
            for (int i = 0; i < pilot.ModuleCooldowns.Length; i++) pilot.ModuleCooldowns[i] = Math.Max(0, pilot.ModuleCooldowns[i] - Dt);
            if (!pilot.Alive)
            {
                pilot.RespawnIn = Math.Max(0, pilot.RespawnIn - Dt);
                if (pilot.RespawnIn > 0 || pilot.Run?.Phase == "failed") return;   // a failed run's wreck is rebuilt at home
                Rules.ResetVitals(pilot.Vitals, pilot.VitalsConfig);
                Rules.ClearEffects(pilot.Effects);
                var spot = Rules.SpawnPoint(field.Sector, pilot.Id);
                pilot.Ship = Rules.CreateShipState(spot.X, spot.Z, spot.Heading);
                return;
            }

            Rules.StepEffects(pilot.Effects, Dt);
            var mods = pilot.Effects.Mods;
            foreach (var due in pilot.Effects.Due) Rules.ApplyDamage(pilot.Vitals, due.Amount, due.Direct ? 1 : 0);
            pilot.Vitals.Hull = Math.Min(pilot.VitalsConfig.MaxHull, pilot.Vitals.Hull + mods.HullPerSecond * Dt);
            pilot.Vitals.Shield = Math.Min(pilot.VitalsConfig.MaxShield, pilot.Vitals.Shield + mods.ShieldPerSecond * Dt);
            if (pilot.Vitals.Hull <= 0) { Die(pilot, null); return; }

            MovementConfig flying = mods.Mobility == 1 ? pilot.Hull : Rules.MovementUnder(pilot.Hull, mods, pilot.Scratch);
            Rules.StepShip(pilot.Ship, flying, Dt, Rules.PlayerBoundsOf(field.Bounds));
            Rules.FaceShip(pilot.Ship, flying, Dt, pilot.FaceYaw);
            Rules.StepVitals(pilot.Vitals, pilot.VitalsConfig, Dt);
            // Crates within reach of the hull (and its loot magnet) are picked up as it flies over them.
            foreach (var crate in field.Crates.Where(c => JsNumbers.Hypot(c.X - pilot.Ship.X, c.Z - pilot.Ship.Z) <= CrateReach + pilot.Hull.LootMagnet).ToList())
                Pick(pilot, crate.Id);

            pilot.FireCooldown -= Dt;
            if ((pilot.Firing || pilot.Burst > 0) && pilot.FireCooldown <= 0 && !mods.Stunned) Fire(field, pilot);
        }

        void Fire(Field field, Pilot pilot)
        {
            var account = pilot.Account;
            var weapon = pilot.Hull.Weapon;
            var round = Rules.SpendLaserRound(account.Inventory, account.Loadout, Rules.MainLevel(account.MainXp, "mm-laser"));
            if (round == null) { pilot.Firing = false; pilot.Burst = 0; return; }
            pilot.FireCooldown = weapon.FireInterval;
            if (pilot.Burst > 0) pilot.Burst -= 1;

            var ship = pilot.Ship;
            var target = pilot.Lock is double id && !pilot.LockPilot
                ? field.Hostiles.FirstOrDefault(h => h.Id == id && !h.Dead) : null;
            double yaw = target != null
                ? Math.Atan2(target.State.Ship.X - ship.X, target.State.Ship.Z - ship.Z)
                : ship.Yaw;
            double damage = pilot.Stats.ShotDamage * pilot.Effects.Mods.Outgoing;
            var bolt = Launch(field, ship.X, ship.Z, yaw, new ShotSpec { Speed = weapon.Speed, Range = weapon.Range, Damage = damage }, 0, pilot.Id, weapon.BoltLength);
            bolt.Shot.Miss = random.NextDouble() < Rules.MissChance(account.Level);
            var shot = field.Shots[field.Shots.Count - 1];
            shot.W = Rules.BoltWidthFor(account.Level);
            shot.Lt = round.Tier;
            if (target != null)
            {
                bolt.Shot.Tk = HitHostile;
                bolt.Shot.Tid = target.Id;
                shot.Tk = HitHostile;
                shot.Tid = target.Id;
            }
            if (pilot.Tally != null) pilot.Tally.Shots += 1;
        }

        Bolt Launch(Field field, double x, double z, double yaw, ShotSpec spec, double team, int by, double length)
        {
            var bolt = new Bolt { Shot = Rules.CreateProjectile(), By = by, Hostile = team != 0 };
            Rules.LaunchProjectile(bolt.Shot, x, z, yaw, spec, team);
            field.Bolts.Add(bolt);
            field.Shots.Add(new ShotEvent { X = x, Z = z, Yaw = yaw, Speed = spec.Speed, Range = spec.Range, Len = length, Team = team, By = by });
            return bolt;
        }

        void StepHostile(Field field, Hostile hostile, List<Pilot> here)
        {
            var state = hostile.State;
            var cfg = hostile.Config;
            if (hostile.Dead)
            {
                state.DeadFor += Dt;
                if (field.Respawn && state.DeadFor >= cfg.RespawnDelay) Revive(hostile);
                return;
            }

            Rules.StepEffects(hostile.Effects, Dt);
            foreach (var due in hostile.Effects.Due)
                Strike(field, hostile, due.Amount, (int)due.Source, due.Direct ? 1 : 0);
            if (hostile.Dead) return;
            var mods = hostile.Effects.Mods;

            // The nearest live pilot it will fight: anyone inside its aggro range when aggressive,
            // anyone inside its leash once provoked.
            double reach = state.Provoked ? Rules.LeashOf(state, cfg) : cfg.Stance == "aggressive" ? cfg.AggroRange : 0;
            Pilot prey = null;
            double distance = double.PositiveInfinity;
            foreach (var pilot in here)
            {
                if (!pilot.Alive) continue;
                double d = JsNumbers.Hypot(pilot.Ship.X - state.Ship.X, pilot.Ship.Z - state.Ship.Z);
                if (d <= reach && d < distance) { prey = pilot; distance = d; }
            }

            var movement = Rules.MovementUnder(cfg.Movement, mods, hostileScratch);
            if (prey == null)
            {
                if (state.Mode != "idle") { Rules.LeaveFight(state); state.Mode = "idle"; }
                state.LegFor -= Dt;
                if (state.LegFor <= 0 || !state.Ship.HasTarget) EnemyAi.PickRoamTarget(state, cfg, field.Bounds, field.Roam);
                Rules.StepShip(state.Ship, EnemyAi.RoamMovement(movement), Dt, field.Bounds);
                Rules.FaceShip(state.Ship, movement, Dt, null);
                return;
            }

            var target = new EnemyTarget
            {
                Id = prey.Id, X = prey.Ship.X, Z = prey.Ship.Z,
                Vx = Math.Sin(prey.Ship.Heading) * prey.Ship.Vel, Vz = Math.Cos(prey.Ship.Heading) * prey.Ship.Vel,
            };
            Rules.StretchLeash(state, JsNumbers.Hypot(state.Ship.X - hostile.Plan.X, state.Ship.Z - hostile.Plan.Z));
            EnemyAi.FlyLikeAPilot(state, cfg, target, distance, Dt, field.Bounds);
            Rules.StepShip(state.Ship, movement, Dt, field.Bounds);
            Rules.FaceShip(state.Ship, movement, Dt, Math.Atan2(prey.Ship.X - state.Ship.X, prey.Ship.Z - state.Ship.Z));

            state.FireCooldown -= Dt;
            var weapon = cfg.Weapon;
            if (weapon == null || mods.Stunned || state.FireCooldown > 0 || distance > weapon.Range * EnemyAi.FireReach) return;
            state.FireCooldown = weapon.FireInterval;
            double yaw = EnemyAi.AimShot(state, cfg, target, weapon.Speed);
            var bolt = Launch(field, state.Ship.X, state.Ship.Z, yaw,
                new ShotSpec { Speed = weapon.Speed, Range = weapon.Range, Damage = weapon.Damage * mods.Outgoing }, 1, hostile.Id, weapon.BoltLength);
            bolt.Shot.Tk = HitPlayer;
            bolt.Shot.Tid = prey.Id;
        }

        void StepBolts(Field field, List<Pilot> here)
        {
            foreach (var bolt in field.Bolts)
            {
                var shot = bolt.Shot;
                Rules.StepProjectile(shot, Dt, field.Bounds);
                if (!shot.Alive) continue;
                if (!bolt.Hostile)
                {
                    foreach (var hostile in field.Hostiles)
                    {
                        if (hostile.Dead || !Rules.BoltHits(shot, hostile.State.Ship.X, hostile.State.Ship.Z, hostile.Config.HitRadius)) continue;
                        shot.Alive = false;
                        var by = pilots.FirstOrDefault(p => p.Id == bolt.By);
                        if (shot.Miss)
                        {
                            field.Hits.Add(new HitEvent { K = HitHostile, Id = hostile.Id, X = shot.X, Z = shot.Z, D = 0, Ms = true, By = bolt.By });
                            break;
                        }
                        if (by?.Tally != null) by.Tally.Hits += 1;
                        Strike(field, hostile, shot.Damage, bolt.By, 0);
                        break;
                    }
                    continue;
                }
                foreach (var pilot in here)
                {
                    if (!pilot.Alive || !Rules.BoltHits(shot, pilot.Ship.X, pilot.Ship.Z, ShipRadius)) continue;
                    shot.Alive = false;
                    var hostile = field.Hostiles[bolt.By];
                    if (pilot.Effects.Mods.Immune || pilot.Effects.Mods.Elusive) break;
                    var mods = pilot.Effects.Mods;
                    var result = Rules.ApplyDamage(pilot.Vitals, shot.Damage * mods.Incoming * mods.Taken);
                    var hit = new HitEvent { K = HitPlayer, Id = pilot.Id, X = shot.X, Z = shot.Z, D = result.ShieldLost + result.HullLost, By = bolt.By };
                    if (pilot.Tally != null) pilot.Tally.Taken += hit.D;
                    if (result.Destroyed) { hit.Kill = true; Die(pilot, hostile); }
                    field.Hits.Add(hit);
                    break;
                }
            }
            field.Bolts.RemoveAll(bolt => !bolt.Shot.Alive);
        }

        /// <summary>Damage on a hostile from a pilot: the shared damage roll, then the kill and its pay.</summary>
        void Strike(Field field, Hostile hostile, double amount, int by, double pierce)
        {
            var state = hostile.State;
            var mods = hostile.Effects.Mods;
            if (mods.Immune) return;
            var vitals = new VitalsState { Hull = state.Health, Shield = state.Shield, SinceHit = state.SinceHit };
            var result = Rules.ApplyDamage(vitals, amount * mods.Incoming * mods.Taken, pierce + mods.Breach);
            state.Health = vitals.Hull;
            state.Shield = vitals.Shield;
            state.SinceHit = 0;
            state.Provoked = true;
            var hit = new HitEvent { K = HitHostile, Id = hostile.Id, X = state.Ship.X, Z = state.Ship.Z, D = result.ShieldLost + result.HullLost, By = by };
            var pilot = pilots.FirstOrDefault(p => p.Id == by);
            if (pilot?.Tally != null) pilot.Tally.Dealt += hit.D;
            if (result.Destroyed)
            {
                state.Mode = "dead";
                state.DeadFor = 0;
                Rules.ClearMoveTarget(state.Ship);
                hit.Kill = true;
                if (pilot != null)
                {
                    var bounty = Rules.BountyOf(hostile.Config);
                    hit.Reward = bounty;
                    Pay(pilot, bounty);
                    pilot.Account.Kills += 1;
                    JsonBump(pilot.Account.Ledger.Creatures, hostile.Config.Id);
                    if (pilot.Tally != null) { pilot.Tally.Kills += 1; pilot.Tally.Alive = Math.Max(0, pilot.Tally.Alive - 1); }
                    Gather(pilot, field, hostile);
                }
                DropCrate(field, state.Ship.X, state.Ship.Z);
            }
            field.Hits.Add(hit);
        }

        static void JsonBump(Dictionary<string, double> record, string key) =>
            record[key] = (record.TryGetValue(key, out var count) ? count : 0) + 1;

        void Pay(Pilot pilot, Bounty bounty)
        {
            var account = pilot.Account;
            double level = account.Level;
            account.Wallet.Stars += bounty.Credits;
            account.Xp += bounty.Xp;
            if (account.Level != level) Refit(pilot);
        }

        void Die(Pilot pilot, Hostile by)
        {
            pilot.Vitals.Hull = 0;
            pilot.RespawnIn = RespawnSeconds;
            pilot.Firing = false;
            pilot.Burst = 0;
            Rules.ClearMoveTarget(pilot.Ship);
            pilot.Ship.Vel = 0;
            var deaths = pilot.Account.Ledger.Deaths;
            if (by != null) JsonBump(deaths.Creatures, by.Config.Id); else deaths.Other += 1;
            if (pilot.Tally != null) pilot.Tally.Deaths += 1;
            if (pilot.Run != null) LoseLife(pilot);
        }

        /// <summary>The materials a kill yields (the sector's and the creature's drop rules), into the hold while it has room.</summary>
        void Gather(Pilot pilot, Field field, Hostile hostile)
        {
            var hold = pilot.Account.Inventory.Hold;
            double gained = 0;
            foreach (var drop in Rules.MaterialDropsFor(field.Sector.Id, hostile.Config.Species, hostile.Config.Variant))
            {
                if (random.NextDouble() >= drop.Chance) continue;
                double count = Math.Min(Math.Floor(drop.Min + random.NextDouble() * (drop.Max - drop.Min + 1)), Rules.HoldCapacity - Rules.MaterialTotal(hold));
                if (count <= 0) continue;
                hold[drop.Id] = (hold.TryGetValue(drop.Id, out var had) ? had : 0) + count;
                gained += count;
            }
            if (gained > 0) SendOutfit(pilot, null);
        }

        /// <summary>A crate where a hostile fell, its kind drawn by the loot table's weights.</summary>
        void DropCrate(Field field, double x, double z)
        {
            var kinds = Rules.LootTable.Where(row => row.Value.Weight > 0).ToList();
            double pick = random.NextDouble() * kinds.Sum(row => row.Value.Weight);
            string kind = kinds[kinds.Count - 1].Key;
            foreach (var row in kinds)
            {
                if (pick < row.Value.Weight) { kind = row.Key; break; }
                pick -= row.Value.Weight;
            }
            field.Crates.Add(new Crate { Id = nextCrate++, X = x, Z = z, Kind = kind });
        }

        /// <summary>A bonus box at a random spot of the field.</summary>
        void LayBonus(Field field) =>
            field.Crates.Add(new Crate { Id = nextCrate++, X = (random.NextDouble() * 2 - 1) * field.Bounds.HalfX, Z = (random.NextDouble() * 2 - 1) * field.Bounds.HalfZ, Kind = "bonus" });

        void Pick(Pilot pilot, double id)
        {
            var field = FieldOf(pilot);
            var crate = field.Crates.FirstOrDefault(c => c.Id == id);
            if (crate == null || !pilot.Alive) return;
            field.Crates.Remove(crate);
            var loot = Rules.LootTable[crate.Kind];
            pilot.Account.Wallet.Stars += loot.Credits;
            pilot.Vitals.Hull = Math.Min(pilot.VitalsConfig.MaxHull, pilot.Vitals.Hull + loot.Repair);
            pilot.Vitals.Shield = Math.Min(pilot.VitalsConfig.MaxShield, pilot.Vitals.Shield + loot.Charge);
            pilot.Haul = new HaulEvent { Repair = loot.Repair, Charge = loot.Charge };   // a crate's credits show in the purse
            pilot.Haul.Kinds.Add(Rules.LootKinds.IndexOf(crate.Kind));
            if (crate.Kind == "bonus") PayBonus(pilot, field);
        }

        /// <summary>A bonus box's contents by the field's rule, into the wallet, the ammo and the haul; another box takes its place.</summary>
        void PayBonus(Pilot pilot, Field field)
        {
            var account = pilot.Account;
            var bonus = Rules.RollBonusBox(field.Bonus.Grade, random.NextDouble, field.Bonus.CrystalChance, field.Bonus.CrystalMax);
            account.Wallet.Stars += bonus.Stars;
            account.Wallet.Crystal += bonus.Crystal;
            pilot.Haul.Stars = bonus.Stars;
            pilot.Haul.Crystal = bonus.Crystal;
            foreach (var item in bonus.Items)
            {
                Rules.GrantLaserRounds(account.Inventory, Rules.LootItemLaserTier(item.Id), item.Count);
                pilot.Haul.Items.Add(new HaulItem { K = Rules.LootItemIds.IndexOf(item.Id), N = item.Count });
            }
            if (bonus.Items.Count > 0) SendOutfit(pilot, null);
            LayBonus(field);
        }

        /// <summary>An ability slot of the hull's class: its effects on the aimed hostile, ally, area or self.</summary>
        void Cast(Pilot pilot, int slot, CastAim aim)
        {
            var ids = Rules.AbilitiesForClass(pilot.ShipClass);
            if (slot < 0 || slot >= ids.Count || slot >= pilot.Cooldowns.Length) return;
            if (!pilot.Alive || pilot.Effects.Mods.Stunned || pilot.Cooldowns[slot] > 0) return;
            if (pilot.Account.Level < Rules.AbilityUnlockLevel(slot)) return;
            var def = Rules.AbilityById(ids[slot]);
            if (def == null) return;
            var field = FieldOf(pilot);
            var ship = pilot.Ship;
            var effect = def.Effect == null ? null : Rules.EffectById(def.Effect);
            var source = new ApplyOptions { Source = pilot.Id };

            switch (def.Target)
            {
                case "enemy":
                {
                    var target = aim == null ? null : field.Hostiles.FirstOrDefault(h => h.Id == aim.Id && !h.Dead);
                    if (target == null || JsNumbers.Hypot(target.State.Ship.X - ship.X, target.State.Ship.Z - ship.Z) > def.Range + target.Config.HitRadius) return;
                    var struck = def.Radius > 0
                        ? field.Hostiles.Where(h => !h.Dead && JsNumbers.Hypot(h.State.Ship.X - target.State.Ship.X, h.State.Ship.Z - target.State.Ship.Z) <= def.Radius).ToList()
                        : new List<Hostile> { target };
                    foreach (var hostile in struck)
                    {
                        if (effect != null) Rules.ApplyEffect(hostile.Effects, effect, source);
                        if (def.Damage is double damage) Strike(field, hostile, damage, pilot.Id, 0);
                        hostile.State.Provoked = true;
                    }
                    break;
                }
                case "area":
                    if (effect == null) break;
                    if (Rules.EffectBoon.TryGetValue(effect.Kind, out var boon) && boon)
                    {
                        foreach (var ally in pilots.Where(p => p.FieldKey == pilot.FieldKey && p.Alive && JsNumbers.Hypot(p.Ship.X - ship.X, p.Ship.Z - ship.Z) <= def.Radius))
                            Rules.ApplyEffect(ally.Effects, effect, source);
                    }
                    else
                    {
                        foreach (var hostile in field.Hostiles.Where(h => !h.Dead && JsNumbers.Hypot(h.State.Ship.X - ship.X, h.State.Ship.Z - ship.Z) <= def.Radius))
                        {
                            Rules.ApplyEffect(hostile.Effects, effect, source);
                            hostile.State.Provoked = true;
                        }
                    }
                    break;
                case "ally":
                {
                    var ally = aim == null ? null : pilots.FirstOrDefault(p => p.Id == aim.Id && p.FieldKey == pilot.FieldKey && p.Alive);
                    if (ally == null && def.OthersOnly != true) ally = pilot;
                    if (ally == null || JsNumbers.Hypot(ally.Ship.X - ship.X, ally.Ship.Z - ship.Z) > def.Range) return;
                    if (effect != null) Rules.ApplyEffect(ally.Effects, effect, source);
                    break;
                }
                default:
                    if (effect != null) Rules.ApplyEffect(pilot.Effects, effect, source);
                    break;
            }
            if (def.SelfEffect != null && Rules.EffectById(def.SelfEffect) is EffectDef self) Rules.ApplyEffect(pilot.Effects, self, source);
            if (def.Costs != null)
                foreach (var cost in def.Costs)
                    if (Rules.EffectById(cost) is EffectDef paid) Rules.ApplyEffect(pilot.Effects, paid, source);
            if (def.Blink is double blink)
            {
                var bounds = Rules.PlayerBoundsOf(field.Bounds);
                ship.X = Rules.Clamp(ship.X + Math.Sin(ship.Heading) * blink, -bounds.HalfX, bounds.HalfX);
                ship.Z = Rules.Clamp(ship.Z + Math.Cos(ship.Heading) * blink, -bounds.HalfZ, bounds.HalfZ);
                Rules.ClearMoveTarget(ship);
            }
            pilot.Cooldowns[slot] = def.Cooldown;
        }

        /// <summary>An owned side module by its catalogue slot: its own effect on the pilot, then its cooldown.</summary>
        void UseModule(Pilot pilot, int slot)
        {
            if (slot < 0 || slot >= Rules.SideModules.Count || pilot.ModuleCooldowns[slot] > 0 || !pilot.Alive) return;
            var module = Rules.SideModules[slot];
            if (!pilot.Account.Inventory.SideModules.Contains(module.Id)) return;
            if (module.Active.NeedsCalm is double calm && pilot.Vitals.SinceHit < calm) return;
            if (module.Active.SelfEffect != null && Rules.EffectById(module.Active.SelfEffect) is EffectDef effect)
                Rules.ApplyEffect(pilot.Effects, effect, new ApplyOptions { Source = pilot.Id });
            pilot.ModuleCooldowns[slot] = module.Active.Cooldown;
        }
    }
}
