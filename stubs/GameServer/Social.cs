// Stand-in for the Norrerel game server (the real one is not in this repository): groups between
// connected pilots, clans, leaderboards and the bazaar, all kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Norrerel.Shared;

namespace Norrerel.GameServer
{
    sealed class Party
    {
        public Pilot Leader;
        public readonly List<Pilot> Members = new List<Pilot>();
    }

    sealed class Clan
    {
        public string Id = "";
        public string Name = "";
        public string Tag = "";
        public string Race = "";
        public string Description = "";
        public double Xp;
        public double Stars, Crystal;
        public readonly Dictionary<Account, string> Roles = new Dictionary<Account, string>();
        public readonly Dictionary<Account, string> Applications = new Dictionary<Account, string>();
    }

    public sealed partial class World
    {
        readonly List<Clan> clans = new List<Clan>();
        readonly List<MarketListing> listings = new List<MarketListing>();
        MarketDesk desk;
        int nextListing = 1, nextClan = 1;

        MarketDesk Desk() => desk ??= new MarketDesk
        {
            List = listing =>
            {
                listing.Id = "m" + nextListing++;
                listing.Expires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 48 * 3600;   // seconds, as the client's Left compares; open 48 hours, as the bazaar's note says
                listings.Add(listing);
                return null;
            },
            Peek = id => listings.FirstOrDefault(l => l.Id == id),
            Take = (id, buyer) =>
            {
                var listing = listings.FirstOrDefault(l => l.Id == id);
                if (listing == null) return null;
                listings.Remove(listing);
                if (accounts.TryGetValue(listing.SellerId, out var seller)) seller.Wallet.Crystal += Rules.MarketProceeds(listing.Price);
                return listing;
            },
            Withdraw = (id, seller) =>
            {
                var listing = listings.FirstOrDefault(l => l.Id == id && l.SellerId == seller);
                if (listing != null) listings.Remove(listing);
                return listing;
            },
        };

        BazaarInfoMessage Bazaar(Pilot pilot) => new BazaarInfoMessage
        {
            Listings = listings.Where(l => l.SellerId != pilot.Account.Name).ToList(),
            Mine = listings.Where(l => l.SellerId == pilot.Account.Name).ToList(),
        };

        BoardMessage Board(Pilot pilot, string kind)
        {
            if (kind is "clans" or "war")
            {
                // Clans, not pilots: the clan's level, or for the war its members' pilot kills (the stand-in keeps no weeks).
                Func<Clan, double> score = kind == "clans" ? c => Rules.ClanLevelForXp(c.Xp) : c => c.Roles.Keys.Sum(a => Rules.LedgerTotals(a.Ledger).PilotKills);
                var ranked = clans.OrderByDescending(score).ThenByDescending(c => c.Xp)
                    .Select((c, i) => new BoardRow { Place = i + 1, Name = c.Name, Race = c.Race, Clan = c.Tag, Value = score(c), Extra = c.Roles.Count })
                    .ToList();
                return new BoardMessage { Kind = kind, Rows = ranked, Mine = ranked.FirstOrDefault(r => r.Clan == pilot.Account.Clan?.Tag) };
            }
            Func<Account, double> value = kind == "creatures" ? a => a.Kills : kind == "pvp" ? a => Rules.LedgerTotals(a.Ledger).PilotKills : a => a.Level;
            var rows = accounts.Values.OrderByDescending(value).ThenByDescending(a => a.Xp)
                .Select((a, i) => new BoardRow { Place = i + 1, Name = a.Name, Race = a.Race, Clan = a.Clan?.Tag, Value = value(a), Extra = a.Level })
                .ToList();
            return new BoardMessage { Kind = kind, Rows = rows, Mine = rows.FirstOrDefault(r => r.Name == pilot.Account.Name) };
        }

        #region Groups

