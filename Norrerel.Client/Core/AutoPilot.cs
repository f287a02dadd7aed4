/*
 * Reads `-vs` command-line flags once into an AutoPilot, then steps a scripted session each time
 * Update is called: screenshots, wandering, seeking, following, fighting, gate jumps, casts,
 * sign-out and timed opening of secondary panels. TryCredentials is the separate sign-in path, and
 * it decides between registering and a password sign-in. Most schedules count seconds from
 * `game.SignedInAt`, and a value of -1 marks a time or timer as not set. Wander, Follow and Seek
 * all share the `nextLeg` timer and the `leg` counter, so with several of these flags on, their
 * course changes interleave.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Norrerel.Client.Net;
using Norrerel.Shared;

namespace Norrerel.Client.Core
{
    // Drives the client from command-line arguments, so the whole sign-in, world,
    // flight and combat path can be exercised without a person at the keyboard, and
    // screenshots taken from a known state.
    //
    // -vsuser u -vspass p        sign in (with -vsregister, choosing a ship first)
    // -vsrace <race>  -vsclass <class>  (aitarion and warrior by default)
    // -vswander                  fly a box around where the ship started
    // -vsshots <dir>             screenshot every 5s into <dir>, first at 3s in
    // -vsshotevery 5  -vsshotat 3  -vsshotcount 4  -vsquit 60  (quit after that many seconds)
    public sealed class AutoPilot
    {
        /// <summary>
        /// TryCredentials only submits anything when both User and Pass are non-empty.
        /// </summary>
        public string User, Pass;
        public bool Register, Wander;
        public bool Seek;
        /// <summary>
        /// Choice is only filled when a race, a class or registration was asked for; otherwise it
        /// keeps its default.
        /// </summary>
        public PilotChoice Choice;
        public string ShotDir;
        /// <summary>
        /// ShotAt is counted from the first in-world Update, not from sign-in; ShotCount caps the
        /// in-world screenshots.
        /// </summary>
        public float ShotEvery = 5f, ShotAt = 3f; public int ShotCount = 4;
        public float QuitAfter = -1f;
        public float Zoom = -1f;
        public bool SeekPilotsToo = true;
        public string Follow;
        public bool Gate, Fight;
        /// <summary>
        /// With CastAt set, ability slots 0, 1 and 2 are cast at CastAt, CastAt+2 and CastAt+4
        /// seconds after sign-in.
        /// </summary>
        public float CastAt = -1f, JumpAt = -1f;
        int castsDone;
        public float DepotAt = -1f;
        public string DepotTab;
        public float SignOutAt = -1f;
        bool signedOut;
        /// <summary>
        /// Each of these opens the galaxy view at its time and closes it four seconds later.
        /// </summary>
        public float GalaxyAt = -1f, GalaxyAgain = -1f;
        public float Orbit = -1f;    // strafe around the target at this radius
        public int Grade = -1;       // laser grade to fire with
        bool gradeSet;
        public int ProbeFrames;      // -vsprobe: run an overlay probe of this many frames
        public float ProbeAt = 8f;
        bool probeStarted;
        float nextOrbit = -1f;
        bool gateSent;
        /// <summary>
        /// Window stages: 0 is waiting, 1 is open, 2 is done.
        /// </summary>
        int depotStage, galaxyStage, galaxyAgainStage;
        /// <summary>
        /// These flags allow each kind of submission at most once for the life of this instance.
        /// </summary>
        bool triedRegister, triedPassword;

        /// <summary>
        /// Returns null when no `-vs` flag is present, so a caller can read null as "no autopilot".
        /// A flag given without a value is stored as an empty string, so `-vsseek` alone still
        /// turns Seek on.
        /// </summary>
        public static AutoPilot FromEnvironment()
        {
            var args = ReadArgs();
            if (args.Count == 0) return null;
            var a = new AutoPilot();
            args.TryGetValue("vsuser", out a.User);
            args.TryGetValue("vspass", out a.Pass);
            a.Register = args.ContainsKey("vsregister");
            a.Wander = args.ContainsKey("vswander");
            a.Seek = args.ContainsKey("vsseek");
            // Only the exact value "creatures" stops seeking from alternating with pilots.
            if (args.TryGetValue("vsseek", out var mode) && mode == "creatures") a.SeekPilotsToo = false;
            string fol;
            if (args.TryGetValue("vsfollow", out fol) && fol.Length > 0) a.Follow = fol;
            if (args.TryGetValue("vszoom", out var z)) a.Zoom = Num(z, -1f);
            if (args.TryGetValue("vsshots", out var d) && !string.IsNullOrEmpty(d)) a.ShotDir = d;
            if (args.TryGetValue("vsshotevery", out var e)) a.ShotEvery = Num(e, a.ShotEvery);
            if (args.TryGetValue("vsshotcount", out var c)) a.ShotCount = (int)Num(c, a.ShotCount);
            if (args.TryGetValue("vsshotat", out var h)) a.ShotAt = Num(h, a.ShotAt);
            if (args.TryGetValue("vsquit", out var q)) a.QuitAfter = Num(q, -1f);
            a.Gate = args.ContainsKey("vsgate");
            a.Fight = args.ContainsKey("vsfight");
            // A bare `-vsorbit`, or one with an unparsable value, gives a radius of 70.
            if (args.TryGetValue("vsorbit", out var o)) a.Orbit = Num(o, 70f);
            if (args.TryGetValue("vsgrade", out var g)) a.Grade = (int)Num(g, -1f);
            // A bare `-vsprobe` gives 300 frames.
            if (args.TryGetValue("vsprobe", out var p)) a.ProbeFrames = (int)Num(p, 300f);
            if (args.TryGetValue("vsprobeat", out var pa)) a.ProbeAt = Num(pa, a.ProbeAt);
            // This static is written whenever any `-vs` flag is present, and is cleared when
            // `-vslegacyoverlay` is absent.
            GameController.LegacyOverlay = args.ContainsKey("vslegacyoverlay");
            if (args.TryGetValue("vscastat", out var ca)) a.CastAt = Num(ca, -1f);
            if (args.TryGetValue("vsjumpat", out var ja)) a.JumpAt = Num(ja, -1f);
            if (args.TryGetValue("vsdepotat", out var dea)) a.DepotAt = Num(dea, -1f);
            args.TryGetValue("vsdepottab", out a.DepotTab);
            if (args.TryGetValue("vssignoutat", out var soa)) a.SignOutAt = Num(soa, -1f);
            if (args.TryGetValue("vsgalaxyat", out var ga)) a.GalaxyAt = Num(ga, -1f);
            if (args.TryGetValue("vsgalaxyagain", out var ga2)) a.GalaxyAgain = Num(ga2, -1f);
            args.TryGetValue("vsrace", out var race);
            args.TryGetValue("vsclass", out var cls);
            // Example: `-vsregister` alone yields aitarion/warrior. Only a given race passes
            // through CanonicalRace; the class is used as typed.
            if (!string.IsNullOrEmpty(race) || !string.IsNullOrEmpty(cls) || a.Register)
                a.Choice = new PilotChoice { Race = string.IsNullOrEmpty(race) ? "aitarion" : Rules.CanonicalRace(race),
                                             ShipClass = string.IsNullOrEmpty(cls) ? "warrior" : cls };

            Debug.Log($"[auto] user {a.User ?? "-"}, register {a.Register}, wander {a.Wander}, shots {a.ShotDir ?? "-"}, quit {a.QuitAfter}");
            return a;
        }

        /// <summary>
        /// Invariant culture makes "2.5" parse the same under every locale; empty or unparsable
        /// text gives the fallback.
        /// </summary>
        static float Num(string s, float fallback)
            => float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : fallback;

        /// <summary>
        /// Keys lose their leading dashes and are lower-cased, so "-VSUser" becomes "vsuser". A
        /// repeated flag keeps its last value. If the arguments cannot be read, the map is empty
        /// and FromEnvironment returns null.
        /// </summary>
        static Dictionary<string, string> ReadArgs()
        {
            var d = new Dictionary<string, string>();
            string[] argv;
            try { argv = Environment.GetCommandLineArgs(); } catch (Exception) { argv = Array.Empty<string>(); }

            // `-vs...` takes the value after it, unless that looks like another flag.
            for (var i = 0; i < argv.Length; i++)
            {
                var a = argv[i];
                if (!a.StartsWith("-vs", StringComparison.OrdinalIgnoreCase)) continue;
                var key = a.TrimStart('-').ToLowerInvariant();
                // Example: "-vsquit 60" stores "60", while "-vswander -vsquit" stores "" for
                // vswander. A value that itself starts with '-', such as "-5", is not consumed,
                // and it is skipped on the next pass because it lacks the "-vs" prefix.
                var val = (i + 1 < argv.Length && !argv[i + 1].StartsWith("-")) ? argv[++i] : "";
                d[key] = val;
            }
            return d;
        }

        // Open or close one secondary part on a schedule: open at at, close at at+4.
        static void Window(GameController game, float since, float at, ref int stage, System.Action<bool> open)
        {
            // Outside the world nothing changes, so a pending stage resumes once the ship is back
            // in.
            if (at < 0 || !game.InWorld) return;
            // The else-if allows at most one transition per call, so open and close land on
            // separate calls even when since is already past at+4.
            if (stage == 0 && since >= at) { stage = 1; open(true);  Debug.Log("[auto] open"); }
            else if (stage == 1 && since >= at + 4) { stage = 2; open(false); Debug.Log("[auto] close"); }
        }

        /// <summary>
        /// Returns the session's submit result, or false when credentials are missing or both
        /// attempts are spent. The first call registers when Register is set, the next signs in
        /// with the same credentials, and any later call only logs the refusal.
        /// </summary>
        public bool TryCredentials(Session session, string refusal)
        {
            if (string.IsNullOrEmpty(User) || string.IsNullOrEmpty(Pass)) return false;
            if (Register && !triedRegister)
            {
                triedRegister = true;
                Debug.Log($"[auto] registering {User} as {Choice.Race}/{Choice.ShipClass}");
                return session.SubmitRegistration(User, Pass, null, Choice);
            }
            if (!triedPassword)
            {
                triedPassword = true;
                Debug.Log($"[auto] signing in as {User}" + (refusal != null ? $" (after: {refusal})" : ""));
                return session.SubmitPassword(User, Pass, false);
            }
            Debug.LogWarning($"[auto] sign-in failed: {refusal}");
            return false;
        }

        int shots;
        float nextShot = -1f, nextLeg = -1f;
        int leg;
        Vector2 home;
        float nextFight = -1f;
        float nextJump = -1f;
        string jumpFrom;
        int jumps;
        bool formShot;
        float nextLog;

        public void Update(GameController game)
        {
            // Zoom has to be applied once the rig exists, so an early -vszoom waits.
            if (Zoom > 0 && game.cameraRig != null) { game.cameraRig.SetDistance(Zoom); Zoom = -1f; }

            float now = Time.unscaledTime;
            // A negative SignedInAt means not yet authenticated; everything below needs a sign-in
            // time.
            if (game.SignedInAt < 0)
            {
                // Before authentication, one screenshot frames the sign-in form.
                if (ShotDir != null && string.IsNullOrEmpty(User) && !formShot && now > 4f)
                {
                    formShot = true;
                    Directory.CreateDirectory(ShotDir);
                    ScreenCapture.CaptureScreenshot(Path.Combine(ShotDir, "unity_signin.png"));
                    Debug.Log("[auto] screenshot of the sign-in form");
                }
                // For runs with no user, QuitAfter is measured from startup; otherwise it is
                // measured from sign-in further down.
                if (QuitAfter > 0 && string.IsNullOrEmpty(User) && now > QuitAfter) Application.Quit();
                return;
            }
            // e is the number of seconds since sign-in and drives every schedule that follows.
            float e = now - game.SignedInAt;

            if (game.InWorld && now >= nextLog)
            {
                // Status goes to the log at most once a second.
                nextLog = now + 1f;
                var p = game.ShipPosition; var s = game.Stats;
                Debug.Log(FormattableString.Invariant($"[auto] t={e:F1} sector={game.SectorId} pos=({p.x:F1},{p.y:F1}) moving={game.Moving} pilots={game.RemotesVisible}/{game.RemotesKnown} creatures={game.CreaturesVisible}/{game.CreaturesTotal} rtt={s?.Rtt?.ToString("F0", CultureInfo.InvariantCulture) ?? "-"} corrections={s?.Corrections} snaps={s?.Snaps}"));
            }

            if (Wander && game.InWorld)
            {
                // The first in-world call records home and waits 1.5 s. After that, each leg lasts
                // 4.5 s. Example: with home (0,0) the corners are (90,-90), (-50,-90), (-50,50),
                // (90,50), then the loop repeats, tracing a 140 by 140 box.
                if (nextLeg < 0) { home = game.ShipPosition; nextLeg = now + 1.5f; }
                else if (now >= nextLeg)
                {
                    var offsets = new[] { new Vector2(90, -90), new Vector2(-50, -90), new Vector2(-50, 50), new Vector2(90, 50) };
                    var target = home + offsets[leg % offsets.Length];
                    leg++;
                    nextLeg = now + 4.5f;
                    Debug.Log($"[auto] course to ({target.x:F0}, {target.y:F0})");
                    game.SetCourse(target.x, target.y, World.CoursePhase.Travel);
                }
            }

            // gateSent is set only once a gate is found, so the lookup is retried on each call
            // until NearestGate succeeds.
            if (Gate && game.InWorld && !gateSent && e > 2f && game.NearestGate(out var gateAt))
            {
                gateSent = true;
                Debug.Log($"[auto] course to the gate at ({gateAt.x:F0}, {gateAt.y:F0})");
                game.SetCourse(gateAt.x, gateAt.y, World.CoursePhase.Travel);
            }

            // Targeting and firing are rechecked at most once a second.
            if (Fight && game.InWorld && e > 2f && game.CombatPart != null && now >= nextFight)
            {
                nextFight = now + 1f;
                if (Grade > 0 && !gradeSet) { gradeSet = true; game.CombatPart.SelectLaser(Grade); Debug.Log($"[auto] laser L{Grade}"); }
                if (game.CombatPart.TargetIndex < 0)
                {
                    game.CombatPart.TargetNearest();
                    if (game.CombatPart.TargetIndex >= 0) Debug.Log($"[auto] locked creature {game.CombatPart.TargetIndex}");
                }
                // Example: a creature 200 units away gives a destination 90 units short of it on
                // the line from the ship. Within 110 units, no course is set.
                if (game.CombatPart.TargetIndex >= 0 && game.NearestCreature(out var at))
                {
                    var to = at - game.ShipPosition;
                    if (Orbit <= 0 && to.magnitude > 110f) // close in unless strafing
                        game.SetCourse(at.x - to.normalized.x * 90f, at.y - to.normalized.y * 90f, World.CoursePhase.Travel);
                    // Fire is only ever toggled when not engaging, so this turns it on and never
                    // off.
                    if (!game.CombatPart.Engaging) { game.CombatPart.ToggleFire(); Debug.Log("[auto] fire on"); }
                }
            }

            // Circle the target at a radius, rather than closing to its side.
            if (Fight && Orbit > 0 && game.CombatPart != null && game.CombatPart.TargetIndex >= 0
                && game.InWorld && e > 2f && now >= nextOrbit && game.NearestCreature(out var centre))
            {
                nextOrbit = now + 0.4f;
                // Angle of the ship as seen from the centre, or 0 when the ship is within 1 unit
                // of it. Adding 0.9 rad puts the waypoint ahead around the circle. Example: Orbit
                // 70, centre (0,0), ship at (70,0) gives a course to (43.5, 54.8). Retargeting
                // every 0.4 s keeps the ship circling.
                float angle = game.ShipPosition - centre is var from && from.sqrMagnitude > 1f
                    ? Mathf.Atan2(from.y, from.x) : 0f;
                angle += 0.9f; // advance around it
                game.SetCourse(centre.x + Mathf.Cos(angle) * Orbit, centre.y + Mathf.Sin(angle) * Orbit,
                    World.CoursePhase.Travel);
            }

            if (ProbeFrames > 0 && !probeStarted && game.InWorld && e >= ProbeAt)
            {
                probeStarted = true;
                Debug.Log($"[auto] overlay probe, {ProbeFrames} frames{(GameController.LegacyOverlay ? " (legacy placement)" : "")}");
                game.StartOverlayProbe(ProbeFrames);
            }

            // SignOutNow is called once; the signedOut flag stops repeats.
            if (SignOutAt >= 0 && !signedOut && game.InWorld && e >= SignOutAt)
            {
                signedOut = true;
                Debug.Log("[auto] sign out");
                game.SignOutNow();
            }
            // Each call casts at most one slot, so if several casts are already due they go out on
            // successive calls.
            if (CastAt >= 0 && game.CombatPart != null && castsDone < 3 && e >= CastAt + castsDone * 2f)
            { Debug.Log($"[auto] cast slot {castsDone}"); game.CombatPart.CastAbility(castsDone++); }
            // At most 5 jump requests, 5 s apart, and only while the ship is in the sector where
            // the last request was made. Once it arrives elsewhere, no further jumps are sent.
            if (JumpAt >= 0 && game.CombatPart != null && jumps < 5 && now >= nextJump && (jumpFrom == null || jumpFrom == game.SectorId))
            {
                // The nearest gate must be within 40 units of the ship.
                if (e >= JumpAt && game.NearestGate(out var g) && (g - game.ShipPosition).magnitude < 40f)
                {
                    jumps++; nextJump = now + 5f; jumpFrom = game.SectorId;
                    Debug.Log("[auto] jump");
                    game.CombatPart.RequestJump();
                }
            }
            // Secondary parts, opened and closed on a schedule.
            Window(game, e, DepotAt, ref depotStage, open => game.OpenDepot(open, DepotTab));
            Window(game, e, GalaxyAt, ref galaxyStage, open => game.OpenGalaxy(open));
            Window(game, e, GalaxyAgain, ref galaxyAgainStage, open => game.OpenGalaxy(open));

            // Rechecked every 2 s on the shared nextLeg timer.
            if (Follow != null && game.InWorld && now >= nextLeg)
            {
                nextLeg = now + 2f;
                if (game.NearestPilot(out var at, Follow))
                {
                    var from = game.ShipPosition;
                    var to = at - from;
                    // Example: a pilot 100 units away gives a destination 30 units short of them,
                    // 70 units along the line. Within 40 units the ship holds its course.
                    if (to.magnitude > 40f) // close on them, not onto them
                    {
                        var dest = at - to.normalized * 30f;
                        Debug.Log($"[auto] following {Follow} at ({at.x:F0}, {at.y:F0})");
                        game.SetCourse(dest.x, dest.y, World.CoursePhase.Travel);
                    }
                }
                else Debug.Log($"[auto] {Follow} not in view");
            }

            if (Seek && game.InWorld && now >= nextLeg)
            {
                nextLeg = now + 6f;
                // The shared leg counter alternates targets: odd values seek pilots and even
                // values seek creatures. Wander also advances this counter.
                bool pilots = SeekPilotsToo && (leg++ % 2 == 1);
                // If the preferred kind is not found, the other kind is tried.
                if ((pilots && game.NearestPilot(out var at)) || (!pilots && game.NearestCreature(out at))
                    || (!pilots ? game.NearestPilot(out at) : game.NearestCreature(out at)))
                {
                    // Approach just short of the thing rather than onto it, so a stale snapshot
                    // does not leave the ship overlapping it.
                    var from = game.ShipPosition;
                    var to = at - from;
                    // Within 25 units the destination is the ship's own position, which stops it.
                    var dest = to.magnitude > 25f ? at - to.normalized * 25f : from;
                    Debug.Log($"[auto] seek {(pilots ? "pilot" : "creature")} at ({at.x:F0}, {at.y:F0})");
                    game.SetCourse(dest.x, dest.y, World.CoursePhase.Travel);
                }
            }

            if (ShotDir != null && game.InWorld && shots < ShotCount)
            {
                // The first in-world call schedules the first shot. Files are named unity_00.png,
                // unity_01.png and so on, up to ShotCount.
                if (nextShot < 0) nextShot = now + ShotAt;
                if (now >= nextShot)
                {
                    nextShot = now + ShotEvery;
                    Directory.CreateDirectory(ShotDir);
                    var path = Path.Combine(ShotDir, $"unity_{shots:D2}.png");
                    ScreenCapture.CaptureScreenshot(path);
                    shots++;
                    Debug.Log($"[auto] screenshot {path}");
                }
            }

            // Here QuitAfter counts from sign-in. Resetting it ensures Quit is requested only
            // once, even if the application keeps running for a few more frames.
            if (QuitAfter > 0 && e >= QuitAfter)
            {
                Debug.Log("[auto] quitting");
                QuitAfter = -1f;
                Application.Quit();
            }
        }
    }
}
