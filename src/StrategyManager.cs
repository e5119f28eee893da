/*
 * Keeps the strategies of a battle for both sides: it loads each registered strategy type's data
 * from JSON text assets, creates Strategy objects with generated ids, and drives them per frame
 * and per tick. Strategy types must be registered before Reset, since Reset loads data only for
 * registered types; CreateStrategy works only after Reset. Move and dismiss orders are queued as
 * hashtables, drained with GetStrategyCMDInfos, and applied to live strategies by
 * ProcessStrategyCMDInfos. Clear also empties the type registry, so types must be registered again
 * before the next Reset.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StrategyManager : WarItem {
	public const int UNUSED_STRATEGY_POS_ID = 65535 + 1;
	
	private MFList<Strategy> playerStrategyList;
	private MFList<Strategy> playerWaitingStrategyList;
	
	private MFList<Strategy> opponentStrategyList;
	private MFList<Strategy> opponentWaitingStrategyList;
	
	private MFList<Hashtable> strategyCMDInfos;
	private Dictionary<int, Strategy> strategyDict;
	
	private Dictionary<StrategyType, StrategyData> strategyDatasDict;
	private MFList<StrategyType> strategyTypeList;
	/// <summary>
	/// Maps each registered strategy type to the distinct player ids that registered it;
	/// ResetStrategyDatas passes that list into the type's StrategyData.
	/// </summary>
	private Dictionary<StrategyType, MFList<int> > strategyTypeRefsPlayerIdDict;
	
	/// <summary>
	/// Offset added to WarIdManager.STRATEGY_BASE_ID for the next id; Reset sets it back to 0, so
	/// ids start over after each Reset.
	/// </summary>
	private int nextStrategyId;
	
	private string STRATEGY_DATA_PATH ="DB/Strategy/";
	
	/* Singleton */
	private static StrategyManager instance; 
	/// <summary>
	/// Only the type registry is built here; the strategy lists, dictionaries and command queue
	/// stay null until Reset creates them.
	/// </summary>
	private StrategyManager () {
		strategyTypeList = new MFList<StrategyType>();
		strategyTypeRefsPlayerIdDict = new Dictionary<StrategyType, MFList<int> >();
	}
	public static StrategyManager Instance {
		get {
			if (instance == null) {
				instance = new StrategyManager(); 
			}
			return instance; 
		}
	}
	
	//------------------------------------
	/* @ Function */
	private void ResetStrategyDatas () {
		// A type whose text asset is not found under STRATEGY_DATA_PATH gets no entry, so a later
		// GetStrategyDataByType or CreateStrategy for it throws KeyNotFoundException.
		strategyDatasDict = new Dictionary<StrategyType, StrategyData>();
		for (int i = 0; i < strategyTypeList.size; i++) {
			StrategyType strategyType = strategyTypeList[i];
			TextAsset file = Resources.Load(STRATEGY_DATA_PATH + strategyType.ToString()) as TextAsset;
			if (file != null) {
				Hashtable strategyDataHash = MiniJSON.JsonDecode(file.text) as Hashtable;
				StrategyData strategyData = new StrategyData(
					strategyDataHash,
					strategyType,
					strategyTypeRefsPlayerIdDict[strategyType]
				);
				strategyDatasDict.Add(strategyType, strategyData);
			}
		}
	}
	
	/// <summary>
	/// Takes the strategy out of the id dictionary and its side's active list, but not out of the
	/// waiting lists; callers walk the lists from the last index down while calling this.
	/// </summary>
	private void RemoveStrategy (Strategy strategy) {
		strategy.Destroy();
		strategyDict.Remove(strategy.StrategyId);
		if (strategy.IsPlayer) {
			playerStrategyList.FastRemove(strategy);
		} else {
			opponentStrategyList.FastRemove(strategy);
		}
	}
	
	private void UpdateStrategies_PerFrame () {
		for (int i = 0; i < playerStrategyList.size; i++) {
			playerStrategyList[i].Update_PerFrame();
		}
		for (int i = 0; i < opponentStrategyList.size; i++) {
			opponentStrategyList[i].Update_PerFrame();
		}
	}
	
	/// <summary>
	/// Duplicate registrations are ignored: registering one type for players 1, 2 and 1 leaves the
	/// id list [1, 2] and adds the type to strategyTypeList once.
	/// </summary>
	public void RegisterStrategyType (StrategyType strategyType, int playerId) {
		MFList<int> strategyTypeRefsPlayerIdList = null;
		if (!strategyTypeRefsPlayerIdDict.ContainsKey(strategyType)) {
			strategyTypeList.Add(strategyType);
			
			strategyTypeRefsPlayerIdList = new MFList<int>();
			strategyTypeRefsPlayerIdList.Add(playerId);
			strategyTypeRefsPlayerIdDict.Add(strategyType, strategyTypeRefsPlayerIdList);
		} else {
			strategyTypeRefsPlayerIdList = strategyTypeRefsPlayerIdDict[strategyType];
			if (!strategyTypeRefsPlayerIdList.Contains(playerId)) {
				strategyTypeRefsPlayerIdList.Add(playerId);
			}
		}
	}
	
	public ErrorType CreateStrategy (
		int playerId,
		bool isPlayer,
		StrategyType strategyType,
		Hashtable strategyInfos,
		ref int strategyId)
	{
		// -1 is passed when the strategy refers to no item.
		return CreateStrategy(
			playerId,
			isPlayer,
			strategyType,
			strategyInfos,
			ref strategyId,
			-1 /* refsItemId */
		);
	}
	
	public ErrorType CreateStrategy (
		int playerId,
		bool isPlayer,
		StrategyType strategyType,
		Hashtable strategyInfos,
		ref int strategyId,
		int refsItemId)
	{
		// The data lookup comes first, so an unloaded type throws before any pooled object is
		// borrowed from ObjManager.
		StrategyData strategyData = strategyDatasDict[strategyType];
		GameObject strategyObj = ObjManager.Instance.BorrowObj(strategyData.StrategyObjType);
		return CreateStrategy(
			playerId,
			isPlayer,
			strategyType,
			strategyInfos,
			ref strategyId,
			refsItemId,
			strategyObj
		);
	}
	
	public ErrorType CreateStrategy (
		int playerId,
		bool isPlayer,
		StrategyType strategyType,
		Hashtable strategyInfos,
		ref int strategyId,
		int refsItemId,
		GameObject strategyObj)
	{
		Strategy strategy = null;
		
		// strategyInfos must hold "row" and "col"; a missing key gives null, which Convert.ToInt32
		// turns into 0.
		int row = Convert.ToInt32(strategyInfos["row"]);
		int col = Convert.ToInt32(strategyInfos["col"]);
		
		// Gen Strategy Id
		strategyId = WarIdManager.STRATEGY_BASE_ID + nextStrategyId;
		
		// strategyId has already been written to the caller's ref variable, e.g. STRATEGY_BASE_ID
		// + 3 for the fourth strategy created since Reset; strategyDict.Add below throws if that
		// id is already present.
		strategy = new Strategy(
			strategyId,
			playerId,
			isPlayer,
			strategyDatasDict[strategyType],
			row,
			col,
			strategyObj,
			refsItemId
		);
		if (isPlayer) {
			playerStrategyList.Add(strategy);
		} else {
			opponentStrategyList.Add(strategy);
		}
		
		strategyDict.Add(strategyId, strategy);
		
		// Update the NEXT
		nextStrategyId++;
		
		return ErrorType.NONE;
	}
	
	/// <summary>
	/// Waiting lists hold the strategies that RequestJoinStrategy offers to troops of the same
	/// side.
	/// </summary>
	public void RegisterWaitingStrategy (Strategy strategy) {
		if (strategy.IsPlayer) {
			playerWaitingStrategyList.Add(strategy);
		} else {
			opponentWaitingStrategyList.Add(strategy);
		}
	}
	
	public void UnregisterWaitingStrategy (Strategy strategy) {
		if (strategy.IsPlayer) {
			playerWaitingStrategyList.FastRemove(strategy);
		} else {
			opponentWaitingStrategyList.FastRemove(strategy);
		}
	}
	
	/// <summary>
	/// Strategies are asked in list order and the first whose RequestJoin accepts the troop ends
	/// the search; false means no waiting strategy of that side took it.
	/// </summary>
	public bool RequestJoinStrategy (Troop troop) {
		if (troop.IsPlayer) {
			for (int i = 0; i < playerWaitingStrategyList.size; i++) {
				if (playerWaitingStrategyList[i].RequestJoin(troop)) {
					return true;
				}
			}
			return false;
		} else {
			for (int i = 0; i < opponentWaitingStrategyList.size; i++) {
				if(opponentWaitingStrategyList[i].RequestJoin(troop)) {
					return true;
				}
			}
			return false;
		}
	}
	
	public StrategyData GetStrategyDataByType (StrategyType strategyType) {
		return strategyDatasDict[strategyType];
	}
	
	/// <summary>
	/// Returns null for ids never created or already removed, instead of throwing.
	/// </summary>
	public Strategy GetStrategyById (int strategyId) {
		if (!strategyDict.ContainsKey(strategyId)) {
			return null;
		}
		return strategyDict[strategyId];
	}
	
	/// <summary>
	/// Loops run from the end so that removing an entry never skips one not yet checked.
	/// </summary>
	public void RemoveExpiredStrategy (long tick) {
		Strategy strategy = null;
		for (int i = playerStrategyList.size -1; i >= 0; i--) {
			strategy = playerStrategyList[i];
			if (strategy.IsEnd) {
				RemoveStrategy(strategy);
			}
		}
		for (int i = opponentStrategyList.size -1; i >= 0; i--) {
			strategy = opponentStrategyList[i];
			if (strategy.IsEnd) {
				RemoveStrategy(strategy);
			}
		}
	}
	
	/// <summary>
	/// Player strategies always step before opponent strategies within a tick.
	/// </summary>
	public void UpdateStrategyFSMMachine_PerTick (long tick) {
		for (int i = 0; i < playerStrategyList.size; i++) {
			playerStrategyList[i].Update_PerTick(tick);
		}
		for (int i = 0; i < opponentStrategyList.size; i++) {
			opponentStrategyList[i].Update_PerTick(tick);
		}
	}
	
	/// <summary>
	/// The action is stored as its enum name, which ProcessStrategyCMDInfos parses back with
	/// Enum.Parse; row and col are stored even for DISMISS.
	/// </summary>
	public void RegisterStrategyCMDInfos (int strategyId, StrategyActionType actionType, int targetRow, int targetCol) {
		Hashtable strategyCMDInfo = new Hashtable();
		strategyCMDInfo.Add("id", strategyId);
		strategyCMDInfo.Add("action", actionType.ToString());
		strategyCMDInfo.Add("row", targetRow);
		strategyCMDInfo.Add("col", targetCol);
		strategyCMDInfos.Add(strategyCMDInfo);
	}
	
	/// <summary>
	/// The queue is copied and then emptied, so each queued command is returned by exactly one
	/// call.
	/// </summary>
	public ArrayList GetStrategyCMDInfos () {
		ArrayList infos = new ArrayList();
		for (int i = 0; i < strategyCMDInfos.size; i++) {
			infos.Add(strategyCMDInfos[i]);
		}
		strategyCMDInfos.Clear();
		return infos;
	}
	
	/// <summary>
	/// Commands for ids not in strategyDict, such as strategies already removed, are skipped; an
	/// action name that is not a StrategyActionType member makes Enum.Parse throw.
	/// </summary>
	public void ProcessStrategyCMDInfos (ArrayList infos) {
		if (infos == null) {
			return ;
		}
		for (int i = 0; i < infos.Count; i++) {
			Hashtable strategyCMDInfo = infos[i] as Hashtable;
			int strategyId = Convert.ToInt32(strategyCMDInfo["id"]);
			if (!strategyDict.ContainsKey(strategyId)) {
				continue;
			}
			
			StrategyActionType actionType = (StrategyActionType)Enum.Parse(typeof(StrategyActionType), strategyCMDInfo["action"] as string);
			// DISMISS ignores the stored row and col; every other action is applied as a move to
			// that cell.
			if (actionType == StrategyActionType.DISMISS) {
				strategyDict[strategyId].Dismiss();
			} else {
				int row = Convert.ToInt32(strategyCMDInfo["row"]);
				int col = Convert.ToInt32(strategyCMDInfo["col"]);
				strategyDict[strategyId].Move(row, col);
			}
		}
	}
	
	/// <summary>
	/// Searches only the list of the given side, skipping strategies that have ended or belong to
	/// another player id.
	/// </summary>
	public void DismissStrategies (int playerId, bool isPlayer) {
		Strategy strategy = null;
		if (isPlayer) {
			for (int i = playerStrategyList.size - 1; i >= 0; i--) {
				strategy = playerStrategyList[i];
				if (strategy.IsEnd || strategy.PlayerId != playerId) {
					continue;
				}
				strategy.Dismiss();
			}
		} else {
			for (int i = opponentStrategyList.size -1; i >= 0; i--) {
				strategy = opponentStrategyList[i];
				if (strategy.IsEnd || strategy.PlayerId != playerId) {
					continue;
				}
				strategy.Dismiss();
			}
		}
	}
	
	/// <summary>
	/// Dismisses every strategy of one side that has not ended, whatever its player id.
	/// </summary>
	public void DismissStrategies (bool isPlayer) {
		Strategy strategy = null;
		if (isPlayer) {
			for (int i = playerStrategyList.size - 1; i >= 0; i--) {
				strategy = playerStrategyList[i];
				if (strategy.IsEnd) {
					continue;
				}
				strategy.Dismiss();
			}
		} else {
			for (int i = opponentStrategyList.size -1; i >= 0; i--) {
				strategy = opponentStrategyList[i];
				if (strategy.IsEnd) {
					continue;
				}
				strategy.Dismiss();
			}
		}
	}
	
	public void DismissAllStrateiges () {
		Strategy strategy = null;
		for (int i = playerStrategyList.size - 1; i >= 0; i--) {
			strategy = playerStrategyList[i];
			if (strategy.IsEnd) {
				continue;
			}
			strategy.Dismiss();
		}
		for (int i = opponentStrategyList.size -1; i >= 0; i--) {
			strategy = opponentStrategyList[i];
			if (strategy.IsEnd) {
				continue;
			}
			strategy.Dismiss();
		}
	}
	
	/// <summary>
	/// Strategy data is reloaded first, from the types registered at this point.
	/// </summary>
	public override void Reset () {
		ResetStrategyDatas();
		
		strategyDict = new Dictionary<int, Strategy>();
		
		playerStrategyList = new MFList<Strategy>();
		playerWaitingStrategyList = new MFList<Strategy>();
		
		opponentStrategyList = new MFList<Strategy>();
		opponentWaitingStrategyList = new MFList<Strategy>();
		
		strategyCMDInfos = new MFList<Hashtable>();
		
		nextStrategyId = 0;
	}
	
	/// <summary>
	/// Waiting lists are emptied before removal, then every field is cleared or set to null, so the
	/// manager is unusable until Reset runs again.
	/// </summary>
	public override void Clear () {
		Strategy strategy = null;
		
		playerWaitingStrategyList.Clear();
		for (int i = playerStrategyList.size - 1; i >= 0; i--) {
			strategy = playerStrategyList[i];
			RemoveStrategy(strategy);
		}
		
		opponentWaitingStrategyList.Clear();
		for (int i = opponentStrategyList.size - 1; i >= 0; i--) {
			strategy = opponentStrategyList[i];
			RemoveStrategy(strategy);
		}
		
		strategyTypeList.Clear();
		strategyTypeRefsPlayerIdDict.Clear();
		
		strategyCMDInfos.Clear();
		
		strategyDict = null;
		
		playerStrategyList.Clear();
		playerStrategyList = null;
		playerWaitingStrategyList = null;
		
		opponentStrategyList.Clear();
		opponentStrategyList = null;
		opponentWaitingStrategyList = null;
		
		strategyCMDInfos = null;
		
		strategyDatasDict.Clear();
		strategyDatasDict = null;
	}

	public override void WarUpdate_Update () {
		UpdateStrategies_PerFrame();
	}

	public override void WarGoingToEnd_Update () {
		UpdateStrategies_PerFrame();
	}
	
	/// <summary>
	/// Example: row 5, col 3 around center (4, 4) gives row delta 1 and col delta -1; the col part
	/// is (-1 &amp; 127) | 128 = 255, the row part is 1 &lt;&lt; 8 = 256, and the id is 511. Col
	/// deltas round-trip only in the range -128 to 127.
	/// </summary>
	public static int CalStrategyPosId (int row, int col, int centerRow, int centerCol) {
		/*
		 * A matrix pos id
		 *   |row delta|1-bit: neg col|7-bit: low bits of col delta|
		 */
		int rowDelta = row - centerRow;
		int colDelta = col - centerCol;
		
		int colDeltaSignChecker = colDelta >= 0 ? 0 : (1 << 7);
		int rowPart = rowDelta << 8;
		int colPart = (colDelta & ((1 << 7) - 1)) | colDeltaSignChecker;
		
		return rowPart | colPart;
	}
	
	/// <summary>
	/// For 511 around (4, 4): col part 127 with bit 7 set becomes 127 | ~127 = -1, the row part is
	/// 511 &gt;&gt; 8 = 1, giving (5, 3); the arithmetic right shift keeps negative row deltas
	/// negative.
	/// </summary>
	public static WarUtils.WarPos GetWarPosByStrategyPosId (int strategyPosId, int centerRow, int centerCol) {
		int colPart = strategyPosId & ((1 << 7) - 1);
		int colSignChecker = strategyPosId & (1 << 7);
		int rowPart = strategyPosId >> 8;
		
		int colDelta = colSignChecker == 0 ? colPart : colPart | (~((1 << 7) - 1));
		
		return new WarUtils.WarPos(
			rowPart + centerRow,
			colDelta + centerCol
		);
	}
}
