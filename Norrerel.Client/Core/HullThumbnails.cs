using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Norrerel.Client.Fx;
using Norrerel.Client.UI;
using Norrerel.Client.World;
using Norrerel.Shared;

namespace Norrerel.Client.Core
{
    /// A hull's portrait, made once and kept.
    ///
    /// The selected hull is staged in a secluded corner of the world: a
    /// second spawn of the ship, held still, seen by a camera that is asked
    /// exactly once. The render target is made and disposed right around that
    /// one render; portraits are plain Texture2D.
    public sealed class HullThumbnails : IHullThumbnails, IDisposable
    {
        // The stage is far below the world, so nothing from it can reach
        // into a picture.
        static readonly Vector3 Stage = new Vector3(0f, -5000f, 0f);

        const int PicW = 320, PicH = 220;
        const float Pitch = 57f;            // the stand's degrees of tilt...
        const float Turn = 215f;            // ...and the turn that shows the prow
        const float Fov = 36f;              // a touch telephoto: the hull is the picture
        const int Layer = 31;               // the stage's own layer

        // The turning picture: its own render texture, turned at a fixed rate.
        const int SpinW = 720, SpinH = 400;
        const float SpinRate = 24f;

        readonly ModelLibrary models;
        SpinStage spin;
        float spinAngle;
        readonly Dictionary<string, Texture2D> ready = new Dictionary<string, Texture2D>();

        public HullThumbnails(ModelLibrary models) { this.models = models; }

        // The config fields the picture depends on.
        static string KeyOf(ShipConfig ship)
        {
            // Id is not part of the key, so ships with the same model, scale and yaw share one
            // portrait, named after whichever ship drew it first.
            return ship.Model + "|" + ship.ModelScale + "|" + ship.ModelYaw;
        }

        public bool TryGetNow(ShipConfig ship, out Texture2D picture)
        { return ready.TryGetValue(KeyOf(ship), out picture); }

        // A synchronous render cannot suspend: the callback fires before
        // Request returns.
        public void Request(ShipConfig ship, Action<Texture2D> done)
        {
            string key = KeyOf(ship);
            Texture2D pic;
            // A failed Draw caches null too, so it is not retried, and TryGetNow then returns true
            // with a null picture.
            if (!ready.TryGetValue(key, out pic))
            {
                pic = Draw(ship);
                ready[key] = pic;
            }
            // done is called synchronously, with null when the draw failed.
            if (done != null) done(pic);
        }

