using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class QuestTests
{
    [Fact]
    public void TakenKillQuestAdvancesAndCompletes()
    {
        var context = new DepotContext { Inventory = Rules.CreateInventory(null), Wallet = new Wallet(), Level = 1 };
        var taken = Rules.ApplyDepot(context, new DepotActionQuestTake { Id = "l1-ilk-av" });
        Assert.True(taken.Ok);
        Assert.Equal("İlk Av", taken.Label);
        var inventory = context.Inventory;
        var quest = Rules.QuestById("l1-ilk-av");
        // Four kills complete nothing and progress reads 4. The fifth kill completes the quest and
        // returns it.
        for (var kill = 0; kill < 4; kill++) Assert.Empty(Rules.QuestKill(inventory, "skorax", true));
        Assert.Equal(4, Rules.QuestGoalProgress(inventory, quest, quest.Goals[0]));
        Assert.Same(quest, Assert.Single(Rules.QuestKill(inventory, "skorax", true)));
        // Completion moves the quest from active to done, and taking it again is refused with
        // quest-done.
        Assert.Empty(inventory.QuestsActive);
        Assert.Contains("l1-ilk-av", inventory.QuestsDone);
        Assert.Equal("quest-done", Rules.TakeQuest(inventory, "l1-ilk-av", 1));
    }

    [Theory]
    [InlineData("skorax", true)]
    [InlineData("skorax-v", true)]
    [InlineData("arch-skorax-a", false)]
    [InlineData("zoraks", false)]
    public void KillCountsForTheSpeciesAndItsVariants(string creature, bool counts)
    {
        var inventory = Rules.CreateInventory(null);
        Rules.TakeQuest(inventory, "l1-ilk-av", 1);
        Rules.QuestKill(inventory, creature, true);
        var quest = Rules.QuestById("l1-ilk-av");
        Assert.Equal(counts ? 1 : 0, Rules.QuestGoalProgress(inventory, quest, quest.Goals[0]));
    }

    [Fact]
    public void TakeQuestRefusals()
    {
        var inventory = Rules.CreateInventory(null);
        Assert.Equal("unknown-item", Rules.TakeQuest(inventory, "no-quest", 50));
        Assert.Equal("level-too-low", Rules.TakeQuest(inventory, "l2-yeni-sinirlar", 1));
        Assert.Null(Rules.TakeQuest(inventory, "l1-ilk-av", 1));
        Assert.Equal("quest-taken", Rules.TakeQuest(inventory, "l1-ilk-av", 1));
        // Three active quests fill the list, so a fourth, even at the right level, is quests-full.
        Assert.Null(Rules.TakeQuest(inventory, "l1-kesif", 1));
        Assert.Null(Rules.TakeQuest(inventory, "l1-materyal", 1));
        Assert.Equal("quests-full", Rules.TakeQuest(inventory, "l2-materyal", 2));
    }

    [Fact]
    public void MoveQuestClampsToTheListAndNeedsATakenQuest()
    {
        var inventory = Rules.CreateInventory(null);
        foreach (var id in new[] { "l1-ilk-av", "l1-kesif", "l1-materyal" }) Rules.TakeQuest(inventory, id, 1);
        // A position of −5 clamps to the front.
        Assert.Null(Rules.MoveQuest(inventory, "l1-materyal", -5));
        Assert.Equal(new[] { "l1-materyal", "l1-ilk-av", "l1-kesif" }, inventory.QuestsActive);
        Assert.Equal("not-owned", Rules.MoveQuest(inventory, "l2-materyal", 1));
    }
}