        GroupView View(Party party) => new GroupView
        {
            Leader = party.Leader.Id,
            Members = party.Members.Select(m => new GroupMember
            {
                Id = m.Id,
                Name = m.Account.Name,
                ShipClass = m.ShipClass,
                Hull = m.VitalsConfig.MaxHull > 0 ? m.Vitals.Hull / m.VitalsConfig.MaxHull : 0,
                Shield = m.VitalsConfig.MaxShield > 0 ? m.Vitals.Shield / m.VitalsConfig.MaxShield : 0,
                X = m.Ship.X,
                Z = m.Ship.Z,
                SectorId = m.Sector,
            }).ToList(),
        };

        void Tell(Party party)
        {
            foreach (var member in party.Members) member.Peer.Send(new GroupMessage { Group = View(party) });
        }

        void GroupAct(Pilot pilot, GroupAction action)
        {
            string refused = null;
            switch (action)
            {
                case GroupActionInvite invite:
                {
                    var other = pilots.FirstOrDefault(p => p.Account.Name == invite.Name);
                    if (other == null) refused = "not-found";
                    else if (other == pilot) refused = "self";
                    else if (other.Account.Race != pilot.Account.Race) refused = "other-race";
                    else if (other.Party != null) refused = "already-grouped";
                    else if (pilot.Party != null && pilot.Party.Leader != pilot) refused = "not-leader";
                    else if (pilot.Party != null && pilot.Party.Members.Count >= 5) refused = "full";
                    else
                    {
                        other.Invite = pilot;
                        other.Peer.Send(new GroupMessage { Invite = new GroupInvite { From = pilot.Id, FromName = pilot.Account.Name } });
                    }
                    break;
                }
                case GroupActionAccept:
                {
                    var host = pilot.Invite;
                    pilot.Invite = null;
                    if (host == null || host.Gone) { refused = "no-invite"; break; }
                    if (pilot.Party != null) { refused = "already-grouped"; break; }
                    if (host.Party == null)
                    {
                        host.Party = new Party { Leader = host };
                        host.Party.Members.Add(host);
                    }
                    pilot.Party = host.Party;
                    pilot.Party.Members.Add(pilot);
                    Tell(pilot.Party);
                    break;
                }
                case GroupActionDecline:
                    // The inviter is told too: a refusal the client has no text of its own for, so it shows its fallback.
                    if (pilot.Invite == null) refused = "no-invite";
                    else if (!pilot.Invite.Gone) TellRefused(pilot.Invite, "declined");
                    pilot.Invite = null;
                    break;
                case GroupActionLeave:
                    if (pilot.Party == null) refused = "not-member";
                    else LeaveParty(pilot);
                    break;
                case GroupActionKick kick:
                {
                    var party = pilot.Party;
                    if (party == null) refused = "not-member";
                    else if (party.Leader != pilot) refused = "not-leader";
                    else if (party.Members.FirstOrDefault(m => m.Id == kick.Id && m != pilot) is Pilot kicked) LeaveParty(kicked);
                    break;
                }
                case GroupActionDisband:
                    if (pilot.Party == null) refused = "not-member";
                    else if (pilot.Party.Leader != pilot) refused = "not-leader";
                    else foreach (var member in pilot.Party.Members.ToList()) LeaveParty(member);
                    break;
                case GroupActionPing ping:
                    if (pilot.Party == null) { refused = "not-member"; break; }
                    foreach (var member in pilot.Party.Members)
                        member.Peer.Send(new GroupPingMessage { X = ping.X, Z = ping.Z, From = pilot.Id, SectorId = pilot.Sector, FromName = pilot.Account.Name });
                    break;
            }
            if (refused != null || action is GroupActionDecline) TellRefused(pilot, refused);
        }

        /// <summary>The pilot's group as it stands, with what was refused (if anything).</summary>
        void TellRefused(Pilot pilot, string refused) =>
            pilot.Peer.Send(new GroupMessage { Group = pilot.Party == null ? null : View(pilot.Party), Refused = refused });

