using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norrerel.Shared;

namespace Norrerel.Client.UI {
  /// <summary>
  /// Words for the ship's core modules, in one place, so the buy shelf, the
  /// board's slot and the info overlay all read alike.
  /// </summary>
  public static class MainModuleText {
    private const string NL = "\n";

    /// <summary>The whole entry, for the info overlay: name, what it does, when, where, what it is.</summary>
    public static string Summary(MainModuleDef def, double level, bool mastered) {
      // Three cases: always on; a timed window (Seconds above zero) with its cooldown; or a bare
      // cooldown.
      var when = def.Trigger == "always" ? StringsExtra.Strip.Always
        : def.Seconds > 0 ? StringsExtra.Strip.Window(StringsExtra.Js(Rules.MainSeconds(def, level)), StringsExtra.Js(def.Cooldown))
        : StringsExtra.Strip.Cooldown(StringsExtra.Js(def.Cooldown));
      var lines = new List<string> { Title(def, level) };
      lines.AddRange(PowerLines(def, level, mastered));
      lines.Add(when);
      lines.Add(StringsExtra.Strip.Where(ArenaWords(def)));
      lines.Add("");
      lines.Add(def.Blurb);
      return string.Join(NL, lines);
    }

    /// <summary>The hover tip on the Depot grid: name, level, whether it is ready, what it does, where.</summary>
    public static string Tip(MainModuleDef def, MainView row, bool mastered) {
      var lines = new List<string> { Title(def, row.Level), StatusLine(def, row) };
      lines.AddRange(PowerLines(def, row.Level, mastered));
      lines.Add(ArenaWords(def));
      // Empty lines are dropped here, such as a Headline-free power list or a blank clock. Summary
      // keeps its deliberate blank line above the blurb.
      return string.Join(NL, lines.Where(line => line != ""));
    }

    /// <summary>`Tap Speeder · 4` - the name and the level it is tuned at.</summary>
    public static string Title(MainModuleDef def, double level) => Name(def) + " · " + Strings.Depot.Grid.LevelMark((int)level);

    /// <summary>
    /// Falls back to the def's own label when no translated name exists.
    /// </summary>
    public static string Name(MainModuleDef def) => Strings.MainModules.TryGetValue(def.Id, out var label) ? label : def.Label;

    /// <summary>The one number worth showing at rest: the damage the minigun deals, or the share a cell answers with.</summary>
    public static string Headline(MainModuleDef def, double level, bool mastered) {
      if (def.Weapon != null) return "×" + Multiple(Rules.MainWeaponPower(def, level));
      // Only the first power key is shown at rest; a cell with no powers yields an empty headline.
      var key = def.Power.Keys.FirstOrDefault();
      if (key == null) return "";
      return PowerLabel(key) + " " + Pct(Rules.MainValue(def, key, level, mastered));
    }

    /// <summary>The border colour a table carries per model: the minigun, a cell that acts, or the steady ones.</summary>
    public static string Tone(MainModuleDef def) {
      if (def.Weapon != null) return "is-weapon";
      return def.Trigger == "always" ? "is-steady" : "is-window";
    }

    /// <summary>Whether the cell is always on, open, cooling or ready, with its shots and charges.</summary>
    private static string StatusLine(MainModuleDef def, MainView row) {
      var parts = new List<string>();
      // An open window outranks a running cooldown, and "ready" shows only when neither is above
      // zero.
      if (def.Trigger == "always") parts.Add(StringsExtra.Strip.Always);
      else if (row.Open > 0) parts.Add(StringsExtra.Strip.OpenLeft(LeftText(row.Open)));
      else if (row.Cooldown > 0) parts.Add(StringsExtra.Strip.CoolingLeft(LeftText(row.Cooldown)));
      else parts.Add(StringsExtra.Strip.ReadyWhen(def));
      if (row.Shots != null) parts.Add(StringsExtra.Strip.Shots(StringsExtra.Js(row.Shots.Value)));
      if (row.Charges != null) parts.Add(StringsExtra.Strip.Charges(StringsExtra.Js(row.Charges.Value)));
      return string.Join(" · ", parts);
    }