        Texture2D Draw(ShipConfig ship)
        {
            GameObject stage = null, camObj = null;
            RenderTexture target = null;
            var owned = new List<Material>();   // the pass' materials, destroyed below
            try
            {
                stage = new GameObject("Hull Picture");
                stage.transform.position = Stage;
                var hull = models.Spawn(ship.Model, null);
                hull.transform.SetParent(stage.transform, false);
                hull.transform.localScale *= (float)ship.ModelScale;
                hull.transform.localRotation =
                    Quaternion.Euler(0f, -(float)ship.ModelYaw * Mathf.Rad2Deg + Turn, 0f);
                // The hull's glTF materials are converted; the copies are owned here.
                GltfMaterials.Convert(hull, delegate(string _, Material copy) { owned.Add(copy); });

                // The picture camera is drawn for ITS layer and nothing else.
                foreach (var t in stage.GetComponentsInChildren<Transform>(true))
                    t.gameObject.layer = Layer;

                // The hull's own footprint, not its pivot: a mesh that does not
                // rest on its pivot would otherwise be framed off-centre.
                var local = HullLook.LocalBounds(stage.transform, hull);
                Vector3 centre = stage.transform.TransformPoint(local.center);
                float radius = local.size.magnitude * 0.5f;
                // Far enough for the whole hull at the full vertical field...
                float dist = radius / Mathf.Sin(Fov * Mathf.Deg2Rad * 0.5f) * 0.68f;

                camObj = new GameObject("Hull Picture Camera");
                var cam = camObj.AddComponent<Camera>();
                // Disabled, so it draws only when Grab calls Render, never once per frame.
                cam.enabled = false;                        // on demand only
                // int.MinValue has only bit 31 set, so this mask is 1 << Layer; changing Layer
                // without changing this mask leaves the camera seeing nothing.
                cam.cullingMask = int.MinValue;             // Layer 31 only
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
                cam.fieldOfView = Fov;
                // 320 / 220 ≈ 1.45, matching the target's shape.
                cam.aspect = (float)PicW / PicH;
                cam.nearClipPlane = Mathf.Max(0.01f, radius * 0.05f);
                // At about 2.2 radii from the centre, 20 radii leaves the whole hull well inside
                // the far plane.
                cam.farClipPlane = radius * 20f;
                Vector3 rel = WorldSpace.ToUnity(
                    0f,
                    Mathf.Sin(Pitch * Mathf.Deg2Rad) * dist,
                    Mathf.Cos(Pitch * Mathf.Deg2Rad) * dist);
                cam.transform.position = centre + rel;
                cam.transform.LookAt(centre);

                // Pipeline AA off: it would smear the alpha against the clear
                // colour. Two renders: one with post-processing glow, one
                // matte; the matte's alpha unpremultiplies the glowing one.
                var urpCam = camObj.AddComponent<UniversalAdditionalCameraData>();
                urpCam.antialiasing = AntialiasingMode.None;
                target = new RenderTexture(PicW, PicH, 24, RenderTextureFormat.ARGB32,
                    RenderTextureReadWrite.sRGB) { antiAliasing = 4 };
                cam.targetTexture = target;

                urpCam.renderPostProcessing = true;         // with glow
                var withGlow = Grab(cam, target);
                urpCam.renderPostProcessing = false;        // glow-free matte
                var matte = Grab(cam, target);

                var px = withGlow.GetPixels32();
                var mx = matte.GetPixels32();
                for (int i = 0; i < px.Length; i++)
                {
                    byte a = mx[i].a;
                    // Where the matte is empty the pixel becomes fully transparent black, which
                    // also keeps the division below off a zero alpha.
                    if (a == 0) { px[i] = new Color32(0, 0, 0, 0); continue; }
                    // Scales colour up by the matte's coverage. For example, with a = 128 and r =
                    // 64, s ≈ 1.99 and r becomes 128. Glow can push the result past 255, hence the
                    // clamp.
                    float s = 255f / a;
                    px[i] = new Color32(Clamp(px[i].r * s), Clamp(px[i].g * s), Clamp(px[i].b * s), a);
                }
                // Only the glowing texture survives; it is owned by the cache and destroyed in
                // Dispose.
                UnityEngine.Object.Destroy(matte);
                withGlow.SetPixels32(px);
                // Marking the texture no longer readable drops its CPU copy; GetPixels on the
                // cached portrait will not work after this.
                withGlow.Apply(false, true);
                withGlow.name = "Hull Picture " + ship.Id;
                return withGlow;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[depot] no picture for " + ship.Model + ": " + e.Message);
                return null;
            }
            finally
            {
                // Release frees the GPU memory at once; Destroy of the object itself is deferred.
                if (target != null) { target.Release(); UnityEngine.Object.Destroy(target); }
                if (camObj != null) UnityEngine.Object.Destroy(camObj);
                foreach (var m in owned) UnityEngine.Object.Destroy(m);
                // Destroy only takes effect at the end of the frame; deactivating first keeps the
                // stage out of any render until then.
                if (stage != null) { stage.SetActive(false); UnityEngine.Object.Destroy(stage); }
            }
        }

