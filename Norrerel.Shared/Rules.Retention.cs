using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Norrerel.Shared
{
	/// <summary>
	/// Server rules: quests, the daily reward, daily and weekly tasks,
	/// achievements and titles, rival pilots, creatures and sectors.
	/// </summary>
	public static partial class Rules
	{
		// ── Quests ─────────────────────────────────────────────────────

		private static QuestGoal Kill(string species, double count, string label)
		{
			return new QuestGoal { Key = species, Kind = "kill", Subject = species, Count = count, Label = label };
		}

		private static QuestGoal Collect(string material, double count, string label)
		{
			return new QuestGoal { Key = material, Kind = "collect", Subject = material, Count = count, Label = label };
		}

		private static QuestGoal Visit(string map, string spot, string label)
		{
			// The key joins map and spot, so the same spot on two maps makes two separate goals.
			return new QuestGoal { Key = map + ":" + spot, Kind = "visit", Map = map, Subject = spot, Count = 1, Label = label };
		}

		public static QuestDef QuestById(string id)
		{
			return Quests.FirstOrDefault(quest => quest.Id == id);
		}

		/// <summary>The quests the depot offers this pilot: open, unfinished, and within reach.</summary>
		public static List<QuestDef> QuestsOffered(Inventory inventory, double level)
		{
			return Quests.Where(quest => quest.MinLevel <= level && !inventory.QuestsActive.Contains(quest.Id) && !inventory.QuestsDone.Contains(quest.Id)).ToList();
		}

		public static List<QuestDef> QuestsTaken(Inventory inventory)
		{
			// Ids that match no quest are skipped but stay in QuestsActive. The list order is the
			// topmost-first order that advances follow.
			return inventory.QuestsActive.Select(QuestById).Where(quest => quest != null).Select(quest => quest!).ToList();
		}

		public static string QuestProgressKey(QuestDef quest, QuestGoal goal)
		{
			return quest.Id + ":" + goal.Key;
		}

		public static double QuestGoalProgress(Inventory inventory, QuestDef quest, QuestGoal goal)
		{
			double progress = inventory.QuestProgress.TryGetValue(QuestProgressKey(quest, goal), out double value) ? value : 0;
			// A missing key reads 0, and progress never reports more than the goal count.
			return Math.Min(goal.Count, progress);
		}

		public static string? TakeQuest(Inventory inventory, string id, double level)
		{
			QuestDef? quest = QuestById(id);
			// The checks run in this order, which decides which failure is reported. At most 3
			// quests can be taken at once.
			if (quest == null) return "unknown-item";
			if (inventory.QuestsDone.Contains(id)) return "quest-done";
			if (inventory.QuestsActive.Contains(id)) return "quest-taken";
			if (quest.MinLevel > level) return "level-too-low";
			if (inventory.QuestsActive.Count >= 3) return "quests-full";
			inventory.QuestsActive.Add(id);
			// Clears any old progress so the quest starts from zero.
			ClearQuestProgress(inventory, quest);
			return null;
		}

		/// <summary>Give a quest up; its progress is cleared.</summary>
		public static string? DropQuest(Inventory inventory, string id)
		{
			QuestDef? quest = QuestById(id);
			if (quest == null || !inventory.QuestsActive.Remove(id)) return "not-owned";
			ClearQuestProgress(inventory, quest);
			return null;
		}

		/// <summary>Move a taken quest up or down the list of taken quests.</summary>
		public static string? MoveQuest(Inventory inventory, string id, double by)
		{
			int index = inventory.QuestsActive.IndexOf(id);
			if (index < 0) return "not-owned";
			// By is truncated toward zero and the target clamped to the list ends. After RemoveAt,
			// an index of Count − 1 is still a valid place to insert.
			int to = Math.Max(0, Math.Min(inventory.QuestsActive.Count - 1, index + (int)by));
			inventory.QuestsActive.RemoveAt(index);
			inventory.QuestsActive.Insert(to, id);
			return null;
		}

		private static void ClearQuestProgress(Inventory inventory, QuestDef quest)
		{
			foreach (QuestGoal goal in quest.Goals) inventory.QuestProgress.Remove(QuestProgressKey(quest, goal));
		}

		/// <summary>
		/// A kill pays the taken quests whose kill goal names the killed species — topmost first —
		/// and a goal bound to the home map pays only there. Returns the quests this finished.
		/// The species matches an exact id or a variant of it.
		/// </summary>
		public static List<QuestDef> QuestKill(Inventory inventory, string creatureId, bool onHomeMap)
		{
			// The amount is 1, so a kill pays at most one goal: the first unfinished fitting goal
			// of the topmost quest. The subject matches itself or any id beginning with the
			// subject and a dash; "gib" matches "gib-h".
			return AdvanceInOrder(inventory, 1, goal => goal.Kind == "kill" && (!goal.HomeMap || onHomeMap) && (creatureId == goal.Subject || creatureId.StartsWith(goal.Subject + "-", StringComparison.Ordinal)));
		}

		/// <summary>Loot pays collect goals; each material advances by its own summed count, topmost quest first like every other advance.</summary>
		public static List<QuestDef> QuestCollect(Inventory inventory, IEnumerable<MaterialStack> stacks)
		{
			List<QuestDef> done = new List<QuestDef>();
			// Stacks of one material are summed first, then that sum is spent top-down like a
			// kill.
			foreach (var stack in stacks.GroupBy(stack => stack.Id))
			{
				foreach (QuestDef quest in AdvanceInOrder(inventory, stack.Sum(item => item.Count), goal => goal.Kind == "collect" && goal.Subject == stack.Key))
				{
					if (!done.Contains(quest)) done.Add(quest);
				}
			}
			return done;
		}

		/// <summary>A goal's label with "X-" replaced by the first letter of the pilot's home sector label.</summary>
		public static string QuestGoalText(QuestGoal goal, string race)
		{
			// Needs a non-empty home sector label, since Substring(0, 1) throws on an empty one.
			return goal.Label.Replace("X-", HomeSectorFor(race).Label.Substring(0, 1) + "-");
		}

		/// <summary>True when some taken quest still has an unfinished visit goal.</summary>
		public static bool QuestWantsVisit(Inventory inventory)
		{
			return QuestsTaken(inventory).Any(quest => quest.Goals.Any(goal => goal.Kind == "visit" && QuestGoalProgress(inventory, quest, goal) < goal.Count));
		}

		/// <summary>Advances visit goals for a pilot standing at a spot in a sector; returns the quests this completed.</summary>
		public static List<QuestDef> QuestVisit(Inventory inventory, string race, SectorConfig here, double x, double z)
		{
			VisitContext visit = new VisitContext();
			visit.here = here;
			visit.x = x;
			visit.z = z;
			visit.letter = HomeSectorFor(race).Label.Substring(0, 1);
			// Visits go through AdvanceQuests, so one visit can pay goals in several quests at
			// once.
			return AdvanceQuests(inventory, visit.EvaluateVisitGoal);
		}

		/// <summary>
		/// Advances taken quests' goals by kill or collect amounts in quest order, returns the
		/// ones this call completes.
		/// </summary>
		private static List<QuestDef> AdvanceInOrder(Inventory inventory, double amount, Func<QuestGoal, bool> fits)
		{
			List<QuestDef> done = new List<QuestDef>();
			// QuestsTaken builds a new list, so Complete can remove quests from QuestsActive
			// during this loop.
			foreach (QuestDef quest in QuestsTaken(inventory))
			{
				// The amount is one budget shared across quests. With 5 to give, a quest needing 3
				// more takes 3 and the next quest takes 2.
				if (amount <= 0) break;
				bool moved = false;
				foreach (QuestGoal goal in quest.Goals)
				{
					if (amount <= 0) break;
					if (!fits(goal)) continue;
					double progress = QuestGoalProgress(inventory, quest, goal);
					double step = Math.Min(amount, goal.Count - progress);
					// A full goal is skipped without spending any of the budget.
					if (step <= 0) continue;
					inventory.QuestProgress[QuestProgressKey(quest, goal)] = progress + step;
					amount -= step;
					moved = true;
				}
				// A quest is only checked for completion when this call moved one of its goals.
				if (moved && Complete(inventory, quest)) done.Add(quest);
			}
			return done;
		}

		/// <summary>Active quest to done when its goals are met — kills, collects and visits share this one path.</summary>
		private static bool Complete(Inventory inventory, QuestDef quest)
		{
			// All goals must be full. Progress keys are cleared only after the quest moves to
			// QuestsDone.
			if (!quest.Goals.All(goal => QuestGoalProgress(inventory, quest, goal) >= goal.Count))
				return false;
			inventory.QuestsActive.Remove(quest.Id);
			inventory.QuestsDone.Add(quest.Id);
			ClearQuestProgress(inventory, quest);
			return true;
		}

		/// <summary>Advances taken quests' goals, returns the ones this call completed.</summary>
		private static List<QuestDef> AdvanceQuests(Inventory inventory, Func<QuestGoal, double> gain)
		{
			List<QuestDef> done = new List<QuestDef>();
			foreach (QuestDef quest in QuestsTaken(inventory))
			{
				bool moved = false;
				foreach (QuestGoal goal in quest.Goals)
				{
					// Unlike AdvanceInOrder, the gain is not a shared budget. Every fitting goal
					// in every taken quest advances, capped at its count.
					double amount = gain(goal);
					if (amount <= 0) continue;
					double progress = QuestGoalProgress(inventory, quest, goal);
					if (progress >= goal.Count) continue;
					inventory.QuestProgress[QuestProgressKey(quest, goal)] = Math.Min(goal.Count, progress + amount);
					moved = true;
				}
				if (moved && Complete(inventory, quest)) done.Add(quest);
			}
			return done;
		}

		// ── Daily reward and tasks ─────────────────────────────────────
		// Tasks rotate by the calendar day or week, so every client shows the same ones.

		public static double DayOf(double unixSeconds)
		{
			// Days start at DayOffsetSeconds past each UTC midnight. With offset 0, 172800 seconds
			// is day 2.
			return Math.Floor((unixSeconds + DayOffsetSeconds) / 86400);
		}

		public static double WeekOf(double unixSeconds)
		{
			// The +3 moves the week boundary: days 0 to 3 are week 0, and day 4 starts week 1.
			return Math.Floor((DayOf(unixSeconds) + 3) / 7);
		}

		public static bool DailyReady(Inventory inventory, double now)
		{
			// A now of 0 or less means no clock, and the reward is never ready.
			return now > 0 && inventory.DailyDay < DayOf(now);
		}

		/// <summary>The 1-based reward step the next (or today's) claim takes; a missed day restarts the streak.</summary>
		public static int DailyNextStep(Inventory inventory, double now)
		{
			double today = DayOf(now);
			// The streak counts only if the last claim was yesterday or today.
			double streak = inventory.DailyDay == today - 1 || inventory.DailyDay == today ? inventory.DailyStreak : 0;
			// After today's claim the streak already includes today, so this shows the step just
			// taken. With 7 rewards, a streak of 7 ending yesterday gives step 1 again.
			if (inventory.DailyDay == today) return (int)((streak - 1) % DailyRewards.Count + 1);
			return (int)(streak % DailyRewards.Count + 1);
		}

		public static DepotResult ClaimDaily(DepotContext context)
		{
			if (context.Now <= 0) return new DepotResult { Ok = false, Failure = "no-clock" };
			Inventory inventory = context.Inventory;
			double today = DayOf(context.Now);
			// A stored day ahead of today also blocks a claim.
			if (inventory.DailyDay >= today) return new DepotResult { Ok = false, Failure = "already-claimed" };
			// The step must be read before the streak and day change below; reading it after would
			// skip a step.
			int step = DailyNextStep(inventory, context.Now);
			// The streak goes on only from a claim yesterday. Any other gap restarts it at 1.
			inventory.DailyStreak = inventory.DailyDay == today - 1 ? inventory.DailyStreak + 1 : 1;
			inventory.DailyBest = Math.Max(inventory.DailyBest, inventory.DailyStreak);
			inventory.DailyDay = today;
			Grant(context, DailyRewards[step - 1]);
			return new DepotResult { Ok = true, Spent = 0, Label = string.Format("Günlük ödül — {0}. gün", step) };
		}

		/// <summary>A period's tasks: the pool shuffled by a hash of the period, distinct kinds first, then filled up.</summary>
		private static List<TaskDef> Pick(List<TaskDef> pool, double period, int count)
		{
			// The score depends only on the period and the pool index, so every caller gets the
			// same order for a period. The unchecked product wraps in 32 bits.
			IEnumerable<TaskDef> ordered = pool
				.Select((task, index) => (Task: task, Score: unchecked((uint)(((long)period * 2654435761L + index * 40503L) & 4294967295L) * 2246822519u)))
				.OrderBy(entry => entry.Score)
				.Select(entry => entry.Task);
			List<TaskDef> picked = new List<TaskDef>();
			foreach (TaskDef task in ordered)
			{
				// The first pass takes at most one task per kind.
				if (picked.Count < count && picked.All(other => other.Kind != task.Kind)) picked.Add(task);
			}
			foreach (TaskDef task in ordered)
			{
				// The second pass fills any remaining places in the same order and may repeat
				// kinds. A pool smaller than count yields fewer tasks.
				if (picked.Count < count && !picked.Contains(task)) picked.Add(task);
			}
			return picked;
		}

		public static List<TaskDef> DailyTasks(double now)
		{
			return Pick(DailyTaskPool, DayOf(now), 3);
		}

		public static List<TaskDef> WeeklyTasks(double now)
		{
			return Pick(WeeklyTaskPool, WeekOf(now), 3);
		}

		private static string DayKey(double now)
		{
			return "d" + JsNumbers.Str(DayOf(now));
		}

		private static string WeekKey(double now)
		{
			return "w" + JsNumbers.Str(WeekOf(now));
		}

		/// <summary>Counts an action of a kind towards today's and this week's tasks; entries of past periods are dropped.</summary>
		public static void CountTask(Inventory inventory, string kind, double amount, double now)
		{
			// Without a clock or with a non-positive amount nothing changes, not even the pruning.
			if (now <= 0 || amount <= 0) return;
			string day = DayKey(now);
			string week = WeekKey(now);
			// Keys are copied with ToList before removal, since a Dictionary cannot change while
			// it is enumerated.
			foreach (string key in inventory.TaskCounts.Keys.Where(key => !key.StartsWith(day + ":") && !key.StartsWith(week + ":")).ToList())
			{
				inventory.TaskCounts.Remove(key);
			}
			inventory.TaskDone.RemoveAll(key => !key.StartsWith(day + ":") && !key.StartsWith(week + ":"));
			foreach (string period in new string[] { day, week })
			{
				// One action counts toward both today's and this week's bucket. The "d" and "w"
				// prefixes keep the two apart.
				string key = period + ":" + kind;
				inventory.TaskCounts[key] = inventory.TaskCounts.GetValueOrDefault(key) + amount;
			}
		}

		public static double TaskProgress(Inventory inventory, TaskDef task, bool weekly, double now)
		{
			// Progress is kept per kind, so tasks of one kind in one period share a single count.
			return inventory.TaskCounts.GetValueOrDefault((weekly ? WeekKey(now) : DayKey(now)) + ":" + task.Kind);
		}

		public static bool TaskClaimed(Inventory inventory, TaskDef task, bool weekly, double now)
		{
			return inventory.TaskDone.Contains((weekly ? WeekKey(now) : DayKey(now)) + ":" + task.Id);
		}

		public static DepotResult ClaimTask(DepotContext context, string id)
		{
			if (context.Now <= 0) return new DepotResult { Ok = false, Failure = "no-clock" };
			TaskDef? daily = DailyTasks(context.Now).FirstOrDefault(entry => entry.Id == id);
			// An id found among today's tasks is treated as daily, and the weekly list is only
			// searched when it is not.
			TaskDef? weeklyTask = daily == null ? WeeklyTasks(context.Now).FirstOrDefault(entry => entry.Id == id) : null;
			TaskDef? found = daily ?? weeklyTask;
			if (found == null) return new DepotResult { Ok = false, Failure = "unknown-item" };
			bool weekly = weeklyTask != null;
			if (TaskClaimed(context.Inventory, found, weekly, context.Now)) return new DepotResult { Ok = false, Failure = "already-claimed" };
			if (TaskProgress(context.Inventory, found, weekly, context.Now) < found.Target) return new DepotResult { Ok = false, Failure = "not-done" };
			// The claim mark carries the period key, so the same task can be claimed again in a
			// later period.
			context.Inventory.TaskDone.Add((weekly ? WeekKey(context.Now) : DayKey(context.Now)) + ":" + found.Id);
			Grant(context, found.Reward);
			return new DepotResult { Ok = true, Spent = 0, Label = found.Label };
		}

		// ── Achievements and titles ────────────────────────────────────

		private static AchievementDef MakeAchievement(string id, string stat, double target, string label, string description, RetentionReward reward, string? title = null)
		{
			return new AchievementDef { Id = id, Stat = stat, Target = target, Label = label, Description = description, Reward = reward, Title = title };
		}

		public static AchievementDef? AchievementById(string id)
		{
			return Achievements.FirstOrDefault(a => a.Id == id);
		}

		/// <summary>The current value of the stat an achievement measures.</summary>
		public static double AchievementStat(string stat, Inventory inventory, CombatLedger? ledger, double level)
		{
			return stat switch
			{
				"creatures" => ledger == null ? 0 : ledger.Creatures.Values.Sum(),
				"pilots" => ledger == null ? 0 : ledger.Pilots.Values.Sum(),
				"level" => level,
				"quests" => inventory.QuestsDone.Count,
				"streak" => inventory.DailyBest,
				_ => 0
			};
		}

		/// <summary>Titles of reached achievements, each listed once.</summary>
		public static List<string> TitlesOwned(Inventory inventory)
		{
			// Distinct, because several achievements may grant the same title.
			return Achievements.Where(a => a.Title != null && inventory.Achieved.Contains(a.Id)).Select(a => a.Title!).Distinct().ToList();
		}

		public static DepotResult ClaimAchievement(DepotContext context, string id)
		{
			AchievementDef? a = AchievementById(id);
			if (a == null) return new DepotResult { Ok = false, Failure = "unknown-item" };
			if (context.Inventory.Achieved.Contains(a.Id)) return new DepotResult { Ok = false, Failure = "already-claimed" };
			// A null ledger or an unknown stat reads 0.
			if (AchievementStat(a.Stat, context.Inventory, context.Ledger, context.Level) < a.Target) return new DepotResult { Ok = false, Failure = "not-done" };
			context.Inventory.Achieved.Add(a.Id);
			Grant(context, a.Reward);
			return new DepotResult { Ok = true, Spent = 0, Label = a.Label };
		}

		/// <summary>Pick a reached title ("" to take it off).</summary>
		public static DepotResult SetTitle(DepotContext context, string title)
		{
			// The empty string takes the title off without an ownership check.
			if (title.Length > 0 && !TitlesOwned(context.Inventory).Contains(title)) return new DepotResult { Ok = false, Failure = "not-owned" };
			context.Inventory.Title = title;
			return new DepotResult { Ok = true, Spent = 0, Label = title.Length > 0 ? title : "Ünvan kaldırıldı" };
		}

		/// <summary>The title as everyone sees it: only if the pilot still owns it.</summary>
		public static string? WornTitle(Inventory inventory)
		{
			// Ownership is checked again on read. ReadRetention drops unknown achievement ids, so
			// a stored title can stop being owned.
			return string.IsNullOrEmpty(inventory.Title) || !TitlesOwned(inventory).Contains(inventory.Title) ? null : inventory.Title;
		}

		private static void Grant(DepotContext context, RetentionReward reward)
		{
			context.Wallet.Stars += reward.Stars;
			context.Wallet.Crystal += reward.Crystal;
			// Rounds are granted only when both a count and a tier are above 0.
			if (reward.Ammo > 0 && reward.AmmoTier > 0) GrantLaserRounds(context.Inventory, reward.AmmoTier, reward.Ammo);
			context.Inventory.Rockets += reward.Rockets;
		}

		public static string RewardText(RetentionReward reward)
		{
			var parts = new List<string>();
			if (reward.Stars > 0) parts.Add(JsNumbers.Str(reward.Stars) + " Y.P.");
			if (reward.Crystal > 0) parts.Add(JsNumbers.Str(reward.Crystal) + " Kristal");
			if (reward.Ammo > 0) parts.Add(JsNumbers.Str(reward.Ammo) + " L" + JsNumbers.Str(reward.AmmoTier));
			if (reward.Rockets > 0) parts.Add(JsNumbers.Str(reward.Rockets) + " roket");
			// A reward with nothing positive gives an empty string.
			return string.Join(" · ", parts);
		}

		public static void ReadRetention(Inventory inventory, JsonElement raw)
		{
			// Missing, non-numeric or non-finite values read 0; others are floored and kept at 0
			// or more, so 3.9 gives 3 and −2 gives 0.
			double Num(string key) => raw.TryGetProperty(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number && double.IsFinite(value.GetDouble()) ? Math.Max(0, Math.Floor(value.GetDouble())) : 0;

			List<string> Strings(string key)
			{
				var values = new List<string>();
				if (raw.TryGetProperty(key, out JsonElement array) && array.ValueKind == JsonValueKind.Array)
				{
					foreach (JsonElement item in array.EnumerateArray())
					{
						if (item.ValueKind != JsonValueKind.String) continue;
						string? text = item.GetString();
						// Keeps strings of 1 to 32 characters, each once, and skips non-string
						// items.
						if (text != null && text.Length > 0 && text.Length <= 32 && !values.Contains(text)) values.Add(text);
					}
				}
				return values;
			}

			// A non-object leaves the inventory as it was.
			if (raw.ValueKind != JsonValueKind.Object) return;
			inventory.DailyDay = Num("dailyDay");
			inventory.DailyStreak = Num("dailyStreak");
			inventory.DailyBest = Num("dailyBest");
			// Task counts are replaced wholesale. Names over 32 characters are dropped, and values
			// are floored and kept at 0 or more.
			inventory.TaskCounts = new Dictionary<string, double>();
			if (raw.TryGetProperty("taskCounts", out JsonElement counts) && counts.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty entry in counts.EnumerateObject())
				{
					if (entry.Value.ValueKind == JsonValueKind.Number && entry.Name.Length <= 32) inventory.TaskCounts[entry.Name] = Math.Max(0, Math.Floor(entry.Value.GetDouble()));
				}
			}
			inventory.TaskDone = Strings("taskDone");
			inventory.Achieved = Strings("achieved").Where(id => AchievementById(id) != null).ToList();
			// A missing or non-string title becomes "".
			inventory.Title = raw.TryGetProperty("title", out JsonElement title) && title.ValueKind == JsonValueKind.String ? title.GetString() ?? "" : "";
		}

		// ── Rival pilots ───────────────────────────────────────────────

		/// <summary>
		/// What a pilot of a level flies as a rival: the level capped at 30, the weapon
		/// ladder at 20 and the kit on the main module ladder.
		/// </summary>
		public static RivalPilot EstimatePilot(double level)
		{
			double l = NumericHelpers.ClampWhole(level, 30);
			return new RivalPilot { Level = l, Weapon = NumericHelpers.OnLadder(l, 20), Kit = NumericHelpers.OnLadder(l, MainMaxLevel) };
		}

		/// <summary>A pilot a client sent along, fields checked and bounded. A missing one is every ladder's first rung.</summary>
		public static RivalPilot SanitiseRivalPilot(object? value)
		{
			// A JsonElement is read by field and a RivalPilot is used as is. Null, strings and
			// value types read 1, and any other object is read by member name.
			double level = value is JsonElement element ? NumericHelpers.Field(element, "level") : value is RivalPilot direct ? direct.Level : value == null || value is string || value is ValueType ? 1 : NumericHelpers.Member(value, "level");
			double weapon = value is JsonElement element2 ? NumericHelpers.Field(element2, "weapon") : value is RivalPilot direct2 ? direct2.Weapon : value == null || value is string || value is ValueType ? 1 : NumericHelpers.Member(value, "weapon");
			double kit = value is JsonElement element3 ? NumericHelpers.Field(element3, "kit") : value is RivalPilot direct3 ? direct3.Kit : value == null || value is string || value is ValueType ? 1 : NumericHelpers.Member(value, "kit");
			return new RivalPilot { Level = NumericHelpers.ClampWhole(level, 30), Weapon = NumericHelpers.ClampWhole(weapon, 20), Kit = NumericHelpers.ClampWhole(kit, MainMaxLevel) };
		}

		public static bool SamePilot(RivalPilot a, RivalPilot b) { return a.Level == b.Level && a.Weapon == b.Weapon && a.Kit == b.Kit; }

		/// <summary>Every module of a hull at a piloted level: weapons on the pilot's weapon ladder, the rest on the kit.</summary>
		public static Dictionary<string, double> RivalMainXp(string shipClass, RivalPilot pilot)
		{
			var xp = new Dictionary<string, double>();
			// Weapon modules take the pilot's weapon level; all other modules take the kit level.
			foreach (MainModuleDef def in MainModulesFor(shipClass)) xp[def.Id] = MainXpForLevel(def.Id, def.Weapon != null ? pilot.Weapon : pilot.Kit);
			return xp;
		}

		/// <summary>
		/// A copy of an enemy configured as a pilot flies it: that pilot's hull and shield with their
		/// regeneration, weapon and rocket damage, combat kit and module levels.
		/// </summary>
		public static EnemyConfig RivalFlownBy(EnemyConfig @base, ShipConfig hull, RivalPilot pilot)
		{
			Dictionary<string, double> mods = RivalMainXp(hull.ShipClass, pilot);
			// Reaching MainMaxLevel on the kit counts as mastered for module values.
			bool maxGranted = pilot.Kit >= MainMaxLevel;
			double hullBonus = 0, shieldBonus = 0;
			foreach (MainModuleDef primary in MainModulesFor(hull.ShipClass))
			{
				if (primary.Trigger != "always" || primary.Weapon != null) continue;
				hullBonus += MainValue(primary, "hull", pilot.Kit, maxGranted);
				shieldBonus += MainValue(primary, "shield", pilot.Kit, maxGranted);
			}
			// Uses the same 0.5 floor on the pool factor as LoadoutStats.
			double hullMax = JsNumbers.Round(VitalsAtLevel(hull.Vitals.MaxHull, pilot.Level) * Math.Max(0.5, 1 + hullBonus));
			double shieldMax = JsNumbers.Round(VitalsAtLevel(hull.Vitals.MaxShield, pilot.Level) * Math.Max(0.5, 1 + shieldBonus));
			MainModuleDef? laser = MainModuleById(LaserModule), rocket = MainModuleById(RocketModule);
			// A module missing from the catalogue leaves the base damage unscaled.
			double laserDamage = JsNumbers.Round(hull.Laser * (laser != null ? MainWeaponPower(laser, pilot.Weapon) : 1));
			double rocketDamage = JsNumbers.Round(Rocket.Damage * (rocket != null ? MainWeaponPower(rocket, pilot.Weapon) : 1));
			// A range of 0 or NaN falls back to 120. The standoff is then 96 and the rocket reach
			// 144.
			double weaponRange = hull.Weapon.Range != 0 && !double.IsNaN(hull.Weapon.Range) ? hull.Weapon.Range : 120;
			EnemyConfig flown = @base.Clone();
			flown.MaxHealth = hullMax;
			flown.HitRadius = 7;
			flown.Aim = 1;
			flown.Standoff = weaponRange * 0.8;
			flown.Weapon = new WeaponConfig { Damage = laserDamage, FireInterval = hull.Weapon.FireInterval, Speed = hull.Weapon.Speed, Range = weaponRange, BoltLength = hull.Weapon.BoltLength };
			// Rockets fly at half the bolt speed.
			flown.Rocket = new HostileRocket { Damage = rocketDamage, Interval = RocketInterval * hull.RocketCadence, Speed = hull.Weapon.Speed * 0.5, Range = RocketRangeFor(weaponRange) };
			flown.Pilot = new RivalKit { ShipClass = hull.ShipClass, Pilot = pilot, MaxShield = shieldMax, ShieldRegen = RecoveryRate(shieldMax), ShieldDelay = hull.Vitals.ShieldDelay, Miss = MissChance(pilot.Level), Abilities = AbilitiesForClass(hull.ShipClass), MainXp = mods };
			return flown;
		}

		// ── Creatures ──────────────────────────────────────────────────

		public static List<EnemyConfig> DefaultCreatures => CreatureCatalog.DefaultCreatures;

		public static IReadOnlyCollection<string> DeepBite => CreatureCatalog.DeepBite;

		/// <summary>A creature's shot damage: a random hit in its species range, scaled by its variant or species.</summary>
		public static double CreatureShot(EnemyConfig config, Func<double> rng)
		{
			// Without a species or a hit range, the shot is the fixed weapon damage.
			if (config.Species == null || !CreatureHitRange.TryGetValue(config.Species, out (double Min, double Max) range)) return config.Weapon.Damage;
			// A variant scales by VariantMultiplier and a plain creature by PlainHitScale; either
			// defaults to 1 when no entry exists.
			double mult = !string.IsNullOrEmpty(config.Variant) ? VariantMultiplier.TryGetValue(config.Variant!, out double v) ? v : 1 : PlainHitScale.TryGetValue(config.Species, out double p) ? p : 1;
			// Expects rng in [0, 1), so hits cover Min to Max inclusive. With Min 4 and Max 6, rng
			// 0.99 gives 4 + 2 = 6.
			return (range.Min + Math.Floor(rng() * (range.Max - range.Min + 1))) * mult;
		}

		/// <summary>"gib", "gib-h", … — variant prefix, species, then the wing unless it is "z".</summary>
		public static string CreatureRowId(string speciesId, string wing, string? variant = null)
		{
			// ("gib", "z") gives "gib", and ("gib", "h", "x") gives "x-gib-h".
			return (!string.IsNullOrEmpty(variant) ? variant + "-" : "") + speciesId + (wing == "z" ? "" : "-" + wing);
		}

		public static List<EnemyConfig> RivalHulls { get => CreatureCatalog.RivalHulls; set => CreatureCatalog.RivalHulls = value; }

		public static List<EnemyConfig> RivalDrill { get => CreatureCatalog.RivalDrill; set => CreatureCatalog.RivalDrill = value; }

		public static List<EnemyConfig> EnemyRoster { get => CreatureCatalog.EnemyRoster; set => CreatureCatalog.EnemyRoster = value; }

		public static void InstallCreatures(List<EnemyConfig> rows)
		{
			CreatureCatalog.Creatures = rows;
			// The roster is rebuilt after the rows are set, so EnemyRoster reflects the new rows.
			CreatureCatalog.RebuildRoster();
		}

		public static List<EnemyConfig> CurrentCreatures()
		{
			return CreatureCatalog.Creatures;
		}

		public static string EnemyStanceOf(double kind)
		{
			// Kind is truncated to an int and must be a valid roster index.
			return EnemyRoster[(int)kind].Stance;
		}

		public static double RosterIndexOf(string id)
		{
			// An id not in the roster gives −1.
			return EnemyRoster.FindIndex(entry => entry.Id == id);
		}

		// ── Sectors ────────────────────────────────────────────────────

		public static double LogoutCalmIn(string? sectorId)
		{
			// A null sector gets 3.
			return sectorId != null && LogoutHardMaps.Contains(sectorId) ? 5 : 3;
		}

		/// <summary>True inside an arena sector.</summary>
		public static bool IsArena(SectorConfig sector)
		{
			// A null Arena counts as not an arena.
			return sector.Arena == true;
		}

		/// <summary>The sector flagged as home for a belt, else the default home sector.</summary>
		public static SectorConfig HomeSectorFor(string race)
		{
			// The first flagged sector in Sectors order wins.
			return Sectors.FirstOrDefault(sector => sector.Home == true && sector.Belt == race) ?? HomeSector;
		}

		/// <summary>The sector flagged as a belt's outpost, else its home sector.</summary>
		public static SectorConfig OutpostSectorFor(string race)
		{
			return Sectors.FirstOrDefault(sector => sector.Outpost == true && sector.Belt == race) ?? HomeSectorFor(race);
		}

		/// <summary>Every sector of a belt that has a base, in sector order.</summary>
		public static List<SectorConfig> BaseSectorsFor(string race)
		{
			return Sectors.Where(sector => sector.Base != null && sector.Belt == race).ToList();
		}

		/// <summary>Where a death respawns: the belt's outpost after dying in an outer sector, else home.</summary>
		public static SectorConfig RespawnSectorFor(string race, SectorConfig diedIn)
		{
			return diedIn.Outer == true ? OutpostSectorFor(race) : HomeSectorFor(race);
		}
	}
}
