/*
 * Manages the war bases, one per player on each side. Reset must run first: it builds the
 * containers, works out which troop types this war uses and loads each type's JSON settings.
 * SetupWarBases then picks grid positions for both camps and creates the bases. Each base is
 * indexed by its own id, by its owning player's id, by its camp and in one combined list. Each
 * tick, CheckDyingWarBase tears down dying bases and tells the strategy, troop and player
 * managers. Move targets are queued as hashtables, taken out with GetWBMovementInfos and applied
 * by id in ProcessWBMovementInfos. Clear nulls every container.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WarBaseManager : WarItem
{
    /// <summary>
    /// Resources folder prefix; each type's settings asset is loaded from this prefix followed by
    /// the TroopType's ToString() name.
    /// </summary>
    private string WAR_BASE_DATA_PATH = "DB/WarBase/Datas/";

    /// <summary>
    /// Bases keyed by their own id, which SetupWarBases numbers from 50001 upward; used for id
    /// lookups and for applying queued movement requests.
    /// </summary>
    private Dictionary<int, WarBase> mWarBaseDict;
    /// <summary>
    /// The same bases keyed by owning player id, which assumes one base per player; Dictionary.Add
    /// throws if a player id repeats.
    /// </summary>
    private Dictionary<int, WarBase> mWarBaseRefsPlayerIdDict;
    /// <summary>
    /// Every base from both camps in creation order; this list drives the per-tick and per-frame
    /// updates.
    /// </summary>
    public MFList<WarBase> WarBaseList;
    private MFList<WarBase> mPlayerWarBaseList;
    private MFList<WarBase> mOpponentWarBaseList;

    /// <summary>
    /// Decoded settings per troop type, filled only for types whose asset was found.
    /// </summary>
    private Dictionary<TroopType, WarBaseData> mWarBaseDataDict;
    public MFList<TroopType> PlayerWarBaseTypeList;
    public MFList<TroopType> OpponentWarBaseTypeList;
    /// <summary>
    /// Union of the player and opponent type lists with no duplicates, so each type's asset is
    /// loaded once.
    /// </summary>
    public MFList<TroopType> WarBaseTypeList;

    /// <summary>
    /// Pending movement requests, each a Hashtable with "id", "row" and "col", held until
    /// GetWBMovementInfos drains them.
    /// </summary>
    private MFList<Hashtable> warBaseMovementInfos;

    private static WarBaseManager instance;

    private WarBaseManager() { }

    public int PlayerWarBaseCount
    {
        get { return mPlayerWarBaseList.size; }
    }

    public int OpponentWarBaseCount
    {
        get { return mOpponentWarBaseList.size; }
    }

    public static WarBaseManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new WarBaseManager();
            }

            return instance;
        }
    }
    #region Setup
    /// <summary>
    /// Loads the text asset for each type in WarBaseTypeList, decodes it with MiniJSON into a
    /// Hashtable and wraps it in WarBaseData. A missing asset is skipped silently, so a later
    /// lookup of that type in InstantiateWarBases throws KeyNotFoundException.
    /// </summary>
    private void InitWarBaseDatas()
    {
        WarBaseData data = null;
        TroopType warBaseType;
        TextAsset warBaseAsset = null;
        Hashtable infos = null;
        for (int i = 0; i < WarBaseTypeList.size; i++)
        {
            warBaseType = WarBaseTypeList[i];
            warBaseAsset = Resources.Load(WAR_BASE_DATA_PATH + warBaseType.ToString()) as TextAsset;
            if (warBaseAsset == null)
            {
                continue;
            }

            infos = MiniJSON.JsonDecode(warBaseAsset.text) as Hashtable;
            data = new WarBaseData(warBaseType, infos);

            mWarBaseDataDict.Add(warBaseType, data);
        }
    }

    /// <summary>
    /// Fills targetPosList with playerCount positions. Each entry of the scene's explicit list is a
    /// [row, col] pair, and entries beyond playerCount are ignored. Any shortfall is spread over
    /// the rows of the column stored under playerColKey.
    /// </summary>
    private void InitWarBasePos(MFList<WarUtils.WarPos> targetPosList, Hashtable sceneInfos, int playerCount, string playerPosListKey, string playerColKey)
    {
        if (sceneInfos.ContainsKey(playerPosListKey))
        {
            ArrayList posListToGenerated = sceneInfos[playerPosListKey] as ArrayList;
            ArrayList posInfo = null;

            for (int i = 0; i < posListToGenerated.Count; i++)
            {
                if (playerCount > 0)
                {
                    posInfo = posListToGenerated[i] as ArrayList;
                    // Convert.ToInt32 takes whatever numeric type the JSON decoder produced for
                    // the row and column.
                    targetPosList.Add(new WarUtils.WarPos(Convert.ToInt32(posInfo[0]), Convert.ToInt32(posInfo[1])));

                    playerCount--;
                }
            }
        }

        // playerCount now holds only the positions still missing. For example, with rows 0..9 and
        // 3 missing, rows = 10, offset = 3 and border = 1, which gives rows 1, 4 and 7. If more
        // are missing than there are rows, the offset is 0 and all of them land on the first row.
        if (playerCount > 0)
        {
            // The column key is only read when the explicit list ran short.
            int generateCol = Convert.ToInt32(sceneInfos[playerColKey]);
            WarScene curScene = WarManager.Instance.CurWarScene;

            int rows = curScene.MaxWarRow - curScene.MinWarRow + 1;

            int playerRowOffset = rows / playerCount;
            int border = playerRowOffset / 2;

            int curRow = curScene.MinWarRow + border;
            for (int i = 0; i < playerCount; i++)
            {
                targetPosList.Add(new WarUtils.WarPos(curRow + i * playerRowOffset, generateCol));
            }
        }

        // InstantiateWarBases gives posList[i] to player i, so the shuffle randomises which player
        // gets which slot. This covers both scene-given and generated positions.
        targetPosList.Shuffle();
    }

    /// <summary>
    /// Creates bases for player indices 0..playerCount-1 with ids startId + i. posList must hold at
    /// least playerCount entries.
    /// </summary>
    private void InstantiateWarBases(int startId, int playerCount, bool isPlayer, MFList<WarUtils.WarPos> posList)
    {
        PlayerManager playerMgr = WarManager.Instance.PlayerMgr;
        PlayerInfos playerInfos = null;
        WarBase warBaseToAdd = null;
        ObjManager objMgr = ObjManager.Instance;
        WarBaseData warBaseData = null;

        for (int i = 0; i < playerCount; i++)
        {
            playerInfos = isPlayer ? playerMgr.GetPlayerWarPlayer(i).MyInfos : playerMgr.GetOpponentWarPlayer(i).MyInfos;
            int playerId = playerInfos.PlayerId;

            // Throws if this player's base type had no loaded settings asset.
            warBaseData = mWarBaseDataDict[playerInfos.WBType];

            //create a warBase
            if (warBaseData.CanMove)
            {
                // CanMove picks the movable WarBase or WarBase_NotMove. Both take a pooled object
                // borrowed from ObjManager under WB_OBJ.
                warBaseToAdd = new WarBase(startId + i, playerId, playerInfos.IsPlayer, warBaseData, posList[i], objMgr.BorrowObj(ObjType.WB_OBJ));
            }
            else
            {
                warBaseToAdd = new WarBase_NotMove(startId + i, playerId, playerInfos.IsPlayer, warBaseData, posList[i], objMgr.BorrowObj(ObjType.WB_OBJ));
            }

            //add it to the proper stack
            mWarBaseDict.Add(warBaseToAdd.Id, warBaseToAdd);
            // Adding to the dictionaries first means a duplicate id or player id throws before the
            // base reaches any list.
            mWarBaseRefsPlayerIdDict.Add(playerId, warBaseToAdd);
            if (isPlayer)
            {
                mPlayerWarBaseList.Add(warBaseToAdd);
            }
            else
            {
                mOpponentWarBaseList.Add(warBaseToAdd);
            }
            WarBaseList.Add(warBaseToAdd);

            // The base owned by the locally controlled player is also handed to PlayerItemManager.
            if (playerInfos.IsControlled)
            {
                PlayerItemManager.Instance.SetWarBase(warBaseToAdd);
            }
        }
    }
    #endregion

    #region Call Per-Tick refresh
    /// <summary>
    /// Computes positions for both camps before creating any base. With 3 players and 2 opponents,
    /// player bases get ids 50001–50003 and opponent bases get 50004–50005.
    /// </summary>
    public void SetupWarBases(Hashtable sceneInfos)
    {
        PlayerManager playerMgr = WarManager.Instance.PlayerMgr;

        MFList<WarUtils.WarPos> playerPosList = new MFList<WarUtils.WarPos>();
        int playerCount = playerMgr.PlayerWarPlayerCount;
        InitWarBasePos(playerPosList, sceneInfos, playerCount, "playerPosList", "playerCol");

        MFList<WarUtils.WarPos> opponentPosList = new MFList<WarUtils.WarPos>();
        int opponentCount = playerMgr.OpponentWarPlayerCount;
        InitWarBasePos(opponentPosList, sceneInfos, opponentCount, "opponentPosList", "opponentCol");

        int startId = 50001;
        InstantiateWarBases(startId, playerCount, true, playerPosList);
        // Opponent ids continue straight after the player ids, so ids stay unique across both
        // camps.
        int opponentStartId = startId + playerCount;
        InstantiateWarBases(opponentStartId, opponentCount, false, opponentPosList);
    }

    /// <summary>
    /// Returns null for an unknown id, which includes bases already destroyed.
    /// </summary>
    public WarBase GetWarBaseById(int id)
    {
        if (!mWarBaseDict.ContainsKey(id))
        {
            return null;
        }

        return mWarBaseDict[id];
    }

    public WarBase GetWarBaseByPlayerId(int playerId)
    {
        if (!mWarBaseRefsPlayerIdDict.ContainsKey(playerId))
        {
            return null;
        }

        return mWarBaseRefsPlayerIdDict[playerId];
    }

    /// <summary>
    /// Returns the first non-dying base of the camp in creation order, or null if the camp is empty
    /// or every base is dying.
    /// </summary>
    public WarBase GetActiveWarBaseByCamp(bool isPlayer)
    {
        WarBase warBase = null;

        MFList<WarBase> warBaseList = isPlayer ? mPlayerWarBaseList : mOpponentWarBaseList;
        for (int i = 0; i < warBaseList.size; i++)
        {
            warBase = warBaseList[i];
            if (!warBase.IsDying)
            {
                return warBase;
            }
        }

        return null;
    }

    /// <summary>
    /// Both loops run backwards because OnWarBaseEnded ends in DestroyWarBase, which removes the
    /// base from this list. A forward loop would skip the element after each removal.
    /// </summary>
    public void CheckDyingWarBase()
    {
        WarBase warBase = null;

        for (int i = mPlayerWarBaseList.size - 1; i >= 0; i--)
        {
            warBase = mPlayerWarBaseList[i];

            if (warBase.IsDying)
            {
                OnWarBaseEnded(warBase);
            }
        }

        for (int i = mOpponentWarBaseList.size - 1; i >= 0; i--)
        {
            warBase = mOpponentWarBaseList[i];

            if (warBase.IsDying)
            {
                OnWarBaseEnded(warBase);
            }
        }
    }

    /// <summary>
    /// Strategies and troops are dismissed only while the war is in WAR_PLAY. Removing the player
    /// and destroying the base happen in any state.
    /// </summary>
    private void OnWarBaseEnded(WarBase warBase)
    {
        if (WarManager.Instance.State == FSMState.WAR_PLAY)
        {
            StrategyManager.Instance.DismissStrategies(warBase.PlayerId, warBase.IsPlayer);
            TroopsManager.Instance.RetreatTroops(warBase.PlayerId, warBase.IsPlayer);
        }

        //clean it in PlayerManager
        WarManager.Instance.PlayerMgr.RemoveWarPlayerByPlayerId(warBase.PlayerId);

        DestroyWarBase(warBase);
    }

    /// <summary>
    /// Drops the base from the camp list, both dictionaries and WarBaseList before calling
    /// warBase.Destroy(), so no lookup can return it afterwards.
    /// </summary>
    private void DestroyWarBase(WarBase warBase)
    {
        //remove it from all containers
        if (warBase.IsPlayer)
        {
            mPlayerWarBaseList.Remove(warBase);
        }
        else
        {
            mOpponentWarBaseList.Remove(warBase);
        }

        mWarBaseDict.Remove(warBase.Id);
        mWarBaseRefsPlayerIdDict.Remove(warBase.PlayerId);
        WarBaseList.Remove(warBase);

        warBase.Destroy();
    }

    /// <summary>
    /// Scans both camp lists but keeps only bases whose IsPlayer matches. Dying or already
    /// retreating bases are skipped, so no base gets StartRetreat twice. Every base that does start
    /// shares the same current tick.
    /// </summary>
    public void RetreatWarBaseByCamp(bool isPlayer)
    {
        long curTick = TickManager.Instance.CurTick;
        WarBase warBase = null;

        for (int i = mPlayerWarBaseList.size - 1; i >= 0; i--)
        {
            warBase = mPlayerWarBaseList[i];

            if (warBase.IsDying || warBase.IsRetreating || warBase.IsPlayer != isPlayer)
            {
                continue;
            }

            warBase.StartRetreat(curTick);
        }

        for (int i = mOpponentWarBaseList.size - 1; i >= 0; i--)
        {
            warBase = mOpponentWarBaseList[i];

            if (warBase.IsDying || warBase.IsRetreating || warBase.IsPlayer != isPlayer)
            {
                continue;
            }

            warBase.StartRetreat(curTick);
        }
    }

    /// <summary>
    /// Same as RetreatWarBaseByCamp without the camp filter: every base that is neither dying nor
    /// retreating starts retreating at the current tick.
    /// </summary>
    public void RetreatAllWarBase()
    {
        long curTick = TickManager.Instance.CurTick;
        WarBase warBase = null;

        for (int i = mPlayerWarBaseList.size - 1; i >= 0; i--)
        {
            warBase = mPlayerWarBaseList[i];

            if (warBase.IsDying || warBase.IsRetreating)
            {
                continue;
            }

            warBase.StartRetreat(curTick);
        }

        for (int i = mOpponentWarBaseList.size - 1; i >= 0; i--)
        {
            warBase = mOpponentWarBaseList[i];

            if (warBase.IsDying || warBase.IsRetreating)
            {
                continue;
            }

            warBase.StartRetreat(curTick);
        }
    }

    /// <summary>
    /// Only queues the request; the base is not touched until ProcessWBMovementInfos reads the same
    /// three keys back.
    /// </summary>
    public void RegisterWBMovementInfos(WarBase warBase, WarUtils.WarPos targetPos)
    {
        Hashtable movementInfos = new Hashtable();
        movementInfos.Add("id", warBase.Id);
        movementInfos.Add("row", targetPos.Row);
        movementInfos.Add("col", targetPos.Col);

        warBaseMovementInfos.Add(movementInfos);
    }

    /// <summary>
    /// Copies the queue into a new ArrayList and empties it, so each request is returned once. A
    /// second call with no new registrations returns an empty list.
    /// </summary>
    public ArrayList GetWBMovementInfos()
    {
        ArrayList infosList = new ArrayList();
        for (int i = 0; i < warBaseMovementInfos.size; i++)
        {
            infosList.Add(warBaseMovementInfos[i]);
        }

        warBaseMovementInfos.Clear();
        return infosList;
    }

    /// <summary>
    /// A null list does nothing. Entries whose id is no longer in mWarBaseDict, such as a base
    /// destroyed in the meantime, are skipped. The rest call SetupMoveTarget in list order.
    /// </summary>
    public void ProcessWBMovementInfos(ArrayList infosList)
    {
        if (infosList == null)
        {
            return;
        }

        Hashtable movementInfos = null;
        for (int i = 0; i < infosList.Count; i++)
        {
            movementInfos = infosList[i] as Hashtable;

            int warBaseId = Convert.ToInt32(movementInfos["id"]);
            if (!mWarBaseDict.ContainsKey(warBaseId))
            {
                continue;
            }

            int targetRow = Convert.ToInt32(movementInfos["row"]);
            int targetCol = Convert.ToInt32(movementInfos["col"]);
            mWarBaseDict[warBaseId].SetupMoveTarget(new WarUtils.WarPos(targetRow, targetCol));
        }
    }

    /// <summary>
    /// Advances every base, from both camps, by the given tick in creation order.
    /// </summary>
    public void UpdateWarBasePerTick(long tick)
    {
        for (int i = 0; i < WarBaseList.size; i++)
        {
            WarBaseList[i].Update_PerTick(tick);
        }
    }
    #endregion Call Per-Tick refresh

    #region Call Per-Frame refresh
    /// <summary>
    /// Backwards because DestroyWarBase removes from WarBaseList. Unlike OnWarBaseEnded, this does
    /// not notify the strategy, troop or player managers.
    /// </summary>
    public void ClearAllWarBase()
    {
        for (int i = WarBaseList.size - 1; i >= 0; i--)
        {
            DestroyWarBase(WarBaseList[i]);
        }
    }
    #endregion Call Per-Frame refresh

    #region WarItem Impl
    /// <summary>
    /// Rebuilds every container and then loads type data. WarManager.Instance.PlayerMgr must
    /// already describe the current war, and this must run before SetupWarBases.
    /// </summary>
    public override void Reset()
    {
        mWarBaseDict = new Dictionary<int, WarBase>();
        mWarBaseRefsPlayerIdDict = new Dictionary<int, WarBase>();
        WarBaseList = new MFList<WarBase>();
        mPlayerWarBaseList = new MFList<WarBase>();
        mOpponentWarBaseList = new MFList<WarBase>();
        mWarBaseDataDict = new Dictionary<TroopType, WarBaseData>();
        PlayerWarBaseTypeList = new MFList<TroopType>();
        OpponentWarBaseTypeList = new MFList<TroopType>();
        WarBaseTypeList = new MFList<TroopType>();

        warBaseMovementInfos = new MFList<Hashtable>();

        //prepare Player and OpponentData
        PrepareWarBaseDatas();
    }

    /// <summary>
    /// Builds the type union with player types first. For example, player [A, B] and opponent [B,
    /// C] give [A, B, C], and then the settings for each are loaded.
    /// </summary>
    private void PrepareWarBaseDatas()
    {
        PlayerManager playerMgr = WarManager.Instance.PlayerMgr;
        PlayerWarBaseTypeList = playerMgr.GetWarBaseTypeListForCurWar(true);
        OpponentWarBaseTypeList = playerMgr.GetWarBaseTypeListForCurWar(false);

        WarBaseTypeList = new MFList<TroopType>();
        for (int i = 0; i < PlayerWarBaseTypeList.size; i++)
        {
            WarBaseTypeList.Add(PlayerWarBaseTypeList[i]);
        }

        for (int i = 0; i < OpponentWarBaseTypeList.size; i++)
        {
            if (!WarBaseTypeList.Contains(OpponentWarBaseTypeList[i]))
            {
                WarBaseTypeList.Add(OpponentWarBaseTypeList[i]);
            }
        }

        InitWarBaseDatas();
    }

    /// <summary>
    /// Empties and nulls every container without destroying the bases; ClearAllWarBase does that.
    /// Until Reset runs again, every other member throws NullReferenceException.
    /// </summary>
    public override void Clear()
    {
        mWarBaseDict.Clear();
        mWarBaseRefsPlayerIdDict.Clear();
        WarBaseList.Clear();
        mPlayerWarBaseList.Clear();
        mOpponentWarBaseList.Clear();
        mWarBaseDataDict.Clear();
        PlayerWarBaseTypeList.Clear();
        OpponentWarBaseTypeList.Clear();
        WarBaseTypeList.Clear();
        warBaseMovementInfos.Clear();

        mWarBaseDict = null;
        mWarBaseRefsPlayerIdDict = null;
        WarBaseList = null;
        mPlayerWarBaseList = null;
        mOpponentWarBaseList = null;
        mWarBaseDataDict = null;
        PlayerWarBaseTypeList = null;
        OpponentWarBaseTypeList = null;
        WarBaseTypeList = null;
        warBaseMovementInfos = null;
    }

    /// <summary>
    /// This and WarGoingToEnd_Update both run the per-frame refresh, so bases keep getting
    /// per-frame updates while the war is ending.
    /// </summary>
    public override void WarUpdate_Update()
    {
        UpdateWarBase_PerFrame();
    }

    private void UpdateWarBase_PerFrame()
    {
        for (int i = 0; i < WarBaseList.size; i++)
        {
            WarBaseList[i].Update_PerFrame();
        }
    }

    public override void WarGoingToEnd_Update()
    {
        UpdateWarBase_PerFrame();
    }
    #endregion WarItem Impl
}
