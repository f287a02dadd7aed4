namespace Norrerel.Client.UI
{
/// <summary>
/// Puntos del minimapa: posición en X/Z, tipo, etiqueta opcional y antigüedad.
/// </summary>
public struct MapBlip
{
    public float X, Z;
    public BlipKind Kind;
    public string Label;
    public float Age;
    /// <summary>
    /// Shorthand for an unlabeled blip: Label stays null and Age starts at zero.
    /// </summary>
    public MapBlip(float x, float z, BlipKind kind) { X = x; Z = z; Kind = kind; Label = null; Age = 0f; }
    public MapBlip(float x, float z, BlipKind kind, string label, float age = 0f)
    {
        X = x; Z = z; Kind = kind; Label = label; Age = age;
    }
}
}
