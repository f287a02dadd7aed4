/*
 * Checks the lookup helpers in Rules: known sector and hull ids resolve, and unknown ids throw or
 * return null depending on the helper.
 */
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class ContentTests
{
    [Fact]
    public void LookupsFindKnownIds()
    {
        Assert.Equal("A-1", Rules.SectorById("aurora").Label);
        // A star portal sector id with a "#run7" suffix still resolves to the one shared
        // StarPortalArena object.
        Assert.Same(Rules.StarPortalArena, Rules.SectorById(Rules.StarPortalSector + "#run7"));
        var tank = Rules.ShipById("varkon-tank");
        Assert.Equal(("varkon", "tank"), (tank.Race, tank.ShipClass));
    }

    [Fact]
    public void UnknownIdsThrowOrGiveNull()
    {
        // SectorById and ShipById throw for unknown ids, while FindShip and QuestById return null.
        Assert.Throws<Exception>(() => Rules.SectorById("nowhere"));
        Assert.Throws<Exception>(() => Rules.ShipById("no-hull"));
        Assert.Null(Rules.FindShip("no-hull"));
        Assert.Null(Rules.QuestById("no-quest"));
    }
}
