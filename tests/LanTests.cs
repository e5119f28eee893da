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
		foreach (Transform t in Driver.ActiveObjects())
			if (t.GetComponent<SelectionItemCtrl>() != null) tiles.Add(t);
		return tiles;
	}

	private static Transform Tile(string itemTypeId)
	{
		return Tiles().Find(t => t.GetComponent<SelectionItemCtrl>().ItemTypeId == itemTypeId);
	}

	// What the click command does, for one tile's button.
	private static void Click(GameRun run, Transform tile, string button)
	{
		UICamera.Click(button == null ? tile.gameObject : tile.Find(button).gameObject);
		run.Do("frames 1");
	}

	private static int Num(string itemTypeId)
	{
		return Tile(itemTypeId).GetComponent<SelectionItemCtrl>().Num;
	}

	// A host with the AI toggle on starts the game and is taken to item selection; nobody joins.
	private static GameRun HostWithTheAI()
	{
		GameRun run = new GameRun("Lobby");
		run.Do("wait 0.5", "click ServerBtn", "click NeedAIToggle", "click StartMultiWarBtn", "wait 0.5");
		return run;
	}

	[Fact]
	public void HostWithTheAIStartsAGameThroughTheWarServer()
	{
		using (GameRun run = HostWithTheAI())
		try
		{
			Assert.Contains("scene ItemSelect", run.Show());
			Assert.NotNull(WarServer.Instance);
			PlayerManager players = WarInfos.Instance.PlayerMgr;
			Assert.Equal(2, players.PlayerCount);
			Assert.Equal(1, players.AICount);
			Assert.True(WarInfos.Instance.NetEnabled);

			run.Do("click ConfirmBtn", "wait 1");
			string show = run.Show();
			Assert.Contains("scene War", show);
			Assert.DoesNotContain("UIItemSelect", show);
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
			UnityEngine.Object.Destroy(WarServer.Instance.gameObject);
			run.Do("frames 1");
			long tick = TickManager.Instance.CurTick;

			run.Do("wait 2");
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
		}
	}

	[Fact]
	public void ItemSelectionKeepsToTheLimitsAndShowsTheItem()
	{
		using (GameRun run = new GameRun("Lobby"))
		{
			run.Do("wait 0.5", "click StartSingleWarBtn", "wait 0.5");
			// Three troop items and two formations at most; swordsmen, archers and sword ranks start chosen.
			Click(run, Tile("troop_swordsman"), "AddBtn");
			Assert.Equal(1, Num("troop_swordsman"));
			Click(run, Tile("troop_pikeman"), "AddBtn");
			Click(run, Tile("troop_cavalry"), "AddBtn");
			Assert.Equal(1, Num("troop_pikeman"));
			Assert.Equal(0, Num("troop_cavalry"));
			Click(run, Tile("troop_archer"), "MinusBtn");
			Click(run, Tile("troop_cavalry"), "AddBtn");
			Assert.Equal(1, Num("troop_cavalry"));

			Click(run, Tile("strategy_three_lines_close_swordsman"), "AddBtn");
			Click(run, Tile("strategy_wedge_cavalry"), "AddBtn");
			Assert.Equal(2, Num("strategy_three_lines_close_swordsman"));
			Assert.Equal(0, Num("strategy_wedge_cavalry"));

			Click(run, Tile("troop_cavalry"), null);
			Assert.Contains("ItemName \"Cavalry\"", run.Show());
			Assert.Contains("ItemDesc \"Fast riders.", run.Show());

			foreach (Transform tile in Tiles())
				for (int i = 0; i < 3; i++) Click(run, tile, "MinusBtn");
			Assert.All(Tiles(), t => Assert.Equal(0, t.GetComponent<SelectionItemCtrl>().Num));
			run.Do("click ConfirmBtn", "wait 1");
			Assert.Contains("scene ItemSelect", run.Show());
		}
	}

	[Fact]
	public void AThirdPlayerStillHasAColour()
	{
		using (GameRun run = new GameRun("Lobby"))
		{
			for (int i = 0; i < 3; i++)
				ColorManager.Instance.GetColor(new PlayerInfos(i + 1).ColorIndex);
		}
	}

	[Fact]
	public void AfterAnOnlineBattleTheLobbyWorksAndCanHostAgain()
	{
		using (GameRun run = HostWithTheAI())
		try
		{
			run.Do("click ConfirmBtn", "wait 6", "click PauseBtn", "click QuitBtn", "wait 3");
			Assert.Contains("scene Lobby", run.Show());
			Assert.Null(WarServer.Instance);
			Assert.False(NetController.Instance.IsServer);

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
		ProcessStartInfo info = new ProcessStartInfo("dotnet");
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
		info.ArgumentList.Add("--scene");
		info.ArgumentList.Add("Lobby");
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(dataDir);
		info.WorkingDirectory = Engine.RootPath;
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.UseShellExecute = false;
		Process process = Process.Start(info);
		process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		return process;
	}

	// Runs the in-process game at the program's pace until the condition holds.
	private static bool RunUntil(GameRun run, Func<bool> done, float seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds) return false;
			run.Do("frames 1");
			Thread.Sleep((int)(Driver.FRAME_TIME * 1000));
		}
		return true;
	}

	[Fact]
	public void AJoinerOverLoopbackIsSeenByTheHostAndItsChoiceReachesIt()
	{
		string joinData = Path.Combine(Path.GetTempPath(), "lan-join-" + Guid.NewGuid().ToString("N"));
		System.Text.StringBuilder joinOutput = new System.Text.StringBuilder();
		using (GameRun run = new GameRun("Lobby"))
		using (Process joiner = StartJoiner(joinData, joinOutput))
		{
			try
			{
				run.Do("wait 0.5", "click ServerBtn");
				joiner.StandardInput.WriteLine("wait 0.5");
				joiner.StandardInput.WriteLine("type ServerInfoInput 127.0.0.1");
				joiner.StandardInput.WriteLine("click ClientBtn");
				Assert.True(RunUntil(run, () => run.Show().Contains("connected : 127.0.0.1"), 20), run.Output + "\njoiner:\n" + joinOutput);

				run.Do("click StartMultiWarBtn");
				PlayerManager players = WarInfos.Instance.PlayerMgr;
				Assert.Equal(2, players.PlayerCount);
				PlayerInfos remote = players.GetPlayerInfosByIndex(1);
				Assert.False(remote.IsPlayer);

				joiner.StandardInput.WriteLine("wait 1");
				joiner.StandardInput.WriteLine("click ConfirmBtn");
				Assert.True(RunUntil(run, () => remote.Items.size > 0, 20), joinOutput.ToString());

				// Both ready: the battle starts on both sides, the joiner playing the ticks the host locks.
				run.Do("click ConfirmBtn");
				Assert.True(RunUntil(run, () => TickManager.Instance.CurTick > 10, 20), joinOutput.ToString());
				joiner.StandardInput.WriteLine("wait 1");
				joiner.StandardInput.WriteLine("show");
				Assert.True(RunUntil(run, () => { lock (joinOutput) return joinOutput.ToString().Contains("PauseBtn [button]"); }, 10), joinOutput.ToString());
				Assert.DoesNotContain("Error", joinOutput.ToString());
			}
			finally
			{
				joiner.StandardInput.WriteLine("quit");
				joiner.WaitForExit(10000);
				run.Driver.Execute("quit");
				if (Directory.Exists(joinData)) Directory.Delete(joinData, true);
			}
		}
	}
}
