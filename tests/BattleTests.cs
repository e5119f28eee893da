/*
 * Plays campaign battles end to end through the UI, as a player would, and checks scenes, labels,
 * counters and results. OpenBattle boots a GameRun from saved prefs and reaches the War scene
 * while the before-war panel is still up; PlayBattle waits that out so the battle ticks. Tests
 * give orders with clicks and cell taps, and move time on with waits or frame steps. They read
 * state from the run.Show() text of the screen or from the game's manager singletons.
 * WaitForResult and WinBattleOne are the shared ways to reach the result panel.
 */
using UnityEngine;
using Xunit;

public class BattleTests
{
	/// <summary>
	/// A returning player who has reached battle 7, so the boot ends on the menu and the battles
	/// used below can be picked.
	/// </summary>
	private const string PREFS = "{\"CurBattle\":7}";
	/// <summary>
	/// With CurBattle 0 the boot ends on battle selection, not on the menu.
	/// </summary>
	private const string NEW_PLAYER = "{\"CurBattle\":0,\"PLAYED_TUTORIAL_LIST\":\"Basics Tutorial,Map Collection & Sandbox\"}";

	// Pikemen and the foot commander, for the battles that preset neither.
	private static readonly string[] PIKEMEN_AND_COMMANDER =
		{ "click AddTroopIcon", "click UITroopsSelect/TroopsRoot/0/Bg", "click AddWBIcon", "click UIWBSelect/WBRoot/0/Bg" };

	// From battle selection: a tap on the battle's marker, the cohort filled by the given clicks, then Play; returns 2 s into the War scene, while the before-war panel shows.
	private static GameRun OpenBattle(int battle, string prefs, params string[] cohortClicks)
	{
		GameRun run = new GameRun("Boot", prefs);
		// A new player starts on battle selection, others on the menu.
		run.Do("wait 3");
		if (Engine.ActiveScene == "Menu") run.Do("click CampaignBtn", "wait 3");
		run.TapMarker(battle);
		run.Do(cohortClicks);
		run.Do("click PlayBtn", "wait 2");
		return run;
	}

	// The same, returning once the before-war panel has gone and the battle plays.
	private static GameRun PlayBattle(int battle, params string[] cohortClicks)
	{
		GameRun run = OpenBattle(battle, PREFS, cohortClicks);
		// After these 3 s (5 s after Play) the before-war panel is gone and ticks run, as the
		// first test checks.
		run.Do("wait 3");
		return run;
	}

	private static string Text(string path)
	{
		return Driver.Find(path).GetComponent<UILabel>().text;
	}

	private static bool WaitForResult(GameRun run, int maxSeconds)
	{
		// Polls every 2 s, so the result is seen up to 2 s late, and an odd maxSeconds rounds up:
		// 5 gives polls at 2, 4 and 6 s.
		for (int s = 0; s < maxSeconds; s += 2)
		{
			run.Do("wait 2");
			if (WarManager.Instance.UIWarWnd.IsShowingResult) return true;
		}
		return false;
	}

	// Battle 1 as a player wins it: the commander is sent toward the enemy and pikemen follow every 4 s.
	private static void WinBattleOne(GameRun run)
	{
		run.Do("click RHCohorts/StrategyBtnsRoot/0");
		run.TapCell(4, 4);
		run.Do("click RHCohorts/TroopBtnsRoot/0");
		// Each round taps once more with the troop button still selected, then waits up to 4 s.
		// The 40 rounds bound this to 160 s, after which it returns without a result and the
		// caller's assertions decide.
		for (int i = 0; i < 40; i++)
		{
			run.TapCell(4, 20);
			if (WaitForResult(run, 4)) return;
		}
	}

	private static string Results()
	{
		// Joins the result label with the pikemen count, a slash and the swordsmen count; the
		// replay test compares this whole string.
		return Text("WarResultLabel") + " " + ScoreManager.Instance.GetDeathTroopsCount(true, TroopType.PIKEMAN)
			+ "/" + ScoreManager.Instance.GetDeathTroopsCount(false, TroopType.SWORDSMAN);
	}

