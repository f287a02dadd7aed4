using System;
using System.Collections.Generic;
using Norrerel.Client.Core;
using Norrerel.Client.Fx;
using Norrerel.Client.Net;
using Norrerel.Shared;
using UnityEngine;

namespace Norrerel.Client.World
{
    /// <summary>The remote pilots: their roster keyed by id, the hulls drawn for them, and the
    /// wrecks played out when they are destroyed.</summary>
    public sealed class RemoteFleet
    {
        /// <summary>
        /// Called with a pilot's id and race. While it is unset, every pilot counts as Own.
        /// </summary>
        public Func<int, string, PilotTie> TieOf;
        readonly ModelLibrary models;
        readonly Transform parent;
        readonly Timeline timeline = new Timeline();
        readonly Dictionary<int, PlayerInfo> roster = new Dictionary<int, PlayerInfo>();
        readonly Dictionary<int, HullView> hulls = new Dictionary<int, HullView>();

        /// <summary>
        /// Reused every Update so the roster keys are copied without a new list each frame.
        /// </summary>
        readonly List<int> scratch = new List<int>();
        /// <summary>
        /// Fractions from the last snapshot: a Hull of 75 is stored as 0.75.
        /// </summary>
        readonly Dictionary<int, float> health = new Dictionary<int, float>();
        readonly Dictionary<int, float> shield = new Dictionary<int, float>();
        readonly Dictionary<int, Wrecking> wrecks = new Dictionary<int, Wrecking>();
        /// <summary>
        /// -1 until SetSelf is called.
        /// </summary>
        int self = -1;
        /// <summary>
        /// Effect bits per pilot, taken from the snapshot's Energy.
        /// </summary>
        readonly Dictionary<int, int> effects = new Dictionary<int, int>();
        /// <summary>
        /// Running total of Update time, handed to Thrust.
        /// </summary>
        float elapsed;

        /// <summary>Our own clan: pilots sharing it are labelled as mates.</summary>
        public string OwnClan;

        public RemoteFleet(ModelLibrary models, Transform parent)
        {
            this.models = models;
            this.parent = parent;
        }

        public Timeline Timeline => timeline;
        public int Visible { get; private set; }
        public int Known => roster.Count;

        /// <summary>Our own id: never drawn as a remote pilot.</summary>
        public void SetSelf(int id)
        {
            self = id;
            timeline.SetSelf(id);
            // Drops any roster entry or hull already made under our own id.
            Remove(id);
        }

        public void Roster(IReadOnlyList<PlayerInfo> players)
        {
            foreach (var player in players) Add(player);
        }

        public void Add(PlayerInfo player)
        {
            // A null entry or our own id is never put on the roster.
            if (player == null || player.Id == self) return;
            // Keyed by id ALONE, so a pilot who renamed doesn't leave his earlier self behind.
            roster[player.Id] = player;
            // A hull already drawn takes what the wire carries now.
            if (hulls.TryGetValue(player.Id, out var drawn))
            {
                drawn.SetLook(player.Look);
                drawn.SetSkin(player.Skin);
                drawn.SetShip(Rules.FindShip(player.Ship));
                Nameplate(drawn, player);
                drawn.SetRank(RankOf(player));
            }
        }

        /// <summary>How this game ties a remote pilot to the one we control, as decided by TieOf.</summary>
        PilotTie Tie(int id) => TieOf != null && roster.TryGetValue(id, out var info) ? TieOf(id, info.Race) : PilotTie.Own;

        /// <summary>A pilot's display name, clan-labelled: "[Clan] Name".</summary>
        public static string Labelled(string name, string clan) =>
            string.IsNullOrEmpty(clan) ? name : "[" + clan + "] " + name;

        void Nameplate(HullView hull, PlayerInfo info)
        {
            string label = Labelled(info.Name, info.Clan), colour;
            switch (Tie(info.Id))
            {
                // Wing and Foe are coloured by tie alone. Only Own pilots fall through to the clan
                // check below.
                case PilotTie.Wing: colour = HullView.GroupLabelColour; hull.SetLabel(label, colour, HullView.LabelSize); return;
                case PilotTie.Foe: colour = HullView.RivalLabelColour; hull.SetLabel(label, colour, HullView.OtherLabelSize); return;
            }
            // With no OwnClan nobody is a mate, so pilots with an empty clan are not marked
            // either.
            bool mate = !string.IsNullOrEmpty(OwnClan) && info.Clan == OwnClan;
            hull.SetLabel(label, mate ? HullView.ClanLabelColour : HullView.LabelColour, mate ? HullView.LabelSize : HullView.OtherLabelSize);
        }

