/*
 * Renders an engine exhaust: a bendable plume cone on the plume shader, additive core and wash
 * glows, a nozzle ring for the ion style, and an optional point light. Update runs once per frame
 * with rising elapsed time. It eases throttle into intensity and drives two spring-damper states,
 * sweep for sideways bend and reach for length, from the gap between yaw and heading and from turn
 * rate, then feeds them to the shader and sprites. Given a ThrusterMotion, LeaveHaze places the
 * nozzle in world space and drops smoke puffs along the plume as it travels.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.Fx {

public sealed class Thruster {
    public readonly GameObject Object;
    /// <summary>
    /// The nozzle offset in ship-local space; X picks the side the plume folds toward, and both
    /// values are rotated by yaw to place smoke.
    /// </summary>
    public float ThreeLocalX;
    public float ThreeLocalZ;

    private const string DefaultAccent = "#1f7dff";
    private const string IonRing = "#2f9dff";
    private const string IonFlameCore = "#ffe6a8";
    private const string IonFlameEdge = "#ff6a1c";

    /// <summary>
    /// The base plume diameter at zero throttle, and also the point along the plume where smoke
    /// puffs start.
    /// </summary>
    private const float SmokeFrom = 0.55f;
    /// <summary>
    /// Both springs are underdamped: 12 / (2 * sqrt 90) is about 0.63 and 9 / (2 * sqrt 60) about
    /// 0.58, so sweep and reach overshoot slightly before settling.
    /// </summary>
    private const float SweepStiffness = 90;
    private const float SweepDamping = 12;
    private const float ReachStiffness = 60;
    private const float ReachDamping = 9;
    /// <summary>
    /// Seconds of turn rate fed into the sweep target; also reused as the wobble gain from fold.
    /// </summary>
    private const float TurnLag = 0.3f;

    private static readonly int OpacityId = Shader.PropertyToID("_Opacity");
    private static readonly int BendId = Shader.PropertyToID("_Bend");
    private static readonly int FoldId = Shader.PropertyToID("_Fold");
    private static readonly int WobbleId = Shader.PropertyToID("_Wobble");
    private static readonly int TimeId = Shader.PropertyToID("_PlumeTime");

    private readonly float flameSize;
    private readonly ThrusterStyle style;
    private readonly Transform plume;
    private readonly Material plumeMaterial;
    private readonly Mesh plumeMesh;
    private readonly FxSprite core;
    private readonly FxSprite wash;
    private readonly FxSprite ring;
    private readonly Light light;
    private readonly Color accent;
    private readonly float plumeLength;
    private readonly Material coreMaterial;
    private readonly Material washMaterial;
    private readonly Material ringMaterial;

    private float intensity;
    private float sweep;
    private float sweepVel;
    /// <summary>
    /// Kept above zero so the plume's z scale never collapses.
    /// </summary>
    private float reach = 0.001f;
    private float reachVel;
    private float fold;
    private float lastYaw;
    private float lastX;
    private float lastZ;
    private float travelled;
    private bool placed;
    /// <summary>
    /// Negative until the first Update, which then assumes a 1/60 s step.
    /// </summary>
    private float lastElapsed = -1;

    public Thruster(Transform parent, float flameSize, string accentHex = DefaultAccent, bool lit = true,
        ThrusterStyle style = ThrusterStyle.Plain) {
        this.flameSize = flameSize;
        this.style = style;
        bool ion = style == ThrusterStyle.Ion;
        // Ion thrusters use the orange flame edge as accent, while their wash and light take the
        // blue ring colour instead.
        if (ion) accentHex = IonFlameEdge;

        accent = FxColor.Linear(accentHex);
        // Example: flameSize 2 gives a length of 6.8 for plain and 8.4 for ion.
        plumeLength = flameSize * (ion ? 4.2f : 3.4f);

        Object = new GameObject("Thruster");
        Object.transform.SetParent(parent, false);

        Transform space = new GameObject("Plume Space").transform;
        space.SetParent(Object.transform, false);
        // Mirrors the plume along x, so the bend values written in Update act in this mirrored
        // space.
        space.localScale = new Vector3(-1, 1, 1);

        plumeMaterial = new Material(FxGlobals.PlumeShader) {
            name = "Fx Plume",
            hideFlags = HideFlags.DontSave,
            renderQueue = FxGlobals.Queue(5)
        };
        // Plain: the core is whitened accent, ion: the inner flame is warm.
        Color core = ion ? FxColor.Linear(IonFlameCore) : FxColor.Lerp(Color.white, accent, 0.45f);
        plumeMaterial.SetVector("_CoreColour", core);
        plumeMaterial.SetVector("_EdgeColour", accent);
        plumeMaterial.SetFloat(WobbleId, flameSize * 0.12f);
        if (FxGlobals.Low) plumeMaterial.EnableKeyword("_FX_LOW");

        float tip = ion ? 0.24f : 0.34f;
        // The cone widens from 5% of flameSize at the nozzle to the tip radius over plumeLength,
        // so reach acts as a length factor.
        plumeMesh = FxMeshes.PlumeCone(flameSize * 0.05f, flameSize * tip, plumeLength, 14, 10);

        GameObject plumeObject = new GameObject("Plume");
        plume = plumeObject.transform;
        plume.SetParent(space, false);
        plumeObject.AddComponent<MeshFilter>().sharedMesh = plumeMesh;
        MeshRenderer plumeRenderer = plumeObject.AddComponent<MeshRenderer>();
        plumeRenderer.sharedMaterial = plumeMaterial;
        plumeRenderer.shadowCastingMode = ShadowCastingMode.Off;
        plumeRenderer.receiveShadows = false;
        plumeRenderer.lightProbeUsage = LightProbeUsage.Off;

        coreMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 0, true, true, false, false, 0.9f);
        washMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 0, true, true, false, false, 0.9f);
        this.core = new FxSprite("Core", Object.transform, coreMaterial, null, true);
        this.core.SetColour(FxColor.Linear("#e9fbff"), 0.95f);

        Color washTint = FxColor.Lerp(FxColor.Linear(ion ? IonRing : accentHex), Color.white, 0.25f);
        wash = new FxSprite("Wash", Object.transform, washMaterial, null, true);
        wash.SetColour(washTint, ion ? 0.45f : 0.6f);
        wash.Transform.localPosition = new Vector3(0, 0, -flameSize * 0.12f);

        if (ion) {
            ringMaterial = FxMaterials.Sprite(FxTextures.Nozzle, FxBlend.Additive, 20, true, false, false, false, 0.9f);
            ring = new FxSprite("Ring", Object.transform, ringMaterial, null, true);
            ring.SetColour(FxColor.Linear(IonRing), 1);
            ring.Transform.localPosition = new Vector3(0, 0, -flameSize * 0.08f);
        }

        // No light is made on the low setting; the light starts dark and Update sets its
        // intensity.
        if (lit && !FxGlobals.Low) {
            light = new GameObject("Spill").AddComponent<Light>();
            light.transform.SetParent(Object.transform, false);
            light.type = LightType.Point;
            light.color = FxColor.Srgb(ion ? IonRing : accentHex);
            light.range = flameSize * 9;
            light.intensity = 0;
            light.shadows = LightShadows.None;
        }
    }

    public void Update(float throttle, float elapsed, float phase = 0, ThrusterMotion? motion = null) {
        // The step comes from elapsed, clamped to 1/240 to 1/20 s, so a 0.2 s hitch counts as
        // 0.05.
        float dt = lastElapsed < 0 ? 1 / 60f : Mathf.Clamp(elapsed - lastElapsed, 1 / 240f, 1 / 20f);
        lastElapsed = elapsed;

        float target = Mathf.Clamp01(throttle);
        // Intensity rises fast and falls slowly: from 0 at full throttle it goes 0.25, then
        // 0.4375, while on release it closes only 8% of the gap each call.
        intensity = Mathf.Lerp(intensity, target, target > intensity ? 0.25f : 0.08f);

        // Which way the exhaust swings and how much of the ship it bites into,
        // derived from the unlagged heading against the rendered yaw.
        float bite = 0;
        // fleeLag is -1 to 1 and bite is 0 to 1.
        float fleeLag = 0;
        float turn = 0;
        if (motion != null) {
            ThrusterMotion m = motion.Value;
            // Turn rate needs a previous yaw, which exists only once LeaveHaze has set placed.
            if (placed) turn = (float) Rules.AngleDelta(lastYaw, m.Yaw) / dt;
            lastYaw = m.Yaw;
            if (target > 0.02f) {
                // The angle between facing and travel, in radians as Mathf.Sin takes: 90 degrees
                // gives fleeLag -1 and bite 0.5, and 180 gives fleeLag about 0 and bite 1. Below
                // 2% throttle, both stay 0.
                float delta = (float) Rules.AngleDelta(m.Yaw, m.Heading);
                fleeLag = -Mathf.Sin(delta);
                bite = (1 - Mathf.Cos(delta)) * 0.5f;
            }
        }
        // fold eases toward bite by dt * 6 per step, capped at a full jump.
        fold = Mathf.Lerp(fold, bite, Mathf.Min(1, dt * 6));

        // A turn drags the plume the way the ship came.
        float lateral = Mathf.Abs(ThreeLocalX) > flameSize * 0.2f ? Mathf.Sign(ThreeLocalX) : 0;
        // The side is plus or minus 1 only when the nozzle sits more than 0.2 flameSize off the
        // centreline. Turn contributes at most plus or minus 1: 2 rad/s times 0.3 gives 0.6.
        float want = fleeLag + lateral * fold * 0.7f + Mathf.Clamp(turn * TurnLag, -1, 1);

        // Semi-implicit Euler: velocity updates first, and the new velocity moves sweep, which is
        // then clamped to plus or minus 1.4 while its velocity is left as it is.
        sweepVel += ((want - sweep) * SweepStiffness - sweepVel * SweepDamping) * dt;
        sweep = Mathf.Clamp(sweep + sweepVel * dt, -1.4f, 1.4f);

        float t = elapsed + phase;
        // The two sines keep flicker between 0.8 and 1.0.
        float flicker = 0.9f + Mathf.Sin(t * 34) * 0.06f + Mathf.Sin(t * 61) * 0.04f;
        float level = intensity * flicker;

        // Folding back shortens the sheet as well as turning it.
        float wantReach = level * (1 - fold * 0.5f) * (1 - Mathf.Abs(sweep) * 0.2f);
        // Example: level 1, fold 0.5 and sweep 0 want a reach of 0.75.
        reachVel += ((wantReach - reach) * ReachStiffness - reachVel * ReachDamping) * dt;
        reach = Mathf.Max(0.001f, reach + reachVel * dt);

        // Width never drops below 0.55, and at level 1 a full fold gives 1.6 against 1.0.
        float diameter = (SmokeFrom + level * 0.45f) * (1 + fold * 0.6f);
        plume.localScale = new Vector3(diameter, diameter, reach);

        // One endpoint is fixed on the ship and the other dragged by the
        // bending.
        float tailX = sweep * plumeLength * reach * 0.85f;
        // tailX is in scaled units; sweep 1, length 6.8 and reach 1 give 5.78. Dividing by
        // diameter undoes the plume's x scale.
        plumeMaterial.SetFloat(BendId, tailX / diameter);
        plumeMaterial.SetFloat(FoldId, fold);
        // Wobble grows with fold and with sweep speed, the latter capped at 4.
        plumeMaterial.SetFloat(WobbleId, flameSize * (0.12f + fold * TurnLag + Mathf.Min(Mathf.Abs(sweepVel), 4) * 0.05f));
        // The time handed to the shader wraps every 1000.
        plumeMaterial.SetFloat(TimeId, t % 1000);
        plumeMaterial.SetFloat(OpacityId, intensity * 0.95f);

        // The glows scale with level, so they vanish at zero throttle.
        float flameDiameter = level * flameSize;
        float coreDiameter = flameDiameter * 0.42f;
        wash.SetScale(flameDiameter, flameDiameter);
        if (light != null) light.intensity = WorldSpace.ThreeLightToUnity(intensity * flameSize * 2.2f);

        if (ring != null) {
            float r = flameSize * (0.85f + level * 0.2f);
            ring.SetScale(r, r);
            ring.Opacity = 0.75f + intensity * 0.25f;
            // Ion cores are 30% smaller than plain ones.
            coreDiameter *= 0.7f;
        }
        core.SetScale(coreDiameter, coreDiameter);

        // Ion thrusters stay active even at idle because they have a ring; plain ones are hidden
        // below 0.01 intensity.
        bool any = ring != null || intensity > 0.01f;
        if (Object.activeSelf != any) Object.SetActive(any);

        // Runs even while hidden, so nozzle tracking stays current.
        if (motion != null) LeaveHaze(motion.Value, reach, tailX);
    }

    private void LeaveHaze(ThrusterMotion motion, float reachNow, float tailOffset) {
        float sin = Mathf.Sin(motion.Yaw);
        float cos = Mathf.Cos(motion.Yaw);
        float x = ThreeLocalX;
        float z = ThreeLocalZ;
        // Rotates the local offset by yaw and adds the ship position; at yaw 0 the nozzle is
        // simply (X + x, Z + z).
        float nozzleX = motion.X + x * cos + z * sin;
        float nozzleZ = motion.Z - x * sin + z * cos;

        // The first call only records the nozzle, so no distance is counted from the origin.
        if (!placed) {
            placed = true;
            lastX = nozzleX;
            lastZ = nozzleZ;
            return;
        }
        float movedX = nozzleX - lastX;
        float movedZ = nozzleZ - lastZ;
        lastX = nozzleX;
        lastZ = nozzleZ;
        float moved = Mathf.Sqrt(movedX * movedX + movedZ * movedZ);

        // A respawn is not travel.
        if (moved > flameSize * 40) { travelled = 0; return; }
        // A move over 40 flameSize resets travelled. The last position is already updated, so with
        // no smoke sink or low intensity the call skips emitting and builds up no distance.
        if (motion.Smoke == null || intensity < 0.05f) return;

        travelled += moved;

        // Example: flameSize 2 gives one puff every 2.4 units, shrinking to 1.32 at full fold.
        float interval = flameSize * 1.2f * (1 - fold * 0.45f);
        if (travelled < interval) return;

        float back = plumeLength * reachNow;
        // The vector from nozzle to the plume's current tail in world axes; normalised and scaled
        // to 1.8 flameSize, it goes to each puff as its push.
        float dx = tailOffset * cos - back * sin;
        float dz = -tailOffset * sin - back * cos;
        float magnitude = Mathf.Max(Mathf.Sqrt(dx * dx + dz * dz), 1e-6f);
        float power = flameSize * 1.8f;
        float waveX = dx / magnitude * power;
        float waveZ = dz / magnitude * power;
        float puff = flameSize * (0.7f + reachNow * 0.5f);

        int emitted = 0;
        // At most six puffs per call; leftover distance carries to later calls.
        while (travelled >= interval && emitted < 6) {
            travelled -= interval;
            emitted++;
            // t spans 0.55 to 1.1 of the plume, so puffs start past the midpoint and can land
            // slightly beyond the tail.
            float t = SmokeFrom + Random.value * SmokeFrom;
            // Along the plume as it stands now.
            float along = tailOffset * t * t;
            // The sideways offset grows with t squared, following the bend, while the distance
            // back grows linearly.
            float trail = -back * t;
            float wx = nozzleX + along * cos + trail * sin;
            float wz = nozzleZ - along * sin + trail * cos;
            motion.Smoke.Puff(wx, wz, accent, puff, waveX, waveZ);
        }
    }

    /// <summary>
    /// Disposes the materials and mesh made here, then the object tree.
    /// </summary>
    public void Destroy() {
        FxGlobals.Kill(plumeMaterial);
        FxGlobals.Kill(plumeMesh);
        FxGlobals.Kill(coreMaterial);
        FxGlobals.Kill(washMaterial);
        FxGlobals.Kill(ringMaterial);
        FxGlobals.Kill(Object);
    }
}

}
