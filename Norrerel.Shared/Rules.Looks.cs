using System;

namespace Norrerel.Shared;

public static partial class Rules
{
    #region Colours and glows

    /// <summary>A class's accent colour (ClassAccents); white for a class it does not list.</summary>
    public static string ClassAccent(string shipClass)
    {
        return shipClass != null && ClassAccents.TryGetValue(shipClass, out var accent) ? accent : "#ffffff";
    }

    /// <summary>A creature's level colour (TierTints), levels past the table taking its last.</summary>
    public static string TierTint(double level)
    {
        // Level 99 reads the MaxCreatureTier row and a negative level reads row 0. TierTints needs
        // MaxCreatureTier + 1 entries.
        return TierTints[(int)Clamp(Math.Floor(level), 0, MaxCreatureTier)];
    }

    /// <summary>Which light a model material carries, by its name: heart, lamp, or plain skin.</summary>
    public static string LightRoleOf(string materialName)
    {
        // Matching ignores case. "heart" is tested first, so a name holding both "heart" and
        // "light" reads as heart.
        var name = materialName.ToLowerInvariant();
        if (name.Contains("heart"))
        {
            return "heart";
        }
        return name.Contains("lamp") || name.Contains("light") || name.Contains("eye") ? "lamp" : "skin";
    }

    /// <summary>Bodywork self-glow: none on a plain creature; an elite breathes up to EliteGlow
    /// every two seconds.</summary>
    public static double GlowAt(bool elite, double elapsed)
    {
        return elite ? EliteGlow * Breath(elapsed) : 0;
    }

    /// <summary>Heart glow: steady on a plain creature, breathing brighter on an elite.</summary>
    public static double HeartGlowAt(bool elite, double elapsed)
    {
        return 0.6 + (elite ? EliteGlow * Breath(elapsed) : 0);
    }

    private static double Breath(double elapsed)
    {
        // sin(elapsed·π) repeats every two seconds. The result spans 0 to 1.
        return 0.5 + 0.5 * Math.Sin(elapsed * Math.PI);
    }

    #endregion
}