        /// <summary>A pilot's clan changed; his nameplate follows on the next update.</summary>
        public void Retag(int id, string clan)
        {
            if (id == self || !roster.TryGetValue(id, out var info)) return;
            // The hull is not touched here. Update calls Nameplate every frame the pilot has a
            // pose.
            info.Clan = clan;
        }

        /// <summary>A pilot's rank changed: the star over his hull moves without waiting for his
        /// next wire snapshot.</summary>
        public void Rerank(int id, int rank)
        {
            if (id == self || !roster.TryGetValue(id, out var info)) return;
            info.Rank = rank;
            if (hulls.TryGetValue(id, out var hull)) hull.SetRank(rank);
        }

        /// <summary>A pilot's rank as a whole number, or none.</summary>
        static int? RankOf(PlayerInfo player)
        {
            return player.Rank is { } r ? (int)r : (int?)null;
        }

        /// <summary>A remote pilot bought a paint: his roster entry and his hull are repainted.</summary>
        public void Restyle(int id, string look)
        {
            if (id == self || !roster.TryGetValue(id, out var info)) return;
            info.Look = look;
            if (hulls.TryGetValue(id, out var hull)) hull.SetLook(look);
        }

        /// <summary>A remote pilot bought a skin or a hull: the hull is reskinned, and its ship is
        /// read back from the roster entry just updated.</summary>
        public void Reskin(int id, string ship, string skin)
        {
            if (id == self || !roster.TryGetValue(id, out var info)) return;
            // An empty ship keeps the current one. The skin is always overwritten, even with an
            // empty one.
            if (!string.IsNullOrEmpty(ship)) info.Ship = ship;
            info.Skin = skin;
            if (!hulls.TryGetValue(id, out var hull)) return;
            hull.SetSkin(skin);
            // Reads info.Ship, so the kept ship is the one used when the ship argument was empty.
            hull.SetShip(Rules.FindShip(info.Ship));
        }

        public void Remove(int id)
        {
            roster.Remove(id);
            timeline.Forget(id);
            effects.Remove(id);
            if (hulls.TryGetValue(id, out var hull))
            {
                hull.Destroy();
                hulls.Remove(id);
            }
        }

        /// <summary>Drop every drawn hull and buffered sample, leaving the roster intact. Called at
        /// system handover: the hulls in view now belong to the field being left behind.</summary>
        public void Clear()
        {
            // The roster stays, so Update builds fresh hulls as poses for these pilots arrive
            // again.
            timeline.Clear();
            foreach (var hull in hulls.Values) hull.Destroy();
            hulls.Clear();
        }

        /// <summary>The drawn hull nearest `from` in world space, optionally only the pilot with
        /// the given name.</summary>
        public bool Nearest(Vector2 from, out Vector2 at, string name = null)
        {
            at = default;
            // Squared distances are compared. If nothing matches, best stays at MaxValue and the
            // result is false.
            var best = float.MaxValue;
            foreach (var kv in hulls)
            {
                var hull = kv.Value;
                if (!hull.Root.activeSelf) continue;
                // A name filter skips hulls whose id is not on the roster. Names are compared
                // ignoring case.
                if (name != null && !(roster.TryGetValue(kv.Key, out var info)
                    && string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase))) continue;
                var p = WorldSpace.FromUnity(hull.Root.transform.position);
                var d = (p - from).sqrMagnitude;
                if (d < best) { best = d; at = p; }
            }
            return best < float.MaxValue;
        }

