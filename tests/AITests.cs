using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class AITests
{
	private readonly ITestOutputHelper o;
	public AITests(ITestOutputHelper o) { this.o = o; }

	private static GameRun Enter(int battle)
	{
		int cb = battle == 1 ? 1 : battle - 1;
		GameRun run = new GameRun("Boot", "{\"CurBattle\":" + cb + ",\"PLAYED_TUTORIAL_LIST\":\"Basics Tutorial,Map Collection & Sandbox\"}");
		run.Do("wait 3", "click CampaignBtn", "wait 3");
		WarSceneSelectController ctrl = WarSceneSelectController.Instance;
		Vector3 p = ctrl.CamCtrl.GetComponent<Camera>().WorldToScreenPoint(ctrl.SceneItemRoot.GetChild(battle - 1).position);
		run.Do("tap " + (int)p.x + " " + (int)p.y);
		if (battle % 2 == 1 && battle > 1) run.Do("click AddTroopIcon", "click UITroopsSelect/TroopsRoot/0/Bg", "click AddWBIcon", "click UIWBSelect/WBRoot/0/Bg");
		run.Do("click PlayBtn");
		System.IO.File.WriteAllText("/tmp/aidata/enter.txt", run.Show() + run.Output);
		return run;
	}

	private static void TapCell(GameRun run, int row, int col)
	{
		Vector3 w = WarManager.Instance.CurWarScene.ConvertScenePosToWorldPos(row, col, 0, false);
		Vector3 p = Camera.main.WorldToScreenPoint(w);
		run.Do("tap " + (int)p.x + " " + (int)p.y);
	}

	private string State()
	{
		TroopsManager tm = TroopsManager.Instance;
		string s = "tick " + TickManager.Instance.CurTick + " opp:";
		foreach (TroopType t in new[] { TroopType.SWORDSMAN, TroopType.ARCHER, TroopType.PIKEMAN, TroopType.CAVALRY, TroopType.PAVISER })
		{
			try { int n = tm.GetActiveTroopsCountByTroopType(t, false); if (n > 0) s += " " + t + "=" + n; } catch (Exception) { }
		}
		s += " space=" + tm.OpponentTotalSpace + " waves=" + tm.CurAIOpponentWaves + "/" + tm.TotalAIOpponentWaves + " | pl:";
		foreach (TroopType t in new[] { TroopType.SWORDSMAN, TroopType.ARCHER, TroopType.PIKEMAN, TroopType.CAVALRY, TroopType.PAVISER })
		{
			try { int n = tm.GetActiveTroopsCountByTroopType(t, true); if (n > 0) s += " " + t + "=" + n; } catch (Exception) { }
		}
		WarPlayer ai = WarManager.Instance.PlayerMgr.GetOpponentWarPlayer(0);
		WarBase wb = WarBaseManager.Instance.GetWarBaseByPlayerId(ai.MyInfos.PlayerId);
		s += " | aiWB " + (wb == null ? "none" : wb.CurPos.Row + "," + wb.CurPos.Col);
		WarBase pwb = WarBaseManager.Instance.GetActiveWarBaseByCamp(true);
		s += " plWB " + (pwb == null ? "none" : pwb.CurPos.Row + "," + pwb.CurPos.Col);
		for (int i = 0; i < 30; i++)
		{
			Strategy st = StrategyManager.Instance.GetStrategyById(20000000 + i);
			if (st != null && !st.IsPlayer && !st.IsEnd) s += " | S" + i + " " + st.Data.MType + " @" + st.CurRow + "," + st.CurCol + " n=" + st.HandlingTroopsCount + (st.IsMassing ? " massing" : st.IsStanding ? " standing" : " moving");
		}
		return s;
	}

	[Theory]
	[InlineData(1)]
	public void Scratch(int battle)
	{
		int secs = int.Parse(Environment.GetEnvironmentVariable("SECS") ?? "60");
		battle = int.Parse(Environment.GetEnvironmentVariable("BATTLE") ?? battle.ToString());
		using (GameRun run = Enter(battle))
		{
			string mv = Environment.GetEnvironmentVariable("MOVEWB");
			if (mv != null)
			{
				run.Do("wait 2", "click StrategyBtnsRoot/0");
				TapCell(run, 4, int.Parse(mv));
			}
			for (int i = 0; i < secs / 3; i++)
			{
				if (Environment.GetEnvironmentVariable("PUSH") != null && TroopsManager.Instance.CurAIOpponentWaves == 3 && i % 10 == 0)
				{
					WarPlayer me = WarManager.Instance.PlayerMgr.GetPlayerWarPlayer(0);
					TroopsManager.Instance.CreateTroop(me.MyInfos.PlayerId, true, TroopType.SWORDSMAN, 4, 9, true);
					WarBaseManager.Instance.GetWarBaseByPlayerId(me.MyInfos.PlayerId).SetupMoveTarget(new WarUtils.WarPos(4, int.Parse(Environment.GetEnvironmentVariable("PUSH"))));
				}
				run.Do("wait 3");
				string st;
				try { st = State(); } catch (Exception) { st = "state gone\n" + run.Show(); }
				o.WriteLine(st);
				if (st.StartsWith("state gone")) break;
			}
			o.WriteLine(run.Show());
		}
	}
}