        void LeaveParty(Pilot pilot)
        {
            var party = pilot.Party;
            if (party == null) return;
            party.Members.Remove(pilot);
            pilot.Party = null;
            if (!pilot.Gone) pilot.Peer.Send(new GroupMessage { Group = null });
            if (party.Members.Count < 2)
            {
                foreach (var member in party.Members.ToList())
                {
                    member.Party = null;
                    member.Peer.Send(new GroupMessage { Group = null });
                }
                return;
            }
            if (party.Leader == pilot) party.Leader = party.Members[0];
            Tell(party);
        }

        #endregion

        #region Clans

        /// <summary>The founding's reserve: the name and the tag are free, and the clan is kept.</summary>
        string ReserveClan(Pilot pilot, string name, string tag)
        {
            if (pilot.Account.Clan != null) return "clan-member";
            if (clans.Any(c => Rules.ClanKey(c.Name) == Rules.ClanKey(name))) return "clan-name-taken";
            if (clans.Any(c => Rules.ClanKey(c.Tag) == Rules.ClanKey(tag))) return "clan-tag-taken";
            var clan = new Clan { Id = "c" + nextClan++, Name = name, Tag = tag, Race = pilot.Account.Race };
            clan.Roles[pilot.Account] = "leader";
            clans.Add(clan);
            pilot.Account.Clan = clan;
            foreach (var other in pilots) other.Peer.Send(new ClanTagMessage { Id = pilot.Id, Clan = tag });
            return null;
        }

        string DonateClan(Pilot pilot, double stars, double crystal)
        {
            var clan = pilot.Account.Clan;
            if (clan == null) return "clan-none";
            clan.Stars += stars;
            clan.Crystal += crystal;
            clan.Xp += stars / 1000 + crystal;   // 1000 stars make one point, as the clan page says
            return null;
        }

        ClanCard Card(Clan clan) => new ClanCard
        {
            Id = clan.Id, Name = clan.Name, Tag = clan.Tag, Race = clan.Race,
            Leader = clan.Roles.First(r => r.Value == "leader").Key.Name,
            Level = Rules.ClanLevelForXp(clan.Xp),
            Members = clan.Roles.Count,
            Online = clan.Roles.Keys.Count(a => pilots.Any(p => p.Account == a)),
            Description = clan.Description,
        };

        ClanView Mine(Account account)
        {
            var clan = account.Clan;
            if (clan == null) return null;
            double level = Rules.ClanLevelForXp(clan.Xp);
            string role = clan.Roles[account];
            return new ClanView
            {
                Id = clan.Id, Name = clan.Name, Tag = clan.Tag, Race = clan.Race, Description = clan.Description,
                Level = level, Xp = clan.Xp, LevelXp = Rules.ClanXpForLevel(level), NextXp = Rules.ClanXpForLevel(level + 1),
                Capacity = Rules.ClanCapacity(level), Stars = clan.Stars, Crystal = clan.Crystal, Role = role,
                Members = clan.Roles.Select(r => new ClanMemberView
                {
                    PilotId = r.Key.Name, Name = r.Key.Name, Role = r.Value, Level = r.Key.Level,
                    Online = pilots.Any(p => p.Account == r.Key), Sector = pilots.FirstOrDefault(p => p.Account == r.Key)?.Sector,
                }).ToList(),
                Applications = Rules.ClanRoleRank(role) >= 1
                    ? clan.Applications.Select(a => new ClanApplicationView { PilotId = a.Key.Name, Name = a.Key.Name, Level = a.Key.Level, Online = pilots.Any(p => p.Account == a.Key), Text = a.Value }).ToList()
                    : null,
            };
        }

        void SetClan(Account account, Clan clan)
        {
            account.Clan = clan;
            foreach (var pilot in pilots.Where(p => p.Account == account).ToList())
                foreach (var other in pilots) other.Peer.Send(new ClanTagMessage { Id = pilot.Id, Clan = clan?.Tag });
        }

