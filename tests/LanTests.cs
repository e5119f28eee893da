/*
 * Drives the game end to end through GameRun's text commands and checks its text snapshot and its
 * static singletons. The runs cover hosting with an AI, the tick lock in online play, single wars,
 * item selection limits, player colours, going back to the lobby, lobby discovery, and a second
 * program joining over loopback. A run that starts networking also sends "quit" in a finally
 * block, before the using statement disposes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class LanTests
{
	// The item tiles, first to last.
	private static List<Transform> Tiles()
	{
		List<Transform> tiles = new List<Transform>();
		// Tiles come in the order that Driver.ActiveObjects yields them, so the "#n" indexes in
		// the click commands count along this list.
		foreach (Transform t in Driver.ActiveObjects())
			if (t.GetComponent<SelectionItemCtrl>() != null) tiles.Add(t);
		return tiles;
	}

	private static Transform Tile(string itemTypeId)
	{
		// Find returns null when no tile has this id, and Num then throws on it.
		return Tiles().Find(t => t.GetComponent<SelectionItemCtrl>().ItemTypeId == itemTypeId);
	}

	private static int Num(string itemTypeId)
	{
		return Tile(itemTypeId).GetComponent<SelectionItemCtrl>().Num;
	}

	// A host with the AI toggle on starts the game and is taken to item selection; nobody joins.
	private static GameRun HostWithTheAI()
	{
		GameRun run = new GameRun("Lobby");
		// The AI toggle has to be on before StartMultiWarBtn, so that the host's game has an
		// opponent without anyone joining.
		run.Do("wait 0.5", "click ServerBtn", "click NeedAIToggle", "click StartMultiWarBtn", "wait 0.5");
		return run;
	}

	[Fact]
	public void HostWithTheAIStartsAGameThroughTheWarServer()
	{
		// The try is the body of the using statement, so the finally sends "quit" before the run
		// is disposed.
		using (GameRun run = HostWithTheAI())
		try
		{
			Assert.Contains("scene ItemSelect", run.Show());
			Assert.NotNull(WarServer.Instance);
			PlayerManager players = WarInfos.Instance.PlayerMgr;
			// One human host and one AI make two players.
			Assert.Equal(2, players.PlayerCount);
			Assert.Equal(1, players.AICount);
			Assert.True(WarInfos.Instance.NetEnabled);

			run.Do("click ConfirmBtn", "wait 1");
			string show = run.Show();
			Assert.Contains("scene War", show);
			Assert.DoesNotContain("UIItemSelect", show);
			// After confirming, the opponent at index 1 has items of its own.
			Assert.True(players.GetPlayerInfosByIndex(1).Items.size > 0);

			run.Do("wait 6");
			Assert.Contains("PauseBtn [button]", run.Show());
			Assert.True(TickManager.Instance.CurTick > 10);
		}
		finally
		{
			run.Driver.Execute("quit");
		}
	}

	[Fact]
	public void OnlineTicksStopAtTheLastLockedTick()
	{
		using (GameRun run = HostWithTheAI())
		try
		{
			run.Do("click ConfirmBtn", "wait 7");
			// Destroying the server stops new ticks from being locked. One frame lets the
			// destruction take effect before the current tick is read.
			UnityEngine.Object.Destroy(WarServer.Instance.gameObject);
			run.Do("frames 1");
			long tick = TickManager.Instance.CurTick;

			run.Do("wait 2");
			// Only the three ticks already locked are played after that, and then time stands
			// still with a delta of 0.
			Assert.Equal(tick + 3, TickManager.Instance.CurTick);
			Assert.Equal(0f, TickManager.Instance.WarDeltaTime);
		}
		finally
		{
			run.Driver.Execute("quit");
		}
	}

	[Fact]
	public void SingleWarGoesFromItemSelectionToABattleAgainstTheAI()
	{
		using (GameRun run = new GameRun("Lobby"))
		{
			run.Do("wait 0.5", "click StartSingleWarBtn", "wait 0.5");
			Assert.Contains("scene ItemSelect", run.Show());
			Assert.False(WarInfos.Instance.NetEnabled);
			Assert.Null(WarServer.Instance);

			run.Do("click ConfirmBtn", "wait 1");
			string show = run.Show();
			Assert.Contains("scene War", show);
			Assert.Contains("Kill the enemy commander", show);
			Assert.DoesNotContain("UIItemSelect", show);
			Assert.True(WarInfos.Instance.PlayerMgr.GetPlayerInfosByIndex(1).IsAI);

			run.Do("wait 6");
			Assert.Contains("PauseBtn [button]", run.Show());
			Assert.True(TickManager.Instance.CurTick > 10);

			// Its end goes back to the Lobby, where a second single war plays to its result and goes back too.
			run.Do("back", "click OKBtn", "wait 3");
			Assert.Contains("scene Lobby", run.Show());
			run.Do("click StartSingleWarBtn", "wait 0.5", "click ConfirmBtn", "wait 1");
			Assert.Contains("scene War", run.Show());
			// Waits up to 300 times 2 s for the result to show, ending early once it does.
			for (int i = 0; i < 300 && !WarManager.Instance.UIWarWnd.IsShowingResult; i++) run.Do("wait 2");
			run.Do("click ConfirmedResultBtn", "wait 3");
			Assert.Contains("scene Lobby", run.Show());
		}
	}

	[Fact]
	public void ASingleWarOnAMapWithoutAIDataPlaysWithAnIdleOpponent()
	{
		using (GameRun run = new GameRun("Lobby"))
		{
			run.Do("wait 0.5");
			// Setting the scene name before clicking Start makes the single war use DefaultMap
			// instead of the lobby's usual map.
			LobbyController.Instance.WarSceneName = "DefaultMap";
			run.Do("click StartSingleWarBtn", "wait 0.5", "click ConfirmBtn", "wait 8");
			Assert.Contains("PauseBtn [button]", run.Show());
			// A map with no AI data gives the opponent no troops, so its total space is 0.
			Assert.Equal(0, TroopsManager.Instance.OpponentTotalSpace);
		}
	}

	[Fact]
	public void ItemSelectionKeepsToTheLimitsAndShowsTheItem()
	{
		using (GameRun run = new GameRun("Lobby"))
		{
			run.Do("wait 0.5", "click StartSingleWarBtn", "wait 0.5");
			// Tiles in the map's order: swordsmen, archers, pikemen, cavalry, then their formations. At most three
			// troop items and two formations; swordsmen, archers and sword ranks start chosen.
			run.Do("click SelectionItem/AddBtn#1");
			Assert.Equal(1, Num("troop_swordsman"));
			// Pikemen become the third troop item. The limit of three then keeps cavalry at 0.
			run.Do("click SelectionItem/AddBtn#3", "click SelectionItem/AddBtn#4");
			Assert.Equal(1, Num("troop_pikeman"));
			Assert.Equal(0, Num("troop_cavalry"));
			// Removing archers frees a troop slot, and the cavalry click that was refused before
			// now counts.
			run.Do("click SelectionItem/MinusBtn#2", "click SelectionItem/AddBtn#4");
			Assert.Equal(1, Num("troop_cavalry"));

			// Sword ranks reach 2 and take both formation slots, so the wedge stays at 0.
			run.Do("click SelectionItem/AddBtn#5", "click SelectionItem/AddBtn#8");
			Assert.Equal(2, Num("strategy_three_lines_close_swordsman"));
			Assert.Equal(0, Num("strategy_wedge_cavalry"));

			// Clicking a tile itself, not its buttons, fills the detail panel with that item's
			// name and description.
			run.Do("click SelectionItem#4");
			Assert.Contains("ItemName \"Cavalry\"", run.Show());
			Assert.Contains("ItemDesc \"Fast riders.", run.Show());

			// Two Minus clicks per tile are enough, since no tile goes above 2.
			for (int i = 1; i <= Tiles().Count; i++)
				run.Do("click SelectionItem/MinusBtn#" + i, "click SelectionItem/MinusBtn#" + i);
			Assert.All(Tiles(), t => Assert.Equal(0, t.GetComponent<SelectionItemCtrl>().Num));
			// With nothing chosen, Confirm does not leave item selection.
			run.Do("click ConfirmBtn", "wait 1");
			Assert.Contains("scene ItemSelect", run.Show());
		}
	}

	[Fact]
	public void AThirdPlayerStillHasAColour()
	{
		// Host, joiner and AI: the colours go round the players' colours.
		PlayerInfos host = new PlayerInfos(1), joiner = new PlayerInfos(2), ai = new PlayerInfos(3);
		// Players 1 and 2 get different colours, and player 3 wraps round to player 1's colour.
		Assert.NotEqual(ColorManager.Instance.GetColor(host.ColorIndex), ColorManager.Instance.GetColor(joiner.ColorIndex));
		Assert.Equal(ColorManager.Instance.GetColor(host.ColorIndex), ColorManager.Instance.GetColor(ai.ColorIndex));
	}

	[Fact]
	public void AfterAnOnlineBattleTheLobbyWorksAndCanHostAgain()
	{
		using (GameRun run = HostWithTheAI())
		try
		{
			// Pausing and quitting the online battle brings the host back to the Lobby with the
			// war server gone and server mode off.
			run.Do("click ConfirmBtn", "wait 6", "click PauseBtn", "click QuitBtn", "wait 3");
			Assert.Contains("scene Lobby", run.Show());
			Assert.Null(WarServer.Instance);
			Assert.False(NetController.Instance.IsServer);

			// Hosting again makes this peer a server at both the controller and the network layer.
			run.Do("click ServerBtn");
			Assert.True(NetController.Instance.IsServer);
			Assert.Equal(NetworkPeerType.Server, Network.peerType);
			Assert.Contains("StartMultiWarBtn [button]", run.Show());
		}
		finally
		{
			run.Driver.Execute("quit");
		}
	}

	// The start program as a second peer, fed commands on its standard input; what it prints goes to output.
	private static Process StartJoiner(string dataDir, System.Text.StringBuilder output)
	{
		// Runs Host.dll with the Lobby scene and its own data folder, so that its saved data is
		// kept apart from the in-process game's.
		ProcessStartInfo info = new ProcessStartInfo("dotnet");
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
		info.ArgumentList.Add("--scene");
		info.ArgumentList.Add("Lobby");
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(dataDir);
		info.WorkingDirectory = Engine.RootPath;
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		// Standard input and output can only be redirected when the shell is not used to start the
		// process.
		info.UseShellExecute = false;
		Process process = Process.Start(info);
		// Output lines arrive on another thread, so each append is done under a lock on the
		// builder.
		process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		return process;
	}

	// Runs the in-process game at the program's pace until the condition holds.
	private static bool RunUntil(GameRun run, Func<bool> done, float seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// The condition is checked before the timeout, so a condition that already holds returns
		// true without stepping a frame.
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds) return false;
			run.Do("frames 1");
			// Sleeping one frame time per stepped frame keeps the in-process game at real-time
			// pace, which another process or the network can keep up with.
			Thread.Sleep((int)(Driver.FRAME_TIME * 1000));
		}
		return true;
	}

	[Fact]
	public void TheLobbysListenerHearsItsBroadcaster()
	{
		using (GameRun run = new GameRun("Lobby"))
		{
			// The listener shows the secret it heard, then the sender's address and port.
			Assert.True(RunUntil(run, () => run.Show().Contains("GUI.Label \"LobbyServer"), 10), run.Show());
			Assert.Contains(" : 127.0.0.1 : ", run.Show());
			Assert.Contains("GUI.Label \"Start to broadcast.", run.Show());

			// Switched off and on again, both start afresh and the listener hears the broadcaster again.
			GameObject discovery = GameObject.Find("Discovery");
			// Deactivating and then reactivating the object, each followed by one frame, makes
			// broadcaster and listener restart from nothing.
			discovery.SetActive(false);
			run.Do("frames 1");
			discovery.SetActive(true);
			run.Do("frames 1");
			// Straight after the restart the heard server label has gone. It only comes back once
			// the listener hears a new broadcast.
			Assert.DoesNotContain("GUI.Label \"LobbyServer", run.Show());
			Assert.True(RunUntil(run, () => run.Show().Contains("GUI.Label \"LobbyServer"), 10), run.Show());
		}
	}

	[Fact]
	public void AJoinerOverLoopbackJoinsChoosesAndPlaysTheHostsBattle()
	{
		// A unique temporary folder for the joiner's data, deleted in the finally block.
		string joinData = Path.Combine(Path.GetTempPath(), "lan-join-" + Guid.NewGuid().ToString("N"));
		System.Text.StringBuilder joinOutput = new System.Text.StringBuilder();
		using (GameRun run = new GameRun("Lobby"))
		using (Process joiner = StartJoiner(joinData, joinOutput))
		{
			try
			{
				run.Do("wait 0.5", "click ServerBtn");
				// Commands written to the joiner's input are run in order, at the joiner's own
				// pace.
				joiner.StandardInput.WriteLine("wait 0.5");
				joiner.StandardInput.WriteLine("type ServerInfoInput 127.0.0.1");
				joiner.StandardInput.WriteLine("click ClientBtn");
				// Fails with both programs' output if the host never shows the joiner connected
				// within 20 s.
				Assert.True(RunUntil(run, () => run.Show().Contains("connected : 127.0.0.1"), 20), run.Output + "\njoiner:\n" + joinOutput);

				run.Do("click StartMultiWarBtn", "wait 0.5");
				PlayerManager players = WarInfos.Instance.PlayerMgr;
				Assert.Equal(2, players.PlayerCount);
				// On the host, the second slot is the joiner, not an AI, so IsPlayer is false.
				Assert.False(players.GetPlayerInfosByIndex(1).IsPlayer);

				// The host chooses first and its window waits for the joiner's choice, which the host relays.
				run.Do("click ConfirmBtn");
				// The host's player window shows "Selecting" while it waits for the joiner.
				Assert.True(RunUntil(run, () => run.Show().Contains("PlayerWarInfos/Status \"Selecting\""), 10), run.Show());
				joiner.StandardInput.WriteLine("wait 0.5");
				joiner.StandardInput.WriteLine("click ConfirmBtn");
				// The joiner's items reaching index 1 on the host show that its choice was sent
				// across.
				Assert.True(RunUntil(run, () => players.GetPlayerInfosByIndex(1).Items.size > 0, 20), joinOutput.ToString());

				// Both loaded and ready: the battle starts on both sides, the joiner playing the ticks the host locks.
				Assert.True(RunUntil(run, () => TickManager.Instance.CurTick > 10, 20), joinOutput.ToString());
				joiner.StandardInput.WriteLine("wait 1");
				joiner.StandardInput.WriteLine("show");
				// Reads the joiner's output under the same lock that the output handler takes.
				Assert.True(RunUntil(run, () => { lock (joinOutput) return joinOutput.ToString().Contains("PauseBtn [button]"); }, 10), joinOutput.ToString());
				// The joiner must not have printed any error during the whole exchange.
				Assert.DoesNotContain("Error", joinOutput.ToString());
			}
			finally
			{
				// Stops the joiner first and waits up to 10 s for it, then quits the host and
				// removes the joiner's data.
				joiner.StandardInput.WriteLine("quit");
				joiner.WaitForExit(10000);
				run.Driver.Execute("quit");
				if (Directory.Exists(joinData)) Directory.Delete(joinData, true);
			}
		}
	}
}
