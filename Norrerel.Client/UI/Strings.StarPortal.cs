/*
 * Supplies the star portal's player-facing text: each property or method passes a catalog key and
 * a Turkish default to Loc.T, or to Loc.F with named placeholder values, and returns the resulting
 * string. Two refusal tables are built once, through LocTables.Map, when the class is first used.
 * They are keyed by short refusal codes: depot refusals are read with TryDepotRefusal, and command
 * refusals through Pick with a generic fallback. Where a message has two wordings, a test on lives
 * or wave chooses between the plain key and a key ending in _x. Double values go through
 * StringsExtra.Js, so whole numbers print without a fraction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;
using Norrerel.Client.Core;
using Norrerel.Client.Audio;

namespace Norrerel.Client.UI
{
    public static partial class Strings
    {
        // Star portal text
        public static partial class StarPortal
        {
            /// <summary>
            /// Read-only map from a depot refusal code to its text. The Turkish entries and the key
            /// starPortal.depotRefusals go to LocTables.Map, and TryDepotRefusal searches whatever
            /// it returns.
            /// </summary>
            private static readonly IReadOnlyDictionary<string, string> DepotRefusals = LocTables.Map("starPortal.depotRefusals", new Dictionary<string, string>() { ["not-enough-crystal"] = "Yeterli Kristal yok.", ["too-poor"] = "Yeterli Yıldız Parası yok.", ["bad-quantity"] = "Geçersiz miktar.", ["unknown-item"] = "Böyle bir portal yok.", ["level-too-low"] = "Portal açmak için en az 15. seviye olmalısın.", ["portal-busy"] = "Bu portalın kapısı zaten açık ya da içindesin.", ["pieces-short"] = "Parçalar tamamlanmadı.", ["not-alive"] = "Gemin onarılmadan portal açılamaz.", ["under-attack"] = "Saldırı altındayken portal açılamaz.", ["no-random"] = "Bir hata oluştu, tekrar dene." });
            /// <summary>
            /// Same shape for refusals of portal commands, read through Pick in CommandRefusal.
            /// level-too-low, not-alive and portal-busy appear in both tables with different
            /// wording, so each code must be added to the right table.
            /// </summary>
            private static readonly IReadOnlyDictionary<string, string> CommandRefusals = LocTables.Map("starPortal.commandRefusals", new Dictionary<string, string>() { ["no-gate"] = "Açık bir portalın yok.", ["not-at-gate"] = "Portala girmek için kapının içinde olmalısın.", ["level-too-low"] = "Portala girmek için en az 15. seviye olmalısın.", ["not-alive"] = "Gemin onarılmadan portala giremezsin.", ["portal-busy"] = "Zaten bir portaldasın.", ["not-in-portal"] = "Bir portalda değilsin." });
            public static string LeaveArmed(double lives)
            {
                // One life or fewer picks the last-life warning and any higher count picks the
                // generic one: lives 1 gives starPortal.leaveArmed, lives 3 gives
                // starPortal.leaveArmed_x. The count itself goes into neither text.
                return lives <= 1 ? Loc.T("starPortal.leaveArmed", "Son canın — çıkarsan portal başarısız olur. Tekrar bas") : Loc.T("starPortal.leaveArmed_x", "Emin misin? 1 can gider — tekrar bas");
            }
            public static string Break { get { return Loc.T("starPortal.break", "Mola ver"); } }
            public static string BreakAsk { get { return Loc.T("starPortal.breakAsk", "Mola verilsin mi? Can gitmez; 1. haritaya dönersin, kapın kaldığın dalgayı bilir."); } }
            public static string BreakYes { get { return Loc.T("starPortal.breakYes", "Evet"); } }
            public static string BreakNo { get { return Loc.T("starPortal.breakNo", "Hayır"); } }
            public static string LeaveYes { get { return Loc.T("starPortal.leaveYes", "Evet, çık"); } }
            public static string LeaveNo { get { return Loc.T("starPortal.leaveNo", "Vazgeç"); } }
            public static string LeaveWon { get { return Loc.T("starPortal.leaveWon", "Çık"); } }
            public static string GateAhead(string label, double wave = 0)
            {
                // A positive wave adds the resume point: label "A" with wave 4 fills {{label}} and
                // sets {{wave}} to "4" in starPortal.gateAhead. The default 0, or any value not
                // above 0, selects starPortal.gateAhead_x, which has no wave slot.
                return wave > 0 ? Loc.F("starPortal.gateAhead", "{{label}} · kaldığın yer: dalga {{wave}} · girmek için kapının içine gir", ("label", label), ("wave", StringsExtra.Js(wave))) : Loc.F("starPortal.gateAhead_x", "{{label}} · girmek için kapının içine gir", ("label", label));
            }
            public static string HudWave(double wave, double waves) { return Loc.F("starPortal.hudWave", "Dalga {{wave}} / {{waves}}", ("wave", StringsExtra.Js(wave)), ("waves", StringsExtra.Js(waves))); }
            public static string HudLives { get { return Loc.T("starPortal.hudLives", "Can"); } }
            public static string HudPause(double wave, int seconds)
            {
                // Wave 1 or below uses the first-wave wording and later waves use the next-wave
                // one. seconds is an int and goes to Loc.F as it is, not through Js.
                return wave <= 1 ? Loc.F("starPortal.hudPause", "İlk dalga {{seconds}} sn içinde", ("seconds", seconds)) : Loc.F("starPortal.hudPause_x", "Sonraki dalga {{seconds}} sn içinde", ("seconds", seconds));
            }
            public static string HudGuarded(int left) { return Loc.F("starPortal.hudGuarded", "Rex korunuyor — kalan {{left}} yaratık", ("left", left)); }
            public static string HudExposed { get { return Loc.T("starPortal.hudExposed", "Rex savunmasız — vur!"); } }
            public static string HudDone(int seconds) { return Loc.F("starPortal.hudDone", "Tamamlandı! Eve dönüş {{seconds}} sn", ("seconds", seconds)); }
            public static string HudFailed { get { return Loc.T("starPortal.hudFailed", "Portal başarısız — eve dönülüyor"); } }
            public static string Entered(string label, double pause) { return Loc.F("starPortal.entered", "{{label}}: hazırlan! İlk dalga {{pause}} saniye içinde.", ("label", label), ("pause", StringsExtra.Js(pause))); }
            public static string Wave(double wave, double waves) { return Loc.F("starPortal.wave", "Dalga {{wave}}/{{waves}}", ("wave", StringsExtra.Js(wave)), ("waves", StringsExtra.Js(waves))); }
            public static string Died(double lives) { return Loc.F("starPortal.died", "Gemin düştü — kalan can: {{lives}}", ("lives", StringsExtra.Js(lives))); }
            public static string Restart(double wave) { return Loc.F("starPortal.restart", "Dalga {{wave}} yeniden başlıyor.", ("wave", StringsExtra.Js(wave))); }
            public static string Away { get { return Loc.T("starPortal.away", "Üste canlandın — kapın 1. haritada kaldığın dalgayla bekliyor. Dönüp gir, oradan devam et."); } }
            public static string Left(double lives) { return Loc.F("starPortal.left", "Portaldan çıktın — 1 can gitti, kalan can: {{lives}}. Kapın 1. haritada bekliyor.", ("lives", StringsExtra.Js(lives))); }
            public static string OnBreak(double wave) { return Loc.F("starPortal.onBreak", "Mola — kapın 1. haritada dalga {{wave}} ile bekliyor.", ("wave", StringsExtra.Js(wave))); }
            public static string Resumed(double wave) { return Loc.F("starPortal.resumed", "Portala geri döndün — dalga {{wave}} yeniden başlıyor.", ("wave", StringsExtra.Js(wave))); }
            /// <summary>
            /// l4 and l5 arrive already formatted as strings and are inserted unchanged.
            /// </summary>
            public static string Complete(string label, string l4, string l5) { return Loc.F("starPortal.complete", "{{label}} tamamlandı! +{{l4}} L4, +{{l5}} L5", ("label", label), ("l4", l4), ("l5", l5)); }
            public static string Failed { get { return Loc.T("starPortal.failed", "Portal başarısız — tüm canlar bitti. Parçalar kaybedildi."); } }
            public static string Forfeit { get { return Loc.T("starPortal.forfeit", "Son canla portaldan çıktın — portal başarısız."); } }
            public static string Opened(string label) { return Loc.F("starPortal.opened", "{{label}} açıldı — kapı geminin önünde", ("label", label)); }
            public static string Spun(string won) { return Loc.F("starPortal.spun", "Yıldız Portalı: {{won}}", ("won", won)); }
            public static string Killed(string label) { return Loc.F("starPortal.killed", "{{label}} yok edildi", ("label", label)); }
            /// <summary>
            /// A null code is looked up as the empty string, so TryGetValue never receives a null
            /// key. The result reports whether the table held the code, and text carries the match.
            /// </summary>
            public static bool TryDepotRefusal(string code, out string text) { return DepotRefusals.TryGetValue(code ?? "", out text); }
            /// <summary>
            /// Passes the table, the code and a generic refusal text to Pick. That text is fetched
            /// from Loc.T under starPortal.commandRefusal on every call, because it is evaluated
            /// before Pick runs.
            /// </summary>
            public static string CommandRefusal(string code) { return Pick(CommandRefusals, code, Loc.T("starPortal.commandRefusal", "Portal bunu kabul etmedi.")); }
        }
        // Lane banner
        public static class Lanes
        {
            /// <summary>
            /// Lane banner text, fetched from Loc.T under lanes.safe on each access.
            /// </summary>
            public static string Safe { get { return Loc.T("lanes.safe", "GÜVENLİ ŞERİT"); } }
        }
    }
}