        ClanInfoMessage ClanAct(Pilot pilot, ClanAction act)
        {
            var account = pilot.Account;
            var mine = account.Clan;
            var named = clans.FirstOrDefault(c => c.Id == act.Clan);
            accounts.TryGetValue(act.Pilot ?? "", out var other);
            bool officer = mine != null && Rules.ClanRoleRank(mine.Roles[account]) >= 1;
            string refused = null;
            List<ClanCard> list = null;
            ClanCard detail = null;
            switch (act.Do)
            {
                case "list":
                    list = clans.Where(c => act.Query == null || Rules.ClanKey(c.Name).Contains(Rules.ClanKey(act.Query)) || Rules.ClanKey(c.Tag).Contains(Rules.ClanKey(act.Query)))
                        .Select(Card).ToList();
                    break;
                case "apply":
                    if (mine != null) refused = "clan-member";
                    else if (named == null) refused = "clan-gone";
                    else named.Applications[account] = act.Text ?? "";
                    break;
                case "withdraw":
                    if (named == null || !named.Applications.Remove(account)) refused = "clan-gone";
                    break;
                case "accept":
                case "reject":
                    if (!officer) refused = "clan-not-allowed";
                    else if (other == null || !mine.Applications.Remove(other)) refused = "no-application";
                    else if (act.Do == "accept")
                    {
                        if (other.Clan != null) refused = "clan-other";
                        else if (mine.Roles.Count >= Rules.ClanCapacity(Rules.ClanLevelForXp(mine.Xp))) refused = "clan-full";
                        else
                        {
                            mine.Roles[other] = "member";
                            foreach (var clan in clans) clan.Applications.Remove(other);
                            SetClan(other, mine);
                        }
                    }
                    break;
                case "leave":
                    if (mine == null) refused = "clan-none";
                    else if (mine.Roles[account] == "leader" && mine.Roles.Count > 1) refused = "clan-leader-leaves";
                    else
                    {
                        mine.Roles.Remove(account);
                        if (mine.Roles.Count == 0) clans.Remove(mine);
                        SetClan(account, null);
                    }
                    break;
                case "kick":
                case "promote":
                case "demote":
                case "lead":
                    if (!officer) refused = "clan-not-allowed";
                    else if (other == null || other.Clan != mine || other == account) refused = "not-member";
                    else if (act.Do == "kick") { mine.Roles.Remove(other); SetClan(other, null); }
                    else if (mine.Roles[account] != "leader") refused = "clan-not-allowed";
                    else if (act.Do == "lead") { mine.Roles[account] = "officer"; mine.Roles[other] = "leader"; }
                    else mine.Roles[other] = act.Do == "promote" ? "officer" : "member";
                    break;
                case "describe":
                    if (!officer) refused = "clan-not-allowed";
                    else mine.Description = act.Text ?? "";
                    break;
                case "disband":
                    if (mine == null || mine.Roles[account] != "leader") refused = "clan-not-allowed";
                    else
                    {
                        clans.Remove(mine);
                        foreach (var member in mine.Roles.Keys.ToList()) SetClan(member, null);
                    }
                    break;
                default:
                    if (named != null) detail = Card(named);
                    break;
            }
            return new ClanInfoMessage
            {
                Member = account.Clan != null,
                Mine = Mine(account),
                List = list ?? (detail == null ? clans.Select(Card).ToList() : null),   // after each action, the list as it now stands
                Detail = detail,
                Done = refused == null ? Said(act.Do) : null,
                Refused = refused,
                Applied = clans.Where(c => c.Applications.ContainsKey(account)).Select(c => c.Id).ToList(),
            };
        }

        // What was done, in the server's Turkish (the client shows it as server text); a list or a card says nothing.
        static string Said(string done) => done switch
        {
            "apply" => "Başvurun gönderildi.", "withdraw" => "Başvurun geri çekildi.",
            "accept" => "Başvuru kabul edildi.", "reject" => "Başvuru reddedildi.",
            "leave" => "Birlikten ayrıldın.", "kick" => "Pilot birlikten çıkarıldı.",
            "promote" => "Pilot subay yapıldı.", "demote" => "Pilot üyeliğe indirildi.",
            "lead" => "Liderlik devredildi.", "describe" => "Açıklama kaydedildi.", "disband" => "Birlik dağıtıldı.",
            _ => null,
        };

        #endregion
    }
}
