using System;
using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    /// <summary>Everything the depot screens show, gathered by the game from the server's
    /// answers and the ship's state; the screens only read it.</summary>
    public sealed class DepotView
    {
        /// <summary>
        /// Most fields start non-null so screens can read before the first server answer. Race,
        /// ShipClass, PortalRun and Inventory start null.
        /// </summary>
        public Wallet Wallet = new Wallet();
        public double Level;
        public double Xp;
        public double Kills;
        public double ShipTier;
        public double TierPoints;
        public double FlightSeconds;
        public double RankPoints;
        public string PilotName = "";
        public string Race;
        public string ShipClass;
        public string SectorId = "";
        public string SectorLabel = "";
        public IReadOnlyList<JournalLine> Journal = Array.Empty<JournalLine>();
        public bool Sheltered;
        public bool InOwnBase;
        public bool Alive = true;
        public PortalRunView PortalRun;
        public Inventory Inventory;
        public Loadout Loadout = new Loadout();
        public CombatLedger Ledger = new CombatLedger();
        public Dictionary<string, double> MainXp = new Dictionary<string, double>();
        public LoadoutStats Stats = new LoadoutStats();
        /// <summary>The latest star portal spins, newest first.</summary>
        public List<PortalSpin> Spins = new List<PortalSpin>();
        /// <summary>The line for the last batch of spins, or null after a single one.</summary>
        public string SpinBatch;
    }
}
