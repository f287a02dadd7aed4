using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// The look of an enemy on the GameObject the world gives it: its model turned to its own yaw
    /// and scaled by its own scale, tinted by level, animated from its clips by role, with a
    /// nameplate, a hit flash, a shrink on death and an optional ground shadow.
    /// </summary>
    public sealed class CreatureLook : MonoBehaviour
    {
        enum Role { Idle, Move, Shoot, Death }

        /// <summary>
        /// The rows follow Role's order. For each role, an earlier keyword wins over a later one,
        /// and for each keyword the first matching clip in the list is taken.
        /// </summary>
        static readonly string[][] Keywords =
        {
            new[] { "idle" },
            new[] { "run", "walk", "flying", "fly", "swim" },
            new[] { "shoot", "attack", "punch", "bite", "sting" },
            new[] { "death", "die" },
        };

        // cross-fade time between clips, in seconds
        const float Fade = 0.18f;

        // how long the hit flash takes to fade out, in seconds
        const float HitFlashDecay = 0.12f;

        const float NameHeight = 5.4f;
        const float NameLift = 4f;

        // height of the bars above the creature's bar height
        public const float BarLift = 3f;

        const string NameColour = "#8fd8ff";

        public const float SoulTime = 0.4f;
        const float BodyFade = 0.3f;
        const float ShadowOpacity = 0.62f;

        /// <summary>
        /// These four slots are indexed by Role.
        /// </summary>
        readonly AnimationClipPlayable[] playables = new AnimationClipPlayable[4];
        readonly AnimationClip[] clips = new AnimationClip[4];
        readonly float[] weights = new float[4];
        readonly float[] times = new float[4];

        /// <summary>
        /// A value of -1 means no role is playing.
        /// </summary>
        int playing = -1;
        /// <summary>
        /// A value of -1 means alive; otherwise it counts seconds since the death began.
        /// </summary>
        float dying = -1f;
        TextSprite nameplate;
        BodyEffects effects;
        FxSprite hitFlash;
        float hitFlashLife;
        Transform body;
        float modelScale;
        Vector3 bodyBaseScale;

        float health = 1f;
        float shieldFraction = 1f;
        Transform shadow;
        Vector3 shadowRest;
        CreatureMode mode;
        float speed;
        float bottom;
        PlayableGraph graph;

        static Material glowMaterial;
        static Material shadowMaterial;

        AnimationMixerPlayable mixer;
        Transform spine;

        public EnemyConfig Config { get; private set; }
        public CreatureTint Tint { get; private set; }

        /// <summary>
        /// Local, already at the build's own scale: the box the model occupies.
        /// </summary>
        public Vector3 Size { get; private set; }

        public bool Dying => dying >= 0f;

        /// <summary>
        /// Elites, bosses and variants count as strong forms.
        /// </summary>
        static bool StrongForm(EnemyConfig c)
        {
            // Elite and Boss are compared with true, so a null counts as false.
            return c.Elite == true || c.Boss == true || !string.IsNullOrEmpty(c.Variant);
        }

        public static CreatureLook Build(
            GameObject root, GameObject model,
            EnemyConfig config, IReadOnlyList<AnimationClip> clips,
            string displayName, bool groundShadow = true)
        {
            // An existing look is reused. Dress then destroys the effects, nameplate, hit flash
            // and shadow it made before, so Build can run again on the same root.
            var look = root.GetComponent<CreatureLook>();

            if (look == null)
            {
                look = root.AddComponent<CreatureLook>();
            }

            look.Dress(model, config, clips, displayName, groundShadow);

            return look;
        }

        void Dress(GameObject model, EnemyConfig config,
                               IReadOnlyList<AnimationClip> clipList, string displayName,
                               bool groundShadow)
        {
            Config = config;
            body = model.transform;
            body.SetParent(transform, false);

            // the yaw goes on the model itself so `transform.forward` keeps meaning travel
            body.localRotation = Quaternion.Euler(0f, -(float)config.ModelYaw * Mathf.Rad2Deg, 0f);

            // captured before the scale lands, so respawn and the death shrink can restore it
            bodyBaseScale = body.localScale;
            modelScale = (float)config.ModelScale;
            body.localScale = bodyBaseScale * modelScale;

            // The bounds are measured after the yaw and scale are on the model.
            var bounds = HullLook.LocalBounds(transform, model);

            Size = bounds.size;
            bottom = bounds.min.y;

            Tint = CreatureTint.Apply(model, config.Level, StrongForm(config), config.Livery ?? "tier");

            effects?.Destroy();
            effects = new BodyEffects(transform, model, Size);

            BuildClips(model, clipList);

            // Both materials are static and shared by every creature; the first creature to be
            // dressed makes them.
            if (glowMaterial == null)
            {
                glowMaterial = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 0, true, true, false, false, 0.9f);

                shadowMaterial = FxMaterials.Sprite(FxTextures.Shadow, FxBlend.Alpha, -10, false, true, false, false, 0.9f);
                shadowMaterial.SetFloat(FxMaterials.GroundShadowId, 1f);
            }

            // bosses carry a larger name
            float nameHeight = config.Boss == true ? 8.1f : NameHeight;

            nameplate?.Destroy();
            nameplate = Labels.Create(displayName, StrongForm(config) ? Tint.Colour : NameColour, nameHeight, transform);

            // The nameplate sits at BarHeight + 3 + 4. For example, BarHeight 6 puts it at 13.
            nameplate.Transform.localPosition = new Vector3(0, (float)config.BarHeight + BarLift + NameLift, 0);

            // a glow quad on the body rather than a material swap: the model keeps its own colours
            if (hitFlash != null)
            {
                Destroy(hitFlash.GameObject);
            }

            hitFlash = new FxSprite("Hit Flash", transform, glowMaterial);
            hitFlash.SetColour(Color.white, 0f);
            // The flash spans 2.4 times the hit radius and sits at 45% of the bar height.
            hitFlash.SetScale((float)config.HitRadius * 2.4f);
            hitFlash.Transform.localPosition = new Vector3(0, (float)config.BarHeight * 0.45f, 0);

            if (shadow != null)
            {
                Destroy(shadow.gameObject);
                shadow = null;
            }

            if (groundShadow)
            {
                // a flat disc under the body, held level every frame
                var shadowSprite = new FxSprite("Ground Shadow", transform, shadowMaterial, FxMeshes.FlatQuad);
                shadowSprite.SetColour(Color.black, ShadowOpacity);
                shadow = shadowSprite.Transform;
                shadow.localScale = new Vector3(Size.x * 1.8f, 1f, Size.z * 1.4f);
                // The shadow sits 0.6 below the lower of the model's bottom and the root. For
                // example, a bottom of −1 gives −1.6 and a bottom of 2 gives −0.6.
                shadowRest = new Vector3(0, Mathf.Min(bottom, 0f) - 0.6f, 0);
            }
        }

        void BuildClips(GameObject model, IReadOnlyList<AnimationClip> clipList)
        {
            // Without clips no graph is made, and Evaluate then returns at once because the graph
            // is not valid.
            if (clipList == null || clipList.Count == 0)
            {
                return;
            }

            for (int role = 0; role < 4; role++)
            {
                clips[role] = null;

                foreach (string key in Keywords[role])
                {
                    if (clips[role] != null)
                    {
                        break;
                    }

                    foreach (AnimationClip clip in clipList)
                    {
                        if (clip != null
                            && clip.name.ToLowerInvariant().Contains(key))
                        {
                            clips[role] = clip;
                            break;
                        }
                    }
                }
            }

            // the death is drawn by the shrink in StepDeath rather than by a clip
            clips[(int)Role.Death] = null;

            // the spine bone is put back upright by KeepUpright when a clip tips it over
            spine = FindDeep(model.transform, "body");

            var animator = model.GetComponent<Animator>();

            if (animator == null)
            {
                animator = model.AddComponent<Animator>();
            }

            // With root motion off, clips cannot move the model away from the creature's root.
            animator.applyRootMotion = false;
            animator.keepAnimatorStateOnDisable = true;

            graph = PlayableGraph.Create("Creature " + model.name);
            // In manual mode the graph only advances when Evaluate is called from Tick.
            graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
            mixer = AnimationMixerPlayable.Create(graph, 4);

            for (int role = 0; role < 4; role++)
            {
                if (clips[role] == null)
                {
                    continue;
                }

                playables[role] = AnimationClipPlayable.Create(graph, clips[role]);
                playables[role].SetApplyFootIK(false);
                // Paused clips keep the time that Evaluate sets by hand.
                playables[role].Pause();
                graph.Connect(playables[role], 0, mixer, role);
            }

            var output = AnimationPlayableOutput.Create(graph, "Creature", animator);
            output.SetSourcePlayable(mixer);

            // Idle is picked up front. If there is no idle clip, Play ignores it and playing stays
            // at -1.
            Play(Role.Idle);
            Evaluate(0f);
        }

        static Transform FindDeep(Transform at, string name)
        {
            if (string.Equals(at.name, name, System.StringComparison.OrdinalIgnoreCase))
            {
                return at;
            }

            for (int i = 0; i < at.childCount; i++)
            {
                var found = FindDeep(at.GetChild(i), name);

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Resets the spine bone of a living creature when a clip leaves it tipped more than
        /// sixty degrees off upright.
        /// </summary>
        void KeepUpright()
        {
            if (spine == null || mode == CreatureMode.Dead)
            {
                return;
            }

            if (Vector3.Angle(spine.localRotation * Vector3.up, Vector3.up) > 60f)
            {
                spine.localRotation = Quaternion.identity;
            }
        }

        void Play(Role role)
        {
            int target = (int)role;

            // Asking for the current role, or for a role with no clip, keeps the clip that is
            // running and its time. Death never has a clip, so Play(Role.Death) always returns
            // here.
            if (playing == target || clips[target] == null)
            {
                return;
            }

            // A newly chosen role starts from the beginning of its clip.
            times[target] = 0f;
            playing = target;
        }

        void Evaluate(float dt)
        {
            if (!graph.IsValid())
            {
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                if (clips[i] == null)
                {
                    continue;
                }

                float target = i == playing ? 1f : 0f;

                // Weights move 1/Fade per second, so a full cross-fade takes 0.18 s. For example,
                // dt 0.06 moves a third of the way. The incoming and outgoing weights move at the
                // same time.
                weights[i] = Mathf.MoveTowards(weights[i], target, dt / Fade);
                mixer.SetInputWeight(i, weights[i]);

                // A faded-out clip stops advancing and keeps its time, unless no role is playing
                // at all.
                if (playing >= 0 && weights[i] <= 0f && i != playing)
                {
                    continue;
                }

                times[i] += dt;

                // The floor on the length keeps the modulo below from dividing by zero on an empty
                // clip.
                float end = Mathf.Max(clips[i].length, 0.001f);
                // Death holds its last frame; every other role loops.
                float local = i == (int)Role.Death
                    ? Mathf.Min(times[i], end)
                    : times[i] % end;

                playables[i].SetTime(local);
            }

            // Clip times were already set above, so the graph evaluates with no time step of its
            // own.
            graph.Evaluate(0f);
        }

        /// <summary>True while the bars should be on screen at all.</summary>
        public bool BarsShown => mode != CreatureMode.Dead && dying < 0f && isActiveAndEnabled;

        public float Health => health;

        /// <summary>
        /// What share of the maximum shield is left, or nothing for an enemy that wears no shield.
        /// </summary>
        public float? ShieldShare =>
            Config != null && Rules.EnemyMaxShield(Config) > 0 ? shieldFraction : (float?)null;

        public void SetState(CreatureMode now, float speedNow, float healthFraction,
                             float shieldFractionNow = 1f)
        {
            mode = now;
            speed = speedNow;
            // Both shares are held between 0 and 1.
            health = Mathf.Clamp01(healthFraction);
            shieldFraction = Mathf.Clamp01(shieldFractionNow);
        }

        /// <summary>
        /// Brightens the body for a moment under a hit.
        /// </summary>
        public void FlashHit() => hitFlashLife = 1f;

        /// <summary>
        /// A dead creature gets no effect bits.
        /// </summary>
        public void SetEffects(int bits) => effects?.Set(mode != CreatureMode.Dead ? bits : 0);

        public void Die(bool onScreen)
        {
            // Die acts only once, until OnRespawn sets dying back to -1.
            if (dying >= 0f)
            {
                return;
            }

            mode = CreatureMode.Dead;

            // Off screen, dying starts at SoulTime, so StepDeath treats the death as already
            // finished.
            dying = onScreen ? 0f : SoulTime;

            if (!onScreen)
            {
                // off screen the body simply goes, with no shrink
                body.gameObject.SetActive(false);
                return;
            }

            hitFlashLife = 1f;
        }

        public void OnRespawn()
        {
            playing = -1;

            for (int i = 0; i < 4; i++)
            {
                weights[i] = 0f;
                times[i] = 0f;
            }

            Play(Role.Idle);
            // Role.Idle is slot 0; setting its weight to full shows idle at once instead of fading
            // it in. If there is no idle clip, this slot is skipped.
            weights[0] = 1f;

            dying = -1f;
            mode = CreatureMode.Idle;

            body.gameObject.SetActive(true);
            body.localRotation = Quaternion.Euler(0f, -(float)Config.ModelYaw * Mathf.Rad2Deg, 0f);
            // This undoes the death shrink.
            body.localScale = bodyBaseScale * modelScale;
            Evaluate(0f);
        }

        /// <summary>
        /// Shrinks the body away over <see cref="BodyFade"/> and hides it once
        /// <see cref="SoulTime"/> has passed.
        /// </summary>
        void StepDeath(float dt)
        {
            if (dying < 0f)
            {
                // A creature that was set to Dead through SetState without Die goes the off-screen
                // way, and its body is hidden at once.
                Die(false);
            }

            if (dying >= SoulTime)
            {
                body.gameObject.SetActive(false);

                return;
            }

            dying += dt;

            float fade = dying;
            float openness = Mathf.Clamp01(1f - fade / BodyFade);

            // The scale falls with the square of openness, 1 − dying/0.3. For example, at 0.15 s
            // openness is 0.5 and the scale is a quarter. The body is gone by 0.3 s and stays
            // hidden past SoulTime.
            body.localScale = bodyBaseScale * (modelScale * openness * openness);
            body.gameObject.SetActive(openness > 0f);
        }

        public void Tick(float dt)
        {
            nameplate.Visible = mode != CreatureMode.Dead;

            if (mode == CreatureMode.Dead)
            {
                Play(Role.Death);
                StepDeath(dt);
            }
            else if (mode == CreatureMode.Attack)
            {
                // a creature that stops to fire plays its firing clip, and one with none idles
                Play(clips[(int)Role.Shoot] != null ? Role.Shoot : Role.Idle);
            }
            else
            {
                // Only a speed above 1 counts as moving.
                Play(speed > 1f ? Role.Move : Role.Idle);
            }

            Evaluate(dt);
            KeepUpright();

            if (effects != null)
            {
                if (mode == CreatureMode.Dead)
                {
                    effects.Set(0);
                }

                effects.Update(dt);

                Tint.SetGlow(effects.Glow);
            }

            Tint.Breathe(dt);

            if (hitFlashLife > 0f)
            {
                // The flash fades from 1 to 0 over 0.12 s, with opacity peaking at 0.85.
                hitFlashLife = Mathf.Max(0f, hitFlashLife - dt / HitFlashDecay);
                hitFlash.Opacity = hitFlashLife * 0.85f;
            }

            if (shadow != null)
            {
                shadow.gameObject.SetActive(body.gameObject.activeSelf);
                // A fixed world rotation keeps the disc flat whatever way the creature is turned.
                shadow.rotation = Quaternion.identity;

                // This is the body's share of its full scale: 1 while alive, falling during the
                // death shrink. The floor avoids dividing by zero.
                float scale = body.localScale.x / Mathf.Max(1e-5f, bodyBaseScale.x * modelScale);
                // The offset shrinks with the body; the 0.01 floor keeps it from collapsing
                // entirely.
                shadow.position = transform.position + shadowRest * Mathf.Max(scale, 0.01f);
                shadow.localScale = new Vector3(Size.x * 1.8f * scale, 1f, Size.z * 1.4f * scale);
            }
        }

        void LateUpdate()
        {
            if (Application.isPlaying)
            {
                Tick(Time.deltaTime);
            }
        }

        void OnDisable()
        {
            effects?.Clear();
        }

        void OnDestroy()
        {
            // The graph exists only when clips were given.
            if (graph.IsValid())
            {
                graph.Destroy();
            }

            effects?.Destroy();
            Tint?.Destroy();
            nameplate?.Destroy();
        }
    }
}
