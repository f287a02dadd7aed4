namespace Norrerel.Shared;

/// <summary>
/// A title choice — `""` is no title.
/// </summary>
public sealed class DepotActionTitleSet : DepotAction {
    /// <summary>
    /// Defaults to "", which the summary defines as having no title.
    /// </summary>
    public string Title = "";

    public DepotActionTitleSet()
        : base("title-set") {
    }
}