	[Fact]
	public void BattleOnePlaysFromItsGoalToVictoryAndUnlocksTheNextBattle()
	{
		using (GameRun run = OpenBattle(1, NEW_PLAYER))
		{
			string show = run.Show();
			Assert.Contains("scene War", show);
			Assert.Contains("Goals:\\nKill the enemy commander", show);
			Assert.Contains("How to sign your name here?", show);
			Assert.DoesNotContain("PauseBtn", show);
			// While the before-war panel shows, no tick has run yet.
			Assert.Equal(0, TickManager.Instance.CurTick);

			run.Do("wait 3");
			show = run.Show();
			Assert.DoesNotContain("BeforeWarZone", show);
			Assert.Contains("PauseBtn [button]", show);

			run.Do("click RHCohorts/StrategyBtnsRoot/0");
			run.TapCell(4, 4);
			run.Do("wait 1");
			WarBase commander = WarBaseManager.Instance.GetWarBaseByPlayerId(WarManager.Instance.PlayerMgr.MyInfos.PlayerId);
			Assert.Equal(4, commander.TargetPos.Col);

			WinBattleOne(run);
			show = run.Show();
			Assert.Contains("WarResultLabel \"VICTORY\"", show);
			Assert.Contains("MapName \"Battle 1\"", show);
			Assert.Contains("VersionLbl \"v " + VersionInfos.GAME_VERSION_STR + "\"", show);
			Assert.Contains("KilledZone/TroopsCountItem/TroopsCountLabel", show);
			Assert.Contains("CasualtiesZone/TroopsCountItem/TroopsCountLabel", show);
			// Winning battle 1 moves the saved CurBattle from 0 to 1.
			Assert.Equal(1, GameUser.GetPlayerCurBattle());

			run.Do("click ConfirmedResultBtn", "wait 2");
			Assert.Contains("scene WarSceneSelect", run.Show());
		}
	}

	[Fact]
	public void ACommanderLeftAloneIsKilledAndTheBattleIsLost()
	{
		using (GameRun run = OpenBattle(1, NEW_PLAYER))
		{
			// With no orders given this may take up to 400 s. The saved CurBattle stays 0, so a
			// loss moves nothing on.
			Assert.True(WaitForResult(run, 400));
			Assert.Equal(0, WarBaseManager.Instance.PlayerWarBaseCount);
			Assert.Equal("DEFEATED", Text("WarResultLabel"));
			Assert.Contains("CasualtiesZone/TroopsCountItem/TroopsCountLabel \"3\"", run.Show());
			Assert.Equal(0, GameUser.GetPlayerCurBattle());
		}
	}

	[Fact]
	public void TroopOrdersSendUnitsOnTheRowAndSpendStarsUntilTheyRunOut()
	{
		using (GameRun run = PlayBattle(1))
		{
			Assert.Equal("10", Text("RHCohorts/WarInfosRoot/Star"));
			// The item buttons show as buttons, told apart by their icons.
			string show = run.Show();
			Assert.Contains("RHCohorts/StrategyBtnsRoot/0 [button]\n", show);
			Assert.Contains("RHCohorts/StrategyBtnsRoot/0/Icon [sprite WB_ARMS]", show);
			Assert.Contains("RHCohorts/TroopBtnsRoot/0/Icon [sprite PIKEMAN]", show);
			run.Do("click RHCohorts/TroopBtnsRoot/0");
			// One pikeman order costs 1 of the 10 stars and takes 6 battle space.
			run.TapCell(6, 15);
			run.Do("wait 1");
			Assert.Equal(6, TroopsManager.Instance.PlayerTotalSpace);
			Assert.Equal("9", Text("RHCohorts/WarInfosRoot/Star"));
			Assert.Equal("6", Text("RHCohorts/WarInfosRoot/TroopCount"));
			Assert.Equal("6", Text("RHCohorts/WarInfosRoot/TroopCountInfosRoot/0/Count"));

			// Of 12 more taps only 9 can be paid for, so the stars end at 0, and the button is
			// disabled yet stays selected.
			for (int i = 0; i < 12; i++) run.TapCell(6, 15);
			run.Do("wait 1");
			Assert.Contains("Not enough Command Points!", run.Show());
			Assert.Equal("0", Text("RHCohorts/WarInfosRoot/Star"));
			Assert.Contains("RHCohorts/TroopBtnsRoot/0 [button disabled] [selected]", run.Show());

			// An order refused for battle space spends nothing: the stars only grow by their regeneration.
			int stars = 0;
			long tick = 0;
			for (int i = 0; i < 30 && !run.Show().Contains("Not enough battle space!"); i++)
			{
				stars = ScoreManager.Instance.GetCommandPoint(true);
				tick = TickManager.Instance.CurTick;
				run.TapCell(6, 15);
				run.Do("wait 1.5");
			}
			Assert.Contains("Not enough battle space!", run.Show());
			// stars and tick were recorded just before the refused tap, so any change since then
			// is regeneration: one star per multiple of 16 ticks crossed. For example, from tick
			// 100 to 130 it is 130/16 - 100/16 = 8 - 6 = 2.
			Assert.Equal(stars + TickManager.Instance.CurTick / 16 - tick / 16, ScoreManager.Instance.GetCommandPoint(true));
		}
	}

