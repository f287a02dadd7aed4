using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;
using FontStyle = UnityEngine.FontStyle;
using ArcDirection = UnityEngine.UIElements.ArcDirection;
using LineCap = UnityEngine.UIElements.LineCap;
using LineJoin = UnityEngine.UIElements.LineJoin;

namespace Norrerel.Client.UI
{
/// <summary>
/// The sector chart overlay. It draws one card per charted sector, a line and a requirement label
/// per linked pair, a dot per gate, and a home pin.
/// </summary>
public sealed class GalaxyMapController
{
private readonly VisualElement _overlay;
private readonly VisualElement _panel;
private readonly VisualElement _host;
private readonly Label _subtitle;
private VisualElement _chart;
private bool _open;
private float _chartWidth = 1f;
private float _chartHeight = 1f;
private float _scale = 1f;
/// <summary>
/// A value of −1 means nothing has been built yet, so the next relayout always rebuilds.
/// </summary>
private float _builtW = -1f;
private float _builtH = -1f;
/// <summary>
/// The id of the pilot's sector. Null is stored as "".
/// </summary>
private string _current = "";
private int _level = 1;
private string _race = "aitarion";
/// <summary>
/// Refilled by each Links call. It pairs each line with its label until the labels are placed.
/// </summary>
private readonly List<(Vector2 a, Vector2 b, string text, VisualElement element)> _linkJobs
= new List<(Vector2 a, Vector2 b, string text, VisualElement element)>();
/// <summary>
/// BeltLabels fills this and Obstacles reads it, so BeltLabels must run before Links.
/// </summary>
private readonly List<Rect> _beltRects = new List<Rect>();
private Func<string, Texture> _backdrops;
/// <summary>
/// Set by Solve. Links, Card and Obstacles read its sizes.
/// </summary>
private Sheet _sheet;
/// <summary>Fires whenever the chart opens or closes.</summary>
public event Action<bool> OpenChanged;
public GalaxyMapController(VisualElement root)
{
_overlay = root.Need<VisualElement>("galaxy");
_panel = root.Need<VisualElement>("galaxy-panel");
_host = root.Need<VisualElement>("galaxy-chart");
_subtitle = root.Need<Label>("galaxy-subtitle");
_overlay.ApplyStaticText();
var close = root.Need<Button>("galaxy-close");
close.clicked += Hide;
var guide = new HudTooltip(root.Need<VisualElement>("galaxy-tooltips"));
guide.Attach(close, () => StringsExtra.Galaxy.CloseTip);
// A click on the backdrop outside the panel closes the chart.
_overlay.RegisterCallback<PointerDownEvent>(evt =>
{ if (evt.target == _overlay) Hide(); });
// The element has no size until after the first layout pass, so any geometry taken
// inside Render() is read too early and the chart lands at 0,0. Relayout whenever
// either box changes; the size check keeps it from looping.
_host.RegisterCallback<GeometryChangedEvent>(_ => Relayout());
_overlay.RegisterCallback<GeometryChangedEvent>(_ => Relayout());
UiText.Show(_overlay, false);
}
/// <summary>
/// Sets the lookup that resolves backdrop texture names. A lookup that throws is treated
/// as a missing backdrop, so the plate and text behind it still draw.
/// </summary>
/// <param name="lookup">The texture lookup. Null shows plain plates.</param>
public void SetBackdrops(Func<string, Texture> lookup)
{
_backdrops = lookup;
if (_open) Render();
}

/// <summary>True while the chart is open.</summary>
public bool IsOpen => _open;
public void SetContext(string sectorId, int level, string race = null)
{
// A null race keeps the current one. When nothing changed, the early return skips the rebuild.
race ??= _race;
if (sectorId == _current && level == _level && race == _race) return;
_current = sectorId ?? ""; _level = level; _race = race;
if (_open) Render();
}
public void Toggle() { if (_open) Hide(); else Show(); }
/// <summary>
/// Render may find no size yet. The geometry callbacks then rebuild once layout has run.
/// </summary>
public void Show() { _open = true; UiText.Show(_overlay, true); Render(); OpenChanged?.Invoke(true); }
public void Hide() { if (!_open) return; _open = false; UiText.Show(_overlay, false); OpenChanged?.Invoke(false); }

// Text is measured in script because the layout needs widths before anything is on screen:
// advance = size * (0.586 + 0.07 when bold), line = ceil(size * 1.17).
static float Adv(float size, bool bold = true) => size * (Advance + (bold ? BoldExtra : 0f));
static float Line(float size) => Mathf.Ceil(size * LineShare);
static float TextWidth(string text, float size, bool bold = true)
=> (text?.Length ?? 0) * Adv(size, bold);

// A collapsed row is removed from the flex flow; a laid-out row occupies height + margins.
static float Height(VisualElement e)
{
// Layout values can be NaN before the first pass, so they count as zero.
if (e == null || e.resolvedStyle.display == DisplayStyle.None) return 0f;
float h = e.layout.height; if (float.IsNaN(h)) h = 0f;
return h + Safe(e.resolvedStyle.marginTop) + Safe(e.resolvedStyle.marginBottom);
}
static float Safe(float v) => float.IsNaN(v) ? 0f : v;

/// <summary>Width the chart may use, and the height left under the header and bezel.</summary>
bool Available(out float width, out float height)
{
width = _host.contentRect.width;
height = 0f;
float overlay = _overlay.contentRect.height;
// Returns false until both the host and the overlay have a real size.
if (float.IsNaN(width) || width <= 0f || float.IsNaN(overlay) || overlay <= 0f) return false;
var p = _panel.resolvedStyle;
float chrome = Safe(p.paddingTop) + Safe(p.paddingBottom)
+ Safe(p.borderTopWidth) + Safe(p.borderBottomWidth)
+ Safe(_host.resolvedStyle.marginTop) + Safe(_host.resolvedStyle.marginBottom);
// The host's own slot already counts in `chrome`; every other row takes height + margins.
foreach (var child in _panel.Children()) if (child != _host) chrome += Height(child);
// The panel may use 99% of the overlay; the chart never gets less than 120px.
height = Mathf.Max(120f, overlay * PanelHeightShare - chrome - 2f);
return true;
}

void Relayout()
{
if (!_open) return;
if (!Available(out float width, out float height)) return;
// Render records the size it built against, so the geometry event it causes finds a change under 1
// px and stops.
if (Math.Abs(width - _builtW) > 1f
|| Math.Abs(height - _builtH) > 1f) Render();
}
 /// <summary>
 /// A sector without a belt belongs to the "shared" belt.
 /// </summary>
 static string BeltOf(SectorConfig config) => config.Belt ?? "shared";
 static float StretchFor(SectorConfig config)
{
    SectorBounds bounds = Rules.BoundsOf(config);
    // Card widths scale by √(HalfX/HalfZ), held to [1/1.5, 1.5]. Bounds of 4000 by 1000 give √4 =
    // 2, which becomes 1.5.
    return Mathf.Min(MaxStretch, Mathf.Max(1f / MaxStretch, Mathf.Sqrt((float)(bounds.HalfX / bounds.HalfZ))));
}

/// <summary>
/// X and Y are grid coordinates. Cx, Cy, Hw and Hh are the card's centre and half-sizes in chart
/// pixels. CapW is the caption width and CapOff its sideways shift.
/// </summary>
sealed class Placed
{
    public SectorConfig Config;
    public float X;
    public float Y;
    public float Stretch;
    public string Line1;
    public string Line2;
    public bool Shut;
    public float CapW;
    public float CapOff;
    public float Cx;
    public float Cy;
    public float Hw;
    public float Hh;
}

System.Collections.Generic.List<Placed> Collect()
{
    var entries = new System.Collections.Generic.List<Placed>();
    foreach (SectorConfig config in Rules.ChartedSectors)
    {
        SectorChart chart = config.Chart ?? new SectorChart();
        // A shut card shows the shut text in place of its threat levels.
        bool shut = !Rules.RaceMayEnter(_race, config, _level);
        System.Collections.Generic.List<int> levels = Rules.SectorLevels(config).Select(l => (int)l).ToList();
        entries.Add(new Placed
        {
            Config = config, X = (float)chart.X, Y = (float)chart.Y, Stretch = StretchFor(config),
            Line1 = Strings.Galaxy.Tier((int)config.Tier) + " · " + Strings.Galaxy.Hostiles(Rules.SectorSpawns(config).Count),
            Line2 = shut ? Strings.Galaxy.Shut
                  : (levels.Count > 0 ? Strings.Galaxy.Threat(levels) : Strings.Galaxy.Threat(levels) + "—"),
            Shut = shut,
        });
    }
    return entries;
}

/// <summary>
/// Horizontal clearance a link needs between the two cards as drawn. It must be wide
/// enough for the longest requirement text and the readout's own padding.
/// </summary>
static float LinkGap(float linkSize)
{
    // This scans the portals of every sector, charted or not, so the gap covers any requirement
    // text.
    int longest = Math.Max(Strings.Galaxy.Open.Length, Strings.Galaxy.Shut.Length);
    foreach (SectorConfig sector in Rules.Sectors) foreach (PortalConfig portal in sector.Portals)
        longest = Math.Max(longest, Strings.Galaxy.NeedsLevel((int)portal.MinLevel).Length);
    // For example, a longest text of 12 characters at size 13 gives 12 × 8.53 + 20 ≈ 122 px.
    return longest * Adv(linkSize) + 10f + 10f;
}

/// <summary>Every unordered pair of placed cards.</summary>
static System.Collections.Generic.IEnumerable<(Placed a, Placed b)> Pairs(System.Collections.Generic.List<Placed> placed)
{
    // Each pair comes once, with i < j, so n cards give n(n−1)/2 pairs.
    for (int i = 0; i < placed.Count; i++)
        for (int j = i + 1; j < placed.Count; j++)
            yield return (placed[i], placed[j]);
}

const float CardHwMax = 74f;
const float CardHwMin = 36f;
const float CardHMin = 44f;
const float CardHMax = 76f;
const float CardR = 4f;
const float NameSize = 20f;
const float HereSize = 12f;
const float BeltSize = 16f;
const float LinkSizeMax = 13f;
static readonly float[] CaptionSizes = { 14f, 13f, 12f };
const float Advance = 0.586f;
const float BoldExtra = 0.07f;
const float LineShare = 1.17f;
const float IconInset = 9f;
const float CapPadX = 5f;
const float CapPadY = 2f;
const float CapTop = 4f;
const float CapApart = 6f;
const float CardClear = 3f;
const float LinkPadX = 5f;
const float SideMargin = 6f;
const float BottomMargin = 6f;
/// <summary>
/// Cards whose Y values differ by less than this share a row.
/// </summary>
const float SameBand = 0.5f;
const float MaxStretch = 1.5f;
const float PanelHeightShare = 0.99f;
/// <summary>
/// A belt not listed here falls back to the shared colour in BeltLabels.
/// </summary>
static readonly System.Collections.Generic.Dictionary<string, string> BeltInk =
    new System.Collections.Generic.Dictionary<string, string>
    {
        ["varkon"] = "#ff5c86",
        ["elexis"] = "#5cf0aa",
        ["shared"] = "#8fe0ee",
        ["aitarion"] = "#5ff2e4",
    };

/// <summary>Widest base half-width that still leaves room for the link text between cards on one row.</summary>
static float BaseHalfWidth(System.Collections.Generic.List<Placed> placed, float colStep, float linkGap)
{
    float hw = CardHwMax;
    foreach (var pair in Pairs(placed))
    {
        // Only cards on the same row need the link gap between them.
        if (Math.Abs(pair.a.Y - pair.b.Y) >= SameBand) continue;
        float dx = Math.Abs(pair.a.X - pair.b.X);
        if (dx <= 0f) continue;
        // The two half-widths plus the gap must fit in dx × colStep. With dx 1, step 200, gap 122
        // and stretches 1 and 1.5: (200 − 122)/2.5 = 31.2.
        hw = Math.Min(hw, (dx * colStep - linkGap) / (pair.a.Stretch + pair.b.Stretch));
    }
    // The clamp can push the width back above what a tight pair allows. For example, 31.2 becomes
    // 36.
    return Mathf.Clamp(hw, CardHwMin, CardHwMax);
}

/// <summary>Half the horizontal room a card takes: its box or its caption, whichever is wider.</summary>
static float Half(Placed p, float hw0) => Math.Max(p.CapW / 2f, hw0 * p.Stretch);

static float SheetWidth(System.Collections.Generic.List<Placed> placed, float colStep, float linkGap)
{
    float hw0 = BaseHalfWidth(placed, colStep, linkGap);
    float left = placed.Min(p => p.X * colStep - Half(p, hw0));
    float right = placed.Max(p => p.X * colStep + Half(p, hw0));
    // The extra HereSize matches Solve's sheet width.
    return right - left + HereSize;
}

static float ColStepFor(System.Collections.Generic.List<Placed> placed, float width, float linkGap)
{
    // Widest column step between the floor and the ceiling whose sheet still fits the width;
    // the floor when even that is too wide.
    const float floor = 40f;
    const float ceiling = 600f;
    // The floor is returned even when it overflows. Render's scale then shrinks the sheet.
    if (SheetWidth(placed, floor, linkGap) > width) return floor;
    float lo = floor, hi = ceiling;
    // Bisection assumes a wider step never gives a narrower sheet. lo only ever holds a step that
    // fits, and 40 halvings of the 560 px range go past float precision.
    for (int i = 0; i < 40; i++)
    {
        float mid = (lo + hi) / 2f;
        if (SheetWidth(placed, mid, linkGap) <= width) lo = mid; else hi = mid;
    }
    return lo;
}

/// <summary>
/// Smallest column step at which the captions of cards on the same row keep clear of each other.
/// </summary>
static float CaptionStep(System.Collections.Generic.List<Placed> placed)
{
    float packed = 0f;
    foreach (var pair in Pairs(placed))
    {
        if (Math.Abs(pair.a.Y - pair.b.Y) >= SameBand) continue;
        float dx = Math.Abs(pair.a.X - pair.b.X);
        if (dx <= 0f) continue;
        // For example, captions of 120 and 100 px one column apart need a step of (110 + 6)/1 =
        // 116.
        packed = Math.Max(packed, ((pair.a.CapW + pair.b.CapW) / 2f + CardClear * 2f) / dx);
    }
    return packed;
}

/// <summary>
/// The test is strict, so boxes that only touch don't overlap.
/// </summary>
static bool Overlap(float l1, float r1, float l2, float r2) => r1 > l2 && l1 < r2;

/// <summary>Shifts a clashing caption left or right by its overhang past the card, where that clears it.</summary>
static void SlideCaptions(System.Collections.Generic.List<Placed> placed, Sheet sheet)
{
float step = sheet.ColStep;
float leftEdge = placed.Min(p => p.X * step - Half(p, sheet.Hw0));
float rightEdge = placed.Max(p => p.X * step + Half(p, sheet.Hw0));
// Offsets are reset first. Each caption's clash test then sees the offsets already chosen for the
// captions before it.
foreach (Placed p in placed) p.CapOff = 0f;
foreach (Placed p in placed)
 { if (Clash(p, 0f))
 { float max = Math.Max(0f, p.CapW / 2f - sheet.Hw0 * p.Stretch); if (max <= 0f) continue;
 // Right is tried before left. When both clash, the caption stays centred.
 if (!Clash(p, max)) p.CapOff = max; else if (!Clash(p, -max)) p.CapOff = -max; }}

bool Clash(Placed a, float off)
{
float ax = a.X * step + off; float l = ax - a.CapW / 2f, r = ax + a.CapW / 2f;
// A caption may not pass the sheet's outer extent by more than half a pixel.
if (l < leftEdge - 0.5f || r > rightEdge + 0.5f) return true;
foreach (Placed b in placed) { if (ReferenceEquals(b, a)) continue; float bx = b.X * step;
    float dy = b.Y - a.Y;
 if (Math.Abs(dy) < SameBand) { if (Overlap(l, r, bx + b.CapOff - b.CapW / 2f - CardClear * 2, bx + b.CapOff + b.CapW / 2f + CardClear * 2)) return true; }
 else if (dy > 0f && dy <= 1f) { float bhw = sheet.Hw0 * b.Stretch + CardClear; if (Overlap(l, r, bx - bhw, bx + bhw)) return true; } }
return false; }
}

/// <summary>
/// Chooses the caption size, column step, card size and row step so the chart fits the
/// given width and height as far as it can, then places every card.
///
/// Sizing, in order:
/// 1. caption size — the largest at which captions on one row fit the width;
/// 2. the column step is capped by the width on offer, but never below what the captions need;
/// 3. the card height and row step share the available height, keeping the card inside the
///    gap between rows whose cards or captions would otherwise meet.
/// </summary>
Sheet Solve(System.Collections.Generic.List<Placed> placed, float width, float height)
{
var sheet = new Sheet();
// With every card in one column, the width puts no bound on the step, so a fixed 200 is used.
bool spread = placed.Max(p => p.X) - placed.Min(p => p.X) > 0f;
// Sizes are tried largest first, and the first whose fitted step also clears the captions is kept.
// When none does, the last and smallest stays.
foreach (float cs in CaptionSizes)
{
sheet.CaptionSize = cs;
sheet.LinkSize = Math.Min(cs, LinkSizeMax);
// The wider caption line, plus 10 px of plate padding.
foreach (Placed p in placed) p.CapW = Math.Max(TextWidth(p.Line1, cs), TextWidth(p.Line2, cs)) + 10f;
float linkGap = LinkGap(sheet.LinkSize);
sheet.ColStep = spread ? ColStepFor(placed, width, linkGap) : 200f;
if (!spread || sheet.ColStep >= CaptionStep(placed)) break;
}
// Captions on one row never overlap, even if the sheet then grows wider than the width.
if (spread) sheet.ColStep = Math.Max(sheet.ColStep, CaptionStep(placed));
float gapLink = LinkGap(sheet.LinkSize);
sheet.Hw0 = BaseHalfWidth(placed, sheet.ColStep, gapLink);

SlideCaptions(placed, sheet);

// At caption size 14 this is 17 × 2 + 4 = 38, so the caption bar is 42 and vInk is 51.
float captionH = Line(sheet.CaptionSize) * 2f + 4f;
float captionBar = CapTop + captionH;
float vInk = captionBar + IconInset;
 // gapH is the fewest grid rows between a card and one below that it would meet if the rows were
 // pressed together. The first test is the upper caption against the lower card, the second the
 // upper card against the lower card.
 float gapH = float.MaxValue;
 foreach (var pair in Pairs(placed))
 {
     (Placed top, Placed bot) = pair.a.Y <= pair.b.Y ? (pair.a, pair.b) : (pair.b, pair.a);
     float dy = bot.Y - top.Y; if (dy <= 0f) continue;
     float ax = top.X * sheet.ColStep, bx = bot.X * sheet.ColStep;
     float band = sheet.Hw0 * bot.Stretch + CardClear;
     bool rightProbe = Overlap(ax + top.CapOff - top.CapW / 2f, ax + top.CapOff + top.CapW / 2f, bx - band, bx + band);
     bool leftProbe = Overlap(ax - sheet.Hw0 * top.Stretch, ax + sheet.Hw0 * top.Stretch, bx - band, bx + band);
     if (rightProbe || leftProbe) gapH = Math.Min(gapH, dy);
 }
float minY = placed.Min(e => e.Y), maxY = placed.Max(e => e.Y), rows = maxY - minY;
// Line(16) + 12 = 31 px above the top row for the belt labels.
float beltInk = Line(BeltSize) + HereSize;
float vChrome = beltInk + captionBar + BottomMargin;
if (rows <= 0f)
{
    // One band: no link passes between two cards, so the row step is free.
    sheet.CardH = Mathf.Clamp(height - vChrome, CardHMin, CardHMax);
    sheet.RowStep = 1f;
}
else
{
    // With no pairs that meet, the card may grow as far as the full span of rows.
    if (gapH == float.MaxValue) gapH = rows;
    // Card height = gapH * rowStep - vInk with the rows filling the height; clamp the card and refit the step.
    float c = (height - vChrome + vInk) / (rows + gapH);
    float cardH = gapH * c - vInk;
    // For example, height 600, vChrome 79, rows 2 and gapH 1 give c = 572/3 ≈ 190.7 and a card of
    // 139.7. That card is capped at 76, and then c = (600 − 79 − 76)/2 = 222.5.
    if (cardH > CardHMax) { cardH = CardHMax; c = (height - vChrome - cardH) / rows; }
    else if (cardH < CardHMin) { cardH = CardHMin; c = (cardH + vInk) / gapH; }
    sheet.CardH = cardH; sheet.RowStep = c;
}
float cardHalfHeight = sheet.CardH / 2f;
float left = placed.Min(p => p.X * sheet.ColStep - Half(p, sheet.Hw0));
float right = placed.Max(p => p.X * sheet.ColStep + Half(p, sheet.Hw0));
foreach (Placed p in placed)
{
    p.Hw = sheet.Hw0 * p.Stretch;
    p.Hh = cardHalfHeight;
    // The leftmost card or caption starts SideMargin in. Width adds HereSize (12), which leaves
    // the same 6 px on the right.
    p.Cx = p.X * sheet.ColStep - left + SideMargin;
    p.Cy = beltInk + (p.Y - minY) * sheet.RowStep + cardHalfHeight;
}
sheet.Width = right - left + HereSize;
sheet.Height = beltInk + rows * sheet.RowStep + sheet.CardH + captionBar + BottomMargin;
return sheet;
}

/// <summary>Maps a gate's world position inside its sector onto the sector's card.</summary>
Vector2 GatePoint(Placed card, double x, double z)
{
    SectorBounds bounds = Rules.BoundsOf(card.Config);
    // ±HalfX lands on the card's edges. For example, x = HalfX/2 sits halfway from the centre to
    // the right edge, and positive z goes down the card.
    return new Vector2(card.Cx + (float)(x / bounds.HalfX) * card.Hw,
                       card.Cy + (float)(z / bounds.HalfZ) * card.Hh);
}

