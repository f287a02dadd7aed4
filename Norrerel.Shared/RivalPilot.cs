namespace Norrerel.Shared;

using System.Collections.Generic;

/// <summary>
/// A rival pilot's level, weapon and kit.
/// </summary>
public sealed class RivalPilot {
    public double Level;
    public double Weapon;
    public double Kit;

    /// <summary>
    /// Copies all three numbers, so changing the clone leaves the original untouched.
    /// </summary>
    public RivalPilot Clone() {
        return new RivalPilot { Level = Level, Weapon = Weapon, Kit = Kit };
    }
}

/// <summary>
/// What a rival pilot carries: shield figures, ship class, the pilot
/// itself, abilities and experience per main item.
/// </summary>
public sealed class RivalKit {
    public double MaxShield;
    public double ShieldRegen;
    public double ShieldDelay;
    public double Miss;
    public string ShipClass = "";
    /// <summary>
    /// Pilot and both collections start allocated, so a new kit never holds null there.
    /// </summary>
    public RivalPilot Pilot = new RivalPilot();
    public List<string> Abilities = new List<string>();
    public Dictionary<string, double> MainXp = new Dictionary<string, double>();
}