    // Idle powers read on their own line, under the prose for when the cell is
    // shut; the bare key was never meant to reach a player.
    private static IEnumerable<string> PowerLines(MainModuleDef def, double level, bool mastered) {
      // The minigun gets a single multiplier line and none of the per-key power lines.
      if (def.Weapon != null) { yield return StringsExtra.Strip.WeaponPower(Multiple(Rules.MainWeaponPower(def, level))); yield break; }
      string L(string key, string label) => label + " " + Pct(Rules.MainValue(def, key, level, mastered));
      var keys = def.Power.Keys.ToList();
      var doing = keys.Where(key => !key.EndsWith("Idle", StringComparison.Ordinal)).ToList();
      var idle = keys.Where(key => key.EndsWith("Idle", StringComparison.Ordinal)).ToList();
      if (doing.Count > 0) yield return string.Join(" · ", doing.Select(key => L(key, StringsExtra.Capital(PowerLabel(key)))));
      // Keys ending in "Idle" lose those four letters, so the label is looked up under the base
      // power's key and the line then reads under the shut-cell wording.
      if (idle.Count > 0) yield return StringsExtra.Strip.WhenShut(string.Join(" · ", idle.Select(key => L(key, PowerLabel(key.Substring(0, key.Length - 4))))));
    }

    private static string PowerLabel(string key) => Strings.MainPowers.TryGetValue(key, out var label) ? label : key;

    /// <summary>
    /// Exactly two arenas read as both. Otherwise a first entry of "pvp" reads PvP only, and
    /// anything else, an empty list included, reads NPC only.
    /// </summary>
    private static string ArenaWords(MainModuleDef def) => def.Arenas.Count == 2 ? StringsExtra.Strip.BothArenas
      : def.Arenas.Count > 0 && def.Arenas[0] == "pvp" ? StringsExtra.Strip.PvpOnly
      : StringsExtra.Strip.NpcOnly;

    public static string Multiple(double value) => StringsExtra.Tr(value, 1, 1);

    /// <summary>A share the way the book prints them: one decimal under ten, whole from there.</summary>
    public static string Pct(double fraction) {
      var pct = fraction * 100;
      // One decimal only below ten percent, and none for an exact zero, so 0.045 prints with one
      // decimal (4.5) while 0.125 (12.5) and 0 print whole.
      var digits = pct != 0 && Math.Abs(pct) < 10 ? 1 : 0;
      return "%" + StringsExtra.Tr(pct, digits, 0);
    }

    /// <summary>seconds as the overlay reads them: `12s` under a minute, `1:15` over it.</summary>
    public static string LeftText(double seconds) => seconds >= 60 ? ClockText(seconds) : StringsExtra.Strip.Seconds(ClockText(seconds));

    /// <summary>
    /// Zero or less gives an empty string. Under ten seconds it keeps one decimal; from ten on it
    /// rounds up, so 12.2 reads 13 and 75.2 reads 1:16.
    /// </summary>
    public static string ClockText(double seconds) {
      if (seconds <= 0) return "";
      if (seconds < 60) return seconds >= 10 ? ((long)Math.Ceiling(seconds)).ToString(CultureInfo.InvariantCulture) : Strings.Fixed(seconds, 1);
      var s = (long)Math.Ceiling(seconds);
      return $"{s / 60}:{(s % 60).ToString("00", CultureInfo.InvariantCulture)}";
    }

    /// <summary>The overlay line for a side modifier, keeping its key when the pouch has one.</summary>
    public static string SideSummary(SideModule item, string key = null) {
      var active = item.Active;
      var lines = new List<string> { item.Label, item.Blurb };
      if (active.NeedsCalm != null) lines.Add(StringsExtra.Strip.NeedsCalm(StringsExtra.Js(active.NeedsCalm.Value)));
      // A null CooldownAfterEffect reads like false and takes the plain wait wording.
      lines.Add(active.CooldownAfterEffect == true ? StringsExtra.Strip.WaitAfterEffect(StringsExtra.Js(active.Cooldown)) : StringsExtra.Strip.Wait(StringsExtra.Js(active.Cooldown)));
      if (key != null) lines.Add(StringsExtra.Strip.Key(key));
      return string.Join(NL, lines);
    }

    public static string SideNotOwned(SideModule item) => string.Join(NL, item.Label, item.Blurb, Strings.Events.ModuleNotOwned(item.Short));

