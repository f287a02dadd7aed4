using System.Collections.Generic;
using UnityEngine;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.World;

/// <summary>
/// The sector's live creatures (variants, aggressive packs, the boss), placed from tagged
/// snapshots through a timeline and drawn by their creature looks.
/// </summary>
public sealed class EnemyFleet
{
    private sealed class Creature
    {
        /// <summary>The configuration this creature was spawned from.</summary>
        public EnemyConfig Config;
        public GameObject Root;
        /// <summary>The look built on <see cref="Root"/>.</summary>
        public Norrerel.Client.Fx.CreatureLook Look;
        /// <summary>
        /// Out-of-range values are treated as idle by Update and as not dead by TryGet.
        /// </summary>
        public int Mode = 0;            // HostileModes index
        public double Health;
        public double? Shield;          // null while unreported: draw the full ring
        public bool HasState;
        // Seen once alive, separately from the respawn flag.
        public bool Seen;
        /// <summary>Between death and respawn.</summary>
        public bool Dead;
        /// <summary>Seconds dead: the body stays shown for 0.4 s after the state flip.</summary>
        public float DeadFor;
        /// <summary>
        /// This is the last shown pose. It stays zero until the creature is first shown.
        /// </summary>
        public float X, Z, Yaw, Vel;
        public IReadOnlyList<Norrerel.Shared.EffectView> Fx;
        /// <summary>
        /// This is -1 when the snapshot carries no owner.
        /// </summary>
        public int Owner = -1;
    }

    /// <summary>Radar dot class: variants/aggressive families/boss, above fauna (the palette).</summary>
    public enum BlipClass { Fauna, Hostile, Boss }

    private readonly GameObject root;
    private readonly List<Creature> creatures = new();

    public int Count => creatures.Count;
    public int Visible { get; private set; }

    public EnemyFleet(SectorConfig sector, ModelLibrary models, Transform parent,
        System.Func<EnemyConfig, string> nameOf = null)
        : this(sector, models, parent, nameOf, Rules.PlanSpawns(sector)) { }

    /// <summary>
    /// Plan order fixes creature indices. Snapshot Ids, TryGet and every index-taking method
    /// address creatures by this position.
    /// </summary>
    public EnemyFleet(SectorConfig sector, ModelLibrary models, Transform parent,
        System.Func<EnemyConfig, string> nameOf, IReadOnlyList<SpawnPlan> plans)
    {
        root = new GameObject("Creatures " + sector.Id);
        root.transform.SetParent(parent, false);
        var withClips = 0;
        for (int i = 0; i < plans.Count; i++)
        {
            var p = plans[i];
            var cfg = Rules.ConfigFor(p);
            var c = new Creature { Config = cfg };
            c.Root = new GameObject($"{i} {cfg.Id}");
            c.Root.transform.SetParent(root.transform, false);
            c.Root.transform.SetPositionAndRotation(
                WorldSpace.ToUnity((float)p.X, (float)p.Z),
                WorldSpace.YawToUnity((float)p.Phase));
            var art = models.Spawn(cfg.Model, null);
            var label = nameOf != null ? nameOf(cfg) : cfg.Label;
            c.Look = Norrerel.Client.Fx.CreatureLook.Build(
                c.Root, art, cfg, models.Clips(cfg.Model), label, groundShadow: true);
            // This count only feeds the load log below.
            if (models.Clips(cfg.Model).Count > 0) withClips++;
            c.Root.SetActive(false);   // hidden until the first state names a live mode
            creatures.Add(c);
        }
        Debug.Log($"[world] {sector.Id}: {creatures.Count} creatures, {withClips} with clips");
    }

    private readonly Net.Timeline timeline = new();

