/*
 * Drives the opponent's AI in scripted campaign battles and checks its behaviour-tree actions one
 * at a time. EnterBattle boots a GameRun from saved prefs, walks the menus into a battle and pins
 * the random seeds. OpponentActions then swaps the opponent's tree for one the test chooses and
 * returns an AIActions bound to that opponent. The tests call its handlers directly or through
 * Act, with a context and AIParams-built parameters. Time moves only through run.Do and WaitTicks,
 * so every assertion reads state between steps the test chose.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class AITests
{
	private const string TUTORIALS_PLAYED = "\"PLAYED_TUTORIAL_LIST\":\"Basics Tutorial,Map Collection & Sandbox\"";

	// Campaign battle N entered as a player does: battle selection, its marker, the cohort, Play.
	private static GameRun EnterBattle(int battle)
	{
		// CurBattle is the battle before the wanted one but never 0 (battle 1 gives 1, battle 3
		// gives 2, battle 7 gives 6), because CurBattle 0 boots onto battle selection instead of
		// the menu (see BattleTests), and the CampaignBtn click below needs the menu.
		GameRun run = new GameRun("Boot", "{\"CurBattle\":" + (battle == 1 ? 1 : battle - 1) + "," + TUTORIALS_PLAYED + "}");
		run.Do("wait 3", "click CampaignBtn", "wait 3");
		run.TapMarker(battle);
		// Battles 3 and 7 preset no cohort, so the first troop and the first commander are picked,
		// the same clicks as BattleTests.PIKEMEN_AND_COMMANDER.
		if (battle == 3 || battle == 7)
		{
			run.Do("click AddTroopIcon", "click UITroopsSelect/TroopsRoot/0/Bg", "click AddWBIcon", "click UIWBSelect/WBRoot/0/Bg");
		}
		run.Do("click PlayBtn");
		// The seeds Play drew are replaced by fixed ones, so every run of a test plays the same war.
		MFList<int> seeds = new MFList<int>();
		for (int i = 0; i < 100; i++)
		{
			// 100 seeds spread over 0 to 999; for example, i = 3 gives 1137 % 1000 = 137.
			seeds.Add(i * 379 % 1000);
		}
		MyRandom.UpdateRandomSeeds(seeds);
		run.Do("wait 1");
		return run;
	}

	private static WarPlayer_AI Opponent()
	{
		// This is the first opponent, or null if it is not a WarPlayer_AI, in which case the
		// callers' member accesses throw NullReferenceException.
		return WarManager.Instance.PlayerMgr.GetOpponentWarPlayer(0) as WarPlayer_AI;
	}

	// The opponent's tree is replaced by the given one (a PARALLEL of these children), so only the test's
	// own calls and tree act for it; the tree runs on the ticks, before the units move.
	private static AIActions OpponentActions(string childrenJson = "")
	{
		// With the default empty string the tree is a PARALLEL with no children, so the opponent
		// takes no action of its own.
		Opponent().PrepareAI(MiniJSON.JsonDecode("{\"node\":\"PARALLEL\",\"children\":[" + childrenJson + "]}") as Hashtable);
		return new AIActions(Opponent());
	}

	private static BehaviourStatus Act(AIActions actions, string name, object context, string paramsJson)
	{
		Hashtable options = MiniJSON.JsonDecode(paramsJson) as Hashtable;
		options["pType"] = name;
		// pType is set to the action name, as the params inside tree JSON carry it, so GetParams
		// gets the action type with the values. paramsJson must decode to an object, and an
		// unknown name throws here, since GetActionHandler gives null for it.
		return actions.GetActionHandler(name)(context, new AIParams().GetParams(options));
	}

	private static void WaitTicks(GameRun run, long ticks)
	{
		// Steps one frame at a time and stops on the first frame at which the tick count reaches
		// the start plus ticks; with ticks of 0 or less no frame runs.
		long endTick = TickManager.Instance.CurTick + ticks;
		while (TickManager.Instance.CurTick < endTick)
		{
			run.Do("frames 1");
		}
	}

	[Fact]
	public void TheOpponentSendsTroopsMovesAFormationAgainstThePlayerAndMovesItsCommander()
	{
		using (GameRun run = EnterBattle(1))
		{
			WarBase commander = WarBaseManager.Instance.GetWarBaseByPlayerId(Opponent().MyInfos.PlayerId);
			WarUtils.WarPos commanderStart = commander.CurPos;
			int firstFormationId = 20000000;
			int farthestCol = 0;
			for (int i = 0; i < 40 && farthestCol <= 6; i++)
			{
				run.Do("wait 1");
				Strategy formation = StrategyManager.Instance.GetStrategyById(firstFormationId);
				if (formation != null && !formation.IsEnd)
				{
					Assert.False(formation.IsPlayer);
					farthestCol = Mathf.Max(farthestCol, formation.CurCol);
				}
			}

			// The false argument selects the opponent's troops, as the 60 opponent swordsmen sent
			// with ignoreSpace below read back with false.
			Assert.True(TroopsManager.Instance.GetActiveTroopsCountByTroopType(TroopType.SWORDSMAN, false) >= 4);
			Assert.True(farthestCol > 6);
			Assert.True(commander.CurPos.Col > commanderStart.Col);
		}
	}

	// Every action fails and notes its name.
	private class FailingActions : BehaviourActions
	{
		public readonly System.Collections.Generic.List<string> Tried = new System.Collections.Generic.List<string>();

		public override BehaviourActionHandler GetActionHandler(string actionTypeStr)
		{
			// The lambda captures the requested name, so each call records which child ran even
			// though all children share this class.
			return (context, actionParams) => { Tried.Add(actionTypeStr); return BehaviourStatus.FAILED; };
		}
	}

	[Fact]
	public void ASelectionTriesEveryChildInTurnWhileTheyFail()
	{
		// The seeds make the stride 3 of 4 children: 1 + 2 % 3.
		MFList<int> seeds = new MFList<int>();
		seeds.Add(0);
		seeds.Add(2);
		MyRandom.UpdateRandomSeeds(seeds);
		FailingActions actions = new FailingActions();
		BehaviourTree tree = new BehaviourTree(actions, new AIContexts(), new AIParams(), MiniJSON.JsonDecode("{\"node\":\"SELECTION\",\"children\":["
			+ "{\"node\":\"NORMAL\",\"action\":\"0\"},{\"node\":\"NORMAL\",\"action\":\"1\"},"
			+ "{\"node\":\"NORMAL\",\"action\":\"2\"},{\"node\":\"NORMAL\",\"action\":\"3\"}]}") as Hashtable);
		// Four updates give exactly four tries, one child each. Stepping by 3 modulo 4 from child
		// 3 visits 3, then 6 % 4 = 2, 5 % 4 = 1 and 4 % 4 = 0, so each failing child is tried once
		// in that order.
		for (int i = 0; i < 4; i++) tree.Update();
		Assert.Equal(new[] { "3", "2", "1", "0" }, actions.Tried);
	}

	[Fact]
	public void TicksRunsUntilItsTicksPassAndMarksThePhaseThatCheckTicksMeasures()
	{
		using (GameRun run = EnterBattle(1))
		{
			AIActions actions = OpponentActions();
			AIContexts.AIContext_TickRecord record = new AIContexts().GetContext("TICK_RECORD") as AIContexts.AIContext_TickRecord;
			BehaviourActions.BehaviourActionHandler ticks = actions.GetActionHandler("TICKS");
			Hashtable wait = new Hashtable();
			wait["pType"] = "TICKS";
			wait["ticks"] = 3;
			object waitParams = new AIParams().GetParams(wait);

			// The wait counts from this first call: it is still running 2 ticks later and done on
			// the 3rd, when it writes the current tick into the record.
			Assert.Equal(BehaviourStatus.RUNNING, ticks(record, waitParams));
			WaitTicks(run, 2);
			Assert.Equal(BehaviourStatus.RUNNING, ticks(record, waitParams));
			WaitTicks(run, 1);
			Assert.Equal(BehaviourStatus.SUCCESS, ticks(record, waitParams));
			Assert.Equal(TickManager.Instance.CurTick, record.Tick);

			// At the mark no tick has passed, so greaterThan 1 fails and greaterThan 0 passes. Two
			// ticks later the answers swap, so 1 passes once the given ticks have gone by and 0
			// passes only before that.
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "CHECK_TICKS", record, "{\"ticks\":2,\"greaterThan\":1}"));
			Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "CHECK_TICKS", record, "{\"ticks\":2,\"greaterThan\":0}"));
			WaitTicks(run, 2);
			Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "CHECK_TICKS", record, "{\"ticks\":2,\"greaterThan\":1}"));
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "CHECK_TICKS", record, "{\"ticks\":2,\"greaterThan\":0}"));
			Assert.Null(actions.GetActionHandler("NO_SUCH_ACTION"));
		}
	}

	[Fact]
	public void SendingTroopsNeedsATypeFromTheItemsAndBattleSpaceUnlessSpaceIsIgnored()
	{
		using (GameRun run = EnterBattle(1))
		{
			AIActions actions = OpponentActions();
			TroopsManager troops = TroopsManager.Instance;

			// Archers are refused for this opponent, and 60 swordsmen on row 4 are refused for
			// battle space; the zero total shows that neither order placed a unit.
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "SEND_TROOPS_INTO_WAR", null, "{\"troopType\":\"ARCHER\",\"units\":2}"));
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "SEND_TROOPS_INTO_WAR", null, "{\"troopType\":\"SWORDSMAN\",\"units\":60,\"startRow\":4}"));
			Assert.Equal(0, troops.OpponentTotalSpace);
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "TROOPS_COUNT", null, "{\"type\":\"SWORDSMAN\",\"count\":1}"));

			// With ignoreSpace all 60 are placed. The space they take then makes even one more
			// unit, sent without ignoreSpace, fail.
			Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "SEND_TROOPS_INTO_WAR", null, "{\"troopType\":\"SWORDSMAN\",\"units\":60,\"startRow\":2,\"endRow\":6,\"ignoreSpace\":1}"));
			Assert.Equal(60, troops.GetActiveTroopsCountByTroopType(TroopType.SWORDSMAN, false));
			Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "TROOPS_COUNT", null, "{\"type\":\"SWORDSMAN\",\"count\":60}"));
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "SEND_TROOPS_INTO_WAR", null, "{\"troopType\":\"SWORDSMAN\",\"units\":1}"));
		}
	}

	[Fact]
	public void AFormationIsKeptWhileItLivesMovesUntilItStandsAndLeadsTheCommander()
	{
		using (GameRun run = EnterBattle(1))
		{
			// The opponent's own tree sends 4 swordsmen on row 4 once its tick check passes, and
			// these are the troops the formation below takes.
			AIActions actions = OpponentActions("{\"node\":\"SEQUENCE\",\"counter\":1,\"children\":["
				+ "{\"node\":\"NORMAL\",\"action\":\"CHECK_TICKS\",\"params\":{\"pType\":\"CHECK_TICKS\",\"ticks\":1,\"greaterThan\":1}},"
				+ "{\"node\":\"NORMAL\",\"action\":\"SEND_TROOPS_INTO_WAR\",\"params\":{\"pType\":\"SEND_TROOPS_INTO_WAR\",\"troopType\":\"SWORDSMAN\",\"units\":4,\"startRow\":4}}]}");
			AIContexts.AIContext_StrategyId slot = new AIContexts().GetContext("STRATEGY_ID") as AIContexts.AIContext_StrategyId;
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "STRATEGY_MOVE", slot, "{\"index\":0,\"colOffset\":4}"));

			WaitTicks(run, 2);
			// WaitTicks first gives the tree time to send its swordsmen. A second CREATE_STRATEGY
			// still succeeds but leaves the slot on the first formation, because that one lives.
			Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "CREATE_STRATEGY", slot, "{\"type\":\"ONE_LINE_CLOSE_SWORDSMAN\",\"row\":4,\"col\":3}"));
			int formationId = slot.StrategyId;
			Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "CREATE_STRATEGY", slot, "{\"type\":\"ONE_LINE_CLOSE_SWORDSMAN\",\"row\":2,\"col\":8}"));
			Assert.Equal(formationId, slot.StrategyId);

			Hashtable move = new Hashtable();
			move["pType"] = "STRATEGY_MOVE";
			move["index"] = 0;
			move["colOffset"] = 4;
			object moveParams = new AIParams().GetParams(move);
			BehaviourActions.BehaviourActionHandler strategyMove = actions.GetActionHandler("STRATEGY_MOVE");
			// The move stays RUNNING until the formation stands. It is polled once per frame for
			// up to 900 frames and ends at column 3 + 4 = 7.
			Assert.Equal(BehaviourStatus.RUNNING, strategyMove(slot, moveParams));
			BehaviourStatus status = BehaviourStatus.RUNNING;
			for (int i = 0; i < 900 && status == BehaviourStatus.RUNNING; i++)
			{
				run.Do("frames 1");
				status = strategyMove(slot, moveParams);
			}
			Strategy formation = StrategyManager.Instance.GetStrategyById(formationId);
			Assert.Equal(BehaviourStatus.SUCCESS, status);
			Assert.True(formation.IsStanding);
			Assert.Equal(7, formation.CurCol);

			// The commander follows formation 0 at colOffset -3, so it heads for column 7 - 3 = 4.
			Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "WB_FOLLOW_TARGET", slot, "{\"strategyIndex\":0,\"colOffset\":-3}"));
			WarBase commander = WarBaseManager.Instance.GetWarBaseByPlayerId(Opponent().MyInfos.PlayerId);
			run.Do("wait 3");
			Assert.Equal(4, commander.CurPos.Col);

			// Once the formation is dismissed, both actions fail, because the slot's formation no
			// longer lives.
			formation.Dismiss();
			Assert.Equal(BehaviourStatus.FAILED, strategyMove(slot, moveParams));
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "WB_FOLLOW_TARGET", slot, "{\"strategyIndex\":0,\"colOffset\":-3}"));
		}
	}

	[Fact]
	public void TroopsSentOnOneTickMakeOneWaveAndSendingStopsWhenTheWavesAreOut()
	{
		using (GameRun run = EnterBattle(3))
		{
			AIActions actions = OpponentActions();
			TroopsManager troops = TroopsManager.Instance;

			for (int wave = 1; wave <= 3; wave++)
			{
				// Two sends within one tick form a single wave, so after both the wave count
				// equals the loop's wave number.
				Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "SEND_TROOPS_INTO_WAR", null, "{\"troopType\":\"SWORDSMAN\",\"units\":1,\"startRow\":4}"));
				Assert.Equal(BehaviourStatus.SUCCESS, Act(actions, "SEND_TROOPS_INTO_WAR", null, "{\"troopType\":\"SWORDSMAN\",\"units\":1,\"startRow\":4}"));
				Assert.Equal(wave, troops.CurAIOpponentWaves);
				WaitTicks(run, 1);
				Assert.Contains("WavesLbl \"Wave " + wave + " / 3\"", run.Show());
			}
			// A fourth wave is refused, since the label shows 3 waves in all. The six accepted
			// sends of one unit each make up the total space of 6.
			Assert.Equal(BehaviourStatus.FAILED, Act(actions, "SEND_TROOPS_INTO_WAR", null, "{\"troopType\":\"SWORDSMAN\",\"units\":1}"));
			Assert.Equal(6, troops.OpponentTotalSpace);
		}
	}

	[Fact]
	public void BattleSevensOpponentFormsAdvancesWithItsCommanderAndKillsWithinSeventySeconds()
	{
		using (GameRun run = EnterBattle(7))
		{
			WarBase commander = WarBaseManager.Instance.GetWarBaseByPlayerId(Opponent().MyInfos.PlayerId);
			// Counting the second EnterBattle already spent, at most 70 s are watched. The loop
			// ends early once a formation has reached column 10 and a swordsman death is counted
			// with true.
			int farthestCol = 0;
			// EnterBattle returns 1 s after Play.
			for (int s = 1; s < 70 && (farthestCol < 10 || ScoreManager.Instance.GetDeathTroopsCount(true, TroopType.SWORDSMAN) == 0); s++)
			{
				run.Do("wait 1");
				// Scans the first ten formation ids and skips formations still massing, so only
				// those past massing set farthestCol.
				for (int id = 20000000; id < 20000010; id++)
				{
					Strategy formation = StrategyManager.Instance.GetStrategyById(id);
					if (formation != null && !formation.IsEnd && !formation.IsMassing)
					{
						Assert.False(formation.IsPlayer);
						farthestCol = Mathf.Max(farthestCol, formation.CurCol);
					}
				}
			}

			Assert.True(farthestCol >= 10);
			Assert.True(ScoreManager.Instance.GetDeathTroopsCount(true, TroopType.SWORDSMAN) > 0);
			Assert.True(commander.CurPos.Col > 1);
		}
	}
}
