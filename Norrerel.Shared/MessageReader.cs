/*
 * Turns parsed JSON into typed wire messages and returns null for anything that does not fit an
 * expected shape. ReadMessage routes on the "t" string: seven client type names go to
 * ReadClientMessage, which builds each message by hand through the small Prop, IsNumber,
 * FiniteProp, StringProp and IsBoolean helpers, and every other name goes to ReadServerMessage,
 * which maps the name to a record type and lets JsonSerializer bind it. Nested parts such as
 * credentials, pilot choice, commands and their depot, group and drill actions each have their own
 * reader, and a null from any of them makes the enclosing message null. All members are static and
 * share no state.
 */
namespace Norrerel.Shared;

using System;
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// The validating side of the wire: every message that arrives is read
/// through these, and anything malformed or unknown reads as null.
/// A property's presence decides what is supplied.
/// </summary>
internal static class MessageReader {
    /// <summary>
    /// The ValueKind test comes first because TryGetProperty throws on a non-object element.
    /// Because of the short-circuit, arrays, scalars and the default Undefined element report
    /// "absent" instead of throwing.
    /// </summary>
    private static bool Prop(JsonElement obj, string key, out JsonElement value) {
        if (obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(key, out value)) {
            return true;
        }

        // The default JsonElement has ValueKind Undefined. Callers that ignore the return value
        // pass it on: ReadCastAim accepts it as no aim, and ReadDepotAction and ReadDrillAction
        // reject it as a non-object.
        value = default;
        return false;
    }

    /// <summary>
    /// Accepts every JSON number, including one that TryGetDouble cannot turn into a double. If
    /// TryGetDouble fails, the sign of the raw text picks an infinity, so 1e400 would read as
    /// PositiveInfinity and -1e400 as NegativeInfinity; the method still returns true, and only
    /// IsFinite filters these out.
    /// </summary>
    private static bool IsNumber(JsonElement value, out double number) {
        number = 0;
        if (value.ValueKind != JsonValueKind.Number) {
            return false;
        }

        if (!value.TryGetDouble(out number)) {
            number = value.GetRawText().StartsWith('-') ? double.NegativeInfinity : double.PositiveInfinity;
        }

        return true;
    }

    /// <summary>
    /// Used wherever a field must be a real figure. It rejects the infinities that IsNumber
    /// substitutes.
    /// </summary>
    private static bool IsFinite(JsonElement value, out double number) {
        return IsNumber(value, out number) && double.IsFinite(number);
    }

    /// <summary>
    /// A missing key, a non-number and an infinite number all fail alike and leave number at 0.
    /// Callers that fall back to a default (portal-spin count 1, clan-donate 0) therefore treat all
    /// three cases the same.
    /// </summary>
    private static bool FiniteProp(JsonElement obj, string key, out double number) {
        number = 0;
        return Prop(obj, key, out JsonElement value) && IsFinite(value, out number);
    }

    /// <summary>
    /// A JSON null is not of kind String, so "key": null fails here just as a missing key does, and
    /// text stays "".
    /// </summary>
    private static bool StringProp(JsonElement obj, string key, out string text) {
        text = "";
        if (!Prop(obj, key, out JsonElement value) || value.ValueKind != JsonValueKind.String) {
            return false;
        }

        // The ValueKind check above guarantees a String element, for which GetString yields a
        // non-null string; hence the null-forgiving operator.
        text = value.GetString()!;
        return true;
    }

    /// <summary>
    /// flag is written even when the element is not a boolean (it becomes false), so callers must
    /// act on the return value and not on flag alone.
    /// </summary>
    private static bool IsBoolean(JsonElement value, out bool flag) {
        flag = value.ValueKind == JsonValueKind.True;
        return value.ValueKind is JsonValueKind.True or JsonValueKind.False;
    }