        /// <summary>One remote pilot as the renderer drew him this frame. False for a pilot not on
        /// the roster; a pilot out of view is reported with `Drawn` false.</summary>
        public bool TryGet(int id, out PilotSample s)
        {
            s = default;
            if (!roster.TryGetValue(id, out var info)) return false;
            // Drawn means a hull exists and is active. Otherwise the position and radius stay
            // zero.
            bool halted = hulls.TryGetValue(id, out var hull) && hull.Root.activeSelf;
            float radius = 0;
            var w = halted ? WorldSpace.FromUnity(hull.Root.transform.position) : Vector2.zero;
            // The hull's true half-extent — the look's own footprint.
            if (halted) radius = hull.Look != null ? Mathf.Max(hull.Look.Size.x, hull.Look.Size.z) / 2f : 0f;
            s = new PilotSample
            {
                Id = id,
                Drawn = halted,
                X = w.x,
                Z = w.y,
                Name = info.Name,
                Race = info.Race,
                ShipClass = Rules.FindShip(info.Ship)?.ShipClass,
                Health = health.TryGetValue(id, out var h) ? h : 1f,
                Shield = shield.TryGetValue(id, out var sh) ? sh : 0f,
                BarsHeight = halted ? hull.BarsHeight : 16f,
                Radius = radius,
            };
            return true;
        }

        /// <summary>Starts playing a pilot's wreck where his hull was last drawn, with the heading
        /// he last had. Returns the hull's bound radius (at least 7), or 0 when nothing is drawn or
        /// a wreck is already playing.</summary>
        public float Wreck(int id)
        {
            // Only one wreck plays per pilot. A repeat call returns 0 and leaves the running wreck
            // alone.
            if (wrecks.ContainsKey(id)) return 0f;
            if (!hulls.TryGetValue(id, out var hull) || !hull.Root.activeSelf) return 0f;

            var at = WorldSpace.FromUnity(hull.Root.transform.position);
            var pose = timeline.Sample(id);
            // The yaw is 0 when the timeline has no sample for the pilot.
            wrecks[id] = new Wrecking { T = 0, X = at.x, Z = at.y, Yaw = pose?.Yaw ?? 0 };
            // 7 is a floor for small hulls; a hull with a real footprint uses its own half-extent.
            return hull.Look != null ? Mathf.Max(7, Mathf.Max(hull.Look.Size.x, hull.Look.Size.z) / 2) : 7;
        }

        /// <summary>How long a wreck shrinks away before the snapshot stream gets its say again.</summary>
        public const float WreckFade = 0.55f;

        /// <summary>Every pilot on the roster, live or wrecking.</summary>
        public void CollectIds(List<int> into)
        {
            into.Clear();
            into.AddRange(roster.Keys);
        }

        /// <summary>A pilot's gun where his hull was drawn this frame, or else the hull's own position.</summary>
        public bool Muzzle(int id, out float x, out float z)
        {
            x = z = 0f;
            if (!hulls.TryGetValue(id, out var hull) || !hull.Root.activeSelf) return false;
            // When FlashMuzzle returns true it has already written x and z.
            if (hull.Look != null && hull.Look.FlashMuzzle(out x, out z)) return true;
            var at = WorldSpace.FromUnity(hull.Root.transform.position);
            x = at.x;
            z = at.y;
            return true;
        }

        public void Ingest(int tick, IReadOnlyList<ShipSnapshot> ships)
        {
            timeline.Ingest(tick, ships);
            foreach (var ship in ships)
            {
                health[ship.Id] = (float)(ship.Hull / 100d);
                shield[ship.Id] = (float)(ship.Shield / 100d);
                // The Energy field is read as a bit mask of effects.
                effects[ship.Id] = (int)ship.Energy;
            }
        }

        int EffectsOn(int id) => effects.TryGetValue(id, out var bits) ? bits : 0;

        /// <summary>Every drawn hull's position and whether its pilot is a rival.</summary>
        public void CollectPositions(List<(Vector2 at, bool rival)> into)
        {
            // Appends without clearing. The caller clears the list.
            foreach (var kv in hulls)
                if (kv.Value.Root.activeSelf)
                    into.Add((WorldSpace.FromUnity(kv.Value.Root.transform.position), Tie(kv.Key) == PilotTie.Foe));
        }

