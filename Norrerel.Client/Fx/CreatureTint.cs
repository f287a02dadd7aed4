using System;
using System.Collections.Generic;
using UnityEngine;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Tints an enemy model's materials by its level colour: the base colour leans toward the
    /// tint, skin materials get a rim light and a lift, and emission is driven per role (body,
    /// lamps, hearts), with elites pulsing over time and a debuff glow laid over the body.
    /// </summary>
    public sealed class CreatureTint
    {
        public readonly string Colour;
        /// <summary>
        /// This counts every converted material, since each lands in exactly one list.
        /// </summary>
        public readonly int Painted;
        readonly bool elite;
        readonly bool own;

        readonly Color tint;
        float elapsed;
        Color glow;
        /// <summary>
        /// This is the glow actually applied. It catches up with glow only in Breathe, so SetGlow
        /// shows on the next Breathe.
        /// </summary>
        Color glowShown;

        public const float RimWhiteMix = 0.35f;
        public const float RimStrength = 0.45f;
        public const float RimPower = 2.6f;
        public const float BodyLift = 0.05f;

        readonly List<Material> lit = new List<Material>();
        readonly List<Material> ownPaint = new List<Material>();
        readonly List<Material> lamps = new List<Material>();
        readonly List<Material> hearts = new List<Material>();

        public readonly List<Material> Owned = new List<Material>();

        /// <summary>
        /// The suffix match ignores case.
        /// </summary>
        public static bool KeepsOwnPaint(string materialName)
        {
            var name = materialName.ToLowerInvariant();

            return name.EndsWith("chrome") || name.EndsWith("paint");
        }

        /// <summary>
        /// `livery` `"own"` paints the creature in the owner red; any other value keeps the level
        /// tint.
        /// </summary>
        public static CreatureTint Apply(
            GameObject model, double level, bool elite, string livery = "tier")
        {
            return new CreatureTint(model, level, elite, livery);
        }

        CreatureTint(GameObject model, double level, bool elite, string livery)
        {
            this.elite = elite;
            // Only the exact, case-sensitive "own" counts.
            this.own = livery == "own";

            this.Colour = own ? "#ff3a2c" : Rules.TierTint(level);

            this.tint = FxColor.Linear(Colour);

            int painted = 0;

            // Each converted material is a copy. Owned holds it so Destroy can free it.
            GltfMaterials.Convert(model, (name, copy) =>
            {
                Owned.Add(copy);

                bool textured = copy.GetTexture("_BaseMap") != null;

                // own paint keeps its diffuse; textured materials take a lighter lean than flat ones
                float strength = own || CreatureTint.KeepsOwnPaint(name) ? 0f : textured ? 0.22f : 0.5f;
                var diffuse = copy.GetVector(GltfMaterials.BaseColorId);

                copy.SetVector(GltfMaterials.BaseColorId, new Vector4(
                    diffuse.x + (tint.r - diffuse.x) * strength,
                    diffuse.y + (tint.g - diffuse.y) * strength,
                    diffuse.z + (tint.b - diffuse.z) * strength,
                    diffuse.w));

                var role = Rules.LightRoleOf(name);

                // skin materials get a rim light toward white and a body lift
                if (role == "skin")
                {
                    var rim = Color.Lerp(tint, Color.white, CreatureTint.RimWhiteMix);

                    copy.SetVector(GltfMaterials.RimColourId, new Vector4(rim.r, rim.g, rim.b, 1f));
                    copy.SetFloat(GltfMaterials.RimStrengthId, CreatureTint.RimStrength);
                    copy.SetFloat(GltfMaterials.RimPowerId, CreatureTint.RimPower);
                    copy.SetFloat(GltfMaterials.BodyLiftId, CreatureTint.BodyLift);
                }

                // Own-paint names that are not skin still fall through to the role lists.
                if (role == "skin" && KeepsOwnPaint(name))
                {
                    ownPaint.Add(copy);
                    painted++;
                }
                else
                {
                    (role == "heart" ? hearts : role == "lamp" ? lamps : lit).Add(copy);

                    painted++;
                }
            });

            this.Painted = painted;

            // The first lighting runs with elapsed 0 and no debuff glow.
            Light();
        }

        void Light()
        {
            // an own-coloured host does not self-emit
            float glow = own ? 0f : (float)Rules.GlowAt(elite, elapsed);

            // Set runs first. If a glow is showing, Glow then overwrites the same materials with
            // glow added.
            Set(lit, glow);
            Set(ownPaint, 0f);

            // the debuff glow lands on the bodywork and nowhere else: lamps and hearts keep their
            // own emission
            if (Lit(glowShown))
            {
                Glow(lit, glow);
                // Own paint takes the debuff glow alone, with no tint.
                Glow(ownPaint, 0f);
            }

            Set(lamps, 0.42f);
            Set(hearts, (float)Rules.HeartGlowAt(elite, elapsed));
        }

        void Set(List<Material> list, float strength)
        {
            var emission = new Vector4(tint.r * strength, tint.g * strength, tint.b * strength, 1f);

            foreach (var material in list)
            {
                material.SetVector(GltfMaterials.EmissionId, emission);
            }
        }

        /// <summary>The body colour a debuff is lighting, with black where nothing is.</summary>
        public void SetGlow(Color colour) => glow = colour;

        /// <summary>
        /// Only a positive channel counts as lit.
        /// </summary>
        static bool Lit(Color c) => c.r > 0f || c.g > 0f || c.b > 0f;

        /// <summary>
        /// Emission for the bodywork: the tint at the given strength plus the debuff glow.
        /// </summary>
        void Glow(List<Material> list, float strength)
        {
            var emission = new Vector4(
                tint.r * strength + glowShown.r,
                tint.g * strength + glowShown.g,
                tint.b * strength + glowShown.b, 1f);

            foreach (var material in list)
            {
                material.SetVector(GltfMaterials.EmissionId, emission);
            }
        }

        /// <summary>Elites breathe where the others hold still.</summary>
        public void Breathe(float dt)
        {
            // nothing to update for a non-elite with no debuff glow now or last frame
            if (!elite && !Lit(glow) && !Lit(glowShown))
            {
                return;
            }

            elapsed += dt;
            glowShown = glow;

            Light();
        }

        public void Destroy()
        {
            foreach (var material in Owned)
            {
                // Owned is not cleared, so a second call passes the same materials again.
                FxGlobals.Kill(material);
            }
        }
    }
}