    /// <summary>One tick's snapshots: poses go to the timeline, state to the creatures.</summary>
    public void Ingest(int tick, IReadOnlyList<HostileSnapshot> hostiles)
    {
        // The timeline gets every snapshot, including Ids outside the creature list, which the
        // state loop skips. If an Id repeats within one tick, the last entry wins.
        timeline.Ingest(tick, hostiles);
        foreach (var h in hostiles)
        {
            int i = (int)h.Id;
            if (i < 0 || i >= creatures.Count) continue;
            var c = creatures[i];
            c.Mode = (int)h.M;
            c.Health = h.H;
            c.Shield = h.S;
            c.HasState = true;
            c.Owner = h.O.HasValue ? (int)h.O.Value : -1;
            c.Fx = h.Fx;
        }
    }

    private void DrawEffects(Creature c) => c.Look.SetEffects(Norrerel.Client.Fx.BodyEffects.BitsOf(c.Fx));

    /// <summary>Move every creature to its sampled pose and update its look.</summary>
    public void Update(float dt)
    {
        // Until the first tick arrives, creatures stay hidden and Visible keeps its last value.
        if (!timeline.Started) return;
        timeline.Advance(dt);
        int visible = 0;
        for (int i = 0; i < creatures.Count; i++)
        {
            var c = creatures[i];
            // This runs before the respawn branch below clears Dead, so the snap lands on the
            // frame the live mode is first seen. An out-of-range mode also counts as alive.
            if (c.Dead && c.HasState && (c.Mode < 0 || Rules.HostileModes.Count <= c.Mode || Rules.HostileModes[c.Mode] != "dead"))
                timeline.Snap(i); // the respawn teleport: a trail across the map is never shown
            var p = timeline.Sample(i);
            // Before its first state a creature stays hidden, even when it has a pose.
            if (p == null || !c.HasState)
            {
                if (c.Root.activeSelf) c.Root.SetActive(false);
                continue;
            }
            var modeName = c.Mode >= 0 && c.Mode < Rules.HostileModes.Count ? Rules.HostileModes[c.Mode] : "idle";
            var serverDead = modeName == "dead";

            // The death plays on screen only if the creature was seen alive and is active now.
            if (serverDead && !c.Dead) { c.Dead = true; c.DeadFor = 0f; bool onScreen = c.Seen && c.Root.activeSelf;
                if (!c.Root.activeSelf && onScreen) c.Root.SetActive(true);
                c.Look.Die(onScreen); }
            else if (!serverDead && c.Dead) { c.Dead = false; c.Look.OnRespawn(); }

            if (serverDead)
            {
                c.DeadFor += dt;
                // The body lingers for 0.4 s and is then hidden. A creature never seen alive is
                // hidden at once.
                if (c.DeadFor >= 0.4f || !c.Seen) { if (!c.Root.activeSelf) continue; c.Root.SetActive(false); continue; }
            }
            else c.Seen = true;
            if (!c.Root.activeSelf) c.Root.SetActive(true);
            c.X = (float)p.X;
            c.Z = (float)p.Z;
            c.Yaw = (float)p.Yaw;
            c.Vel = (float)p.Vel;
            c.Root.transform.SetPositionAndRotation(WorldSpace.ToUnity(c.X, c.Z), WorldSpace.YawToUnity((float)p.Yaw));
            var maxH = Rules.EnemyMaxHull(c.Config);
            var maxS = Rules.EnemyMaxShield(c.Config);
            // A zero maximum counts as full, and an unreported shield draws the full ring.
            float health = maxH > 0 ? (float)(c.Health / maxH) : 1f;
            float shield = c.Shield.HasValue && maxS > 0 ? (float)(c.Shield.Value / maxS) : 1f;
            // The mode priority is dead, then the server's attack mode, then moving faster than 1,
            // then idle.
            var m = serverDead ? Norrerel.Client.Fx.CreatureMode.Dead
                : modeName == "attack" ? Norrerel.Client.Fx.CreatureMode.Attack
                : p.Vel > 1 ? Norrerel.Client.Fx.CreatureMode.Move
                : Norrerel.Client.Fx.CreatureMode.Idle;
            c.Look.SetState(m, (float)p.Vel, health, shield);
            // A lingering body still gets its dead state, but it is neither counted nor given
            // effects.
            if (!serverDead) visible++;
            if (!serverDead) DrawEffects(c);
        }
        Visible = visible;
    }