 void Fit(float available)
 {
     if (_chart is null) return;
     // Scaling is about the top-left corner (the transform origin set in Render). The left offset
     // centres the scaled sheet and never goes negative.
     _chart.style.scale = new StyleScale(new UnityEngine.UIElements.Scale(new Vector3(_scale, _scale, 1f)));
     _chart.style.left = Mathf.Max(0f, (available - _chartWidth * _scale) / 2f);
     // The host takes the scaled chart height so the panel wraps the chart.
     float scaledHeight = Mathf.Round(_chartHeight * _scale);
     // The height is written only when it differs by more than half a pixel.
     if (Math.Abs(_host.resolvedStyle.height - scaledHeight) > 0.5f)
         _host.style.height = scaledHeight;
 }

void Render()
{
    UiText.Set(_subtitle, Strings.Galaxy.Subtitle(Rules.ChartedSectors.Count));
    _host.Clear(); _chart = null;
    // Resetting to −1 makes the next geometry change rebuild.
    if (!Available(out float width, out float height)) { _builtW = _builtH = -1; return; }   // no size yet — nothing to lay out against
    _builtW = width; _builtH = height;
    System.Collections.Generic.List<Placed> placed = Collect();
    if (placed.Count == 0) return;
    _sheet = Solve(placed, width, height);
    _chartWidth = _sheet.Width; _chartHeight = _sheet.Height;
    // For example, a sheet 1000 px wide in 800 px gives 0.8. The sheet is never enlarged.
    _scale = Mathf.Min(1f, width / _chartWidth, height / _chartHeight); // no horizontal scroll
    System.Collections.Generic.Dictionary<string, Placed> at =
        placed.ToDictionary(e => e.Config.Id, e => e);

    _chart = new VisualElement { name = "galaxy-sheet", pickingMode = PickingMode.Ignore };
    _chart.AddToClassList("galaxy__sheet");
    var frame = _chart.style;
    frame.position = Position.Absolute;
    frame.top = 0f;
    frame.width = _chartWidth; frame.height = _chartHeight;
    frame.transformOrigin = new TransformOrigin(0f, 0f, 0f);
    _host.Add(_chart);

    // Child order is the drawing order: ground, belt labels, lines, cards, link labels, then gate
    // marks on top. Labels come after the cards so they cover them.
    Ground();
    BeltLabels(placed);
    LinkLayer lines = new LinkLayer();
    Abs(lines, 0, 0, _chartWidth, _chartHeight);
    _chart.Add(lines);
    var labels = new System.Collections.Generic.List<VisualElement>();
    Links(at, lines, labels);
    foreach (Placed entry in placed) Card(entry);
    foreach (VisualElement tag in labels) _chart.Add(tag);
    MarkLayer marks = new MarkLayer();
    Abs(marks, 0, 0, _chartWidth, _chartHeight);
    _chart.Add(marks);
    foreach (Placed entry in placed) Gates(entry, at, marks);
    Fit(width);
}
static void Abs(VisualElement element, float x, float y, float w, float h)
{
    var s = element.style;
    s.position = Position.Absolute;
    s.left = x; s.top = y; s.width = w; s.height = h;
}

/// <summary>
/// Looks a backdrop texture up by name; no lookup, or a lookup that throws, gives null.
/// </summary>
Texture Backdrop(string name)
{
// A thrown error is logged and treated as no backdrop.
try { return _backdrops?.Invoke(name); }
catch (Exception error) { Debug.LogWarning("[galaxy] no backdrop for " + name + ": " + error.Message); return null; }
}
 void Ground()
 {
     Texture ground = Backdrop("Bg_Z2");
     if (ground != null)
     {
         var art = new Image { image = ground, scaleMode = ScaleMode.ScaleAndCrop, pickingMode = PickingMode.Ignore };
         Abs(art, 0, 0, _chartWidth, _chartHeight);
         art.style.opacity = 0.3f;
         _chart.Add(art);
     }

     var dim = new VisualElement { pickingMode = PickingMode.Ignore };
     Abs(dim, 0, 0, _chartWidth, _chartHeight);
     // The dim layer goes over the backdrop art to darken it.
     dim.style.backgroundColor = new UnityEngine.Color(4f/255f, 7f/255f, 15f/255f, 0.62f);
     _chart.Add(dim);
 }

static readonly UnityEngine.Color Plate = new UnityEngine.Color(3f/255f, 7f/255f, 13f/255f, 0.88f);
static readonly UnityEngine.Color Strip = new UnityEngine.Color(3f/255f, 7f/255f, 13f/255f, 0.7f);

/// <summary>A chart label that ignores the pointer.</summary>
static Label Text(string text, float size, UnityEngine.Color colour, bool bold, params string[] classes)
{
    var label = new Label(text) { pickingMode = PickingMode.Ignore };
    label.AddToClassList("galaxy__text");
    foreach (string c in classes) label.AddToClassList(c);
    label.style.fontSize = size;
    label.style.color = colour;
    label.style.unityFontStyleAndWeight = bold ? FontStyle.Bold : FontStyle.Normal;
    return label;
}
/// <summary>
/// Places an element at a chart point. The anchor picks whether its left edge, middle or
/// right edge sits on the point; <paramref name="middle"/> centres it vertically as well.
/// </summary>
static void Pin(VisualElement element, float x, float y, Anchor anchor, bool middle = false)
{
    var s = element.style;
    s.position = Position.Absolute;
    s.left = x;
    s.top = y;
    // A translate of −50% centres the element on x, and −100% puts its right edge on x.
    float tx = anchor == Anchor.Middle ? -50f : anchor == Anchor.Start ? 0f : -100f;
    s.translate = new StyleTranslate(new Translate(Length.Percent(tx), Length.Percent(middle ? -50f : 0f)));
}

enum Anchor { Start, Middle, End }

void BeltLabels(System.Collections.Generic.List<Placed> placed)
{
_beltRects.Clear();
foreach (string belt in placed.Select(e => BeltOf(e.Config)).Distinct())
{
System.Collections.Generic.List<Placed> row = placed.Where(e => BeltOf(e.Config) == belt).ToList();
float top = row.Min(e => e.Cy - e.Hh);
// Cards within 1 px of the belt's highest card top count as its top row.
System.Collections.Generic.List<Placed> crests = row.Where(e => e.Cy - e.Hh <= top + 1f).ToList();
// The label spans the topmost cards of the belt: the shared belt starts at their left edge,
// the others centre over them.
float min = crests.Min(e => e.Cx - e.Hw), max = crests.Max(e => e.Cx + e.Hw);
var shared = belt == "shared";
var bandInk = BeltInk.TryGetValue(belt, out var ink) ? ink : "#8fe0ee";
string bandText = Strings.Galaxy.Belts.TryGetValue(belt, out var text) ? text : belt.ToUpperInvariant();
Label back = Text(bandText, BeltSize, StringsExtra.Colour(bandInk), true, "galaxy__belt");
back.style.letterSpacing = 2f;
float beltX = shared ? min : (min + max) / 2f;
// The label sits 8 px plus one line above the top row.
float beltY = top - 8f - Line(BeltSize);
Pin(back, beltX, beltY, shared ? Anchor.Start : Anchor.Middle);
_chart.Add(back);
// The estimated width includes the 2 px letter spacing per character. The rect is padded by 2 px
// for Obstacles.
float backWidth = TextWidth(bandText, BeltSize) + bandText.Length * 2f;
float beltL = shared ? beltX : beltX - backWidth / 2f;
_beltRects.Add(Rect.MinMaxRect(beltL - 2f, beltY - 2f, beltL + backWidth + 2f, beltY + Line(BeltSize) + 2f));
}
}

/// <summary>
/// Line colour: faint when the race may not enter, orange when the level is too low, blue when open.
/// </summary>
static UnityEngine.Color LinkColour(bool barred, bool locked)
=> barred
 ? new UnityEngine.Color(150f/255f, 200f/255f, 225f/255f, 0.16f)
 : locked ? StringsExtra.Colour("#ff8a5c") : StringsExtra.Colour("#3f92ad");

static UnityEngine.Color LinkInk(bool barred, bool locked)
=> barred
 ? StringsExtra.Colour("#9fb4c3")
 : locked ? StringsExtra.Colour("#ffa27a")
 : StringsExtra.Colour("#8adcf5");
sealed class LinkLayer : VisualElement
{
 public readonly System.Collections.Generic.List<(Vector2 a, Vector2 b, UnityEngine.Color c, bool dashed)> Lines
     = new System.Collections.Generic.List<(Vector2, Vector2, UnityEngine.Color, bool)>();
 public LinkLayer()
 {
     pickingMode = PickingMode.Ignore;
     generateVisualContent += context =>
     {
         Painter2D p = context.painter2D;
         p.lineWidth = 2.5f;
         p.lineCap = LineCap.Round;
         foreach ((Vector2 a, Vector2 b, UnityEngine.Color c, bool dashed) in Lines)
         {
             p.strokeColor = c;
             p.SetDashPattern(dashed ? 8f : 0f, dashed ? 6f : 0f);
             p.BeginPath(); p.MoveTo(a); p.LineTo(b); p.Stroke();
         }
         p.SetDashPattern(0f, 0f);  // the pen is shared; the next layer draws solid lines
     };
 }
}

/// <summary>
/// Gate dots and home pins, drawn above every card and label.
/// </summary>
sealed class MarkLayer : VisualElement
{
 static readonly UnityEngine.Color Rim = new UnityEngine.Color(4f/255f, 16f/255f, 26f/255f);
 static readonly UnityEngine.Color HomeInk = new UnityEngine.Color(182f/255f, 246f/255f, 238f/255f);
 static readonly UnityEngine.Color HomeEdge = new UnityEngine.Color(3f/255f, 7f/255f, 13f/255f);
 public readonly System.Collections.Generic.List<(Vector2 at, UnityEngine.Color c)> Dots
     = new System.Collections.Generic.List<(Vector2, UnityEngine.Color)>();
 public readonly System.Collections.Generic.List<Vector2> Homes = new System.Collections.Generic.List<Vector2>();
 public MarkLayer()
 {
     pickingMode = PickingMode.Ignore;
     generateVisualContent += context =>
     {
         Painter2D p = context.painter2D;
         foreach ((Vector2 at, UnityEngine.Color c) in Dots)
         {
             p.fillColor = c;
             p.BeginPath();
             // Each dot has a 5 px radius and a 2 px dark rim.
             p.Arc(at, 5f, Angle.Degrees(0f), Angle.Degrees(360f), ArcDirection.Clockwise);
             p.ClosePath();
             p.Fill();
             p.strokeColor = Rim;
             p.lineWidth = 2f;
             p.Stroke();
         }
         foreach (Vector2 at in Homes)
         {
             p.lineJoin = LineJoin.Round;
             p.strokeColor = HomeEdge;
             p.lineWidth = 4.5f;
             void arrow()
             {
                 p.BeginPath();
                 p.MoveTo(at + new Vector2(-5.5f, 5.5f)); p.LineTo(at + new Vector2(-5.5f, -0.5f));
                 p.LineTo(at + new Vector2(0f, -6f)); p.LineTo(at + new Vector2(5.5f, -0.5f));
                 p.LineTo(at + new Vector2(5.5f, 5.5f)); p.ClosePath(); p.Stroke();
             }
             // A thick dark stroke first, then a thin light one over it, so the pin reads on any
             // backdrop.
             arrow();
             p.strokeColor = HomeInk;
             p.lineWidth = 2f;
             arrow();
         }
     };
 }
}

void Links(System.Collections.Generic.Dictionary<string, Placed> at, LinkLayer layer,
           System.Collections.Generic.List<VisualElement> labels)
{
    // Ids are sorted ordinally, so A→B and B→A give the same key and each pair gets one line.
    var drawn = new System.Collections.Generic.HashSet<string>();
    float linkSize = _sheet.LinkSize;
    _linkJobs.Clear();
    foreach (SectorConfig sector in Rules.Sectors)
    {
        if (!at.TryGetValue(sector.Id, out Placed from)) continue;
        foreach (PortalConfig portal in sector.Portals)
        {
            if (!at.TryGetValue(portal.To, out Placed to)) continue;
            string[] edge = new[] { sector.Id, portal.To }.OrderBy(s => s, System.StringComparer.Ordinal).ToArray();
            string duplicate = edge[0] + ">" + edge[1];
            if (!drawn.Add(duplicate)) continue;
            SectorConfig destination = Rules.Sectors.FirstOrDefault(e => e.Id == portal.To);
            PortalConfig reverse = destination?.Portals.FirstOrDefault(e => e.To == sector.Id);
            // A pair demands the higher of its two portals' minimum levels.
            double need = Math.Max(portal.MinLevel, reverse?.MinLevel ?? 0);
            bool barred = !Rules.RaceMayEnter(_race, Rules.SectorById(portal.To), _level);
            // A barred link also counts as locked, so it is drawn dashed.
            bool locked = barred || _level < need;
            UnityEngine.Color rgba = LinkColour(barred, locked);
            UnityEngine.Color colour = new UnityEngine.Color(rgba.r, rgba.g, rgba.b, rgba.a * 0.9f);
            Vector2 a = GatePoint(from, portal.X, portal.Z);
            // With no portal back, the line ends at the target card's centre.
            Vector2 b = reverse is null ? new Vector2(to.Cx, to.Cy) : GatePoint(to, reverse.X, reverse.Z);
            layer.Lines.Add((a, b, colour, locked));

            VisualElement tag = new VisualElement { pickingMode = PickingMode.Ignore };
            tag.AddToClassList("galaxy__plate");
            tag.AddToClassList("galaxy__plate--link");
            tag.style.backgroundColor = Plate;
            string requirement = barred ? Strings.Galaxy.Shut : locked ? Strings.Galaxy.NeedsLevel((int)need) : Strings.Galaxy.Open;
            tag.Add(Text(requirement, linkSize, LinkInk(barred, locked), true, "galaxy__link"));
            _linkJobs.Add((a, b, requirement, tag));
        }
    }
    // Shortest links first, each label kept clear of the belt labels, cards, captions and
    // the labels placed so far, so the requirement text sits in an open part of its own link.
    System.Collections.Generic.List<Rect> occupied = Obstacles(at.Values);
    // Shorter links have less room, so they pick their spots first.
    foreach (var job in _linkJobs.OrderBy(j => (j.b - j.a).sqrMagnitude))
    {
        // Text plus 5 px padding on each side and 2 px spare, by one line plus 6. At size 13,
        // "OPEN" would be 4 × 8.53 + 12 ≈ 46 by 22.
        Vector2 box = new Vector2(TextWidth(job.text, linkSize) + LinkPadX * 2f + 2f, Line(linkSize) + 4f + 2f);
        Vector2 spot = LabelSpot(job.a, job.b, box, occupied);
        Pin(job.element, spot.x, spot.y, Anchor.Middle, middle: true);
        // Each placed label becomes an obstacle for the labels after it.
        occupied.Add(new Rect(spot - box / 2f, box));
        labels.Add(job.element);
    }
    layer.MarkDirtyRepaint();
}

/// <summary>Everything a link label must stay clear of, in chart space, each padded so the
/// link ink that joins the boxes reads as breathing room rather than part of the box.</summary>
System.Collections.Generic.List<Rect> Obstacles(System.Collections.Generic.IEnumerable<Placed> placed)
{
    var boxes = new System.Collections.Generic.List<Rect>(_beltRects);
    float captionBar = Line(_sheet.CaptionSize) * 2f + 4f;
    foreach (Placed p in placed)
    {
        // The current sector's box grows by IconInset (9) to cover its halo, which reaches 7 px
        // out. Other cards grow by 2.
        float bleed = p.Config.Id == _current ? IconInset : 2f;
        boxes.Add(Rect.MinMaxRect(p.Cx - p.Hw - bleed, p.Cy - p.Hh - bleed, p.Cx + p.Hw + bleed, p.Cy + p.Hh + bleed));
        float cx = p.Cx + p.CapOff, top = p.Cy + p.Hh + 4f;
        boxes.Add(Rect.MinMaxRect(cx - p.CapW / 2f - 1, top - 1, cx + p.CapW / 2f + 1, top + captionBar + 1));
    }
    return boxes;
}

/// <summary>
/// Best spot for a label along the a→b line: points along it are tried on either side at a
/// growing distance and finally on the line, scored by overlap area with
/// <paramref name="obstacles"/> and the chart edge. The first free spot wins, otherwise the
/// one with the least overlap.
/// </summary>
Vector2 LabelSpot(Vector2 a, Vector2 b, Vector2 box, System.Collections.Generic.List<Rect> obstacles)
{
    Vector2 along = b - a;
    float length = along.magnitude;
    Vector2 dir = length > 0.01f ? along / length : Vector2.right;
    Vector2 nrm = new Vector2(-dir.y, dir.x);
    // UI y grows downward, so the normal is turned to point up. On a vertical line it points
    // right.
    if (nrm.y > 0.01f || (Math.Abs(nrm.y) <= 0.01f && nrm.x < 0f)) nrm = -nrm; // point up where free
    float reach = Math.Abs(nrm.x) * box.x / 2f + Math.Abs(nrm.y) * box.y / 2f;  // box half along normal
    float[] ts = { 0.5f, 0.42f, 0.58f, 0.34f, 0.66f, 0.26f, 0.74f, 0.18f, 0.82f };
    // All positions along the line are tried at one offset before the next. Sitting on the line
    // itself is the last resort.
    float[] offsets = { reach + 3f, -(reach + 3f), reach + 14f, -(reach + 14f), 0f };
    var frame = new Rect(0, 0, _chartWidth, _chartHeight);
    Vector2 fallback = (a + b) / 2f;
    float leastOverlap = float.MaxValue;
    foreach (float o in offsets)
        foreach (float t in ts)
        {
            Vector2 mid = a + along * t + nrm * o;
            Rect f = new Rect(mid - box / 2f, box);
            float overlap = 0f;
            // A box that leaves the chart is charged a whole box of overlap.
            if (f.xMin < 0f || f.yMin < 0f || f.xMax > frame.width || f.yMax > frame.height)
                overlap += box.x * box.y;
            foreach (Rect r in obstacles)
            {
                float w = Math.Min(f.xMax, r.xMax) - Math.Max(f.xMin, r.xMin);
                float h = Math.Min(f.yMax, r.yMax) - Math.Max(f.yMin, r.yMin);
                if (w > 0f && h > 0f) overlap += w * h;
            }
            if (overlap <= 0f) return mid;
            // The 0.01 margin keeps the earlier candidate on a near tie.
            if (overlap < leastOverlap - 0.01f) { leastOverlap = overlap; fallback = mid; }
        }
    return fallback;
}

void Card(Placed entry)
{
    SectorConfig config = entry.Config;
    float cx = entry.Cx, cy = entry.Cy, hw = entry.Hw, hh = entry.Hh;
    bool here = config.Id == _current;
    bool shut = entry.Shut;

    if (here)
    {
        var halo = new VisualElement { pickingMode = PickingMode.Ignore };
        halo.AddToClassList("galaxy__halo");
         Abs(halo, cx - hw - 7f, cy - hh - 7f,
       hw * 2 + 14f, hh * 2 + 14f);
        _chart.Add(halo);
    }

    var card = new VisualElement { pickingMode = PickingMode.Ignore };
    card.AddToClassList("galaxy__card");
    if (here) card.AddToClassList("is-here");
    if (shut) card.AddToClassList("is-shut");
    Abs(card, cx - hw, cy - hh, hw * 2, hh * 2);
    // Current and shut cards keep their class border rather than the palette colour.
    if (!here && !shut && !string.IsNullOrEmpty(config.Palette?.GridMajor))
    {
        UnityEngine.Color edge = StringsExtra.Colour(config.Palette.GridMajor, 0.7f);
        card.style.borderTopColor = card.style.borderBottomColor = edge;
        card.style.borderLeftColor = card.style.borderRightColor = edge;
    }

    Texture image = Backdrop(config.Backdrop);
    if (image != null)
    {
        var art = new Image { image = image, scaleMode = ScaleMode.ScaleAndCrop, pickingMode = PickingMode.Ignore };
        art.style.position = Position.Absolute;
        art.style.left = 0f;
        art.style.top = 0f;
        art.style.right = 0f;
        art.style.bottom = 0f;
        if (shut) art.style.opacity = 0.32f;
        card.Add(art);
    }

    var cool = StringsExtra.Colour(config.Palette?.Cool, 0.3f);
    var deep = StringsExtra.Colour(config.Palette?.Deep, 0.86f);
    card.Add(new VerticalWash(cool, deep, 4f));

    var strip = new VisualElement { pickingMode = PickingMode.Ignore };
    strip.AddToClassList("galaxy__strip");
    strip.style.position = Position.Absolute;
    strip.style.left = 0f;
    strip.style.right = 0f;
    strip.style.top = Length.Percent(50f);
    strip.style.translate = new StyleTranslate(new Translate(0f, Length.Percent(-50f)));
    strip.style.backgroundColor = Strip;
    float fit = Math.Min(NameSize, (hw * 2f - 8f) / Math.Max(1, config.Label.Length) / 0.656f);
    Label name = Text(config.Label, Math.Max(HereSize, fit), StringsExtra.Colour(here ? "#f2fffd" : "#ffffff"), true, "galaxy__name");
    name.style.letterSpacing = 1f;
    strip.Add(name);
    if (here)
    {
        Label marker = Text(Strings.Galaxy.YouAreHere, HereSize, StringsExtra.Colour("#5ff2e4"), true, "galaxy__here");
        marker.style.letterSpacing = 1f;
        strip.Add(marker);
    }
    card.Add(strip);
    _chart.Add(card);

    var tag = new VisualElement { pickingMode = PickingMode.Ignore };
    tag.AddToClassList("galaxy__plate");
    tag.AddToClassList("galaxy__caption-plate");
    tag.style.backgroundColor = Plate;
    float captionSize = _sheet.CaptionSize;
    tag.Add(Text(entry.Line1, captionSize, StringsExtra.Colour("#e2eef7"), true, "galaxy__caption"));
    tag.Add(Text(entry.Line2, captionSize, StringsExtra.Colour(shut ? "#ffa27a" : "#b9d3e3"), true, "galaxy__caption"));
    // The caption sits 4 px below the card, the same offset Obstacles uses.
    Pin(tag, cx + entry.CapOff, cy + hh + 4f, Anchor.Middle);
    _chart.Add(tag);
}

/// <summary>
/// Queues a dot for each charted gate of a card, and for a home sector a pin in the card
/// corner farthest from its gates.
/// </summary>
void Gates(Placed entry, System.Collections.Generic.Dictionary<string, Placed> at, MarkLayer layer)
{
    foreach (PortalConfig portal in entry.Config.Portals)
    {
        if (!at.ContainsKey(portal.To)) continue;
        // Dots use the portal's own minimum level, while lines use the higher of both directions.
        UnityEngine.Color colour = !Rules.RaceMayEnter(_race, Rules.SectorById(portal.To), _level)
            ? new UnityEngine.Color(150f/255f, 200f/255f, 225f/255f, 0.35f)
            : _level < portal.MinLevel ? StringsExtra.Colour("#ff8a5c")
            : StringsExtra.Colour("#7ad0ff");
        layer.Dots.Add((GatePoint(entry, portal.X, portal.Z), colour));
    }
    if (entry.Config.Home == true)
    {
        // Every portal counts here, including those to sectors off the chart.
        System.Collections.Generic.List<Vector2> dots =
            entry.Config.Portals.Select(p => GatePoint(entry, p.X, p.Z)).ToList();
        // With no portals, every corner scores infinity and the top-left corner is kept.
        float Clearance(Vector2 corner) => dots.Count is 0 ? Mathf.Infinity : dots.Min(k => Vector2.Distance(k, corner));
        float inset = IconInset;
        Vector2[] corners =
        {
            new Vector2(entry.Cx - entry.Hw + inset, entry.Cy - entry.Hh + inset),
            new Vector2(entry.Cx + entry.Hw - inset, entry.Cy - entry.Hh + inset),
            new Vector2(entry.Cx - entry.Hw + inset, entry.Cy + entry.Hh - inset),
            new Vector2(entry.Cx + entry.Hw - inset, entry.Cy + entry.Hh - inset),
        };
        Vector2 best = corners[0];
        // The comparison is strict, so on a tie the earlier corner wins.
        foreach (Vector2 corner in corners) if (Clearance(corner) > Clearance(best)) best = corner;
        layer.Homes.Add(best);
    }
    layer.MarkDirtyRepaint();
}
sealed class Sheet
{
 public float CaptionSize, LinkSize, ColStep, RowStep, Hw0, CardH, Width, Height;
}
}
}
