using Norrerel.Client.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.World
{
    /// <summary>The scene's standing lights: flat ambient 1.5 in 0x43597a, key 2.4 with soft
    /// shadows, rim 1.1, bounce 0.6 from below and a front fill 0.6. The ambient and the bounce
    /// are pulled toward the hue of the system's own sky, so a ship is lit by where she's flying.
    /// RenderSettings are one global, so the active system's sky is the one lit.</summary>
    [ExecuteAlways] public class SceneLights : MonoBehaviour
    {
        public static readonly Color Ambient = Hex(0x43597a), Bounce = Hex(0x2f7d8f);
        public const float AmbientIntensity = 1.5f;
        /// <summary>
        /// Fractions of the way toward the sky tint: 0.35 for the ambient and 0.55 for the bounce.
        /// </summary>
        const float SkyPullAmbient = 0.35f, SkyPullBounce = 0.55f;
        public Light key, rim, bounce, front;
        // Alpha 0 means no system sky.
        public Color sky = new Color(0, 0, 0, 0);

        void OnEnable()
        {
            // A prefab saved before front existed reloads with the slot empty: backfill it.
            if (front == null) front = MakeFront(transform);
            // A sky with alpha 0 passes null, which restores the plain Ambient and Bounce.
            SetSky(sky.a > 0 ? sky : (Color?)null);
        }

        public static SceneLights Create(Transform parent)
        {
            var go = new GameObject("Lights");
            go.transform.SetParent(parent, false);
            var l = go.AddComponent<SceneLights>();
            // Positions and intensities are given in the same units as WorldSpace.ToUnity and
            // ThreeLightToUnity, and converted inside MakeLight.
            l.key = MakeLight(go.transform, "Key", Hex(0xdceaff), 2.4f, new Vector3(-60, 120, 70));
            l.rim = MakeLight(go.transform, "Rim", Hex(0xff8a5c), 1.1f, new Vector3(80, 40, -90));
            l.bounce = MakeLight(go.transform, "Bounce", Bounce, 0.6f, new Vector3(20, -80, 10));
            l.key.shadows = LightShadows.Soft;
            // The front fill lifts the undersides the key leaves dark.
            if (l.front == null) l.front = MakeFront(go.transform);
            return l;
        }

        /// <summary>The front fill light.</summary>
        static Light MakeFront(Transform parent) =>
            MakeLight(parent, "Front", Hex(0xfff4e6), 0.6f, new Vector3(0, 120, 50));

        static Light MakeLight(Transform parent, string name, Color c, float threeIntensity, Vector3 threePos)
        {
            var light = new GameObject(name).AddComponent<Light>();
            light.transform.SetParent(parent, false);
            light.type = LightType.Directional;
            light.color = c;
            light.intensity = WorldSpace.ThreeLightToUnity(threeIntensity);
            light.shadows = LightShadows.None;
            var toLight = WorldSpace.ToUnity(threePos[0], threePos[1], threePos[2]);
            // A directional light shines along its forward, so forward points away from the
            // light's position.
            light.transform.rotation = Quaternion.LookRotation(-toLight.normalized, Vector3.up);
            return light;
        }

        /// <summary>The sky pull. RenderSettings are one global, so the active system's sky is
        /// the one lit.</summary>
        public void SetSky(Color? skyColour)
        {
            var ambient = Ambient;
            var bounceColour = Bounce;
            if (skyColour is { } c)
            {
                Color.RGBToHSV(c, out float h, out float s, out _);
                // Hue and saturation only, the ambient's value kept.
                ambient = Color.Lerp(ambient, Tint(h, s, Ambient), SkyPullAmbient);
                bounceColour = Color.Lerp(bounceColour, Tint(h, s, Bounce), SkyPullBounce);
            }
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = ambient * WorldSpace.ThreeLightToUnity(AmbientIntensity);
            // bounce is still null when OnEnable runs inside Create, before the lights are made.
            if (bounce != null) bounce.color = bounceColour;
        }

        static Color Tint(float h, float s, Color reference)
        {
            Color.RGBToHSV(reference, out _, out _, out var v);
            // Saturation is boosted by 1.2 and capped at 1, so 0.5 becomes 0.6. The value comes
            // from the reference colour.
            return Color.HSVToRGB(h, Mathf.Min(1, s * 1.2f), v);
        }

        static Color Hex(int rgb) =>
            new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f);
    }
}
