/*
 * Data shapes for main modules. MainModuleDef is a module's static definition. MainSlot pairs a
 * definition with its level, mastery, counters and lists of open, cooling and spent entries, and
 * MainSet groups the slots. MainPulse carries engaged flags with calm, hull, repair and alive
 * state, and MainView gives a readout of open, cooldown, level, shots and charges.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Norrerel.Shared
{
    public sealed class MainModuleWeapon
    {
        /// <summary>
        /// Weapon values given at levels 1, 10 and 20.
        /// </summary>
        public double AtLevel1;
        public double AtLevel10;
        public double AtLevel20;
    }

    public sealed class MainModuleDef
    {
        public string Id = "";
        public string Label = "";
        public string Blurb = "";
        public string Icon = "";
        public string? ShipClass;
        public double Slot;
        public string Trigger = "always";
        public double Seconds;
        public List<string> Arenas = new List<string>();
        public Dictionary<string, double> Power = new Dictionary<string, double>();
        public double Cooldown;
        public List<string> Mastery = new List<string>();
        public double? After;
        public Dictionary<string, double[]> Ladder = new Dictionary<string, double[]>();
        public double? Charges;
        public double? Shots;
        public MainModuleWeapon? Weapon;
    }

    public sealed class MainSlot
    {
        /// <summary>
        /// Must be assigned after construction; the null! initializer only silences the nullable
        /// warning.
        /// </summary>
        public MainModuleDef Def = null!;
        public double Level;
        public bool Mastered;
        public double Shots;
        public double Beat;
        public List<double> Open = new List<double>();
        public List<double> Cooling = new List<double>();
        public List<double> Spent = new List<double>();
    }

    public sealed class MainSet
    {
        public List<MainSlot> Slots = new List<MainSlot>();
        public List<double[]> Opened = new List<double[]>();
    }

    public sealed class MainPulse
    {
        public List<bool> Engaged = new List<bool>();
        public double Calm;
        public double Hull;
        public bool NeedsRepair;
        public bool Alive;
    }

    public sealed class MainView
    {
        public double Open;
        public double Cooldown;
        public double Level;
        public double? Shots;
        public double? Charges;
    }
}