	[Fact]
	public void AFormationGathersFreeTroopsMovesAtARisingCostAndIsDismissed()
	{
		using (GameRun run = PlayBattle(1))
		{
			run.Do("click RHCohorts/TroopBtnsRoot/0");
			// Three pikeman orders on row 4 give the 12 free troops the formation gathers from.
			for (int i = 0; i < 3; i++) run.TapCell(4, 17);
			run.Do("wait 2");
			Assert.Equal(12, TroopsManager.Instance.PlayerFreeTroopsCount);

			run.Do("click RHCohorts/StrategyBtnsRoot/1");
			run.TapCell(4, 16);
			run.Do("wait 8");
			Assert.True(TroopsManager.Instance.PlayerFreeTroopsCount < 12);
			Assert.Contains("StrategyBtnsRoot/1/CtrlZone/DismissBtn", run.Show());
			string cost = Text("RHCohorts/StrategyBtnsRoot/1/Star");

			// Moving the placed formation raises its cost label by 1.
			run.TapCell(4, 14);
			run.Do("wait 1");
			Assert.Equal((int.Parse(cost) + 1).ToString(), Text("RHCohorts/StrategyBtnsRoot/1/Star"));

			run.Do("wait 5", "click RHCohorts/StrategyBtnsRoot/1/CtrlZone/DismissBtn", "wait 2");
			Assert.DoesNotContain("CtrlZone", run.Show());
			// Dismissing frees every troop again, so the free and active counts match.
			Assert.Equal(TroopsManager.Instance.PlayerActiveTroopsCount, TroopsManager.Instance.PlayerFreeTroopsCount);
		}
	}

	[Fact]
	public void AHealthBarShownAgainHasItsLevelsMaterialAfterAnotherBarUsedThePooledRenderer()
	{
		using (GameRun run = PlayBattle(1))
		{
			// Two troops' bars, as their hits show them; each hides 3.8 s after its last hit.
			Transform first = new GameObject("First").transform, second = new GameObject("Second").transform;
			TroopLiveBarController firstBar = new TroopLiveBarController(first), secondBar = new TroopLiveBarController(second);
			firstBar.ShowLiveBar(1);
			run.Do("wait 4");
			// Update is called by hand after each 4 s wait, past the 3.8 s, so the bar hides
			// itself and its renderer becomes free for the second bar.
			firstBar.Update();
			secondBar.ShowLiveBar(3);
			run.Do("wait 4");
			secondBar.Update();

			firstBar.ShowLiveBar(1);
			// The first bar's renderer must carry the level-1 material again, not the level-3 one
			// the second bar set on the pooled renderer.
			Assert.Equal(WarMatManager.Instance.GetMatByWarMatType(WarMatType.LIVEBAR_TROOP_LEVEL_1, -2), first.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial);
		}
	}

	[Fact]
	public void PauseFreezesTheBattleResumeGoesOnAndQuitReturnsToSelection()
	{
		using (GameRun run = PlayBattle(1))
		{
			run.Do("click PauseBtn");
			long tick = TickManager.Instance.CurTick;
			run.Do("wait 2");
			Assert.Contains("WarPauseRoot/ResumeBtn [button]", run.Show());
			Assert.Equal(tick, TickManager.Instance.CurTick);

			run.Do("click ResumeBtn", "wait 1");
			Assert.DoesNotContain("WarPauseRoot", run.Show());
			Assert.True(TickManager.Instance.CurTick > tick);

			// The back command asks whether to quit. Cancel keeps the battle, and Quit in the
			// pause menu leaves it.
			run.Do("back");
			Assert.Contains("Do you want to quit this battle?", run.Show());
			run.Do("click CancelBtn", "click PauseBtn", "click QuitBtn", "wait 2");
			Assert.Contains("scene WarSceneSelect", run.Show());
		}
	}

	[Fact]
	public void RestartPlaysTheSameBattleAfresh()
	{
		using (GameRun run = PlayBattle(1))
		{
			run.Do("click RHCohorts/TroopBtnsRoot/0");
			run.TapCell(4, 15);
			// Restart brings back the before-war panel. 3 s later the battle plays again, and the
			// space and stars read as at a fresh start instead of keeping the order given before.
			run.Do("wait 2", "click PauseBtn", "click WarPauseRoot/RestartBtn", "wait 3");
			Assert.Contains("Goals:\\nKill the enemy commander", run.Show());
			run.Do("wait 3");
			Assert.Equal("Battle 1", WarManager.Instance.SceneName);
			Assert.Equal(3, TroopsManager.Instance.PlayerTotalSpace);
			Assert.Equal("10", Text("RHCohorts/WarInfosRoot/Star"));
		}
	}

