using System.Collections.Generic;

namespace Norrerel.Shared
{
    /// <summary>A sector of the map: where it sits on the chart, its size, colours, creatures and gates.</summary>
    public sealed class SectorConfig
    {
        public string Id = "";
        public string Label = "";
        public string? Belt;
        public string Backdrop = "";
        public double Tier;
        public SectorChart? Chart;
        public SectorBounds Bounds = null!;
        public bool? Home;
        public bool? Pvp;
        public bool? LockGatesUnderFire;
        public bool? Outer;
        public bool? Outpost;
        public bool? Arena;
        public bool? StarPortal;
        public SectorBase? Base;
        public SectorPalette Palette = null!;
        public List<SectorPopulation> Population = new List<SectorPopulation>();
        public List<PortalConfig> Portals = new List<PortalConfig>();
        public List<SafeLane>? Lanes;
        public double? YieldBonus;
        public List<RoamBox>? ZektorBoxes;
    }

    public sealed class SectorBase
    {
        public double X;
        public double Z;
    }

    /// <summary>A protected lane, a box from (X1, Z1) to (X2, Z2).</summary>
    public sealed class SafeLane
    {
        public double X1;
        public double Z1;
        public double X2;
        public double Z2;
    }

    /// <summary>Where a sector sits on the galaxy chart.</summary>
    public sealed class SectorChart
    {
        public double X;
        public double Y;
    }

    public sealed class SectorPalette
    {
        public string Deep = "";
        public string Cool = "";
        public string Warm = "";
        public string Grid = "";
        public string GridMajor = "";
        public GroundPalette? Ground;
    }

    public sealed class GroundPalette
    {
        public string Base = "";
        public string High = "";
        public string Vein = "";
        public string Fleck = "";
        public double? VeinAmount;
        public double? Plate;
    }

    /// <summary>How many of one roster row a sector holds.</summary>
    public sealed class SectorPopulation
    {
        public string Id = "";
        public double Count;
    }

    /// <summary>A gate to another sector.</summary>
    public sealed class PortalConfig
    {
        public string To = "";
        public double X;
        public double Z;
        public double MinLevel;
    }

    /// <summary>One hostile of a spawn plan.</summary>
    public sealed class SpawnPlan
    {
        public double Kind;
        public double X;
        public double Z;
        public double Phase;
        public bool Elite;
        /// <summary>The plan entry this one escorts.</summary>
        public double? Guards;
        public double? Hull;
        public double? Bite;
        public bool? Awake;
        public bool? Rex;
        public RivalPilot? Pilot;
    }

    /// <summary>The builders the sector table is written with.</summary>
    public static class SectorFactory
    {
        /// <summary>Installed spawn tables by sector id; a sector missing here keeps its own rows.</summary>
        public static readonly Dictionary<string, List<SectorPopulation>> InstalledPopulations = new Dictionary<string, List<SectorPopulation>>();

        public static SectorPopulation Pop(string id, double count) => new SectorPopulation { Id = id, Count = count };

        /// <summary>
        /// A gate made without a minimum level opens from level 1.
        /// </summary>
        public static PortalConfig Gate(string to, double x, double z, double minLevel = 1)
            => new PortalConfig { To = to, X = x, Z = z, MinLevel = minLevel };
    }

    /// <summary>A pilot's spot while its visit goals are checked.</summary>
    public sealed class VisitContext
    {
        public SectorConfig here = null!;
        public double x;
        public double z;
        /// <summary>The first letter of the pilot's home sector label, which stands for "X".</summary>
        public string letter = "";

        /// <summary>1 when the pilot stands where the visit goal asks: anywhere on its map,
        /// in the map's base, or at the map's gate to the named sector.</summary>
        public double EvaluateVisitGoal(QuestGoal goal)
        {
            // The map is compared after the "X-" rewrite, so one goal can name the pilot's
            // home-letter sector. Any kind but "visit" scores 0, and the score is only ever 0 or
            // 1.
            if (goal.Kind != "visit" || Named(goal.Map) != here.Label) return 0;
            // "map" and "base" are read before gate names, so a sector labelled either can never
            // be a gate target here.
            if (goal.Subject == "map") return 1;
            if (goal.Subject == "base") return Rules.InBase(here, x, z) ? 1 : 0;
            var to = Named(goal.Subject);
            // A gate whose target id finds no sector never matches. The radius check is inclusive,
            // so a pilot exactly on the edge counts.
            foreach (var portal in here.Portals)
                if (Rules.SectorById(portal.To)?.Label == to
                    && JsNumbers.Hypot(portal.X - x, portal.Z - z) <= Rules.PortalRadius) return 1;
            // Also reached when the sector has no gates at all.
            return 0;
        }

        /// <summary>
        /// Only a leading "X-" is rewritten, and the hyphen stays: with letter "N", "X-4" becomes
        /// "N-4". Other labels pass unchanged.
        /// </summary>
        string Named(string label) => label.StartsWith("X-") ? letter + label.Substring(1) : label;
    }
}