    /// <summary>A creature's last pose and state; false if the row is out of range.</summary>
    public bool TryGet(int index, out Sample s)
    {
        s = default;
        if (index < 0 || index >= creatures.Count) return false;
        var c = creatures[index];
        var serverDead = c.Mode >= 0 && c.Mode < Rules.HostileModes.Count && Rules.HostileModes[c.Mode] == "dead";
        // Unlike Update, an unreported shield reads 0 here. Dead and Visible are false before the
        // first state.
        s = new Sample { X = c.X, Z = c.Z, Yaw = c.Yaw, Vel = c.Vel,
            Health = c.Health, Shield = c.Shield ?? 0, Dead = c.HasState && serverDead,
            Visible = c.HasState && c.Root.activeSelf, Config = c.Config, Owner = c.Owner, Effects = c.Fx };
        return true;
    }

    public struct Sample
    {
        public float X, Z, Yaw, Vel;
        public double Health, Shield;
        public bool Dead, Visible;
        public EnemyConfig Config;
        public int Owner;
        public IReadOnlyList<Norrerel.Shared.EffectView> Effects;
    }

    /// <summary>World position above each shown creature with its health and shield shares, for the screen-space bars.</summary>
    public void CollectBars(List<(Vector3 world, float health, float? shield)> into)
    {
        foreach (var c in creatures)
        {
            if (!c.Root.activeSelf || c.Look == null || !c.Look.BarsShown) continue;
            // The bar sits BarHeight + 3.6 above the root. Its shares come from the look, not from
            // the raw snapshot values.
            into.Add((c.Root.transform.position + Vector3.up * ((float)c.Config.BarHeight + 3f + 0.6f),
                      c.Look.Health, c.Look.ShieldShare));
        }
    }

    /// <summary>A hit is never only numbers: the damaged creature's ring brightens at once.</summary>
    public void FlashHit(int index)
    {
        if (index >= 0 && index < creatures.Count) creatures[index].Look?.FlashHit();
    }

    /// <summary>The killing blow: death plays on the creature, whatever its snapshot says.</summary>
    public void Die(int index, bool onScreen)
    {
        // This does not set Dead, so when the dead mode arrives, Update's own transition calls Die
        // again.
        if (index >= 0 && index < creatures.Count) creatures[index].Look?.Die(onScreen);
    }

    /// <summary>The respawn teleport clears the death pose before the next snapshot moves them.</summary>
    public void Respawned(int index)
    {
        if (index >= 0 && index < creatures.Count) creatures[index].Look?.OnRespawn();
    }

    /// <summary>World-space points + a radar class: what's alive on this sector.</summary>
    public void CollectBlips(List<(Vector2 world, BlipClass kind)> into)
    {
        foreach (var c in creatures)
        {
            // Bodies still lingering after death are skipped, since Dead is already set.
            if (c.Dead || !c.Root.activeSelf) continue;
            var k = c.Config.Boss == true ? BlipClass.Boss
                  : c.Config.Stance == "aggressive" ? BlipClass.Hostile : BlipClass.Fauna;
            into.Add((new Vector2(c.X, c.Z), k));
        }
    }

    /// <summary>Nearest live creature to a position, false if none.</summary>
    public bool Nearest(Vector2 from, out Vector2 at)
    {
        at = default;
        float best = float.MaxValue;
        foreach (var c in creatures)
        {
            if (!c.Root.activeSelf || c.Dead) continue;
            var p = new Vector2(c.X, c.Z);
            // Squared distances suffice for the comparison. The result is false when no creature
            // is both active and alive.
            float d = (p - from).sqrMagnitude;
            if (d < best) { best = d; at = p; }
        }
        return best < float.MaxValue;
    }

    /// <summary>
    /// The creature objects are children of root and are destroyed with it.
    /// </summary>
    public void Destroy() => Object.Destroy(root);
}