    public static string EffectMark(EffectView row) {
      int i = (int)row.K;
      // An index outside EffectKinds falls back to "slow" rather than throwing.
      var kind = i >= 0 && i < Rules.EffectKinds.Count ? Rules.EffectKinds[i] : "slow";
      return Marks.ForEffect(row.D, kind);
    }

    public static bool IsBoon(EffectView row) {
      int i = (int)row.K;
      var kind = i >= 0 && i < Rules.EffectKinds.Count ? Rules.EffectKinds[i] : "slow";
      // A kind missing from EffectBoon counts as not a boon.
      return Rules.EffectBoon.TryGetValue(kind, out var boon) && boon;
    }
  }

  /// <summary>
  /// A hover tip for boxes: a name line over an optional body, shown while the
  /// pointer is over the box it was attached to.
  /// </summary>
  public sealed class ChipTip {
    public readonly UnityEngine.UIElements.VisualElement Root;
    private readonly UnityEngine.UIElements.Label _name;
    private readonly UnityEngine.UIElements.Label _body;
    private UnityEngine.UIElements.VisualElement _owner;
    private readonly Dictionary<UnityEngine.UIElements.VisualElement, Func<string>> _sources = new Dictionary<UnityEngine.UIElements.VisualElement, Func<string>>();

    public ChipTip() {
      // The tip ignores picking, so it never takes the pointer from the box beneath it.
      Root = new UnityEngine.UIElements.VisualElement { name = "chiptip", pickingMode = UnityEngine.UIElements.PickingMode.Ignore };
      Root.AddToClassList("chiptip");
      // Its own mark, not the base style's: a tip may carry more than one line
      // (a name over a blurb), which a single-line element clips to the first.
      _name = new UnityEngine.UIElements.Label { pickingMode = UnityEngine.UIElements.PickingMode.Ignore };
      _name.AddToClassList("chiptip__name");
      _body = new UnityEngine.UIElements.Label { pickingMode = UnityEngine.UIElements.PickingMode.Ignore };
      _body.AddToClassList("chiptip__body");
      Root.Add(_name);
      Root.Add(_body);
      UiText.Show(Root, false);
    }

    public void Attach(UnityEngine.UIElements.VisualElement box, Func<string> text) {
      // Callbacks go on once per box; attaching the same box again only swaps its text source.
      if (!_sources.ContainsKey(box)) {
        box.RegisterCallback<UnityEngine.UIElements.PointerEnterEvent>(_ => Show(box));
        // Hides only when this box still owns the tip, so a late leave from the previous box
        // cannot hide the tip just shown for the next.
        box.RegisterCallback<UnityEngine.UIElements.PointerLeaveEvent>(_ => { if (ReferenceEquals(_owner, box)) Hide(); });
        // A box leaving the panel takes its tip down with it.
        box.RegisterCallback<UnityEngine.UIElements.DetachFromPanelEvent>(_ => { if (ReferenceEquals(_owner, box)) Hide(); });
      }
      _sources[box] = text;
    }

    public void Show(UnityEngine.UIElements.VisualElement box) { _owner = box; Refresh(); }
    public void Hide() { _owner = null; UiText.Show(Root, false); }

    /// <summary>Reread after the host rebuilds the boxes beneath the pointer.</summary>
    public void Refresh() {
      if (_owner == null || !_sources.TryGetValue(_owner, out var source)) return;
      // A null source or a null result counts as empty, and Write hides the tip for it.
      Write(source?.Invoke() ?? "");
    }

    private void Write(string text) {
      if (text == "") { UiText.Show(Root, false); return; }
      // The first line becomes the name and everything after the first newline becomes the body,
      // which is hidden when there is none.
      int nl = text.IndexOf('\n');
      string head = nl < 0 ? text : text.Substring(0, nl);
      string tail = nl < 0 ? "" : text.Substring(nl + 1);
      if (_name.text != head) _name.text = head;
      if (_body.text != tail) _body.text = tail;
      UiText.Show(_body, tail != "");
      UiText.Show(Root, true);
      // Brought to the front on every write, so a sibling rebuild never leaves
      // the page painted over the tip.
      Root.BringToFront();
    }
  }
}