    /// <summary>
    /// Any message off the wire: client message types go to the client
    /// reader, everything else to the server reader.
    /// </summary>
    public static WireMessage ReadMessage(JsonElement message, JsonSerializerOptions options) {
        // Without a string "t" there is nothing to route on, so a missing, null or non-string type
        // reads as no message.
        if (!StringProp(message, "t", out string type)) {
            return null;
        }

        // These seven names must match the cases in ReadClientMessage exactly. A client type
        // handled there but missing here would fall to the server map and read as null.
        return type switch {
            "hello" or "board" or "cmd" or "ping" or "look" or "clan" or "bazaar" => ReadClientMessage(message),
            _ => ReadServerMessage(message, options),
        };
    }

    /// <summary>
    /// A client message off the wire, or null for an unknown or
    /// malformed one. Ids stay doubles.
    /// </summary>
    public static ClientMessage ReadClientMessage(JsonElement message) {
        // "t" is read again because ReadClientMessage is public and can be called without going
        // through ReadMessage.
        if (!StringProp(message, "t", out string type)) {
            return null;
        }

        switch (type) {
            case "hello": {
                // "v" is required but only has to be a number. An overflowing value is accepted as
                // an infinity, unlike fields read through IsFinite.
                if (!Prop(message, "v", out JsonElement version) || !IsNumber(version, out double versionNumber)) {
                    return null;
                }

                // name is optional, but when it is present it must be a string; "name": 5 or
                // "name": null rejects the whole hello.
                string name = null;
                if (Prop(message, "name", out JsonElement nameValue)) {
                    if (nameValue.ValueKind != JsonValueKind.String) {
                        return null;
                    }

                    name = nameValue.GetString();
                }

                // A present but unreadable auth rejects the hello instead of being dropped. For
                // example, "auth": null reaches ReadCredentials as a non-object and fails.
                Credentials auth = null;
                if (Prop(message, "auth", out JsonElement authValue)) {
                    auth = ReadCredentials(authValue);
                    if (auth == null) {
                        return null;
                    }
                }

                // Same rule as auth: when present, pilot must pass ReadPilotChoice or the hello is
                // void.
                PilotChoice pilot = null;
                if (Prop(message, "pilot", out JsonElement pilotValue)) {
                    pilot = ReadPilotChoice(pilotValue);
                    if (pilot == null) {
                        return null;
                    }
                }

                // Unlike name, a non-string look is quietly ignored and leaves Look null. The
                // hello still succeeds.
                string look = null;
                if (Prop(message, "look", out JsonElement lookValue) && lookValue.ValueKind == JsonValueKind.String) {
                    look = lookValue.GetString();
                }

                // release is also lenient: a non-number or an infinite value leaves Release null
                // rather than failing the message.
                double? release = null;
                if (Prop(message, "release", out JsonElement releaseValue) && IsFinite(releaseValue, out double releaseNumber)) {
                    release = releaseNumber;
                }

                return new HelloMessage { Version = versionNumber, Auth = auth, Name = name, Pilot = pilot, Look = look, Release = release };
            }

            // A command message needs all three parts. seq and tick must be finite numbers, so an
            // overflowing tick rejects the message.
            case "cmd": {
                if (!FiniteProp(message, "seq", out double seq)) {
                    return null;
                }

                if (!FiniteProp(message, "tick", out double tick)) {
                    return null;
                }

                if (!Prop(message, "cmd", out JsonElement cmdValue)) {
                    return null;
                }

                Command cmd = ReadCommand(cmdValue);
                if (cmd == null) {
                    return null;
                }

                return new CommandMessage { Seq = seq, Tick = tick, Cmd = cmd };
            }

            case "ping": {
                // sent uses IsNumber, not IsFinite, so an overflowing timestamp still produces a
                // PingMessage, with Sent set to an infinity.
                if (!Prop(message, "sent", out JsonElement sentValue) || !IsNumber(sentValue, out double sent)) {
                    return null;
                }

                return new PingMessage { Sent = sent };
            }

            case "look": {
                // This case never fails. A missing or non-string look yields a LookMessage with
                // Look null.
                string look = null;
                if (Prop(message, "look", out JsonElement lookValue) && lookValue.ValueKind == JsonValueKind.String) {
                    look = lookValue.GetString();
                }

                return new LookMessage { Look = look };
            }

            case "board":
                // A missing or non-string kind falls back to "level", the same value
                // BoardRequestMessage starts with.
                return new BoardRequestMessage { Kind = StringProp(message, "kind", out string kind) ? kind : "level" };

            case "bazaar":
                // Any other properties on a bazaar request are ignored.
                return new BazaarRequestMessage();

            case "clan": {
                // Only the act object and its "do" word are required. The six other fields are
                // each optional.
                if (!Prop(message, "act", out JsonElement actRaw) || actRaw.ValueKind != JsonValueKind.Object) {
                    return null;
                }

                if (!StringProp(actRaw, "do", out string doWord)) {
                    return null;
                }

                // Each of the six optional fields is read with the same rule: a missing or
                // non-string value becomes null rather than "".
                string S(string key) => StringProp(actRaw, key, out string text) ? text : null;
                var act = new ClanAction { Do = doWord, Clan = S("clan"), Pilot = S("pilot"), Name = S("name"), Tag = S("tag"), Text = S("text"), Query = S("query") };
                return new ClanMessage { Act = act };
            }

            default:
                return null;
        }
    }

