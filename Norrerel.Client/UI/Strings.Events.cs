/*
 * Supplies the client's on-screen texts for event toasts, the galaxy map, sign-in and
 * registration, first-login character creation, the depot and gate labels, as nested static
 * classes of the partial Strings class. Most texts are fetched by a dotted key whose first segment
 * follows its nested class, together with a Turkish default. Fixed texts come from Loc.T in
 * property getters. Texts that carry values come from Loc.F, which receives named pairs whose
 * names match the {{...}} placeholders in the default. Server reason codes and form problem codes
 * become text through tables built by LocTables.Map and read with Strings.Pick, each lookup with
 * its own fallback.
 */
using System.Collections.Generic;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// The HUD's words, in one place.
    ///
    /// <para>Each getter reads the current language when the words are shown.</para>
    /// </summary>
    public static partial class Strings
    {
        /// <summary>Timed events and button feedback (shown for a few seconds, not permanent chrome).</summary>
        public static class Events
        {
            /// <summary>
            /// stars arrives as an already formatted string, so rounding or digit grouping of the
            /// reward is the caller's job. The pair names label and stars must match the {{label}}
            /// and {{stars}} placeholders exactly, and the same holds for every Loc.F call below,
            /// because a renamed pair no longer lines up with its placeholder.
            /// </summary>
            public static string Destroyed(string label, string stars) { return Loc.F("events.destroyed", "{{label}} yok edildi  +{{stars}} ★", ("label", label), ("stars", stars)); }
            public static string Collected(string label) { return Loc.F("events.collected", "{{label}} toplandı", ("label", label)); }
            /// <summary>
            /// LootStars, LootItem, LootCrystal and LootMaterial each use their own key, so each
            /// loot toast can be worded separately per language even where the default texts look
            /// alike.
            /// </summary>
            public static string LootStars(string stars) { return Loc.F("events.lootStars", "Bonus kutusundan +{{stars}} ★", ("stars", stars)); }
            /// <summary>
            /// count is an int while label is text; the default puts the label first and the count
            /// after a multiplication sign.
            /// </summary>
            public static string LootItem(string label, int count) { return Loc.F("events.lootItem", "Bonus kutusundan {{label}} ×{{count}}", ("label", label), ("count", count)); }
            /// <summary>
            /// LevelUp and TierUp take plain ints, so any formatting of these numbers is left to
            /// Loc.F.
            /// </summary>
            public static string LevelUp(int level) { return Loc.F("events.levelUp", "Seviye {{level}}", ("level", level)); }
            public static string TierUp(int tier) { return Loc.F("events.tierUp", "Gemi kademesi {{tier}}", ("tier", tier)); }
            /// <summary>
            /// label here is the name of the newly reached rank, not of a ship or item.
            /// </summary>
            public static string RankUp(string label) { return Loc.F("events.rankUp", "Terfi! Yeni rütben: {{label}}", ("label", label)); }
            public static string LootCrystal(int count) { return Loc.F("events.lootCrystal", "+{{count}} Kristal", ("count", count)); }

            /// <summary>
            /// JumpingTo, NeedLevel and RaceLocked answer a jump attempt at a gate.
            /// Portal.RaceLocked further down uses portal.raceLocked, so the toast and the gate
            /// label are translated independently.
            /// </summary>
            public static string JumpingTo(string destination) { return Loc.F("events.jumpingTo", "{{destination}} sektörüne atlanıyor", ("destination", destination)); }
            /// <summary>
            /// galaxy.needsLevel and depot.needLevelShort read much like this default but are
            /// separate keys, so changing one wording leaves the other two as they are.
            /// </summary>
            public static string NeedLevel(int level) { return Loc.F("events.needLevel", "Seviye {{level}} gerekli", ("level", level)); }
            public static string RaceLocked(string destination) { return Loc.F("events.raceLocked", "{{destination}} ırkına kapalı", ("destination", destination)); }

            /// <summary>
            /// MoveIntoGate through WrongClass take no values, so they are properties; Bought and
            /// NowFlying below take the label of the hull or item involved.
            /// </summary>
            public static string MoveIntoGate { get { return Loc.T("events.moveIntoGate", "Atlamak için kapının içine gir"); } }
            /// <summary>
            /// Depot.NotEnoughYeng has its own key and a different default wording, so editing this
            /// text does not change the depot's.
            /// </summary>
            public static string NotEnoughYeng { get { return Loc.T("events.notEnoughYeng", "Yıldız Parası yetersiz"); } }
            public static string DepotRefused { get { return Loc.T("events.depotRefused", "Depo bunu kabul etmedi"); } }
            public static string WrongClass { get { return Loc.T("events.wrongClass", "Bu gemi senin tarafına ait değil"); } }
            public static string Bought(string label) { return Loc.F("events.bought", "{{label}} alındı", ("label", label)); }
            public static string NowFlying(string label) { return Loc.F("events.nowFlying", "Artık {{label}} kullanıyorsun", ("label", label)); }

            /// <summary>
            /// The K key named in the default text is only words here; if the binding changes, this
            /// default and every translation under events.minimapHidden must change with it.
            /// </summary>
            public static string MinimapHidden { get { return Loc.T("events.minimapHidden", "Küçük harita gizlendi — K ile geri gelir"); } }
            public static string MinimapShown { get { return Loc.T("events.minimapShown", "Küçük harita açık"); } }
            /// <summary>
            /// LootMaterial is the toast for materials going into the ship hold, kept apart from
            /// LootItem, which reports loot from a bonus box.
            /// </summary>
            public static string LootMaterial(string label, int count) { return Loc.F("events.lootMaterial", "Gemi deposuna {{label}} ×{{count}}", ("label", label), ("count", count)); }
            public static string HoldFull { get { return Loc.T("events.holdFull", "Gemi deposu dolu"); } }
            /// <summary>
            /// Stowed and HoldLost take count as a string, unlike the int counts above, so the
            /// caller decides how that number is written.
            /// </summary>
            public static string Stowed(string count) { return Loc.F("events.stowed", "{{count}} malzeme pilot deposuna aktarıldı", ("count", count)); }
            public static string HoldLost(string count) { return Loc.F("events.holdLost", "Gemi deposundan {{count}} malzeme kayboldu", ("count", count)); }
            /// <summary>
            /// The map numbers 1 and 7 appear only in this default text; a change to which maps
            /// count as a home base also needs this text and its translations updated.
            /// </summary>
            public static string StowNeedsBase { get { return Loc.T("events.stowNeedsBase", "Depoya aktarmak için kendi üssünde olmalısın (1. ya da 7. harita)"); } }
            /// <summary>
            /// HoldFull and HoldEmpty cover the two ends of the ship hold, each under its own key.
            /// </summary>
            public static string HoldEmpty { get { return Loc.T("events.holdEmpty", "Gemi deposu boş"); } }

            public static string SoundOn { get { return Loc.T("events.soundOn", "Ses açık"); } }
            public static string SoundOff { get { return Loc.T("events.soundOff", "Ses kapalı"); } }
            /// <summary>
            /// LinkLost, LinkRetrying, LinkBack and ServerUpdating cover the stages of a lost and
            /// restored server connection, each with its own key so they can be worded separately.
            /// </summary>
            public static string LinkLost { get { return Loc.T("events.linkLost", "Sunucu bağlantısı kesildi"); } }
            public static string LinkRetrying { get { return Loc.T("events.linkRetrying", "Bağlantı koptu — yeniden bağlanılıyor…"); } }
            public static string LinkBack { get { return Loc.T("events.linkBack", "Bağlantı geri geldi"); } }
            public static string ServerUpdating { get { return Loc.T("events.serverUpdating", "Sunucu güncelleniyor — birazdan giriş ekranı açılacak…"); } }

            // Grup: toast'lar
            public static string GroupInvited(string name) { return Loc.F("events.groupInvited", "{{name}} seni gruba davet etti — soldaki panelden katıl", ("name", name)); }
            /// <summary>
            /// name is the other pilot's name in each group toast; the same parameter name is used
            /// for every one of them.
            /// </summary>
            public static string GroupInviteSent(string name) { return Loc.F("events.groupInviteSent", "{{name}} gruba davet edildi", ("name", name)); }
            public static string PilotDowned(string name) { return Loc.F("events.pilotDowned", "{{name}} düşürüldü", ("name", name)); }
            public static string GroupJoined(string name) { return Loc.F("events.groupJoined", "{{name}} gruba katıldı", ("name", name)); }
            public static string GroupLeft(string name) { return Loc.F("events.groupLeft", "{{name}} gruptan ayrıldı", ("name", name)); }
            public static string GroupMemberOffline(string name) { return Loc.F("events.groupMemberOffline", "{{name}} oyundan çıktı", ("name", name)); }
            public static string GroupMemberBack(string name) { return Loc.F("events.groupMemberBack", "{{name}} oyuna döndü", ("name", name)); }
            public static string GroupEnded { get { return Loc.T("events.groupEnded", "Grup dağıldı"); } }
            /// <summary>
            /// As a static readonly field, this table is built once, when Events is first
            /// initialised, not on every read like the getters. Its keys are the reason codes a
            /// group request can be refused with.
            /// </summary>
            static readonly IReadOnlyDictionary<string, string> GroupRefusals = LocTables.Map("events.groupRefusals", new Dictionary<string, string>
            {
                ["not-found"] = "Bu adda çevrimiçi pilot yok",
                ["other-race"] = "Yalnızca kendi ırkından pilotlar gruba alınır",
                ["full"] = "Grup dolu",
                ["already-grouped"] = "O pilot zaten bir grupta",
                ["not-leader"] = "Bunu yalnızca grup lideri yapabilir",
                ["no-invite"] = "Bekleyen davet yok",
                ["not-member"] = "Bir grupta değilsin",
                ["self"] = "Kendini davet edemezsin"
            });
            /// <summary>
            /// The third argument to Strings.Pick is a call to Loc.T, and C# evaluates arguments
            /// before the call, so the generic refusal text is looked up on every call even when
            /// reason is one of the table's codes.
            /// </summary>
            public static string GroupRefused(string reason) { return Strings.Pick(GroupRefusals, reason, Loc.T("events.groupRefused", "Grup isteği reddedildi")); }
            /// <summary>
            /// This is a separate message, not an entry in GroupRefusals, so it has no reason code
            /// and is shown through this property.
            /// </summary>
            public static string GroupOffline { get { return Loc.T("events.groupOffline", "Grup yalnızca sunucuya bağlıyken kurulur"); } }

            /// <summary>Grup kilidi: geçit en az bu kadar kişilik bir grup ister.</summary>
            public static string GroupGate(int need) { return Loc.F("events.groupGate", "Bu geçit en az {{need}} kişilik bir grup ister", ("need", need)); }

            /// <summary>Hasar aldıktan sonraki savaş süresince geçitler de kapanır.</summary>
            public static string CombatLocked(double seconds) { return Loc.F("events.combatLocked", "Hasar aldın: geçitler {{arg0}} sn boyunca kapalı", ("arg0", Strings.Ceil(seconds))); }

            /// <summary>
            /// The ability toasts take the ability's label first, so each default places the name
            /// at the start of the sentence.
            /// </summary>
            public static string AbilityNeedsTarget(string label) { return Loc.F("events.abilityNeedsTarget", "{{label}} bir hedef ister", ("label", label)); }
            public static string AbilityOutOfRange(string label) { return Loc.F("events.abilityOutOfRange", "{{label}} menzil dışı", ("label", label)); }
            public static string AbilityNeedsEmber(string label) { return Loc.F("events.abilityNeedsEmber", "{{label}} közlü bir hedef ister", ("label", label)); }
            public static string AbilityNeedsAlly(string label) { return Loc.F("events.abilityNeedsAlly", "{{label}} için bir dost pilot seç", ("label", label)); }
            /// <summary>
            /// The remaining cooldown goes through Strings.Fixed with 1 as the second argument,
            /// while the gate combat lock uses Strings.Ceil, so these two countdowns may be written
            /// differently for the same number of seconds.
            /// </summary>
            public static string AbilityCooling(string label, double seconds) { return Loc.F("events.abilityCooling", "{{label}} hazır değil — {{seconds}} sn", ("label", label), ("seconds", Strings.Fixed(seconds, 1))); }
            public static string AbilityStunned { get { return Loc.T("events.abilityStunned", "Sersemledin"); } }
            /// <summary>
            /// level is the level at which the ability unlocks; this text carries no ability name.
            /// </summary>
            public static string AbilityLocked(int level) { return Loc.F("events.abilityLocked", "{{level}}. seviyede açılır", ("level", level)); }

            public static string ModulePressed(string label) { return label + " devrede"; }
            /// <summary>
            /// ModuleCooling formats its seconds like AbilityCooling, with Strings.Fixed and 1,
            /// under its own key.
            /// </summary>
            public static string ModuleCooling(string label, double seconds) { return Loc.F("events.moduleCooling", "{{label}} hazır değil: {{seconds}} sn", ("label", label), ("seconds", Strings.Fixed(seconds, 1))); }
            /// <summary>
            /// The placeholder here is named arg1, not seconds, and the value goes through ToString
            /// with Strings.Inv instead of Strings.Fixed, so any translated text under this key
            /// must use {{arg1}}.
            /// </summary>
            public static string ModuleNeedsCalm(string label, double seconds) { return Loc.F("events.moduleNeedsCalm", "{{label}} için {{arg1}} saniye hasar almaman gerekiyor", ("label", label), ("arg1", seconds.ToString(Strings.Inv))); }
            /// <summary>
            /// The default points the player to the Market, so a rename of that screen also needs
            /// this text updated.
            /// </summary>
            public static string ModuleNotOwned(string label) { return Loc.F("events.moduleNotOwned", "{{label}} sende yok — Market'ten alınır", ("label", label)); }

            // Lazerin türü seçimi
            public static string LaserSelected(string label) { return Loc.F("events.laserSelected", "Lazer {{label}}", ("label", label)); }
            /// <summary>
            /// empty is the laser type that ran out and firing is the one now used; swapping the
            /// arguments swaps the two names in the toast.
            /// </summary>
            public static string LaserEmptyFallback(string empty, string firing) { return Loc.F("events.laserEmptyFallback", "{{empty}} bitti — {{firing}} ile ateş ediliyor", ("empty", empty), ("firing", firing)); }
            /// <summary>
            /// LaserDry and NotForSale name the laser types L1, L4 and L5 only in their text; those
            /// rules are not applied here.
            /// </summary>
            public static string LaserDry { get { return Loc.T("events.laserDry", "Lazer cephanesi bitti — depodan L1 al"); } }
            public static string NotForSale { get { return Loc.T("events.notForSale", "L4 ve L5 satılmaz — özel görevlerden kazanılır"); } }
        }

        /// <summary>The galaxy map.</summary>
        public static class Galaxy
        {
            /// <summary>
            /// The galaxy map texts follow the same pattern: properties for fixed words, methods
            /// for counts and levels.
            /// </summary>
            public static string Title { get { return Loc.T("galaxy.title", "Yıldız haritası"); } }
            /// <summary>
            /// count is the number of sectors shown as discovered in the map subtitle.
            /// </summary>
            public static string Subtitle(int count) { return Loc.F("galaxy.subtitle", "{{count}} sektör keşfedildi", ("count", count)); }
            public static string YouAreHere { get { return Loc.T("galaxy.youAreHere", "● BURADASIN"); } }
            public static string Tier(int tier) { return Loc.F("galaxy.tier", "Kademe {{tier}}", ("tier", tier)); }
            public static string Hostiles(int count) { return Loc.F("galaxy.hostiles", "{{count}} yaratık", ("count", count)); }
            /// <summary>
            /// string.Join puts an en dash between the levels, so [3, 5] becomes "3–5", a single
            /// [4] becomes "4", an empty list gives an empty string, and a null list throws
            /// ArgumentNullException.
            /// </summary>
            public static string Threat(IReadOnlyList<int> levels) { return Loc.F("galaxy.threat", "Tehdit seviyesi {{arg0}}", ("arg0", string.Join("–", levels))); }
            public static string NeedsLevel(int level) { return Loc.F("galaxy.needsLevel", "Seviye {{level}}", ("level", level)); }
            /// <summary>
            /// Shut and Open are short status words for a sector box; Open is lowercase in the
            /// default.
            /// </summary>
            public static string Shut { get { return Loc.T("galaxy.shut", "Irkına kapalı"); } }
            public static string Open { get { return Loc.T("galaxy.open", "açık"); } }
            /// <summary>
            /// The default describes the M and Esc keys and the map's drawing conventions, so a
            /// change to either needs this text and its translations changed too.
            /// </summary>
            public static string Hint { get { return Loc.T("galaxy.hint", "M veya Esc ile kapat · kutulardaki noktalar geçitler, sektör içindeki gerçek konumlarında · kesikli çizgi seviyesi yetmeyen geçit"); } }

            /// <summary>
            /// Unlike the other tables in this file, Belts is public and has no Pick wrapper, so
            /// callers look up the lowercase ids themselves and get the uppercase labels.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> Belts = LocTables.Map("galaxy.belts", new Dictionary<string, string>
            {
                ["aitarion"] = "AITARION",
                ["varkon"] = "VARKON",
                ["elexis"] = "ELEXIS",
                ["shared"] = "ORTAK"
            });
        }

        /// <summary>Sign-in: who you're told you can't be.</summary>
        public static class SignIn
        {
            /// <summary>
            /// The sign-in texts cover both the login form and the register form; Title and
            /// RegisterTitle head the two modes.
            /// </summary>
            public static string Title { get { return Loc.T("signIn.title", "Giriş"); } }
            public static string RegisterTitle { get { return Loc.T("signIn.registerTitle", "Yeni pilot"); } }
            public static string Username { get { return Loc.T("signIn.username", "Kullanıcı adı"); } }
            public static string Password { get { return Loc.T("signIn.password", "Parola"); } }
            public static string Enter { get { return Loc.T("signIn.enter", "Giriş yap"); } }
            public static string Register { get { return Loc.T("signIn.register", "Kayıt ol"); } }
            /// <summary>
            /// NeedAccount and HaveAccount are the links that switch between the login and register
            /// forms.
            /// </summary>
            public static string NeedAccount { get { return Loc.T("signIn.needAccount", "Hesabın yok mu? Kayıt ol"); } }
            public static string HaveAccount { get { return Loc.T("signIn.haveAccount", "Hesabın var mı? Giriş yap"); } }
            public static string BothRequired { get { return Loc.T("signIn.bothRequired", "Kullanıcı adı ve parola gerekli"); } }
            public static string Remember { get { return Loc.T("signIn.remember", "Beni hatırla"); } }
            public static string Connecting { get { return Loc.T("signIn.connecting", "Bağlanılıyor…"); } }
            /// <summary>
            /// Updated, AppOutdated and AppUpdate cover a game update and an outdated app build.
            /// AppUpdate is the label of the download button that AppOutdated mentions.
            /// </summary>
            public static string Updated { get { return Loc.T("signIn.updated", "Oyun güncellendi — yenilikler yüklendi, lütfen yeniden giriş yap."); } }
            public static string AppOutdated { get { return Loc.T("signIn.appOutdated", "Oyunun yeni bir sürümü yayınlandı. Bu uygulama eski sürümde kaldığı için sunucuya bağlanamıyor. Oynamaya devam etmek için aşağıdaki düğmeden yeni sürümü indirip kur."); } }
            public static string AppUpdate { get { return Loc.T("signIn.appUpdate", "Yeni sürümü indir"); } }

            /// <summary>
            /// The keys are whole English messages, and the default table is a Dictionary with its
            /// default comparer, which compares keys ordinally and case-sensitively. A reason
            /// string therefore has to match one of these messages exactly.
            /// </summary>
            static readonly IReadOnlyDictionary<string, string> Refusals = LocTables.Map("signIn.refusals", new Dictionary<string, string>
            {
                ["wrong username or password"] = "Kullanıcı adı ya da parola yanlış",
                ["that username is taken"] = "Bu pilot adı alınmış — başka bir ad seç",
                ["password too short"] = "Parola çok kısa",
                ["this account has no password yet — register with it to set one"] = "Bu hesabın henüz parolası yok — parola koymak için aynı adla kayıt ol",
                ["this account is not active"] = "Bu hesap etkin değil",
                ["your session expired — sign in again"] = "Oturumun süresi doldu — yeniden giriş yap",
                ["that email address is already registered"] = "Bu e-posta adresi başka bir hesapta kayıtlı",
                ["this server needs your details to register"] = "Kayıt için kişisel bilgiler gerekiyor",
                ["check the first name"] = "İsmi kontrol et",
                ["check the surname"] = "Soyismi kontrol et",
                ["check the date of birth"] = "Doğum tarihini kontrol et",
                ["you are too young to register"] = "Kayıt için en az 13 yaşında olmalısın",
                ["check the email address"] = "E-posta adresini kontrol et",
                ["check the telephone number"] = "Telefon numarasını kontrol et",
                ["check the details you typed"] = "Girdiğin bilgileri kontrol et",
                ["signed in elsewhere"] = "Bu pilotla başka bir yerden giriş yapıldı",
                ["server updating"] = "Sunucu güncelleniyor, lütfen daha sonra deneyiniz"
            });
            /// <summary>
            /// The fallback is reason itself, so a message that is not in the table is passed
            /// through as received instead of being swapped for a generic text.
            /// </summary>
            public static string Refusal(string reason) { return Strings.Pick(Refusals, reason, reason); }

            /// <summary>Kimlik adımı.</summary>
            public static class Details
            {
                /// <summary>
                /// Details holds the texts of the identity step of registration: name, birth date,
                /// email and phone.
                /// </summary>
                public static string Title { get { return Loc.T("signIn.details.title", "Kayıt — kim olduğun"); } }
                /// <summary>
                /// The default places at before of, so at 1 and of 2 read as step 1 of 2.
                /// </summary>
                public static string Step(int at, int of) { return Loc.F("signIn.details.step", "Adım {{at}}/{{of}}", ("at", at), ("of", of)); }
                public static string FirstName { get { return Loc.T("signIn.details.firstName", "İsim"); } }
                public static string LastName { get { return Loc.T("signIn.details.lastName", "Soyisim"); } }
                public static string BirthDate { get { return Loc.T("signIn.details.birthDate", "Doğum tarihi"); } }
                public static string Email { get { return Loc.T("signIn.details.email", "E-posta"); } }
                /// <summary>
                /// EmailNote and PhoneNote are explanatory lines shown under the fields, not field
                /// labels.
                /// </summary>
                public static string EmailNote { get { return Loc.T("signIn.details.emailNote", "Parola kurtarma ve iletişim için. Her adres yalnız bir hesapta olabilir."); } }
                public static string Phone { get { return Loc.T("signIn.details.phone", "Telefon"); } }
                public static string PhoneNote { get { return Loc.T("signIn.details.phoneNote", "Kurtarma ve iletişim için. Başında + ile ülke kodu yazabilirsin."); } }
                public static string Next { get { return Loc.T("signIn.details.next", "Devam"); } }
                public static string Back { get { return Loc.T("signIn.details.back", "Geri"); } }

                /// <summary>
                /// The keys are short codes, unlike the English messages in Refusals. The 13-year
                /// limit and the 7 to 15 digit rule appear only in this text, not as checks.
                /// </summary>
                static readonly IReadOnlyDictionary<string, string> Problems = LocTables.Map("signIn.details.problems", new Dictionary<string, string>
                {
                    ["empty"] = "Bütün alanları doldur",
                    ["first-name"] = "İsmi kontrol et — en az iki harf, rakam olmaz",
                    ["last-name"] = "Soyismi kontrol et — en az iki harf, rakam olmaz",
                    ["birth-date"] = "Doğum tarihini kontrol et",
                    ["too-young"] = "Kayıt için en az 13 yaşında olmalısın",
                    ["email"] = "E-posta adresini kontrol et",
                    ["phone"] = "Telefon numarasını kontrol et — 7–15 rakam"
                });
                /// <summary>
                /// An unknown code falls back to a generic check-your-details text, fetched with
                /// Loc.T on every call because it is an argument.
                /// </summary>
                public static string Problem(string code) { return Strings.Pick(Problems, code, Loc.T("signIn.details.problem", "Bilgileri kontrol et")); }
            }

            /// <summary>Pilot adı adımı.</summary>
            public static class Pilot
            {
                /// <summary>
                /// Pilot holds the texts of the pilot-name and password step of registration.
                /// </summary>
                public static string Title { get { return Loc.T("signIn.pilot.title", "Kayıt — pilotun"); } }
                public static string Name { get { return Loc.T("signIn.pilot.name", "Pilot adı"); } }
                public static string NameNote { get { return Loc.T("signIn.pilot.nameNote", "Haritada başkalarının göreceği ad. Bir kez alınır, aynısı iki kişide olamaz."); } }
                public static string Password { get { return Loc.T("signIn.pilot.password", "Parola"); } }
                /// <summary>
                /// Again labels the repeat-password field, and Mismatch is shown when the two
                /// entries differ.
                /// </summary>
                public static string Again { get { return Loc.T("signIn.pilot.again", "Parola (tekrar)"); } }
                public static string Mismatch { get { return Loc.T("signIn.pilot.mismatch", "İki parola aynı değil"); } }
                /// <summary>
                /// min comes from the caller, so the figure in the text follows whatever minimum
                /// the caller passes.
                /// </summary>
                public static string TooShort(int min) { return Loc.F("signIn.pilot.tooShort", "Parola en az {{min}} karakter olmalı", ("min", min)); }
            }
        }

        /// <summary>First login: race and class.</summary>
        public static class Character
        {
            /// <summary>
            /// The character texts are shown on first login, when race and class are chosen.
            /// </summary>
            public static string Title { get { return Loc.T("character.title", "Pilotunu yarat"); } }
            public static string RaceLabel { get { return Loc.T("character.raceLabel", "Irk"); } }
            public static string ClassLabel { get { return Loc.T("character.classLabel", "Sınıf"); } }
            public static string Begin { get { return Loc.T("character.begin", "Uçuşa geç"); } }
            public static string StarterHull { get { return Loc.T("character.starterHull", "Başlangıç gövden"); } }
            public static string Kit { get { return Loc.T("character.kit", "Yetenekler"); } }
            /// <summary>
            /// The note says both choices are final; that rule is not enforced by this text.
            /// </summary>
            public static string Note { get { return Loc.T("character.note", "İkisi de bir kez seçilir ve sonra değişmez."); } }
        }

        /// <summary>The depot (B).</summary>
        public static partial class Depot
        {
            /// <summary>
            /// The depot texts are shown on the depot screen, opened with B according to Launch.
            /// </summary>
            public static string Title { get { return Loc.T("depot.title", "Depo"); } }
            public static string Help { get { return Loc.T("depot.help", "Rehber: gemiler ve yaratıklar"); } }
            public static string Launch { get { return Loc.T("depot.launch", "Depoyu aç (B)"); } }
            public static string Close { get { return Loc.T("depot.close", "Kapat"); } }
            /// <summary>
            /// stars is preformatted text while level is an int, matching the mix used in
            /// Events.Destroyed.
            /// </summary>
            public static string WalletLine(string stars, int level) { return Loc.F("depot.walletLine", "{{stars}} ★ · Seviye {{level}}", ("stars", stars), ("level", level)); }
            public static string Buy { get { return Loc.T("depot.buy", "Satın al"); } }
            /// <summary>
            /// price is already formatted by the caller; the star sign comes from the template.
            /// </summary>
            public static string BuyFor(string price) { return Loc.F("depot.buyFor", "{{price}} ★ ile al", ("price", price)); }
            public static string BuyBatch(int count) { return string.Format("{0} al", count); }
            public static string Fly { get { return Loc.T("depot.fly", "Bu gemiyle uç"); } }
            public static string InService { get { return Loc.T("depot.inService", "kullanımda"); } }
            public static string Owned { get { return Loc.T("depot.owned", "Sahipsin"); } }
            public static string SanctuaryOnly { get { return Loc.T("depot.sanctuaryOnly", "Sadece sığınakta"); } }
            /// <summary>
            /// NeedLevelShort is the depot's own key for a level requirement, separate from the
            /// toast and the galaxy map.
            /// </summary>
            public static string NeedLevelShort(int level) { return Loc.F("depot.needLevelShort", "Seviye {{level}} gerekli", ("level", level)); }
            public static string NotEnoughYeng { get { return Loc.T("depot.notEnoughYeng", "Yeng yetersiz"); } }
            public static string LaserDamage { get { return Loc.T("depot.laserDamage", "Lazer gücü"); } }
            public static string Hull { get { return Loc.T("depot.hull", "Gövde"); } }
            public static string BaseShield { get { return Loc.T("depot.baseShield", "Kalkan"); } }
            /// <summary>
            /// level is the ship level whose laser, shield and hull values the panel shows.
            /// </summary>
            public static string AtLevel(int level) { return Loc.F("depot.atLevel", "Seviye {{level}} değerleri. Lazer, kalkan ve gövde geminin kendi malı; her seviyeyle büyür.", ("level", level)); }
            public static string RepairLabel { get { return Loc.T("depot.repairLabel", "Onarım hızı"); } }
            public static string RangeLabel { get { return Loc.T("depot.rangeLabel", "Silah menzili"); } }
            /// <summary>
            /// perSecond is preformatted text; the template adds the unit and the docking note.
            /// </summary>
            public static string RepairRate(string perSecond) { return Loc.F("depot.repairRate", "{{perSecond}}/sn iskelede", ("perSecond", perSecond)); }
            public static string WeaponRange(int units) { return string.Format("{0} br", units); }
            public static string Speed { get { return Loc.T("depot.speed", "Hız"); } }
            public static string Handling { get { return Loc.T("depot.handling", "Manevra"); } }
        }

        /// <summary>Gate labels: where a gate leads and why it is shut.</summary>
        public static partial class Portal
        {
            /// <summary>
            /// Each Portal label starts with the destination, followed by either its sector tier or
            /// the reason the gate is shut.
            /// </summary>
            public static string Ahead(string destination, int tier) { return Loc.F("portal.ahead", "{{destination}} · ileride sektör {{tier}}", ("destination", destination), ("tier", tier)); }
            /// <summary>
            /// LevelRequired, RaceLocked and GroupRequired mirror the Events toasts under portal
            /// keys, so gate labels and toasts are translated apart.
            /// </summary>
            public static string LevelRequired(string destination, int level) { return Loc.F("portal.levelRequired", "{{destination}} — seviye {{level}} gerekli", ("destination", destination), ("level", level)); }
            public static string RaceLocked(string destination) { return Loc.F("portal.raceLocked", "{{destination}} — ırkına kapalı", ("destination", destination)); }
            public static string GroupRequired(string destination, int need) { return Loc.F("portal.groupRequired", "{{destination}} — en az {{need}} kişilik grup gerekli", ("destination", destination), ("need", need)); }
            /// <summary>
            /// seconds is rounded with Strings.Ceil like the combat-lock toast, and the placeholder
            /// is named arg1, so translated text under portal.combatLocked must use {{arg1}}.
            /// </summary>
            public static string CombatLocked(string destination, double seconds) { return Loc.F("portal.combatLocked", "{{destination}} — çatışmadasın, geçit {{arg1}} sn sonra açılır", ("destination", destination), ("arg1", Strings.Ceil(seconds))); }
        }
    }
}