        // The shared grab: render, then hand a readable copy off the target.
        static Texture2D Grab(Camera cam, RenderTexture target)
        {
            cam.Render();
            // ReadPixels reads from RenderTexture.active, so the target is made active and the
            // previous one is restored afterwards.
            var prev = RenderTexture.active;
            RenderTexture.active = target;
            var pic = new Texture2D(PicW, PicH, TextureFormat.RGBA32, false, false);
            pic.ReadPixels(new Rect(0, 0, PicW, PicH), 0, 0);
            pic.Apply(false);
            RenderTexture.active = prev;
            return pic;
        }

        static byte Clamp(float v) { return (byte)Mathf.Clamp(Mathf.RoundToInt(v), 0, 255); }

        // The turning picture. Only one stand exists at a time; asking for the
        // same hull and skin again keeps it and only updates its liveness check.
        public Texture Spin(ShipConfig ship, Func<bool> alive, string skin = null)
        {
            // The key is taken from the skinned ship, and the skin is added to it, so a change of
            // skin builds a new stand.
            ship = Rules.SkinnedHull(ship, skin, delegate(string path) { return models.Find(path) != null; });
            string key = KeyOf(ship) + "|" + skin;
            if (spin != null && spin.Key == key) { spin.Alive = alive; return spin.Target; }
            // Only one stand exists: any previous one is disposed before the new one is built.
            StopSpin();
            try
            {
                spin = new SpinStage(this, ship, key, alive, skin);
                return spin.Target;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[depot] no turning picture for " + ship.Model + ": " + e.Message);
                StopSpin();
                return null;
            }
        }

        void StopSpin()
        {
            if (spin != null) spin.Dispose();
            spin = null;
        }

        // Stops the turning picture and destroys every cached portrait.
        public void Dispose()
        {
            StopSpin();
            foreach (var pic in ready.Values)
                if (pic != null) UnityEngine.Object.Destroy(pic);
            ready.Clear();
        }

        sealed class SpinStage : IDisposable
        {
            public readonly string Key;
            public readonly RenderTexture Target;
            public Func<bool> Alive;
            readonly HullThumbnails owner;
            readonly GameObject root;
            readonly GameObject camObject;
            readonly Transform turn;
            readonly float yaw;
            readonly List<Material> owned = new List<Material>();  // the pass' copies, destroyed below