    /// <summary>
    /// A server message off the wire, or null for an unknown one or one
    /// whose shape the serializer cannot bind.
    /// </summary>
    public static ServerMessage ReadServerMessage(JsonElement message, JsonSerializerOptions options) {
        if (!StringProp(message, "t", out string type)) {
            return null;
        }

        // Twenty server type names are recognised here. Any other "t" yields null before the
        // serializer is called.
        System.Type recordType = type switch {
            "welcome" => typeof(WelcomeMessage),
            "snap" => typeof(SnapshotMessage),
            "join" => typeof(JoinMessage),
            "leave" => typeof(LeaveMessage),
            "restyle" => typeof(RestyleMessage),
            "clanInfo" => typeof(ClanInfoMessage),
            "bazaarInfo" => typeof(BazaarInfoMessage),
            "clanTag" => typeof(ClanTagMessage),
            "boardInfo" => typeof(BoardMessage),
            "rank" => typeof(RankMessage),
            "group" => typeof(GroupMessage),
            "groupPing" => typeof(GroupPingMessage),
            "sector" => typeof(SectorMessage),
            "outfit" => typeof(OutfitMessage),
            "catalogue" => typeof(CatalogueMessage),
            "drill" => typeof(DrillMessage),
            "portal" => typeof(PortalMessage),
            "pong" => typeof(PongMessage),
            "restart" => typeof(RestartMessage),
            "bye" => typeof(ByeMessage),
            _ => null,
        };

        if (recordType == null) {
            return null;
        }

        // The cast relies on each mapped type deriving from ServerMessage. The exception filter
        // turns only JsonException, InvalidOperationException, FormatException and
        // NotSupportedException into null; any other exception still reaches the caller.
        try {
            return (ServerMessage)JsonSerializer.Deserialize(message, recordType, options);
        } catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException or NotSupportedException) {
            // A shape that cannot be bound reads as an unknown message.
            return null;
        }
    }

    /// <summary>
    /// Account credentials off the wire, or null: `register`,
    /// `password` or `token`.
    /// </summary>
    public static Credentials ReadCredentials(JsonElement value) {
        // A JSON null or any other non-object fails here. This is why "auth": null rejects a
        // hello.
        if (value.ValueKind != JsonValueKind.Object) {
            return null;
        }

        if (!StringProp(value, "kind", out string kind)) {
            return null;
        }

        // kind picks one of three credential forms. An unknown kind reads as null.
        switch (kind) {
            case "register":
                // All switch sections share one scope, so this unbraced case uses the names
                // registerUsername and registerPassword to keep clear of username and password in
                // the "password" case below.
                if (!StringProp(value, "username", out string registerUsername) || !StringProp(value, "password", out string registerPassword)) {
                    return null;
                }

                AccountDetails details = null;
                // details are optional. When present, the GetProperty and GetString calls below
                // throw on a missing or non-string field, so they depend on Rules.IsAccountDetails
                // rejecting such details first.
                if (Prop(value, "details", out JsonElement detailsValue)) {
                    if (!Rules.IsAccountDetails(detailsValue)) {
                        return null;
                    }

                    details = new AccountDetails {
                        FirstName = detailsValue.GetProperty("firstName").GetString(),
                        LastName = detailsValue.GetProperty("lastName").GetString(),
                        BirthDate = detailsValue.GetProperty("birthDate").GetString(),
                        Email = detailsValue.GetProperty("email").GetString(),
                        Phone = detailsValue.GetProperty("phone").GetString(),
                    };
                }

                return new CredentialsRegister { Username = registerUsername, Password = registerPassword, Details = details };

            case "password":
                if (!StringProp(value, "username", out string username) || !StringProp(value, "password", out string password)) {
                    return null;
                }

                return new CredentialsPassword { Username = username, Password = password };

            case "token":
                if (!StringProp(value, "token", out string token)) {
                    return null;
                }

                return new CredentialsToken { Token = token };

            default:
                return null;
        }
    }

    /// <summary>
    /// A pilot choice off the wire, or null.
    /// </summary>
    public static PilotChoice ReadPilotChoice(JsonElement value) {
        if (value.ValueKind != JsonValueKind.Object) {
            return null;
        }

        if (!StringProp(value, "race", out string race)) {
            return null;
        }

        // The race is canonicalised before it is validated. The PilotChoice therefore carries the
        // canonical form, not the text that was sent.
        race = Rules.CanonicalRace(race);

        if (!Rules.IsRace(race)) {
            return null;
        }

        // shipClass gets no canonical step and is checked exactly as sent.
        if (!StringProp(value, "shipClass", out string shipClass) || !Rules.IsShipClass(shipClass)) {
            return null;
        }

        return new PilotChoice { Race = race, ShipClass = shipClass };
    }

    /// <summary>
    /// A depot action off the wire, or null.
    /// </summary>
    public static DepotAction ReadDepotAction(JsonElement value) {
        // ReadCommand passes the Undefined default when "act" is missing; this check turns that
        // into null.
        if (value.ValueKind != JsonValueKind.Object) {
            return null;
        }

        if (!StringProp(value, "do", out string act)) {
            return null;
        }

        // Each case is braced so that the repeated locals id, uid and count do not collide in the
        // shared switch scope. Numeric fields are only required to be finite here, so a buy-rocket
        // count of -3 or 2.5 passes this reader.
        switch (act) {
            case "buy-ship": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionBuyShip { Id = id };
            }

            case "buy-module": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionBuyModule { Id = id };
            }

            case "switch-ship": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionSwitchShip { Id = id };
            }

            case "buy-rocket": {
                if (!FiniteProp(value, "count", out double count)) {
                    return null;
                }

                return new DepotActionBuyRocket { Count = count };
            }

            case "main-fit": {
                if (!StringProp(value, "uid", out string uid)) {
                    return null;
                }

                return new DepotActionMainFit { Uid = uid };
            }

            case "main-unfit": {
                if (!StringProp(value, "uid", out string uid)) {
                    return null;
                }

                return new DepotActionMainUnfit { Uid = uid };
            }

            case "main-merge": {
                if (!StringProp(value, "uid", out string uid)) {
                    return null;
                }

                return new DepotActionMainMerge { Uid = uid };
            }

            case "main-craft": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionMainCraft { Id = id };
            }

            case "quest-take": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionQuestTake { Id = id };
            }

            case "quest-move": {
                if (!StringProp(value, "id", out string id) || !FiniteProp(value, "by", out double by)) {
                    return null;
                }

                return new DepotActionQuestMove { Id = id, By = by };
            }

            case "quest-drop": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionQuestDrop { Id = id };
            }

            case "main-buy": {
                if (!StringProp(value, "id", out string id) || !FiniteProp(value, "level", out double level)) {
                    return null;
                }

                return new DepotActionMainBuy { Id = id, Level = level };
            }

            case "stow": {
                // stow carries no fields, and any others are ignored.
                return new DepotActionStow();
            }

            case "portal-spin": {
                // A missing, non-numeric or infinite count falls back to 1 spin instead of
                // failing.
                double count = FiniteProp(value, "count", out double c) ? c : 1;
                return new DepotActionPortalSpin { Count = count };
            }

            case "portal-open": {
                if (!StringProp(value, "kind", out string kind)) {
                    return null;
                }

                return new DepotActionPortalOpen { Kind = kind };
            }

            case "buy-crystal": {
                if (!FiniteProp(value, "count", out double count)) {
                    return null;
                }

                return new DepotActionBuyCrystal { Count = count };
            }

            case "helper-rent": {
                if (!FiniteProp(value, "days", out double days)) {
                    return null;
                }

                return new DepotActionHelperRent { Days = days };
            }

            case "skin-buy": {
                if (!StringProp(value, "key", out string key)) {
                    return null;
                }

                return new DepotActionSkinBuy { Key = key };
            }

            case "skin-wear": {
                if (!StringProp(value, "key", out string key)) {
                    return null;
                }

                return new DepotActionSkinWear { Key = key };
            }

            case "clan-donate": {
                // Both amounts default to 0, so a bare {"do":"clan-donate"} yields a donation of 0
                // stars and 0 crystal rather than null.
                double stars = FiniteProp(value, "stars", out double st) ? st : 0;
                double crystal = FiniteProp(value, "crystal", out double cr) ? cr : 0;
                return new DepotActionClanDonate { Stars = stars, Crystal = crystal };
            }

            case "market-list": {
                // kind, item and price are required. count is optional and defaults to 1, as with
                // portal-spin.
                if (!StringProp(value, "kind", out string kind) || !StringProp(value, "item", out string item) || !FiniteProp(value, "price", out double price)) {
                    return null;
                }

                double count = FiniteProp(value, "count", out double c) ? c : 1;
                return new DepotActionMarketList { Kind = kind, Item = item, Price = price, Count = count };
            }

            case "market-buy": {
                if (!StringProp(value, "listing", out string listing)) {
                    return null;
                }

                return new DepotActionMarketBuy { Listing = listing };
            }

            case "market-cancel": {
                if (!StringProp(value, "listing", out string listing)) {
                    return null;
                }

                return new DepotActionMarketCancel { Listing = listing };
            }

            case "daily-claim": {
                // daily-claim needs nothing beyond its "do" word.
                return new DepotActionDailyClaim();
            }

            case "task-claim": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionTaskClaim { Id = id };
            }

            case "achievement-claim": {
                if (!StringProp(value, "id", out string id)) {
                    return null;
                }

                return new DepotActionAchievementClaim { Id = id };
            }

            case "title-set": {
                // A missing or non-string title becomes "", which is the no-title value.
                return new DepotActionTitleSet { Title = StringProp(value, "title", out string title) ? title : "" };
            }

            case "clan-found": {
                if (!StringProp(value, "name", out string name) || !StringProp(value, "tag", out string tag)) {
                    return null;
                }

                // name and tag are required, while the description text defaults to "".
                return new DepotActionClanFound { Name = name, Tag = tag, Text = StringProp(value, "text", out string text) ? text : "" };
            }

            case "buy-laser": {
                if (!FiniteProp(value, "tier", out double tier) || !FiniteProp(value, "count", out double count)) {
                    return null;
                }

                return new DepotActionBuyLaser { Tier = tier, Count = count };
            }

            // Both words share one check of the optional "to" field. For example,
            // {"do":"upgrade-ship","to":5} is rejected even though DepotActionUpgradeShip never
            // uses "to".
            case "switch-race":
            case "upgrade-ship": {
                string to = null;
                if (Prop(value, "to", out JsonElement toValue)) {
                    if (toValue.ValueKind != JsonValueKind.String) {
                        return null;
                    }

                    // As in ReadPilotChoice, the name is canonicalised first and the canonical
                    // form is what gets validated and stored.
                    to = Rules.CanonicalRace(toValue.GetString());
                    if (!Rules.IsRace(to)) {
                        return null;
                    }
                }

                if (act == "upgrade-ship") {
                    return new DepotActionUpgradeShip();
                }

                // When "to" is absent, To stays null. This is distinct from a rejected action,
                // which returns null from the method.
                return new DepotActionSwitchRace { To = to };
            }

            default:
                return null;
        }
    }

    /// <summary>
    /// A group action off the wire, or null. A kick id outside the
    /// 32-bit range reads as int.MinValue.
    /// </summary>
    public static GroupAction ReadGroupAction(JsonElement value) {
        // All shape checking is left to Rules.IsGroupAction. The GetProperty, GetString and
        // GetDouble calls below throw on a missing or mistyped field, so they depend on that check
        // having rejected such input.
        if (!Rules.IsGroupAction(value)) {
            return null;
        }

        string doWord = value.GetProperty("do").GetString();
        switch (doWord) {
            case "invite":
                return new GroupActionInvite { Name = value.GetProperty("name").GetString() };
            case "kick": {
                double raw = value.GetProperty("id").GetDouble();
                // An in-range value is cast, which truncates toward zero: 4.7 becomes 4 and -4.7
                // becomes -4. A value such as 3e9 is above int.MaxValue and becomes int.MinValue.
                int id = raw >= int.MinValue && raw <= int.MaxValue ? (int)raw : int.MinValue;
                return new GroupActionKick { Id = id };
            }
            case "accept":
                return new GroupActionAccept();
            case "decline":
                return new GroupActionDecline();
            case "leave":
                return new GroupActionLeave();
            case "disband":
                return new GroupActionDisband();
            case "ping":
                // x and z are taken from GetDouble with no finiteness check in this method.
                return new GroupActionPing { X = value.GetProperty("x").GetDouble(), Z = value.GetProperty("z").GetDouble() };
            // A "do" word that passes Rules.IsGroupAction but has no case here still reads as
            // null.
            default:
                return null;
        }
    }

    /// <summary>
    /// A drill command off the wire, or null: stop, or start with a
    /// list of entries — per entry a text id, a count and an optional
    /// level — a `respawn` flag and an optional `pilot`.
    /// </summary>
    public static DrillAction ReadDrillAction(JsonElement value) {
        if (value.ValueKind != JsonValueKind.Object) {
            return null;
        }

        if (!StringProp(value, "do", out string doWord)) {
            return null;
        }

        // stop is accepted without looking at any other field.
        if (doWord == "stop") {
            return new DrillActionStop();
        }

        if (doWord != "start") {
            return null;
        }

        // entries must be an array, but an empty one is accepted and yields a start with no
        // entries.
        if (!Prop(value, "entries", out JsonElement entriesList) || entriesList.ValueKind != JsonValueKind.Array) {
            return null;
        }

        // respawn is required and must be a JSON true or false. A missing flag, 1 or "true"
        // rejects the action.
        if (!Prop(value, "respawn", out JsonElement respawnValue) || !IsBoolean(respawnValue, out bool respawn)) {
            return null;
        }

        RivalPilot pilot = null;
        // pilot is optional, but when present it must be an object with finite level, weapon and
        // kit; a partial pilot rejects the whole start.
        if (Prop(value, "pilot", out JsonElement pilotValue)) {
            if (pilotValue.ValueKind != JsonValueKind.Object) {
                return null;
            }

            if (!FiniteProp(pilotValue, "level", out double level) || !FiniteProp(pilotValue, "weapon", out double weapon) || !FiniteProp(pilotValue, "kit", out double kit)) {
                return null;
            }

            pilot = new RivalPilot { Level = level, Weapon = weapon, Kit = kit };
        }

        var entries = new List<DrillEntry>();
        // A single bad entry voids the whole action, so a partial list is never returned.
        foreach (JsonElement entry in entriesList.EnumerateArray()) {
            if (entry.ValueKind != JsonValueKind.Object) {
                return null;
            }

            if (!StringProp(entry, "id", out string id)) {
                return null;
            }

            if (!FiniteProp(entry, "count", out double count)) {
                return null;
            }

            double? level = null;
            // level may be left out. When it is present it must be finite, so "level": null
            // rejects the entry, and with it the action.
            if (Prop(entry, "level", out JsonElement levelValue)) {
                if (!IsFinite(levelValue, out double levelNumber)) {
                    return null;
                }

                level = levelNumber;
            }

            entries.Add(new DrillEntry { Id = id, Count = count, Level = level });
        }

        return new DrillActionStart { Entries = entries, Respawn = respawn, Pilot = pilot };
    }

    /// <summary>
    /// A cast's aim off the wire: absence and null read as no aim,
    /// otherwise `{ id, x, z }` with finite numbers.
    /// </summary>
    private static bool ReadCastAim(JsonElement value, out CastAim aim) {
        // The bool return keeps "no aim" (true with aim null) separate from "bad aim" (false),
        // which makes the cast command null.
        aim = null;
        if (value.ValueKind == JsonValueKind.Undefined || value.ValueKind == JsonValueKind.Null) {
            return true;
        }

        if (value.ValueKind != JsonValueKind.Object) {
            return false;
        }

        // All three fields are required. For example, { id: 3, x: 1 } without z fails, which fails
        // the cast.
        if (!FiniteProp(value, "id", out double id) || !FiniteProp(value, "x", out double x) || !FiniteProp(value, "z", out double z)) {
            return false;
        }

        aim = new CastAim { Id = id, X = x, Z = z };
        return true;
    }

    /// <summary>
    /// A movement/fire/cast command off the wire, or null.
    /// </summary>
    public static Command ReadCommand(JsonElement value) {
        if (value.ValueKind != JsonValueKind.Object) {
            return null;
        }

        // "c" selects the command. A missing or unknown word reads as null.
        if (!StringProp(value, "c", out string cmd)) {
            return null;
        }

        switch (cmd) {
            case "course": {
                if (!FiniteProp(value, "x", out double x) || !FiniteProp(value, "z", out double z)) {
                    return null;
                }

                return new CourseCommand { TargetX = x, TargetZ = z };
            }

            case "stop": {
                return new StopCommand();
            }

            case "face": {
                // yaw must be present. An explicit null is accepted as Yaw null, while a missing
                // yaw rejects the command.
                if (!Prop(value, "yaw", out JsonElement yawValue)) {
                    return null;
                }

                if (yawValue.ValueKind == JsonValueKind.Null) {
                    return new FaceCommand { Yaw = null };
                }

                if (!IsFinite(yawValue, out double yaw)) {
                    return null;
                }

                return new FaceCommand { Yaw = yaw };
            }

            case "fire": {
                // on is required and must be a JSON boolean.
                if (!Prop(value, "on", out JsonElement onValue) || !IsBoolean(onValue, out bool on)) {
                    return null;
                }

                double? burst = null;
                if (Prop(value, "burst", out JsonElement burstValue)) {
                    // burst is optional but must lie in 1 to 10 and pass JsNumbers.IsInteger.
                    // IsNumber lets an infinity through, but the range test rejects it, and so do
                    // 0 and 11. The negated comparisons also fail for NaN.
                    if (!IsNumber(burstValue, out double burstNumber) || !JsNumbers.IsInteger(burstNumber) || !(burstNumber > 0) || !(burstNumber <= 10)) {
                        return null;
                    }

                    burst = burstNumber;
                }

                return new FireCommand { On = on, Burst = burst };
            }

            case "lock": {
                // target must be present. An explicit null means no target, and any other value
                // must be finite.
                if (!Prop(value, "target", out JsonElement targetValue)) {
                    return null;
                }

                double? target = null;
                if (targetValue.ValueKind != JsonValueKind.Null) {
                    if (!IsFinite(targetValue, out double targetNumber)) {
                        return null;
                    }

                    target = targetNumber;
                }

                bool? pilot = null;
                // pilot is optional, but when present it must be a boolean.
                if (Prop(value, "pilot", out JsonElement pilotValue)) {
                    if (!IsBoolean(pilotValue, out bool pilotFlag)) {
                        return null;
                    }

                    pilot = pilotFlag;
                }

                return new LockCommand { Target = target, Pilot = pilot };
            }

            case "jump": {
                if (!StringProp(value, "to", out string to)) {
                    return null;
                }

                return new JumpCommand { To = to };
            }

            case "warp": {
                if (!StringProp(value, "to", out string to)) {
                    return null;
                }

                return new WarpCommand { To = to };
            }

            case "cast": {
                if (!FiniteProp(value, "slot", out double slot)) {
                    return null;
                }

                // The return value is ignored on purpose. A missing "aim" leaves the Undefined
                // default, which ReadCastAim accepts as no aim.
                Prop(value, "aim", out JsonElement aimValue);
                if (!ReadCastAim(aimValue, out CastAim aim)) {
                    return null;
                }

                return new CastCommand { Slot = slot, Aim = aim };
            }

            case "use": {
                if (!FiniteProp(value, "slot", out double slot)) {
                    return null;
                }

                return new UseModuleCommand { Slot = slot };
            }

            case "pick": {
                if (!FiniteProp(value, "id", out double id)) {
                    return null;
                }

                return new PickCommand { Id = id };
            }

            case "laser": {
                if (!FiniteProp(value, "tier", out double tier)) {
                    return null;
                }

                return new LaserCommand { Tier = tier };
            }

            case "depot": {
                // A missing "act" passes the Undefined default on, and ReadDepotAction rejects it
                // as a non-object.
                Prop(value, "act", out JsonElement actValue);
                DepotAction act = ReadDepotAction(actValue);
                if (act == null) {
                    return null;
                }

                return new DepotCommand { Act = act };
            }

            case "group": {
                Prop(value, "act", out JsonElement actValue);
                GroupAction act = ReadGroupAction(actValue);
                if (act == null) {
                    return null;
                }

                return new GroupCommand { Act = act };
            }

            case "drill": {
                // Likewise, a missing "act" reaches ReadDrillAction as Undefined and is rejected
                // there.
                Prop(value, "act", out JsonElement actValue);
                DrillAction act = ReadDrillAction(actValue);
                if (act == null) {
                    return null;
                }

                return new DrillCommand { Act = act };
            }

            case "portal": {
                // Only enter, leave and break are accepted. Any other word, or a non-string "do",
                // reads as null.
                if (!StringProp(value, "do", out string doWord) || (doWord != "enter" && doWord != "leave" && doWord != "break")) {
                    return null;
                }

                return new PortalCommand { Do = doWord };
            }

            default:
                return null;
        }
    }

    /// <summary>
    /// Why a body died, or null for a cause that cannot be read.
    /// </summary>
    public static DeathCause ReadDeathCause(JsonElement value) {
        // StringProp goes through Prop, so a non-object value also lands here as null instead of
        // throwing.
        if (!StringProp(value, "kind", out string kind)) {
            return null;
        }

        switch (kind) {
            case "creature":
                // creature needs a string id and pilot needs a string name; otherwise the cause
                // reads as null. other needs nothing.
                return StringProp(value, "id", out string id) ? new DeathCauseCreature { Id = id } : null;
            case "pilot":
                return StringProp(value, "name", out string name) ? new DeathCausePilot { Name = name } : null;
            case "other":
                return new DeathCauseOther();
            default:
                return null;
        }
    }
}
