/*
 * Draws the market and clan tabs of the shop panel and passes the player's choices to the server
 * through events. Server replies come in through SetBazaar and SetClan, which store the message
 * and call Refresh only when the panel is open on that tab. The render methods then rebuild the
 * body from that stored snapshot plus local selection fields such as _bazaarPick, _bazaarSell and
 * _clanDetail. The fingerprint methods fold the state each page draws from into one string. Market
 * actions go through AskMarket, which sends the action and later asks for a fresh snapshot; clan
 * requests go through AskClan, which first clears the last server news.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UIElements;
using Norrerel.Client.Audio;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    public sealed partial class ShopController
    {
        /// <summary>
        /// Вкладка рынка.
        /// </summary>
        public const string TabBazaar = "trade";

        /// <summary>
        /// Вкладка кланов.
        /// </summary>
        public const string TabClan = "achievements";

        public const string TabProfile = "profile";
        public const string TabHangar = "hangar";
        public const string TabMarket = "market";
        public const string TabSettings = "settings";
        public const string PageHome = "home";
        public const string PageRank = "rank";
        public const string PageDetail = "detail";

        /// <summary>
        /// _bazaarPick holds the Id of the listing chosen on the buy or mine page, and _bazaarSell
        /// holds the "kind:item" key of the item chosen on the sell page. Changing page or kind
        /// clears the pick.
        /// </summary>
        string _bazaarPick, _bazaarSell;
        /// <summary>
        /// Set on the first market render so that the snapshot is requested once from there; page
        /// switches send their own requests.
        /// </summary>
        bool _bazaarAsked;

        /// <summary>
        /// RenderBazaar draws any page other than "sell" and "mine" as the buy page, so an unknown
        /// value shows buying.
        /// </summary>
        static readonly string[] BazaarPages =
        {
            "buy", "sell", "mine",
        };

        /// <summary>
        /// "all" switches the kind filter off in RenderBazaarBuy. The other entries are compared
        /// with MarketListing.Kind and are also keys into Strings.Bazaar.Kinds.
        /// </summary>
        static readonly string[] BazaarKinds = { "all", "module", "piece", "material", "skin" };

        string _clanDescribe;   // черновик описания клана

        /// <summary>
        /// Карточка, выбранная по щелчку. Подробности с сервера
        /// (<see cref="ClanInfoMessage.Detail"/>) приходят позже и заменяют её.
        /// </summary>
        ClanCard _clanDetail;
        bool _clanAsked;  // список запрошен; без флага запрос уходил бы в каждом кадре

        /// <summary>
        /// Действие, ждущее подтверждения вторым щелчком.
        /// Сбрасывается со сменой страницы: подтверждение не переживает перехода.
        /// </summary>
        string _clanConfirm;

        /// <summary>
        /// Страницы не-участника — те же, что у участника, меняется только порядок.
        /// </summary>
        static readonly string[] ClanPagesMember = { "mine", "list", "apply", "create" };

        /// <summary>
        /// With "list" first, RenderClan falls back to the clan list when the stored page is not
        /// offered to a non-member.
        /// </summary>
        static readonly string[] ClanPagesFree = { "list", "apply", "mine", "create" };

        string _clanNews;   // последний ответ сервера по клану

        static readonly string[] MissionPages = { "board", "daily" };
        static readonly string[] BoardKinds = { "level", "creatures", "pvp", "clans", "war" };

        string _skinShip;
        string _skinDesign;
        string _skinPalette;

        static readonly string[] Rail;
        static readonly HashSet<string> Soon;
        static readonly string[] ProfilePages;
        static readonly string[] HangarPages;
        static readonly string[] SettingsPages;
        static readonly string[] SettingsPagesWithLook;

        static readonly int[] RocketBatches = { 1, 5, 10, 50, 100 };

        static readonly string[] ProfileMaterials;
        static readonly Dictionary<string, string> RailIcons;
        static readonly HashSet<string> MaterialIcons;

        readonly VisualElement _shop;
        readonly VisualElement _tabs;
        readonly ScrollView _body;
        readonly Label _heading;
        readonly Label _notice;
        readonly HudTooltip _tooltip;
        readonly VisualElement _rail;
        Label _holdHave;
        Label _holdCap;
        readonly IHullThumbnails _thumbs;
        IDepotSound _sound;
        string _selectedShip;
        bool _open;
        bool _pointerHeld;
        bool _redrawPending;
        float _pressedAt;
        const float PressHoldsFor = 0.6f;
        IPanel _listeningPanel;
        const int GridSpacers = 6;
        bool _leaveArmed;
        bool _breakArmed;
        bool _scrollToCrystal;
        const int SpinLogShown = 6;

        public event Action BazaarRequested;

        /// <summary>
        /// A null message is ignored and the previous snapshot stays. When the panel is closed or
        /// on another tab, the snapshot is only stored and is drawn at the next render.
        /// </summary>
        public void SetBazaar(BazaarInfoMessage info)
        {
            if (info == null) return;
            _bazaar = info;
            if (_open && _tab == TabBazaar) Refresh();
        }

        void AskBazaar()
        {
            BazaarRequested?.Invoke();
        }

        /// <summary>
        /// The action goes out at once, and the snapshot request follows 400 ms later through the
        /// body's scheduler. If _body is null, no follow-up request is made.
        /// </summary>
        void AskMarket(DepotAction action)
        {
            Ask(action);
            _body?.schedule.Execute(AskBazaar).StartingIn(400);
        }

        /// <summary>
        /// Joins the selection, draft fields and listing Ids with separators. For example, page
        /// "buy", kind "all", no pick or sell choice, Waiting 0, empty price, count "1", listings a
        /// and b and own listing c give "buy|all|||0||1/a/b#c". Only Ids are taken from listings,
        /// so a listing that changes anything but its Id gives the same string.
        /// </summary>
        string BazaarFingerprint()
        {
            var sb = new StringBuilder();
            sb.Append(_bazaarPage).Append('|').Append(_bazaarKind).Append('|').Append(_bazaarPick)
              .Append('|').Append(_bazaarSell).Append('|').Append(_bazaar.Waiting)
              .Append('|').Append(_bazaarPrice).Append('|').Append(_bazaarCount);
            foreach (MarketListing listing in _bazaar.Listings) sb.Append('/').Append(listing.Id);
            foreach (MarketListing listing in _bazaar.Mine) sb.Append('#').Append(listing.Id);
            return sb.ToString();
        }

        /// <summary>
        /// The page buttons are drawn before the level check, so a player below level 10 still sees
        /// them but gets only the gate text and the general note.
        /// </summary>
        void RenderBazaar()
        {
            if (!_bazaarAsked)
            {
                _bazaarAsked = true;
                AskBazaar();
            }

            // A page switch drops the chosen listing and asks for a new snapshot.
            Pages(BazaarPages, _bazaarPage, Strings.Bazaar.Pages, page =>
            {
                _bazaarPage = page;
                _bazaarPick = null;
                AskBazaar();
            });

            if (_view.Level < 10)
            {
                _body.Add(UiBuild.Text(Strings.Bazaar.LevelGate(N(10)), new[] { "clan__empty" }));
                Notice(Strings.Bazaar.Note);
                return;
            }

            switch (_bazaarPage)
            {
                case "sell": RenderBazaarSell(); break;
                case "mine": RenderBazaarMine(); break;
                default: RenderBazaarBuy(); break;
            }

            // While the server reports waiting items, their count replaces the general note.
            Notice(_bazaar.Waiting > 0 ? Strings.Bazaar.Waiting(N(_bazaar.Waiting)) : Strings.Bazaar.Note);
        }

        void RenderBazaarBuy()
        {
            VisualElement kinds = UiBuild.Div(new[] { "shop__pages" });
            foreach (string kind in BazaarKinds)
            {
                // Changing kind only filters the stored snapshot locally and redraws; nothing is
                // sent to the server.
                Button button = UiBuild.Btn(Strings.Bazaar.Kinds[kind], () =>
                {
                    _bazaarKind = kind;
                    _bazaarPick = null;
                    Render();
                }, new[] { "shop__page" });
                UiText.Toggle(button, "is-active", kind == _bazaarKind);
                kinds.Add(button);
            }
            _body.Add(kinds);

            List<MarketListing> shown = _bazaar.Listings
                .Where(l => _bazaarKind == "all" || l.Kind == _bazaarKind)
                .ToList();

            VisualElement split = UiBuild.Div(new[] { "shop__split" });
            VisualElement list = UiBuild.Div(new[] { "shop__list", "clan__list" });
            if (shown.Count == 0)
                list.Add(UiBuild.Text(Strings.Bazaar.Empty, new[] { "clan__empty" }));
            foreach (MarketListing listing in shown)
                list.Add(ListingEntry(listing));
            split.Add(list);
            // The detail panel is looked up among the filtered listings. A pick that the current
            // kind hides, or one gone from the new snapshot, falls back to the "pick one" prompt.
            split.Add(ListingPanel(shown.FirstOrDefault(l => l.Id == _bazaarPick), false));
            _body.Add(split);
        }

        /// <summary>
        /// Builds the list rows for both the buy page and the own-listings page. Clicking a row
        /// stores its Id and redraws, and RenderBazaarBuy or RenderBazaarMine then finds the same
        /// Id for the detail panel.
        /// </summary>
        VisualElement ListingEntry(MarketListing listing)
        {
            var button = new Button(() =>
            {
                _bazaarPick = listing.Id;
                Render();
            });
            button.AddToClassList("shop__entry");
            if (_bazaarPick == listing.Id) button.AddToClassList("is-selected");

            VisualElement text = UiBuild.Div(new[] { "shop__entry-text" });
            text.Add(UiBuild.Text(ItemName(listing.Kind, listing.Item, listing.Count, listing.Level), new[] { "shop__entry-name" }));
            text.Add(UiBuild.Upper(Strings.Bazaar.Kinds[listing.Kind] + " · " + listing.Seller + " · " + Left(listing.Expires),
                new[] { "shop__entry-role" }));
            button.Add(text);
            button.Add(UiBuild.Text(Strings.Bazaar.Price(N(listing.Price)), new[] { "shop__entry-tag" }));
            return button;
        }

        /// <summary>
        /// mine chooses between a withdraw panel for the player's own listing and a buy panel for
        /// someone else's. A null listing gives only the prompt.
        /// </summary>
        VisualElement ListingPanel(MarketListing listing, bool mine)
        {
            VisualElement panel = UiBuild.Div(new[] { "shop__detail", "clan__detail" });
            if (listing == null)
            {
                panel.Add(UiBuild.Text(Strings.Bazaar.PickOne, new[] { "clan__empty" }));
                return panel;
            }

            panel.Add(UiBuild.Text(ItemName(listing.Kind, listing.Item, listing.Count, listing.Level), new[] { "shop__detail-title" }));
            panel.Add(UiBuild.Text(Strings.Bazaar.Kinds[listing.Kind] + " · " + Strings.Bazaar.SellerIs(listing.Seller) + " · " + Left(listing.Expires),
                new[] { "shop__role" }));
            panel.Add(UiBuild.Text(Strings.Bazaar.Price(N(listing.Price)), new[] { "shop__status" }));

            if (mine)
            {
                // The seller sees the proceeds that Rules.MarketProceeds computes from the listed
                // price, not the price itself.
                panel.Add(UiBuild.Text(Strings.Bazaar.YouGet(N(Rules.MarketProceeds(listing.Price))), new[] { "clan__description" }));
                Button withdraw = UiBuild.Btn(Strings.Bazaar.Withdraw,
                    () => AskMarket(new DepotActionMarketCancel { Listing = listing.Id }),
                    new[] { "shop__detail-action", "vs-upper" });
                panel.Add(withdraw);
                return panel;
            }

            // A blocked listing still shows its buy button, but disabled and with the reason above
            // it.
            string blocked = CannotBuy(listing);
            if (blocked != null)
                panel.Add(UiBuild.Text(blocked, new[] { "shop__status" }));

            Button buy = UiBuild.Btn(Strings.Bazaar.Buy,
                () => AskMarket(new DepotActionMarketBuy { Listing = listing.Id }),
                new[] { "shop__detail-action", "vs-upper" });
            buy.AddToClassList("is-spend");
            buy.SetEnabled(blocked == null);
            panel.Add(buy);
            return panel;
        }

        /// <summary>
        /// Returns null when the listing can be bought, otherwise the text to show. Money is
        /// checked first: a missing wallet counts as 0 crystal, so any positive price blocks. Then
        /// Rules.CannotReceive checks the inventory, with an empty Inventory standing in for a null
        /// one, and its reason is turned into text through DepotText.Failure with a blank buy
        /// action.
        /// </summary>
        string CannotBuy(MarketListing listing)
        {
            if ((_view.Wallet?.Crystal ?? 0) < listing.Price)
                return Strings.Bazaar.NotEnough;

            string reason = Rules.CannotReceive(_view.Inventory ?? new Inventory(), listing.Kind, listing.Item);
            if (reason != null)
                return DepotText.Failure(reason, new DepotActionMarketBuy());
            return null;
        }

        /// <summary>
        /// Collects every item the player could list, as kind, item key, display name and amount.
        /// Modules and skins count as 1 and are keyed by id. Unfitted main pieces are keyed by Uid
        /// but named by Id and level. Materials need at least one whole unit and are floored, so
        /// 3.7 becomes 3 and 0.5 is left out.
        /// </summary>
        List<(string Kind, string Item, string Name, double Count)> Sellables()
        {
            Inventory inventory = _view.Inventory ?? new Inventory();
            var things = new List<(string Kind, string Item, string Name, double Count)>();

            foreach (string module in inventory.SideModules ?? new List<string>())
                things.Add(("module", module, ItemName("module", module, 1, 0), 1));

            foreach (MainPiece piece in (inventory.MainPieces ?? new List<MainPiece>()).Where(p => !p.Fitted))
                things.Add(("piece", piece.Uid, ItemName("piece", piece.Id, 1, piece.Level), 1));

            foreach (KeyValuePair<string, double> material in (inventory.Depot ?? new Dictionary<string, double>()).Where(kv => kv.Value >= 1))
                things.Add(("material", material.Key, ItemName("material", material.Key, 1, 0), Math.Floor(material.Value)));

            foreach (string skin in inventory.Skins ?? new List<string>())
                things.Add(("skin", skin, ItemName("skin", skin, 1, 0), 1));

            return things;
        }

        void RenderBazaarSell()
        {
            List<(string Kind, string Item, string Name, double Count)> things = Sellables();
            VisualElement split = UiBuild.Div(new[] { "shop__split" });
            VisualElement list = UiBuild.Div(new[] { "shop__list", "clan__list" });
            if (things.Count == 0)
                list.Add(UiBuild.Text(Strings.Bazaar.NothingToSell, new[] { "clan__empty" }));

            foreach (var thing in things)
            {
                // The "kind:item" key identifies the selection across redraws, because the tuple
                // list is rebuilt each time.
                string key = thing.Kind + ":" + thing.Item;
                var button = new Button(() =>
                {
                    _bazaarSell = key;
                    // A material starts with its whole floored stock filled in as the count; any
                    // other kind always sells one.
                    _bazaarCount = thing.Kind == "material" ? N(thing.Count) : "1";
                    Render();
                });
                button.AddToClassList("shop__entry");
                if (_bazaarSell == key) button.AddToClassList("is-selected");

                VisualElement text = UiBuild.Div(new[] { "shop__entry-text" });
                text.Add(UiBuild.Text(thing.Name, new[] { "shop__entry-name" }));
                string role = thing.Kind == "material"
                    ? Strings.Bazaar.Kinds[thing.Kind] + " · ×" + N(thing.Count)
                    : Strings.Bazaar.Kinds[thing.Kind];
                text.Add(UiBuild.Upper(role, new[] { "shop__entry-role" }));
                button.Add(text);
                list.Add(button);
            }
            split.Add(list);

            VisualElement detail = UiBuild.Div(new[] { "shop__detail", "clan__detail" });
            // When nothing matches, FirstOrDefault returns the default tuple, whose null Kind
            // means no selection.
            var pick = things.FirstOrDefault(t => t.Kind + ":" + t.Item == _bazaarSell);
            if (pick.Kind == null)
            {
                detail.Add(UiBuild.Text(Strings.Bazaar.PickToSell, new[] { "clan__empty" }));
            }
            else if (_bazaar.Mine.Count >= 10)
            {
                // Once the player has 10 or more own listings, the form is replaced by the full
                // message and the item can't be listed.
                detail.Add(UiBuild.Text(pick.Name, new[] { "shop__detail-title" }));
                detail.Add(UiBuild.Text(Strings.Bazaar.Full(10), new[] { "shop__status" }));
            }
            else
            {
                detail.Add(UiBuild.Text(pick.Name, new[] { "shop__detail-title" }));
                detail.Add(UiBuild.Upper(Strings.Bazaar.PriceLabel, new[] { "skin__group" }));
                // Each edit stores the text and calls Refresh, so the proceeds line and the button
                // state follow the typed value.
                detail.Add(Field(_bazaarPrice, Strings.Bazaar.PriceHint, 7, v => { _bazaarPrice = v; Refresh(); }, new[] { "clan__field" }));
                if (pick.Kind == "material")
                {
                    detail.Add(UiBuild.Upper(Strings.Bazaar.CountLabel(N(pick.Count)), new[] { "skin__group" }));
                    detail.Add(Field(_bazaarCount, "1", 7, v => { _bazaarCount = v; Refresh(); }, new[] { "clan__field" }));
                }

                // Both values go through Number, so "1.250" reads as 1250. The count is floored
                // and is fixed at 1 for anything but materials.
                double price = Number(_bazaarPrice);
                double count = pick.Kind == "material" ? Math.Floor(Number(_bazaarCount)) : 1;
                // Price must lie between 1 and Rules.MarketMaxPrice, and count between 1 and the
                // stock in hand. With 3 units in stock, a typed count of 5 makes the form invalid
                // and disables the button.
                bool valid = price >= 1 && price <= Rules.MarketMaxPrice && count >= 1 && count <= pick.Count;

                detail.Add(UiBuild.Text(valid
                        ? Strings.Bazaar.YouGet(N(Rules.MarketProceeds(Math.Floor(price))))
                        : Strings.Bazaar.FeeNote(N(5), N(48)),
                    new[] { "clan__description" }));

                Button listButton = UiBuild.Btn(Strings.Bazaar.List, () =>
                {
                    // The closure uses the pick, count and price as they were at this render and
                    // sends the floored price. The sell choice and price are then cleared, while
                    // the count stays until the next pick sets it.
                    AskMarket(new DepotActionMarketList { Kind = pick.Kind, Item = pick.Item, Count = count, Price = Math.Floor(price) });
                    _bazaarSell = null;
                    _bazaarPrice = "";
                }, new[] { "shop__detail-action", "vs-upper" });
                listButton.AddToClassList("is-spend");
                listButton.SetEnabled(valid);
                detail.Add(listButton);
            }
            split.Add(detail);
            _body.Add(split);
        }

        void RenderBazaarMine()
        {
            VisualElement split = UiBuild.Div(new[] { "shop__split" });
            VisualElement list = UiBuild.Div(new[] { "shop__list", "clan__list" });
            if (_bazaar.Mine.Count == 0)
                list.Add(UiBuild.Text(Strings.Bazaar.NoneOfMine, new[] { "clan__empty" }));
            foreach (MarketListing listing in _bazaar.Mine)
                list.Add(ListingEntry(listing));
            split.Add(list);
            split.Add(ListingPanel(_bazaar.Mine.FirstOrDefault(l => l.Id == _bazaarPick), true));
            _body.Add(split);
        }

        /// <summary>
        /// Strips every '.' and ',' before an integer parse, so these are read as digit-group
        /// marks: "12,5" gives 125. Empty, null or unparsable text gives 0, and a leading minus
        /// sign parses to a negative number that the validity check then rejects.
        /// </summary>
        static double Number(string text)
        {
            string digits = (text ?? "").Replace(".", "").Replace(",", "").Trim();
            if (!double.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out double value))
                return 0;
            return value;
        }

        /// <summary>
        /// expires is a Unix time in seconds. Under one hour left shows whole minutes with a floor
        /// of 1, so 30 s shows 1 minute. Longer times show floored hours, so 5400 s shows 1 hour.
        /// Zero or less shows the expired text.
        /// </summary>
        static string Left(double expires)
        {
            double left = expires - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (left <= 0) return Strings.Bazaar.Expired;
            if (left < 3600) return Strings.Bazaar.Minutes(N(Math.Max(1, Math.Floor(left / 60))));
            return Strings.Bazaar.Hours(N(Math.Floor(left / 3600)));
        }

        /// <summary>
        /// Unknown ids fall back to the raw item string. A skin's palette is named only when the id
        /// has exactly three dot-separated parts, and a material's amount is added only when it is
        /// more than 1.
        /// </summary>
        static string ItemName(string kind, string item, double count, double level)
        {
            switch (kind)
            {
                case "module":
                    return Rules.SideModuleById(item)?.Label ?? item;

                case "piece":
                    return (Rules.MainModuleById(item)?.Label ?? item) + " · " + Strings.Bazaar.Level(N(level));

                case "material":
                    string name = Rules.Materials.TryGetValue(item, out MaterialConfig material) ? material.Label : item;
                    return count > 1 ? name + " ×" + N(count) : name;

                case "skin":
                    if (!Rules.ResolveSkin(item, out SkinShip ship, out SkinDesign design, out SkinPalette palette))
                        return item;
                    if (palette == null || item.Split('.').Length != 3)
                        return ship.Label + " · " + design.Label;
                    return ship.Label + " · " + design.Label + " · " + palette.Label;

                default:
                    return item;
            }
        }

        public event Action<ClanAction> ClanRequested;

        /// <summary>
        /// List and Detail overwrite the stored values only when present, so a reply that carries
        /// only one part keeps the other. A detail card for the player's own clan is dropped. Done
        /// takes precedence over Refused, and when neither is set the stored news is kept.
        /// </summary>
        public void SetClan(ClanInfoMessage info)
        {
            if (info == null) return;
            _clan = info;
            if (info.List != null) _clanList = info.List;
            if (info.Detail != null) _clanDetail = info.Detail;
            if (_clanDetail != null && info.Mine != null && _clanDetail.Id == info.Mine.Id)
                _clanDetail = null;

            if (!string.IsNullOrEmpty(info.Done))
                _clanNews = Loc.Server(info.Done);
            else if (!string.IsNullOrEmpty(info.Refused))
                _clanNews = Strings.Clan.Refusal(info.Refused);

            if (_open && _tab == TabClan) Refresh();
            // The news is shown only while the clan tab is in view; otherwise it is kept and
            // RenderClan shows it at the next render.
            if (_open && _tab == TabClan && _clanNews != null) Notice(_clanNews);
        }

        /// <summary>
        /// Clearing the news first keeps the outcome of an earlier request from showing after a new
        /// one has been sent.
        /// </summary>
        void AskClan(ClanAction act)
        {
            _clanNews = null;
            ClanRequested?.Invoke(act);
        }

        /// <summary>
        /// The string covers the page, membership, applications, the player's clan with its members
        /// and applications, the list cards, the news, the detail card and the pending
        /// confirmation. For the description draft only whether it exists is included, so typing in
        /// it does not change the string.
        /// </summary>
        string ClanFingerprint()
        {
            ClanView mine = _clan?.Mine;
            var sb = new StringBuilder();
            sb.Append(_clanPage).Append('|')
              .Append(_clan?.Member).Append('|')
              .Append(string.Join(",", _clan?.Applied ?? new List<string>()));

            if (mine != null)
            {
                sb.Append('|').Append(mine.Id).Append(mine.Role).Append(mine.Description);
                sb.Append(mine.Level).Append(mine.Xp).Append(mine.Stars).Append(mine.Crystal).Append(mine.WarScore);
                foreach (ClanMemberView member in mine.Members)
                    sb.Append(';').Append(member.PilotId).Append(member.Role).Append(member.Online).Append(member.Level).Append(member.Sector);
                foreach (ClanApplicationView application in mine.Applications ?? new List<ClanApplicationView>())
                    sb.Append('#').Append(application.PilotId).Append(application.Online);
            }

            foreach (ClanCard card in _clanList)
                sb.Append('/').Append(card.Id).Append(card.Members).Append(card.Online);

            sb.Append(_clanNews);
            sb.Append('!').Append(_clanDetail?.Id).Append(_clanDetail?.Description).Append(_clanConfirm).Append(_clanDescribe != null);
            return sb.ToString();
        }

        void RenderClan()
        {
            // The member page order is used only when the player is a member and the clan data is
            // present; otherwise the non-member order applies.
            string[] pages = _clan != null && _clan.Member && _clan.Mine != null ? ClanPagesMember : ClanPagesFree;
            // A stored page that is not offered for the current membership is replaced by the
            // first page of the chosen set.
            if (!pages.Contains(_clanPage)) _clanPage = pages[0];

            if (!_clanAsked)
            {
                _clanAsked = true;
                // The first render asks for the clan list once, with the current search text.
                AskClan(new ClanAction { Do = "list", Query = _clanQuery });
            }

            Pages(pages, _clanPage, Strings.Clan.Pages, page =>
            {
                _clanPage = page;
                _clanConfirm = null;
                // The list and apply pages each ask again when chosen. The apply page always sends
                // an empty query, and the list page sends the stored search.
                if (page == "list" || page == "apply")
                    AskClan(new ClanAction { Do = "list", Query = page == "list" ? _clanQuery : "" });
            });

            switch (_clanPage)
            {
                // "mine" is drawn only when the clan data is present; otherwise it falls through
                // to the list.
                case "mine" when _clan.Mine != null: RenderClanMine(_clan.Mine); break;
                case "apply": RenderClanApply(); break;
                case "create": RenderClanCreate(); break;
                default: RenderClanList(); break;
            }

            if (_clanNews != null) Notice(_clanNews);
        }

        void RenderClanList()
        {
            VisualElement search = UiBuild.Div(new[] { "clan__search" });
            // Typing only stores the query; the search is sent when the button is pressed.
            TextField query = Field(_clanQuery, Strings.Clan.SearchHint, 24, v => _clanQuery = v, new[] { "clan__field", "clan__field--grow" });
            search.Add(query);
            search.Add(UiBuild.Btn(Strings.Clan.Search,
                () => AskClan(new ClanAction { Do = "list", Query = _clanQuery }),
                new[] { "clan__button" }));
            _body.Add(search);

            VisualElement split = UiBuild.Div(new[] { "shop__split" });
            VisualElement list = UiBuild.Div(new[] { "shop__list", "clan__list" });
            if (_clanList.Count == 0)
                list.Add(UiBuild.Text(Strings.Clan.NoClans, new[] { "clan__empty" }));

            foreach (ClanCard card in _clanList)
            {
                var button = new Button(() =>
                {
                    // A copy built from the list card's fields fills the detail panel at once. The
                    // server's detail reply then replaces it through SetClan.
                    _clanDetail = new ClanCard
                    {
                        Id = card.Id, Name = card.Name, Tag = card.Tag, Race = card.Race,
                        Leader = card.Leader, Members = card.Members, Online = card.Online,
                    };
                    AskClan(new ClanAction { Do = PageDetail, Clan = card.Id });
                    Render();
                });
                button.AddToClassList("shop__entry");
                if (_clanDetail?.Id == card.Id) button.AddToClassList("is-selected");

                VisualElement text = UiBuild.Div(new[] { "shop__entry-text" });
                text.Add(UiBuild.Text("[" + card.Tag + "] " + card.Name, new[] { "shop__entry-name" }));
                text.Add(UiBuild.Upper(RaceLabel(card.Race) + " · " + Strings.Clan.MemberCount(N(card.Members), N(card.Online)),
                    new[] { "shop__entry-role" }));
                button.Add(text);
                // Clans the player has already applied to get a tag on their row.
                if (_clan.Applied.Contains(card.Id))
                    button.Add(UiBuild.Text(Strings.Clan.AppliedTag, new[] { "shop__entry-tag" }));
                list.Add(button);
            }

            split.Add(list);
            split.Add(ClanDetailPanel(_clanDetail));
            _body.Add(split);
            Notice(Strings.Clan.ListNote);
        }
    }
}
