/*
 * Drives the map collection, the map editor and the sandbox through GameRun. Each run boots from a
 * prefs JSON that stands for the player's saved state. Saved map data is checked through the
 * hashtables of WarSceneManager.GetSceneInfos, and the map drawn on screen by counting "Env"
 * objects under WarSceneMap. One test carries a run's written PlayerPrefs.json into a second run
 * to check what survives a restart.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class MapTests
{
	// The map collection entered from the menu as a player does.
	private static GameRun OpenCollection(string prefs = "{\"CurBattle\":1}")
	{
		GameRun run = new GameRun("Boot", prefs);
		run.Do("wait 3", "click MapCollectionBtn", "wait 2");
		return run;
	}

	private static void CreateMap(GameRun run, string name)
	{
		// Opens the name panel, types the name and creates the map, which enters the editor.
		run.Do("click CreateBtn", "type MapNameInput " + name, "click CreateMapBtn", "wait 2");
	}

	private static List<MapNameItemCtrl> ListedItems()
	{
		List<MapNameItemCtrl> items = new List<MapNameItemCtrl>();
		foreach (Transform t in Driver.ActiveObjects())
			if (t.GetComponent<MapNameItemCtrl>() != null) items.Add(t.GetComponent<MapNameItemCtrl>());
		return items;
	}

	private static List<string> ListedNames()
	{
		return ListedItems().ConvertAll(item => item.CurMapName);
	}

	private static bool IsMarked(MapNameItemCtrl item)
	{
		// A listed item counts as chosen when its background has the WBColor tint.
		return item.transform.Find("ItemBg").GetComponent<UISprite>().color == ColorManager.WBColor;
	}

	private static int EnvCell(string mapName, int row, int col)
	{
		Hashtable background = WarSceneManager.Instance.GetSceneInfos(mapName)["background"] as Hashtable;
		// environmentItems holds one list per row of integer cell codes. Convert copes with
		// whatever numeric type the decoded cell holds.
		return System.Convert.ToInt32(((background["environmentItems"] as ArrayList)[row] as ArrayList)[col]);
	}

	private static int CountTerrain(string mapName)
	{
		int count = 0;
		Hashtable background = WarSceneManager.Instance.GetSceneInfos(mapName)["background"] as Hashtable;
		// Counts the cells that are not 0, which is the number of tiles the map draws.
		foreach (ArrayList row in background["environmentItems"] as ArrayList)
			foreach (object cell in row)
				if (System.Convert.ToInt32(cell) != 0) count++;
		return count;
	}

	private static int CountDrawnTiles()
	{
		int count = 0;
		foreach (Transform t in Driver.ActiveObjects())
			if (t.name == "Env" && t.parent != null && t.parent.name == "WarSceneMap") count++;
		return count;
	}

	[Fact]
	public void CreatedAndSavedMapIsListedFirstAndChosenAndAfterARestart()
	{
		string prefs;
		using (GameRun run = OpenCollection())
		{
			CreateMap(run, "Hills");
			Assert.Equal("EditMap", Engine.ActiveScene);
			// A tap at the screen centre, 960 540, paints cell row 4, column 11 with the default
			// brush, which the restarted run reads back as river.
			run.Do("tap 960 540", "click SaveBtn", "click BackBtn", "wait 2");

			Assert.Equal("MapCollection", Engine.ActiveScene);
			// Player maps are stored with a "Player_" prefix and listed before the campaign maps.
			// The new map is listed first and is chosen.
			Assert.Equal(new List<string> { "Player_Hills", "Battle 1" }, ListedNames());
			Assert.Contains("MapNameItem/MapName \"Hills\"", run.Show());
			Assert.True(IsMarked(ListedItems()[0]));
			Assert.Contains("EditBtn [button]", run.Show());
			// The written prefs are passed to a second run to stand for a restart.
			prefs = File.ReadAllText(Path.Combine(run.DataDir, "PlayerPrefs.json"));
		}
		using (GameRun run = OpenCollection(prefs))
		{
			Assert.Equal(new List<string> { "Player_Hills", "Battle 1" }, ListedNames());
			Assert.Equal((int)EnvironmentType.RIVER, EnvCell("Player_Hills", 4, 11));
		}
	}

	[Fact]
	public void CollectionListsPlayerMapsThenWonCampaignMapsAndChoosingRedrawsAndMarks()
	{
		// PlayerScenesList is a comma-separated list of names, and CurBattle 2 lists two campaign
		// maps after them.
		using (GameRun run = OpenCollection("{\"CurBattle\":2,\"PlayerScenesList\":\"Player_Hills,Player_Lakes\"}"))
		{
			Assert.Equal(new List<string> { "Player_Hills", "Player_Lakes", "Battle 1", "Battle 2" }, ListedNames());
			Assert.Equal("Player_Hills", MapCollectionController.Instance.CurMapName);
			// Player_Hills has no saved terrain in this run, so nothing is drawn for it.
			Assert.Equal(0, CountDrawnTiles());
			Assert.Contains("EditBtn [button]", run.Show());

			// Clicks the item through UICamera directly. One frame lets the redraw and the marking
			// happen.
			UICamera.Click(ListedItems()[3].gameObject);
			run.Do("frames 1");
			Assert.Equal("Battle 2", MapCollectionController.Instance.CurMapName);
			Assert.Equal(CountTerrain("Battle 2"), CountDrawnTiles());
			Assert.True(IsMarked(ListedItems()[3]));
			Assert.False(IsMarked(ListedItems()[0]));
			// Campaign maps can't be edited, so Edit is disabled while one is chosen and enabled
			// again for a player map.
			Assert.Contains("EditBtn [button disabled]", run.Show());

			UICamera.Click(ListedItems()[1].gameObject);
			run.Do("frames 1");
			Assert.Equal("Player_Lakes", MapCollectionController.Instance.CurMapName);
			Assert.Contains("EditBtn [button]", run.Show());
		}
	}

	[Fact]
	public void ListedMapWithoutSavedDataOpensAsTheDefaultMap()
	{
		using (GameRun run = OpenCollection("{\"CurBattle\":1,\"PlayerScenesList\":\"Player_Lost\"}"))
		{
			Hashtable infos = WarSceneManager.Instance.GetSceneInfos("Player_Lost");
			// The two are compared as JSON text because Hashtables are not compared by content.
			Assert.Equal(MiniJSON.JsonEncode(WarSceneManager.Instance.GetDefaultSceneInfos()), MiniJSON.JsonEncode(infos));
			run.Do("click EditBtn", "wait 2");
			Assert.Equal("EditMap", Engine.ActiveScene);
		}
	}

	[Fact]
	public void CreateRefusesEmptyTakenAndCampaignNamesAndDropsOtherCharacters()
	{
		using (GameRun run = OpenCollection("{\"CurBattle\":1,\"PlayerScenesList\":\"Player_Hills\"}"))
		{
			// Each refusal shows a message and stays in the collection: an empty name, a name
			// already taken (Hills is saved as Player_Hills) and a campaign map's name.
			run.Do("click CreateBtn", "click CreateMapBtn");
			Assert.Contains("\"Input map name.\"", run.Show());
			run.Do("type MapNameInput Hills", "click CreateMapBtn");
			Assert.Contains("\"Map exist.\"", run.Show());
			run.Do("type MapNameInput Battle 1", "click CreateMapBtn");
			Assert.Contains("\"Battle 1 is a Campaign Map.\"", run.Show());
			Assert.Equal("MapCollection", Engine.ActiveScene);

			// The input keeps letters, digits, apostrophes, spaces, dots and hyphens and drops the
			// other characters. So "O'Neil's, Hill_2.0-b!" loses its comma, underscore and
			// exclamation mark.
			run.Do("type MapNameInput O'Neil's, Hill_2.0-b!");
			Assert.Contains("[input \"O'Neil's Hill2.0-b\"]", run.Show());
			run.Do("click CreateMapBtn", "wait 2");
			Assert.Equal("EditMap", Engine.ActiveScene);
			Assert.Equal("Player_O'Neil's Hill2.0-b", EditMapController.Instance.CurMapName);
		}
	}

	[Fact]
	public void EditorPaintsTappedAndDraggedCellsAndPansInMoveMode()
	{
		using (GameRun run = OpenCollection())
		{
			CreateMap(run, "Hills");
			// Save stays disabled until something is painted, and it is disabled again after
			// saving.
			Assert.Contains("SaveBtn [button disabled]", run.Show());
			// The drag runs along the screen's middle row, from x 200 to x 1700, so it covers row
			// 4 up to column 19.
			run.Do("click TerrainBtn_Mountain", "drag 200 540 1700 540");
			Assert.Contains("SaveBtn [button]", run.Show());
			run.Do("click SaveBtn");
			Assert.Contains("SaveBtn [button disabled]", run.Show());
			Assert.Equal((int)EnvironmentType.MOUNTAIN, EnvCell("Player_Hills", 4, 11));
			// The drag's last cell, under the point where it ends, is painted too.
			Assert.Equal((int)EnvironmentType.MOUNTAIN, EnvCell("Player_Hills", 4, 19));
			// The eraser paints cells back to NORMAL.
			run.Do("click TerrainBtn_Eraser", "tap 960 540", "click SaveBtn");
			Assert.Equal((int)EnvironmentType.NORMAL, EnvCell("Player_Hills", 4, 11));

			Vector3 camPos = Camera.main.transform.position;
			// In move mode, dragging left by 300 pixels pans the camera right and paints nothing,
			// so Save stays disabled.
			run.Do("click ToggleEditBtn", "drag 960 540 660 540");
			Assert.True(Camera.main.transform.position.x > camPos.x);
			Assert.Contains("SaveBtn [button disabled]", run.Show());
		}
	}

	[Fact]
	public void BackWithUnsavedChangesAsksToDiscardEvenAfterTheCameraToggle()
	{
		using (GameRun run = OpenCollection())
		{
			CreateMap(run, "Hills");
			// Toggling move mode twice does not clear the unpainted-change flag, so back still
			// asks before leaving.
			run.Do("click TerrainBtn_Forest", "tap 960 540", "click ToggleEditBtn", "click ToggleEditBtn", "back");
			Assert.Contains("\"Do you want to discard changes?\"", run.Show());
			run.Do("click CancelBtn", "wait 1");
			Assert.Equal("EditMap", Engine.ActiveScene);

			// Confirming the discard leaves a map that was never saved out of the list.
			run.Do("back", "click OKBtn", "wait 2");
			Assert.Equal("MapCollection", Engine.ActiveScene);
			Assert.Equal(new List<string> { "Battle 1" }, ListedNames());
		}
	}

	[Fact]
	public void ExitAndBackReturnToTheMenuAfterClosingTheNamePanel()
	{
		using (GameRun run = OpenCollection())
		{
			// While the name panel is open, the first back only closes the panel.
			run.Do("click CreateBtn", "back");
			Assert.DoesNotContain("MapNameInput", run.Show());
			Assert.Equal("MapCollection", Engine.ActiveScene);
			run.Do("back", "wait 2");
			Assert.Equal("Menu", Engine.ActiveScene);

			run.Do("click MapCollectionBtn", "wait 2", "click ExitBtn", "wait 2");
			Assert.Equal("Menu", Engine.ActiveScene);
		}
	}

	[Fact]
	public void SandboxOpensBothCohortsAndWarnsForEachMissingSide()
	{
		using (GameRun run = OpenCollection())
		{
			run.Do("click SandboxBtn", "wait 2");
			string show = run.Show();
			Assert.Contains("RHArmyZone/CohortsItem/Title \"YOUR COHORTS\"", show);
			Assert.Contains("LHArmyZone/CohortsItem/Title \"ENEMY'S COHORTS\"", show);
			Assert.Contains("RHArmyZone/CohortsItem/TroopsTitle \"[D38A09]TROOPS(0/3):[-]\"", show);
			// The counters show chosen against allowed: troops out of 3 and formations out of 8.
			Assert.Contains("LHArmyZone/CohortsItem/StrategyTitle \"[D38A09]FORMATIONS(0/8):[-]\"", show);

			// Play checks the sides in a fixed order: your commander, your troops, the enemy
			// commander, then the enemy troops. It names the first one missing and stays in the
			// sandbox.
			run.Do("click PlayBtn");
			Assert.Contains("\"Select your commander!\"", run.Show());
			run.Do("click RHArmyZone/CohortsItem/WBRoot/AddWBIcon", "click UIWBSelect/WBRoot/0/Bg", "click PlayBtn");
			Assert.Contains("\"Select your troops!\"", run.Show());
			run.Do("click RHArmyZone/CohortsItem/TroopsRoot/AddTroopIcon", "click UITroopsSelect/TroopsRoot/0/Bg", "click PlayBtn");
			Assert.Contains("\"Select enemy commander!\"", run.Show());
			run.Do("click LHArmyZone/CohortsItem/WBRoot/AddWBIcon", "click UIWBSelect/WBRoot/1/Bg", "click PlayBtn");
			Assert.Contains("\"Select enemy troops!\"", run.Show());
			Assert.Equal("LHvsRH", Engine.ActiveScene);

			run.Do("back", "wait 2");
			Assert.Equal("MapCollection", Engine.ActiveScene);
			// Going back from the sandbox leaves the map that was chosen before unchanged.
			Assert.Equal("Battle 1", MapCollectionController.Instance.CurMapName);
		}
	}

	[Fact]
	public void SandboxBattleOnAPlayerMapIsPlayedForBothSidesAndReturnsToTheSandboxThenTheCollection()
	{
		using (GameRun run = OpenCollection("{\"CurBattle\":1,\"PlayerScenesList\":\"Player_Hills\"}"))
		{
			run.Do("click SandboxBtn", "wait 2",
				"click RHArmyZone/CohortsItem/WBRoot/AddWBIcon", "click UIWBSelect/WBRoot/0/Bg",
				"click RHArmyZone/CohortsItem/TroopsRoot/AddTroopIcon", "click UITroopsSelect/TroopsRoot/0/Bg",
				"click LHArmyZone/CohortsItem/WBRoot/AddWBIcon", "click UIWBSelect/WBRoot/1/Bg",
				"click LHArmyZone/CohortsItem/TroopsRoot/AddTroopIcon", "click UITroopsSelect/TroopsRoot/1/Bg",
				"click PlayBtn", "wait 6");
			Assert.Equal("War", Engine.ActiveScene);
			Assert.Equal("Player_Hills", WarManager.Instance.SceneName);
			// A sandbox war controls both sides, so both cohorts' troop buttons are shown.
			Assert.Equal(BattleType.LH_VS_RH, WarInfos.Instance.BType);
			Assert.Contains("LHCohorts/TroopBtnsRoot", run.Show());
			Assert.Contains("RHCohorts/TroopBtnsRoot", run.Show());

			// The commander marches on the enemy's and pikemen follow until the battle is won.
			run.Do("click RHCohorts/StrategyBtnsRoot/0");
			run.TapCell(4, 4);
			run.Do("click RHCohorts/TroopBtnsRoot/0");
			for (int i = 0; i < 60 && !WarManager.Instance.UIWarWnd.IsShowingResult; i++)
			{
				run.TapCell(4, 20);
				run.Do("wait 2");
			}
			Assert.Contains("WarResultLabel \"VICTORY\"", run.Show());
			// The result names the map without its "Player_" prefix.
			Assert.Contains("MapName \"Hills\"", run.Show());

			run.Do("click ConfirmedResultBtn", "wait 3");
			// Confirming the result returns to the sandbox. Back from there returns to the
			// collection, with the same map still chosen.
			Assert.Equal("LHvsRH", Engine.ActiveScene);
			run.Do("back", "wait 2");
			Assert.Equal("MapCollection", Engine.ActiveScene);
			Assert.Equal("Player_Hills", MapCollectionController.Instance.CurMapName);
		}
	}

	[Fact]
	public void SandboxOpenedFromBattleSelectionGoesBackThere()
	{
		using (GameRun run = new GameRun("Boot", "{\"CurBattle\":2}"))
		{
			run.Do("wait 3", "click CampaignBtn", "wait 3");
			// Choosing battle marker 1 picks the map that the sandbox then opens.
			run.TapMarker(1);
			run.Do("click SandboxBtn", "wait 2");
			Assert.Equal("LHvsRH", Engine.ActiveScene);
			Assert.Equal("Battle 1", LHvsRHController.Instance.CurMapName);
			run.Do("click UILHvsRH/BackBtn", "wait 2");
			// The sandbox returns to the screen it was opened from, battle selection here, and not
			// to the collection.
			Assert.Equal("WarSceneSelect", Engine.ActiveScene);
		}
	}
}