            public SpinStage(HullThumbnails owner, ShipConfig ship, string key, Func<bool> alive, string skin)
            {
                this.owner = owner;
                Key = key;
                Alive = alive;
                try
                {
                    root = new GameObject("Hull Stand");
                    root.transform.position = Stage + new Vector3(500f, 0f, 0f);   // beside, not under, the still one
                    turn = new GameObject("Turn").transform;
                    turn.SetParent(root.transform, false);
                    var hull = owner.models.Spawn(ship.Model, null);
                    hull.transform.SetParent(turn, false);
                    hull.transform.localScale *= (float)ship.ModelScale;
                    yaw = -(float)ship.ModelYaw * Mathf.Rad2Deg + Turn;
                    GltfMaterials.Convert(hull, delegate(string _, Material copy) { owned.Add(copy); });
                    // The chosen skin goes over the converted materials.
                    owner.models.ApplySkin(hull, skin);

                    // Centre the mesh on the turning stand.
                    Bounds b = HullLook.LocalBounds(turn, hull);
                    // Puts the bounds centre on the turn's pivot, so the hull spins about its
                    // middle rather than its model origin.
                    hull.transform.localPosition -= new Vector3(b.center.x, b.center.y, b.center.z);

                    // Measured about the turning axis: the plan-view diagonal or
                    // the height, whichever is larger, so the camera clears the
                    // hull at every angle.
                    Vector2 plan = new Vector2(b.size.x, b.size.z);
                    // An 8 × 2 × 4 hull has a plan diagonal of about 8.94, giving 4.47; half its
                    // height is 1, so the radius is 4.47.
                    float radius = Mathf.Max(plan.magnitude * 0.5f, b.size.y * 0.5f);

                    foreach (var t in root.GetComponentsInChildren<Transform>(true))
                        t.gameObject.layer = Layer;

                    // 720 / 400 = 1.8; this must match SpinW / SpinH.
                    const float content = 1.8f;                 // 720x400 panels only
                    // 0.62 brings this camera a little closer than Draw's 0.68.
                    float dist = radius / Mathf.Sin(Fov * Mathf.Deg2Rad * 0.5f) * 0.62f;
                    Vector3 centre = root.transform.position;

                    camObject = new GameObject("Hull Stand Camera");
                    var cam = camObject.AddComponent<Camera>();
                    // Left enabled, unlike Draw's camera, so it renders into Target every frame.
                    cam.cullingMask = int.MinValue;             // Layer 31 only, same as the still stage
                    cam.clearFlags = CameraClearFlags.SolidColor;
                    cam.backgroundColor = Color.black;
                    cam.fieldOfView = Fov;
                    cam.aspect = content;
                    cam.nearClipPlane = Mathf.Max(0.01f, radius * 0.05f);
                    cam.farClipPlane = radius * 20f;
                    Vector3 rel = WorldSpace.ToUnity(
                        0f,
                        Mathf.Sin(Pitch * Mathf.Deg2Rad) * dist,
                        Mathf.Cos(Pitch * Mathf.Deg2Rad) * dist);
                    cam.transform.position = centre + rel;
                    cam.transform.LookAt(centre);

                    var urpCam = camObject.AddComponent<UniversalAdditionalCameraData>();
                    urpCam.antialiasing = AntialiasingMode.None;        // see Draw(): AA smears against the clear colour
                    urpCam.renderPostProcessing = true;                 // the stand glows when the hull does
                    Target = new RenderTexture(SpinW, SpinH, 24, RenderTextureFormat.ARGB32,
                        RenderTextureReadWrite.sRGB) { antiAliasing = 4 };
                    Target.name = "Hull Stand " + ship.Id;
                    cam.targetTexture = Target;

                    // The driver lives on the camera object, so disposing the stand also stops its
                    // ticks.
                    camObject.AddComponent<SpinDriver>().Stage = this;
                    Pose();
                }
                catch
                {
                    // Fields not yet built are null here; Dispose checks each before use.
                    Dispose();
                    throw;
                }
            }

            public void Tick(float dt)
            {
                bool alive;
                // A liveness check that throws counts as dead.
                try { alive = Alive != null && Alive(); } catch { alive = false; }
                // Only the current stand stops the spin, so a stale stand cannot tear down its
                // successor.
                if (!alive) { if (owner.spin == this) owner.StopSpin(); return; }
                // The angle lives on the owner, not the stand, so a replacement stand carries on
                // from the same heading. The modulo keeps it within [0, 360) for non-negative dt.
                owner.spinAngle = (owner.spinAngle + SpinRate * dt) % 360f;
                Pose();
            }

            void Pose() { turn.localRotation = Quaternion.Euler(0f, yaw + owner.spinAngle, 0f); }

            public void Dispose()
            {
                if (camObject != null) UnityEngine.Object.Destroy(camObject);
                if (Target != null) { Target.Release(); UnityEngine.Object.Destroy(Target); }
                foreach (var m in owned) UnityEngine.Object.Destroy(m);
                // root deactivated so its renderers stop being drawn BEFORE destruction.
                if (root != null) { root.SetActive(false); UnityEngine.Object.Destroy(root); }
            }
        }

        // The stand's turner: advances the turn every frame on unscaled time.
        sealed class SpinDriver : MonoBehaviour
        {
            public HullThumbnails.SpinStage Stage;
            /// <summary>
            /// Unscaled time keeps the stand turning while Time.timeScale is 0.
            /// </summary>
            void Update() { if (Stage != null) Stage.Tick(Time.unscaledDeltaTime); }
        }
    }
}
