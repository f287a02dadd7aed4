/*
 * Owns every background piece for the current sector and keeps them in step with the camera. Build
 * creates the pieces once from the library. Apply(sectorId) or Apply(look) then either shows the
 * ground, or shows the backdrop picture with its colours harmonised into the palette, and starts
 * asynchronous preview and full-picture loads when the picture is not yet decoded. Those load
 * callbacks act only while their look is still Current. UpdateCover decides from ground and
 * backdrop visibility whether stars, nebula and background mode show. Tick runs every LateUpdate,
 * and the execution order of 1000 places it after scripts with a lower order.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Norrerel.Client.Fx;

namespace Norrerel.Client.World
{
    /// <summary>The whole background: local nebula, backdrop plate or PlanetGround,
    /// starfield, sector wall, magic zone, both depth fields. Build → Apply(sectorId)
    /// when the player arrives → LateUpdate every frame.</summary>
    [DefaultExecutionOrder(1000)]
    public sealed class SectorEnvironment : MonoBehaviour
    {
        /// <summary>On forces the low tier, Off never uses it, Auto uses it at
        /// quality level 0.</summary>
        public enum LowTierMode { Auto, Off, On }

        /// <summary>
        /// Build throws when no library is set, so Awake builds only when one is already assigned.
        /// Start calls Build again, which does nothing after a successful build.
        /// </summary>
        void Awake()
        {
            if (library != null) Build();
        }

        void Start()
        {
            Build();
            // The start sector applies only if nothing else has applied a sector before Start
            // runs.
            if (!string.IsNullOrEmpty(startSector) && Current == null) Apply(startSector);
        }

        public string startSector = "";

        public EnvironmentLibrary library;

        /// <summary>Camera the background follows. null → Camera.main.</summary>
        public Camera targetCamera;

        /// <summary>Point the nebula centres on. null → the camera.</summary>
        public Transform follow;

        /// <summary>Optional: receives the sector's sky colour.</summary>
        public SceneLights lights;

        /// <summary>Optional. Dimmed while a backdrop shows, hidden over ground.</summary>
        public Starfield starfield;

        public LowTierMode lowTier = LowTierMode.Auto;

        /// <summary>
        /// Read once by Build into ToneCompensation, so changes made after the build have no
        /// effect.
        /// </summary>
        public float sceneCap;

        /// <summary>Star intensity while a backdrop fills the sky.</summary>
        public const float StarTransmission = 0.14999998f;

        /// <summary>
        /// Set at the start of each Apply. The load callbacks compare it by reference to tell
        /// whether their sector is still current.
        /// </summary>
        public SectorLook Current { get; private set; }

        /// <summary>Raised when the full backdrop picture arrives.</summary>
        public event Action PictureChanged;

        /// <summary>The ground beneath a sector that has one. Active while Current.Ground != null.</summary>
        public PlanetGround Ground => ground;

        public Nebula Sky => nebula;

        /// <summary>Depth field matching the current sector.</summary>
        public DepthField Depth => Current != null && Current.DeepSpace ? deepField : depthField;

        Nebula nebula;
        Backdrop backdrop;
        PlanetGround ground;
        DepthField depthField;
        DepthField deepField;
        SectorWall wall;
        MagicZone zone;
        BaseRing baseRing;
        BaseStation station;
        ToneCompensation tone;

        bool built;
        /// <summary>
        /// Nullable so that the first ApplyTier always sets the keyword, because null never equals
        /// true or false.
        /// </summary>
        bool? low;
        GlobalKeyword lowKeyword;

        /// <summary>Idempotent.</summary>
        public void Build()
        {
            if (built) return;
            if (library == null)
                throw new Exception("[env] SectorEnvironment needs an EnvironmentLibrary");
            // Published as the static active library as soon as the environment is built.
            EnvironmentLibrary.Active = library;
            lowKeyword = GlobalKeyword.Create("VS_ENV_LOW");

            bool isLow = IsLow();
            tone = new ToneCompensation(library.toneInverseBuild) { SceneCap = sceneCap };
            // The nebula resolution is fixed by the tier at build time. Later tier changes only
            // toggle the shader keyword.
            nebula = new Nebula(transform, library.nebula, isLow ? 512 : 1024);
            backdrop = new Backdrop(transform, library.backdrop);
            ground = new PlanetGround(transform, library.planetGround);
            depthField = new DepthField(transform, library.depthStars, library.depthRocks);
            deepField = new DepthField(transform, library.depthStars, library.depthRocks,
                                       DepthField.Profile.Deep);
            // The deep field starts hidden, and Apply picks which of the two fields shows.
            deepField.SetVisible(false);
            wall = new SectorWall(transform, library.sectorWall);
            zone = new MagicZone(transform, library.magicZone, library.magicZoneLabel);
            baseRing = new BaseRing(transform, library.groundGlow);
            station = BaseStation.Create(transform, library);

            built = true;
            ApplyTier();
        }

        /// <summary>Place this sector's scene, replacing whatever was there.</summary>
        public void Apply(string sectorId)
        {
            Apply(SectorLook.ForSector(sectorId));
        }

        public void Apply(SectorLook look)
        {
            // Builds on demand, so Apply can run before Start does.
            Build();
            // Set before any loads are requested, so callbacks from an earlier Apply see a
            // different look and do nothing.
            Current = look;

            EnvironmentLibrary.BackdropEntry tones = default;
            // Backdrop tones count only when the sector has no ground, and only when the library
            // knows the backdrop.
            bool backdropKnown = look.Ground == null && library.TryGetTones(look.Backdrop, out tones);
            PictureHarmony.Look picture = backdropKnown
                ? PictureHarmony.From(tones, look.GridMajor) : default;
            // The passed look is changed in place, so Current and later readers see the harmonised
            // colours.
            if (backdropKnown)
            {
                // The backdrop's tones replace the palette's colours.
                look.Deep = picture.Deep;
                look.Cool = picture.Cool;
                look.Warm = picture.Warm;
                look.GridMajor = picture.Wall;
            }

            // Both fields receive harmony even though only one shows, so either one is correct
            // when it is visible. Without known tones they get white tints with zero rock amount.
            foreach (var field in new[] { depthField, deepField })
            {
                if (backdropKnown)
                    field.SetHarmony(picture.StarTint, picture.StarGain,
                                     picture.RockTint, 0.55f);
                else
                    field.SetHarmony(Color.white, 1f, Color.white, 0f);
            }
            nebula.SetPalette(look.Deep, look.Cool, look.Warm);
            wall.SetColour(look.GridMajor);
            wall.SetBounds(look.HalfX, look.HalfZ);
            zone.SetBounds(look.HalfX, look.HalfZ);
            ground.SetBounds(look.HalfX, look.HalfZ);

            backdrop.SetBounds(look.HalfX, look.HalfZ, look.BackdropParallax);
            backdrop.SetEdge(backdropKnown ? 0.07f : 0f,
                             backdropKnown ? picture.EdgeTone : Color.black);
            depthField.SetVisible(!look.DeepSpace);
            deepField.SetVisible(look.DeepSpace);
            depthField.SetGround(look.Ground != null);
            deepField.SetGround(look.Ground != null);
            baseRing.Apply(look);
            station.Apply(look);

            // Stays null when there is no ground and no stamped mean colour. FxGlobals then falls
            // back to look.Deep, and the lights receive null.
            Color? inkHint = null;
            if (look.Ground != null)
            {
                ground.SetPalette(look.Ground);
                backdrop.Hide();
                // Midpoint of the two ground tones in linear space.
                var mid = Color.Lerp(look.Ground.Base.linear, look.Ground.High.linear, 0.5f);
                inkHint = mid.gamma;
            }
            else
            {
                ground.Hide();
                if (library.TryGetMeanColour(look.Backdrop, out Color stampedMean)) inkHint = stampedMean;
                // The tint output is not used here.
                if (library.TryGetBackdrop(look.Backdrop, out Texture2D quick, out Color tint))
                {
                    // Already decoded: show it, no loading state at all.
                    backdrop.Show(quick);
                }
                else
                {
                    // A thumbnail, when one exists, covers the sky while the loads run. With
                    // neither a thumbnail nor a decoded picture, the backdrop stays hidden until a
                    // callback shows one.
                    var placeholder = library.Thumbnail(look.Backdrop);
                    if (placeholder != null) backdrop.Show(placeholder);
                    else backdrop.Hide();
                    if (library.Has(look.Backdrop))
                    {
                        // Each callback captures this look and checks it against Current before
                        // touching the backdrop.
                        library.RequestPreview(look.Backdrop, preview => PreviewArrived(look, preview));
                        library.RequestBackdrop(look.Backdrop, arrived => PictureArrived(look, arrived));
                    }
                    else
                    {
                        Debug.LogWarning($"[env] backdrop {look.Backdrop} unavailable");
                    }
                }
            }

            if (lights != null) lights.SetSky(inkHint);

            FxGlobals.SetSector(inkHint ?? look.Deep, look.GridMajor, look.Id);
            // Runs after the ground and backdrop visibility are settled, because UpdateCover reads
            // both.
            UpdateCover();
        }

        /// <summary>Small preview while the full picture loads. Ignored once the sector
        /// moved on or the full picture is already decoded.</summary>
        void PreviewArrived(SectorLook look, Texture2D preview)
        {
            if (!built || Current != look || preview == null) return;
            // A preview arriving after the full picture is decoded must not replace it.
            if (library.TryGetBackdrop(look.Backdrop, out _, out _)) return;
            backdrop.Show(preview);
            UpdateCover();
        }

        /// <summary>Decoded picture arrived. Ignored if the sector moved on first.</summary>
        void PictureArrived(SectorLook look, Texture2D picture)
        {
            if (!built || Current != look || picture == null) return;
            backdrop.Show(picture);
            UpdateCover();
            // Raised only when the full picture comes in asynchronously, not when Apply found it
            // already decoded.
            PictureChanged?.Invoke();
        }

        /// <summary>Stars dimmed under a backdrop and hidden over ground; the nebula
        /// shows only when neither a backdrop nor a ground covers the sky.</summary>
        void UpdateCover()
        {
            if (starfield != null)
            {
                // Ground hides the star renderer entirely, while a backdrop only dims it.
                starfield.GetComponent<MeshRenderer>().enabled = !ground.Visible;
                starfield.SetIntensity(backdrop.Visible ? StarTransmission : 1f);
            }
            // Nebula only on empty space.
            nebula.SkyVisible = !backdrop.Visible && !ground.Visible;
            // Ground gives mode 2, a backdrop gives 1, and empty space gives 0. Ground takes
            // priority over the backdrop.
            Backdrop.SetBackgroundMode(ground.Visible ? 2 : (backdrop.Visible ? 1 : 0));
            nebula.Update();
        }

        /// <summary>
        /// For longSide 256 with HalfX 1000 and HalfZ 500, the result is w 256 and h 128, and
        /// neither side goes below 32. Ground returns a freshly rendered texture that the caller
        /// must destroy, and that texture can be null if rendering failed. A backdrop returns the
        /// library's own texture together with the plate window, and the caller does not own it.
        /// </summary>
        public Texture MapThumbnail(int longSide, out Rect window, out bool callerOwnsTexture)
        {
            window = new Rect(0f, 0f, 1f, 1f);
            callerOwnsTexture = false;
            if (Current == null) return null;
            bool wide = Current.HalfX >= Current.HalfZ;
            int w = Mathf.Max(32, Mathf.RoundToInt(wide ? longSide : longSide * Current.HalfX / Current.HalfZ));
            int h = Mathf.Max(32, Mathf.RoundToInt(wide ? longSide * Current.HalfZ / Current.HalfX : longSide));
            if (Current.Ground != null)
            {
                callerOwnsTexture = true;
                return ground.RenderThumbnail(Current.HalfX, Current.HalfZ, w, h);
            }
            Texture t = library.TryGetBackdrop(Current.Backdrop, out Texture2D full, out _)
                ? full : library.Thumbnail(Current.Backdrop);
            if (t == null) return null;
            window = Backdrop.PlateWindow(Current.HalfX, Current.HalfZ, Current.BackdropParallax);
            return t;
        }

        void LateUpdate()
        {
            // Falls back to Camera.main on each frame and skips the frame when there is no camera.
            var cam = targetCamera != null ? targetCamera : Camera.main;
            if (cam == null) return;
            Tick(cam, Time.deltaTime);
        }

        public void Tick(Camera cam, float dt)
        {
            if (!built) return;
            // Checked every frame, so changes to the quality level or to lowTier take effect
            // without a rebuild.
            ApplyTier();
            tone.Refresh(cam);

            var focus = follow != null ? follow.position : cam.transform.position;
            // The focus is flattened to y 0, so the nebula follows only horizontal movement.
            nebula.SetCentre(new Vector3(focus.x, 0f, focus.z));
            nebula.Update();
            backdrop.Follow(cam.transform);
            Depth.Update(cam.transform, dt);
        }

        bool IsLow()
        {
            return lowTier == LowTierMode.On ||
                   (lowTier == LowTierMode.Auto && QualitySettings.GetQualityLevel() == 0);
        }

        void ApplyTier()
        {
            bool isLow = IsLow();
            // Acts only when the tier actually changes.
            if (low == isLow) return;
            low = isLow;
            if (isLow) Shader.EnableKeyword(ref lowKeyword);
            else Shader.DisableKeyword(ref lowKeyword);
        }

        void OnDestroy()
        {
            // Nothing to release if Build never completed. Resetting built afterwards makes Tick
            // and late callbacks return early.
            if (!built) return;
            nebula.Dispose();
            backdrop.Dispose();
            ground.Dispose();
            depthField.Dispose();
            deepField.Dispose();
            wall.Dispose();
            zone.Dispose();
            baseRing.Dispose();
            tone.Dispose();
            Shader.DisableKeyword(ref lowKeyword);
            built = false;
        }
    }
}
