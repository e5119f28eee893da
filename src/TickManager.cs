using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// War clock and per-tick driver. One tick is 150 ms of war time and 8 ticks make a war day. Every
/// tick runs once, in rising order. Local commands gathered on tick N are applied on tick N + 5
/// (WarServer's offset). Offline they go straight into the record; online they are sent to the
/// server, and the record is filled from its broadcasts, which also move the locked tick that
/// ticks may not pass. The record is keyed by tick and holds
/// {"itemInfos":[...],"strategyCMDInfos":[...],"warBaseMovementInfos":[...]}, so a replay plays
/// it back. The clock runs only in PLAY and GOING_TO_END, and stands still in pause.
/// </summary>
public class TickManager : WarItem
{
    private const float TICK_DURATION = 0.15f;

    private const long TARGET_TICK_OFFSET = 5;

    private long curTick;
    public long CurTick { get { return curTick; } }

    private float warTime;
    public float WarTime { get { return warTime; } }

    private float warDeltaTime;
    public float WarDeltaTime { get { return warDeltaTime; } }

    private Dictionary<long, Hashtable> tickInfosDict;

    private long lockedTick;
    private bool netEnabled;
    private bool isReplaying;
    private bool isWarStarted;
    private bool hasWarResult;

    private static TickManager instance;
    public static TickManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TickManager();
            }

            return instance;
        }
    }

    private TickManager()
    {
        tickInfosDict = new Dictionary<long, Hashtable>();
    }

    #region Record
    public Dictionary<long, Hashtable> GetTickInfosDict()
    {
        return tickInfosDict;
    }

    /// <summary>
    /// The given record is used as it is; a replay only reads it.
    /// </summary>
    public void SetTickInfosDict(Dictionary<long, Hashtable> tickInfosDict)
    {
        this.tickInfosDict = tickInfosDict != null ? tickInfosDict : new Dictionary<long, Hashtable>();
    }

    public void SetInitLockedTick(long initLockedTick)
    {
        lockedTick = initLockedTick;
    }

    private static void AppendInfos(Hashtable tickInfos, string key, ArrayList infos)
    {
        ArrayList list = tickInfos[key] as ArrayList;
        if (list == null)
        {
            list = new ArrayList();
            tickInfos[key] = list;
        }

        list.AddRange(infos);
    }

    private void RecordTickInfos(long targetTick, ArrayList itemInfos, ArrayList strategyCMDInfos, ArrayList wbMovementInfos)
    {
        Hashtable tickInfos = null;
        if (!tickInfosDict.TryGetValue(targetTick, out tickInfos))
        {
            tickInfos = new Hashtable();
            tickInfosDict.Add(targetTick, tickInfos);
        }

        AppendInfos(tickInfos, WarServer.tokenItemInfos, itemInfos);
        AppendInfos(tickInfos, WarServer.tokenStrategyCMDInfos, strategyCMDInfos);
        AppendInfos(tickInfos, WarServer.tokenWBMovementInfos, wbMovementInfos);
    }

    /// <summary>
    /// Drains the local command queues every tick. During a replay the commands are dropped, since
    /// only the record plays.
    /// </summary>
    private void CollectLocalCommands(long tick)
    {
        ArrayList itemInfos = PlayerItemManager.Instance.GetItemNotificationsByTick();
        ArrayList strategyCMDInfos = StrategyManager.Instance.GetStrategyCMDInfos();
        ArrayList wbMovementInfos = WarBaseManager.Instance.GetWBMovementInfos();

        if (isReplaying)
        {
            return;
        }

        if (itemInfos.Count == 0 && strategyCMDInfos.Count == 0 && wbMovementInfos.Count == 0)
        {
            return;
        }

        if (netEnabled)
        {
            Hashtable msgTable = new Hashtable();
            msgTable.Add(WarServer.tokenTick, tick);
            msgTable.Add(WarServer.tokenItemInfos, itemInfos);
            msgTable.Add(WarServer.tokenStrategyCMDInfos, strategyCMDInfos);
            msgTable.Add(WarServer.tokenWBMovementInfos, wbMovementInfos);

            NetController.Instance.SendMsgToServer(NetMessage.NOTIFY_TICK_INFOS, msgTable);
        }
        else
        {
            RecordTickInfos(tick + TARGET_TICK_OFFSET, itemInfos, strategyCMDInfos, wbMovementInfos);
        }
    }

    private void ProcessTickInfos(long tick)
    {
        Hashtable tickInfos = null;
        if (!tickInfosDict.TryGetValue(tick, out tickInfos) || tickInfos == null)
        {
            return;
        }

        PlayerItemManager.Instance.ProcessItems(tickInfos[WarServer.tokenItemInfos] as ArrayList);
        StrategyManager.Instance.ProcessStrategyCMDInfos(tickInfos[WarServer.tokenStrategyCMDInfos] as ArrayList);
        WarBaseManager.Instance.ProcessWBMovementInfos(tickInfos[WarServer.tokenWBMovementInfos] as ArrayList);
    }

    /// <summary>
    /// The server sends every locked tick once, with an empty table when no one reported for it.
    /// </summary>
    private void BroadcastTickInfosMsgHandler(object msgObj)
    {
        Hashtable msgTable = msgObj as Hashtable;
        if (msgTable == null)
        {
            return;
        }

        long targetTick = Convert.ToInt64(msgTable[WarServer.tokenTargetTick]);
        Hashtable tickInfos = msgTable[WarServer.tokenTickInfos] as Hashtable;

        tickInfosDict[targetTick] = tickInfos != null ? tickInfos : new Hashtable();

        if (targetTick > lockedTick)
        {
            lockedTick = targetTick;
        }
    }
    #endregion Record

    #region Ticks
    private bool CheckTickIsDue(long tick)
    {
        return warTime >= tick * TICK_DURATION;
    }

    /// <summary>
    /// Online a tick waits until the server has locked it.
    /// </summary>
    private bool CheckTickIsLocked(long tick)
    {
        return !netEnabled || tick <= lockedTick;
    }

    private void ProcessTick_Play(long tick)
    {
        WarManager warManager = WarManager.Instance;
        PlayerItemManager playerItemManager = PlayerItemManager.Instance;

        ScoreManager.Instance.UpdateCommandPoints_OnTick(tick);

        playerItemManager.UpdatePlayerItems_OnTick(tick);

        // Commands come before every unit update of this tick.
        ProcessTickInfos(tick);

        warManager.PlayerMgr.ProcessAIActionsPerTick(tick);

        UpdateUnits_OnTick(tick);

        WarJudge warJudge = warManager.CurWarJudge;
        if (warJudge != null)
        {
            warJudge.UpdateWarProgress(tick);
            hasWarResult = warJudge.JudgeWar(tick);
        }

        playerItemManager.UpdatePlayerItemsUI_PerTick();
        if (warManager.UIWarWnd != null)
        {
            warManager.UIWarWnd.UpdateWarInfos();
        }

        CollectLocalCommands(tick);

        ClientEventManager.Instance.FireEvent(ClientEvent.CE_POST_TICK, null);
    }

    /// <summary>
    /// After the result only the units go on, so the losers can retreat; no judge, no AI, no
    /// commands.
    /// </summary>
    private void ProcessTick_GoingToEnd(long tick)
    {
        UpdateUnits_OnTick(tick);

        ClientEventManager.Instance.FireEvent(ClientEvent.CE_POST_TICK, null);
    }

    // Formations, troops, war bases and bullets, in that order.
    private void UpdateUnits_OnTick(long tick)
    {
        StrategyManager strategyManager = StrategyManager.Instance;
        TroopsManager troopsManager = TroopsManager.Instance;
        WarBaseManager warBaseManager = WarBaseManager.Instance;

        strategyManager.UpdateStrategyFSMMachine_PerTick(tick);
        strategyManager.RemoveExpiredStrategy(tick);

        troopsManager.ShuffleInWarTroops();
        troopsManager.UpdateTroops_OnTick(tick);
        troopsManager.ClearDyingTroops();

        warBaseManager.UpdateWarBasePerTick(tick);
        warBaseManager.CheckDyingWarBase();

        BulletsManager.Instance.UpdateBullets(true, tick);
    }

    /// <summary>
    /// Several ticks may fall due in one frame; they run one by one. Once the judge gives a result
    /// no further tick runs in PLAY.
    /// </summary>
    private void ProcessDueTicks_Play()
    {
        while (!hasWarResult && CheckTickIsDue(curTick + 1) && CheckTickIsLocked(curTick + 1))
        {
            curTick++;
            ProcessTick_Play(curTick);
        }
    }

    private void ProcessDueTicks_GoingToEnd()
    {
        while (CheckTickIsDue(curTick + 1))
        {
            curTick++;
            ProcessTick_GoingToEnd(curTick);
        }
    }

    /// <summary>
    /// Advances the war clock by the frame time. Online, when the next tick is due but not yet
    /// locked, the clock holds and false is returned, so nothing is updated this frame.
    /// </summary>
    public bool UpdateTimeInfos_PerFrames()
    {
        if (!isWarStarted)
        {
            warDeltaTime = 0.0f;
            return false;
        }

        float deltaTime = Time.deltaTime;
        long nextTick = curTick + 1;

        if (!hasWarResult && !CheckTickIsLocked(nextTick) && warTime + deltaTime >= nextTick * TICK_DURATION)
        {
            warDeltaTime = 0.0f;
            return false;
        }

        warDeltaTime = deltaTime;
        warTime += deltaTime;
        return true;
    }

    public void OnWarStart()
    {
        warTime = 0.0f;
        warDeltaTime = 0.0f;
        isWarStarted = true;
    }
    #endregion Ticks

    #region WarItem Impl
    public override void Reset()
    {
        curTick = 0;
        warTime = 0.0f;
        warDeltaTime = 0.0f;
        lockedTick = 0;
        isWarStarted = false;
        hasWarResult = false;

        tickInfosDict = new Dictionary<long, Hashtable>();

        WarManager warManager = WarManager.Instance;
        netEnabled = warManager.NetEnabled;
        isReplaying = warManager.IsReplaying;

        if (netEnabled)
        {
            NetDispatcher.GetInstance().RegistHandler(NetMessage.BROADCAST_TICK_INFOS, BroadcastTickInfosMsgHandler);
        }
    }

    /// <summary>
    /// Only drops the record: WarInfos may still hold it for a replay.
    /// </summary>
    public override void Clear()
    {
        if (netEnabled)
        {
            NetDispatcher.GetInstance().UnregistHandler(NetMessage.BROADCAST_TICK_INFOS, BroadcastTickInfosMsgHandler);
        }

        tickInfosDict = null;
        isWarStarted = false;
        warDeltaTime = 0.0f;
    }

    public override void WarUpdate_Update()
    {
        ProcessDueTicks_Play();
    }

    public override void WarPause_Enter()
    {
        warDeltaTime = 0.0f;
    }

    /// <summary>
    /// WarManager no longer calls UpdateTimeInfos_PerFrames here, so the clock moves on itself.
    /// </summary>
    public override void WarGoingToEnd_Update()
    {
        warDeltaTime = Time.deltaTime;
        warTime += warDeltaTime;

        ProcessDueTicks_GoingToEnd();
    }
    #endregion WarItem Impl
}