	[Fact]
	public void ReplayPlaysTheRecordToTheSameResult()
	{
		using (GameRun run = PlayBattle(1))
		{
			WinBattleOne(run);
			string result = Results();

			// During a replay the troop buttons are gone, so only the recorded orders play out,
			// and the result string must match the one played.
			run.Do("click ReplayBtn", "wait 6");
			Assert.True(WarManager.Instance.IsReplaying);
			Assert.DoesNotContain("TroopBtnsRoot", run.Show());
			Assert.True(WaitForResult(run, 160));
			Assert.Equal(result, Results());
		}
	}

	[Fact]
	public void DefenceIsWonByHoldingOutTheDays()
	{
		using (GameRun run = PlayBattle(4, PIKEMEN_AND_COMMANDER))
		{
			run.Do("wait 6");
			// Defence counts days up at 8 ticks a day, so at tick 48 the label reads "6 / 20
			// Days".
			Assert.Equal(TickManager.Instance.CurTick / 8 + " / 20 Days", Text("ClockRoot/ClockLbl"));
			Assert.InRange(Driver.Find("ProgressBar").GetComponent<UISlider>().value, 0.2f, 0.5f);

			// The warning comes when the days run out and the result 6 s later, when a later warning may have taken its place.
			for (int s = 0; s < 40 && !run.Show().Contains("TIMES UP!"); s += 2) run.Do("wait 2");
			Assert.Contains("TIMES UP!", run.Show());
			Assert.True(WaitForResult(run, 40));
			Assert.Equal("VICTORY", Text("WarResultLabel"));

			// Both buttons write their links to the run's output, where the test finds them.
			run.Do("click VideoBtn", "click FeedbackBtn");
			Assert.Contains(UrlInfos.BATTLE_REFS_VIDEO_URL_DICT["Battle 4"], run.Output.ToString());
			Assert.Contains(UrlInfos.FEEDBACK_URL, run.Output.ToString());
		}
	}

	[Fact]
	public void AssaultIsLostWhenTheDaysRunOut()
	{
		using (GameRun run = PlayBattle(5, PIKEMEN_AND_COMMANDER))
		{
			run.Do("wait 6");
			// Assault counts days down from 40, so at tick 48 the label reads "34 Days".
			Assert.Equal(40 - TickManager.Instance.CurTick / 8 + " Days", Text("ClockRoot/ClockLbl"));
			Assert.True(WaitForResult(run, 60));
			Assert.Contains("TIME OUT!", run.Show());
			Assert.Equal("DEFEATED", Text("WarResultLabel"));
		}
	}

	[Fact]
	public void DefenceWavesComeToThePlayerAndTheLastBeatenWinsWhileTheirCommanderLives()
	{
		using (GameRun run = OpenBattle(3, PREFS, PIKEMEN_AND_COMMANDER))
		{
			Assert.Contains("Goals:\\nKill all enemies", run.Show());
			Assert.Contains("Special Thanks:\\nJane Doe", run.Show());
			run.Do("wait 3", "click RHCohorts/TroopBtnsRoot/0");
			run.TapCell(4, 15);
			// Battle 3 gives the player no reinforcements, so the troop order is refused.
			Assert.Contains("We have not any reinforcements!", run.Show());

			run.Do("wait 2");
			Assert.Equal("Wave 1 / 3", Text("WavesRoot/WavesLbl"));

			// The player holds its lines; the enemy commander keeps to its camp while its waves come.
			WarBase commander = WarBaseManager.Instance.GetWarBaseByPlayerId(WarManager.Instance.PlayerMgr.GetOpponentWarPlayer(0).MyInfos.PlayerId);
			TroopsManager troops = TroopsManager.Instance;
			// Runs 5 frames a step, up to 3000 frames, until all three waves have come and no
			// opponent space is left. Meanwhile no result may show, and the enemy commander must
			// stay on column 1.
			for (int i = 0; i < 600 && (troops.CurAIOpponentWaves < 3 || troops.OpponentTotalSpace > 0); i++)
			{
				Assert.False(WarManager.Instance.UIWarWnd.IsShowingResult);
				Assert.Equal(1, commander.CurPos.Col);
				run.Do("frames 5");
			}
			Assert.False(commander.IsDying);
			Assert.Equal(12, ScoreManager.Instance.GetDeathTroopsCount(false, TroopType.SWORDSMAN));

			Assert.True(WaitForResult(run, 10));
			Assert.Equal("VICTORY", Text("WarResultLabel"));
			Assert.Equal(1f, Driver.Find("ProgressBar").GetComponent<UISlider>().value);
		}
	}
}
