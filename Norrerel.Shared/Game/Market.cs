// The market where pilots sell to one another: listings, returned parcels,
// the depot actions and messages that drive it, and the desk the server
// plugs its rules into.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
    /// <summary>One offer on the market.</summary>
    public sealed class MarketListing
    {
        public string Id = "";

        /// <summary>the pilot's local id</summary>
        public string SellerId = "";

        /// <summary>the pilot's ship name</summary>
        public string Seller = "";

        public string Kind = "";

        public string Item = "";

        /// <summary>material stacks count units</summary>
        public double Count = 1;
        public double Level;
        public double Price;

        /// <summary>epoch millis; past this it lies no longer</summary>
        public double Expires;

        /// <summary>
        /// Every field is a string or a double, so the memberwise copy shares nothing that can
        /// change. A field of a mutable reference type would be shared with the original.
        /// </summary>
        public MarketListing Clone()
        {
            return (MarketListing)MemberwiseClone();
        }
    }

    /// <summary>Goods that came back from the market, with the reason why.</summary>
    public sealed class MarketParcel
    {
        public string Id = "";

        /// <summary>the parcel's owner</summary>
        public string PilotId = "";

        public string Kind = "";

        public string Item = "";
        public double Level;
        public double Count;

        public string Why = "";

        public double Crystal;
    }

    /// <summary>Put goods up for sale on the market.</summary>
    public sealed class DepotActionMarketList : DepotAction
    {
        public string Kind = "";
        public string Item = "";
        /// <summary>
        /// Starts at 1, so an action built without a count lists a single unit.
        /// </summary>
        public double Count = 1;
        public double Price;

        public DepotActionMarketList() : base("market-list")
        {
        }
    }

    /// <summary>Buy a listing from the market.</summary>
    public sealed class DepotActionMarketBuy : DepotAction
    {
        public string Listing = "";

        public DepotActionMarketBuy() : base("market-buy")
        {
        }
    }

    /// <summary>Withdraw one of your own listings.</summary>
    public sealed class DepotActionMarketCancel : DepotAction
    {
        public string Listing = "";

        public DepotActionMarketCancel() : base("market-cancel")
        {
        }
    }

    /// <summary>Pull the market's board for this account.</summary>
    public sealed class BazaarRequestMessage : ClientMessage
    {
        public BazaarRequestMessage() : base("bazaar")
        {
        }
    }

    /// <summary>The market's listings and the account's own.</summary>
    public sealed class BazaarInfoMessage : ServerMessage
    {
        public List<MarketListing> Listings = new();

        /// <summary>the account's listings</summary>
        public List<MarketListing> Mine = new();

        public double Waiting;

        public BazaarInfoMessage() : base("bazaarInfo")
        {
        }
    }

    /// <summary>
    /// The market's operations as plain delegates, so the rules stay
    /// engine-free; the server injects the real ones.
    /// </summary>
    public sealed class MarketDesk
    {
        /// <summary>lists goods; returns the refusal reason</summary>
        public Func<MarketListing, string> List = _ => "market-unavailable";

        /// <summary>the goods as they lie</summary>
        public Func<string, MarketListing?> Peek = _ => null;

        /// <summary>the buyer takes the listing; null when refused</summary>
        public Func<string, string, MarketListing?> Take = (_, _) => null;

        /// <summary>the seller unlisted it</summary>
        public Func<string, string, MarketListing?> Withdraw = (_, _) => null;
    }
}
