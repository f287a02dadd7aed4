using System.Collections.Generic;
using UnityEngine;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.World
{
    /// <summary>One sector's background, read off its shared config — the same record
    /// the play bounds come from, so the wall and the play space agree.</summary>
    public sealed class SectorLook
    {
        /// <summary>
        /// Strings start empty rather than null.
        /// </summary>
        public string Id = "";
        public string Label = "";

        /// <summary>Wire name of the backdrop plate. Empty → none.</summary>
        public string Backdrop = "";

        public Color Deep;
        public Color Cool;
        public Color Warm;
        public Color GridMajor;

        /// <summary>The sector's ground, when it has one.</summary>
        public GroundLook Ground;

        public bool HasBase;
        public Vector2 BaseXZ;
        public string BaseRace = "";
        public bool BaseOutpost;

        /// <summary>
        /// Stays at the default half size unless FromShared replaces it with the config's bounds.
        /// </summary>
        public float HalfX = WorldSpace.SectorHalfSize;
        public float HalfZ = WorldSpace.SectorHalfSize;

        /// <summary>How far the backdrop travels with the camera: per sector in deep
        /// space (0.9 by default), 0.75 otherwise.</summary>
        public float BackdropParallax =>
            DeepSpace ? (DeepParallaxOf.TryGetValue(Id, out float p) ? p : 0.9f) : 0.75f;

        /// <summary>Per-sector parallax overrides for deep-space sectors.</summary>
        public static readonly Dictionary<string, float> DeepParallaxOf = new Dictionary<string, float> { ["narrows"] = 0.95f };

        /// <summary>True when the sector has no ground.</summary>
        public bool DeepSpace;

        /// <summary>Empty space: the sector's palette has no ground.</summary>
        public static bool IsDeepSpace(SectorConfig c) => c.Palette.Ground == null;

        public sealed class GroundLook
        {
            public Color Base;
            public Color High;
            public Color Vein;
            public Color Fleck;
            public float VeinAmount = 0.7f;
            public float Plate = 26f;
        }

        /// <summary>By sector id.</summary>
        public static SectorLook ForSector(string id) =>
            FromShared(Rules.SectorById(id));

        /// <summary>Straight off a wire record, so bounds and background agree.</summary>
        public static SectorLook FromShared(SectorConfig c)
        {
            // The half sizes come from the same config record, so the drawn wall matches the play
            // bounds.
            var bounds = Rules.BoundsOf(c);
            var look = new SectorLook
            {
                Id = c.Id,
                Label = c.Label,
                Backdrop = c.Backdrop,
                Deep = EnvUtil.Hex(c.Palette.Deep),
                Cool = EnvUtil.Hex(c.Palette.Cool),
                Warm = EnvUtil.Hex(c.Palette.Warm),
                GridMajor = EnvUtil.Hex(c.Palette.GridMajor),
                HalfX = (float)bounds.HalfX,
                HalfZ = (float)bounds.HalfZ,
                DeepSpace = IsDeepSpace(c),
            };
            var g = c.Palette.Ground;
            if (g != null)
            {
                look.Ground = new GroundLook
                {
                    Base = EnvUtil.Hex(g.Base), High = EnvUtil.Hex(g.High),
                    Vein = EnvUtil.Hex(g.Vein), Fleck = EnvUtil.Hex(g.Fleck),
                    VeinAmount = (float)(g.VeinAmount ?? 0.7),
                    Plate = (float)(g.Plate ?? 26),
                };
            }
            // A base is shown only when the config has one and its belt is set and not "shared".
            // The belt is kept as the base's race.
            if (c.Base != null && !string.IsNullOrEmpty(c.Belt) && c.Belt != "shared")
            {
                look.HasBase = true;
                look.BaseXZ = new Vector2((float)c.Base.X, (float)c.Base.Z);
                look.BaseRace = c.Belt;
                // A missing Outpost flag counts as false.
                look.BaseOutpost = c.Outpost ?? false;
            }
            return look;
        }
    }
}
