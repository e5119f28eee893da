/*
 * Tests for the battle selection screen, driven through GameRun the way a player would use it.
 * Each test starts a fresh run whose saved progress is set before boot, opens the campaign from
 * the menu and taps a battle marker. The checks then read either the text dump from Show or the
 * game's own objects, such as WarInfos and CohortsCtrl. Every run is disposed at the end, which
 * restores the console and deletes its data folder.
 */
using UnityEngine;
using Xunit;

public class BattleSelectTests
{
	// Battle selection at progress 2 (no tutorial offered), entered from the menu as a player does.
	private static GameRun OpenBattleSelect(int curBattle = 2)
	{
		// The JSON is written as PlayerPrefs.json in the run's data folder before boot, so
		// CurBattle is the saved progress the game starts with.
		GameRun run = new GameRun("Boot", "{\"CurBattle\":" + curBattle + "}");
		// Do throws as soon as a command fails or a script exception has been recorded.
		run.Do("wait 3", "click CampaignBtn", "wait 3");
		return run;
	}

	[Fact]
	public void MarkersShowProgressAndATapOpensTheBattleDetails()
	{
		using (GameRun run = OpenBattleSelect())
		{
			// Marker child i is the one TapMarker reaches for battle i + 1, since it matches the
			// path SceneItemRoot/(battle - 1).
			Transform markers = WarSceneSelectController.Instance.SceneItemRoot;
			Assert.True(markers.GetChild(1).gameObject.activeSelf);
			Assert.True(markers.GetChild(2).gameObject.activeSelf);
			Assert.False(markers.GetChild(3).gameObject.activeSelf);

			// This drags the map up to three times until the marker's tap point appears in Show,
			// then taps that point.
			run.TapMarker(1);
			string show = run.Show();
			Assert.Contains("BattleDetailsZone/Name \"Battle 1\"", show);
			Assert.Contains("TroopsRoot/SelectedTroopItem", show);
			Assert.Contains("SandboxBtn [button]", show);

			run.Do("back");
			Assert.DoesNotContain("BattleDetailsZone", run.Show());
		}
	}

	[Fact]
	public void PlayWithAFullCohortFillsWarInfos()
	{
		using (GameRun run = OpenBattleSelect())
		{
			run.TapMarker(1);
			run.Do("click PlayBtn");
			Assert.Equal("Battle 1", WarInfos.Instance.WarSceneName);
			Assert.Equal(BattleType.CAMPAIGN, WarInfos.Instance.BType);
			// The index is zero-based, so battle 1 gives 0.
			Assert.Equal(0, WarInfos.Instance.CurWarIndex);
			Assert.True(WarInfos.Instance.PlayerMgr.MyInfos.Items.Contains("troop_pikeman"));
			Assert.Equal(TroopType.WB_ARMS, WarInfos.Instance.PlayerMgr.MyInfos.WBType);
		}
	}

	[Fact]
	public void PlayWithoutTroopsWarnsAndStays()
	{
		using (GameRun run = OpenBattleSelect())
		{
			run.TapMarker(3);
			run.Do("click PlayBtn");
			Assert.Contains("Select your", run.Show());
			// The active scene is still the selection screen, which shows that Play did not start
			// a battle.
			Assert.Equal("WarSceneSelect", Engine.ActiveScene);
		}
	}

	[Fact]
	public void TroopPickerRefusesLoadedAndLockedTroopsAndKeepsTheLimit()
	{
		using (GameRun run = OpenBattleSelect())
		{
			run.TapMarker(2);
			// The count turns red once the row is full.
			Assert.Contains("TroopsTitle \"[D38A09]TROOPS(1/2):[-]\"", run.Show());
			run.Do("click AddTroopIcon");
			string show = run.Show();
			Assert.Contains("Already loaded with this troop!", show);
			Assert.Contains("Unlocked after battle", show);
			// A troop's details opened from the picker and closed again give the picker back its title.
			run.Do("click UITroopsSelect/TroopsRoot/1/Infos", "click UIStackBackBtn");
			Assert.Contains("UIStackTitle \"CHOOSE TROOP\"", run.Show());

			// The picker's first cell is the first player troop: pikemen, unlocked from the start.
			run.Do("click UITroopsSelect/TroopsRoot/0/Bg");
			show = run.Show();
			Assert.DoesNotContain("window UI Root/ContentRoot/UITroopsSelect", show);
			CohortsCtrl cohorts = Object.FindObjectOfType<CohortsCtrl>();
			// The count is 2: the troop the battle presets plus the pikemen just picked.
			Assert.Equal(2, cohorts.GetSelectedTroopName().size);
			Assert.DoesNotContain("AddTroopIcon", show);
			Assert.Contains("TroopsTitle \"[D38A09]TROOPS([ff0000]2[-]/2):[-]\"", show);
		}
	}

	[Fact]
	public void DeletingATroopRemovesTheFormationsThatNoLongerFit()
	{
		using (GameRun run = OpenBattleSelect())
		{
			// Battle 2 presets locked archers; pikemen are added, then a pikeman formation.
			run.TapMarker(2);
			CohortsCtrl cohorts = Object.FindObjectOfType<CohortsCtrl>();
			run.Do("click AddTroopIcon", "click UITroopsSelect/TroopsRoot/0/Bg", "click AddStrategyIcon");
			Transform cells = Driver.Find("UIStrategySelect/StrategyRoot").transform;
			int pikeCell = 0;
			while (!cells.GetChild(pikeCell).Find("Icon").GetComponent<UISprite>().spriteName.Contains("PIKEMAN")) pikeCell++;
			run.Do("click UIStrategySelect/StrategyRoot/" + pikeCell + "/Bg");
			Assert.Equal(1, cohorts.GetSelectedStrategyName().size);
			Assert.Contains("StrategyTitle \"[D38A09]FORMATIONS(1/3):[-]\"", run.Show());

			run.Do("click TroopsRoot/SelectedTroopItem/Delete");
			// The list is converted to an array so that the comparison is by contents.
			Assert.Equal(new[] { "ARCHER" }, cohorts.GetSelectedTroopName().ToArrayList().ToArray());
			Assert.Equal(0, cohorts.GetSelectedStrategyName().size);

			// The three archer formations fill the row, and its count turns red.
			for (int i = 0; i < 3; i++) run.Do("click AddStrategyIcon", "click UIStrategySelect/StrategyRoot/" + i + "/Bg");
			Assert.Contains("StrategyTitle \"[D38A09]FORMATIONS([ff0000]3[-]/3):[-]\"", run.Show());
		}
	}
}