        public void Update(float dt)
        {
            timeline.Advance(dt);
            elapsed += dt;
            int seen = 0;
            // Hulls are reparented to flight roots as their owners move between systems, so the
            // roster is enumerated rather than read in lockstep with parent's children.
            scratch.Clear();
            scratch.AddRange(roster.Keys);
            foreach (var id in scratch)
            {
                var pose = timeline.Sample(id);
                hulls.TryGetValue(id, out var hull);

                // A wreck is played when one exists; the snapshot stream resumes its say over it
                // once the wreck has faded and the pilot is reported alive again.
                if (hull != null && wrecks.TryGetValue(id, out var wreck))
                {
                    wreck.T += dt;
                    // Wrecking is a struct, so the advanced copy must be stored back or T never
                    // grows.
                    wrecks[id] = wreck;
                    if (wreck.T < WreckFade)
                    {
                        // k falls from 1 to 0 over the fade and the scale is k squared. At T =
                        // 0.275, k = 0.5 and the scale is 0.25. The 0.01 floor keeps the scale
                        // above zero.
                        float k = 1 - wreck.T / WreckFade;
                        hull.SetVisible(true);
                        hull.Place(wreck.X, wreck.Z, wreck.Yaw);
                        hull.Root.transform.localScale = Vector3.one * Mathf.Max(0.01f, k * k);
                        hull.ShowLabel(false);
                        // Zero bits show no effects while the wreck plays.
                        hull.Effects(0, dt);
                        continue;
                    }
                    // Past the fade the hull stays down until a live pose reports the pilot alive,
                    // and not before a further second has passed.
                    if (!(pose is not null && health.TryGetValue(id, out var h) && h > 0 && wreck.T > WreckFade + 1))
                    {
                        hull.SetVisible(false);
                        continue;
                    }
                    // Scale and label are restored, then drawing falls through to the live path
                    // below.
                    wrecks.Remove(id);
                    hull.Root.transform.localScale = Vector3.one;
                    hull.ShowLabel(true);
                }

                // With no pose the hull is only hidden and is kept for reuse.
                if (pose is null) { hull?.SetVisible(false); continue; }

                if (hull is null)
                {
                    // Safe indexing: the id came from the roster keys.
                    var info = roster[id];
                    // An unknown ship falls back to the starter ship.
                    var ship = Rules.FindShip(info.Ship) ?? Rules.StarterShip();
                    hull = new HullView(models, $"Pilot {id} {info.Name}", parent, false);
                    // Precedes the first SetLook and SetShip: a mirror built before they read 1 and stayed 1.
                    hull.SetScale((float)(info.Scale ?? 1));
                    hull.SetLook(info.Look);
                    hull.SetSkin(info.Skin);
                    hull.SetShip(ship);
                    hull.SetRank(RankOf(info));
                    hulls[id] = hull;
                }
                // Rebuilt every frame, so Retag and OwnClan changes show up without a new
                // snapshot.
                Nameplate(hull, roster[id]);

                hull.SetVisible(true);
                hull.Place(pose.X, pose.Z, pose.Yaw);
                // A null config counts as a top speed of 1. The zero check below avoids a division
                // by zero. A Vel of 30 against a MaxSpeed of 60 gives thrust 0.5.
                float maxSpeed = (float)(((MovementConfig)hull.Config)?.MaxSpeed ?? 1d);
                hull.Thrust(maxSpeed > 0 ? (float)pose.Vel / maxSpeed : 0, elapsed,
                    (float)pose.X, (float)pose.Z, (float)pose.Yaw, (float)pose.Heading, Smoke);
                // Damage is shown only once a snapshot has reported this pilot.
                if (health.TryGetValue(id, out var hp)) hull.SetDamage(hp);
                hull.Effects(EffectsOn(id), dt);
                // Only live drawn hulls are counted. Wrecks and hidden hulls are not.
                seen++;
            }
            Visible = seen;
        }

        /// <summary>A pilot's position in WorldSpace and the derived numbers a consumer needs.
        /// `Drawn` is "in this system's view".</summary>
        public struct PilotSample
        {
            public int Id;
            public bool Drawn;
            public float X;
            public float Z;
            /// <summary>The height at which the hull's bars are drawn.</summary>
            public float BarsHeight;
            /// <summary>The hull's bound radius.</summary>
            public float Radius;
            public string Name;
            public string Race;
            public string ShipClass;
            public float Health;   // 0..1
            public float Shield;   // 0..1
        }

        struct Wrecking
        {
            public float T;
            public double X;
            public double Z;
            public double Yaw;
        }

        public PuffTrail Smoke;
    }

}
