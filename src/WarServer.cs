/*
 * Server-side MonoBehaviour that coordinates battle setup and lockstep input relay. It collects
 * each human player's item selection and rebroadcasts the selections. Once every human has sent
 * theirs, it fills in AI items and broadcasts the load message. It then reuses the same waiting
 * set for ready notices and, when that set is complete, broadcasts the start with a 3000 ms delay
 * and the first locked tick. During battle, client tick messages are filed under their tick plus
 * targetTickOffset, and each post-tick client event raises lockedTick and broadcasts the inputs
 * stored for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using MFrame.Utilities;

public class WarServer: MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no server object is alive.
    /// </summary>
    public static WarServer Instance;                               //Instance

    /// <summary>
    /// Added to each reported client tick to choose its storage slot; it is also the width of the
    /// accepted window above lockedTick.
    /// </summary>
    private long targetTickOffset = 5;                              //目标tick的偏移量
    /// <summary>
    /// Each post-tick drops the single entry at tick - savingOldTickCount - 1; with 5, tick 10
    /// removes the entry for tick 4.
    /// </summary>
    private long savingOldTickCount = 5;                            //当前tick之前需要保存的tick次数  

    /// <summary>
    /// lockedTick is kept at the current tick + 3 and starts at 3 when the war starts.
    /// </summary>
    private long lockedTickOffset = 3;                              //定位器tick的偏移量

    /// <summary>
    /// Shared by the selection and ready phases: it is emptied between them and set to null after
    /// the start, which makes both handlers ignore later messages.
    /// </summary>
    private MFList<int> waitingPlayers;                              //等待通知的玩家
    private Dictionary<long, TickInfos> tickInfosDict;              //每个tick的infos
    
    /// <summary>
    /// Highest tick already broadcast; inputs aimed at this tick or below are ignored.
    /// </summary>
    private long lockedTick;                                        //战斗中锁定的tick

    private void Awake()
    {
        Instance = this;

        waitingPlayers = new MFList<int>();
        
        RegisterMsgHandlers();
        RegisterClientEventHandlers();

        //init datas
        tickInfosDict = new Dictionary<long, TickInfos>();
    }

    private void OnDestroy()
    {
        UnregisterClientEventHandlers();
        UnregisterMsgHandlers();
        Instance = null;
    }
    
#region Register handlers
    /// <summary>
    /// server注册消息处理
    /// </summary>
    private void RegisterMsgHandlers()
    {
        NetDispatcher.GetInstance().RegistHandler(NetMessage.NOTIFY_SELECTED_ITEM, NotifyPlayerSelectionsMsgHandler);
        NetDispatcher.GetInstance().RegistHandler(NetMessage.NOTIFY_WAR_READY, NotifyWarReadyMsgHandler);
    
        NetDispatcher.GetInstance().RegistHandler(NetMessage.NOTIFY_TICK_INFOS, NotifyTickInfosMsgHandler);
    }

    /// <summary>
    /// 注册ClientManager's Events
    /// </summary>
    private void RegisterClientEventHandlers()
    {
        //用于tickInfos的更改
        ClientEventManager.Instance.Register(ClientEvent.CE_POST_TICK, OnPostTickEventHandler);
    }
#endregion

#region Cancel register handlers
    private void UnregisterMsgHandlers()
    {
        NetDispatcher.GetInstance().UnregistHandler(NetMessage.NOTIFY_SELECTED_ITEM, NotifyPlayerSelectionsMsgHandler);
        NetDispatcher.GetInstance().UnregistHandler(NetMessage.NOTIFY_TICK_INFOS, NotifyTickInfosMsgHandler);
        NetDispatcher.GetInstance().UnregistHandler(NetMessage.NOTIFY_WAR_READY, NotifyWarReadyMsgHandler);
    }

    private void UnregisterClientEventHandlers()
    {
        ClientEventManager.Instance.Unregister(ClientEvent.CE_POST_TICK, OnPostTickEventHandler);
    }
#endregion

    private void WarStart()
    {
        // Tick 0 plus the offset, so 3, which is sent to clients as their initial locked tick.
        lockedTick = 0 + lockedTickOffset;
        
        BroadcastWarStartMsg();
    }

    private void UpdateAndSyncTickInfos(long tick)
    {
        //去除旧的datas
        long keepEarliestTick = tick - savingOldTickCount - 1;
        // Removes at most one entry per call, the one just past the kept range.
        if(tickInfosDict.ContainsKey(keepEarliestTick))
        {
            tickInfosDict.Remove(keepEarliestTick);
        }

        //上移锁定tick
        long newLockedTick = tick + lockedTickOffset;
        // Broadcasts only when the locked tick moves up: CurTick 10 gives 13, which is sent once
        // even if the event repeats for tick 10.
        if(newLockedTick > lockedTick)
        {
            lockedTick = newLockedTick;

            SyncTickInfos();
        }
    }
    
    private void SyncTickInfos()
    {
        Hashtable tickInfos;
        if(tickInfosDict.ContainsKey(lockedTick))
        {
            tickInfos = tickInfosDict[lockedTick].SerializeToHashtable();
        }
        else
        {
            // A tick that nobody sent inputs for still goes out as an empty table, so clients
            // learn the new locked tick.
            tickInfos = new Hashtable();
        }
       
        BroadcastTickInfosMsg(lockedTick, tickInfos);
    }

#region WarItem and WarInfeson and WarManager handlers
    #region client event
    private void OnPostTickEventHandler(object arg)
    {
        UpdateAndSyncTickInfos(TickManager.Instance.CurTick);
    }
    #endregion  //client event
#endregion

#region MsgHandlers
    #region server前台发送过来的select item信息
    private void BroadcastPlayerSelectedItemsMsg()
    {
        ArrayList broadcastItemsArray =  WarInfos.Instance.PlayerMgr.SerializeCurPlayerInfosToArrayList();

        NetController.Instance.BroadcastMsg(NetMessage.BROADCAST_SELECTED_ITEM, broadcastItemsArray);
    }

    public const string tokenPlayerInfosList = "playerInfosList";
    private void BroadcastWarLoadMsg()
    {
        WarInfos warInfos = WarInfos.Instance;

        Hashtable broadcastLoadWarTable = new Hashtable();

        ArrayList broadcastPlayerInfosList = warInfos.PlayerMgr.SerializeCurPlayerInfosToArrayList();
        broadcastLoadWarTable.Add(tokenPlayerInfosList, broadcastPlayerInfosList);

        NetController.Instance.BroadcastMsg(NetMessage.BROADCAST_WAR_LOAD, broadcastLoadWarTable);
    }

    private void NotifyPlayerSelectionsMsgHandler(object msgObj)
    {
        int lastMsgSenderId = NetController.Instance.CurNetInfos.LastMsgSenderId;
        PlayerInfos playerInfos = WarInfos.Instance.PlayerMgr.GetPlayerInfosByPlayerId(lastMsgSenderId);

        // Unknown senders are ignored, as is everything after the war starts, when waitingPlayers
        // is null.
        if (playerInfos != null && waitingPlayers != null)
        {
            // Only each player's first selection counts; later ones from the same player are
            // dropped until the set is cleared.
            if (waitingPlayers.Contains(playerInfos.PlayerId))
            {
                return;
            }

            ArrayList itemsArray = msgObj as ArrayList;
            if (itemsArray == null)
            {
                return;
            }

            MFList<string> items = new MFList<string>();
            for (int i = 0; i < itemsArray.Count; i++)
            {
                items.Add(itemsArray[i] as string);
            }

            playerInfos.Items = items;
            
            BroadcastPlayerSelectedItemsMsg();

            waitingPlayers.Add(playerInfos.PlayerId);
            
            PlayerManager playerMgr = WarInfos.Instance.PlayerMgr;
            // Completes when every human has sent; for example, 4 players with 1 AI need 3
            // entries.
            if (waitingPlayers.size == playerMgr.PlayerCount - playerMgr.AICount)
            {
                playerMgr.SetupAIItems();

                BroadcastWarLoadMsg();

                //clear waitingPlayers
                waitingPlayers.Clear();
            }
        }
    }
    #endregion

    #region war ready
    public const string tokenStartWarAfterMillSecs = "startWarAfterMilliSces";
    public const string tokenInitLockedTick = "initLockedTick";
    private void BroadcastWarStartMsg()
    {
        Hashtable broadcastWarStartTable = new Hashtable();

        //1) 作战开始的时间offset
        broadcastWarStartTable.Add(tokenStartWarAfterMillSecs, 3000);
        broadcastWarStartTable.Add(tokenInitLockedTick, lockedTick);

        NetController.Instance.BroadcastMsg(NetMessage.BROADCAST_WAR_START, broadcastWarStartTable);
    }

    private void NotifyWarReadyMsgHandler(object msgObj)
    {
        PlayerManager playerMgr = WarInfos.Instance.PlayerMgr;
        int senderId = NetController.Instance.CurNetInfos.LastMsgSenderId;
        PlayerInfos playerInfos = playerMgr.GetPlayerInfosByPlayerId(senderId);
        if (playerInfos != null && waitingPlayers != null)
        {
            // A repeated ready notice is not counted twice.
            if (!waitingPlayers.Contains(playerInfos.PlayerId))
            {
                waitingPlayers.Add(playerInfos.PlayerId);
            }

            // Same completion rule as for selections; reaching it starts the war only once,
            // because the set is then released and nulled.
            if (waitingPlayers.size == playerMgr.PlayerCount - playerMgr.AICount)
            {
                WarStart();
                
                waitingPlayers.Release();
                waitingPlayers = null;
            }
        }
    }
    #endregion //war ready
    
    #region ticks
    public const string tokenTick = "tick";
    public const string tokenTargetTick = "targetTick";
    public const string tokenTickInfos = "tickInfos";
    public const string tokenItemInfos = "itemInfos";
    public const string tokenStrategyCMDInfos = "strategyCMDInfos";
    public const string tokenWBMovementInfos = "warBaseMovementInfos";
    private void BroadcastTickInfosMsg(long targetTick, Hashtable tickInfos)
    {
        Hashtable msgTable = new Hashtable();

        msgTable.Add(tokenTargetTick, targetTick);
        msgTable.Add(tokenTickInfos, tickInfos);

        NetController.Instance.BroadcastMsg(NetMessage.BROADCAST_TICK_INFOS, msgTable);
    }

    private void UpdatePlayerTickInfos(int playerId, long tick, Hashtable infos)
    {
        if(tick <= lockedTick)
        {
            //上移的tick, 以time machine为主, 不需要check
            return;
        }

        // Accepts only ticks above lockedTick and at most lockedTick + targetTickOffset: with
        // lockedTick 13 that is 14 through 18, so a client at tick 10 filing for 15 is kept.
        if(infos == null || tick > lockedTick + targetTickOffset)
        {
            return;
        }
        
        TickInfos tickInfos = null;

        // Players filing for the same tick share one entry, and their lists are appended together.
        if(tickInfosDict.ContainsKey(tick))
        {
            tickInfos = tickInfosDict[tick];
        }
        else
        {
            tickInfos = new TickInfos();
            tickInfosDict.Add(tick, tickInfos);
        }

        tickInfos.UpdateItemInfos(infos[tokenItemInfos] as ArrayList);
        
        tickInfos.UpdateStrategyCMDInfos(infos[tokenStrategyCMDInfos] as ArrayList);

        tickInfos.UpdateWBMovementInfos(infos[tokenWBMovementInfos] as ArrayList);
    }

    private void NotifyTickInfosMsgHandler(object msgObj)
    {
        Hashtable tickInfos = msgObj as Hashtable;
        if (tickInfos == null)
        {
            return;
        }

        long tick = Convert.ToInt64(tickInfos[tokenTick]);
        // Inputs reported at tick t are scheduled for t + 5, and the tick key is removed so only
        // the info lists remain.
        long targetTick = tick + targetTickOffset;

        tickInfos.Remove(tokenTick);

        int playerId = NetController.Instance.CurNetInfos.LastMsgSenderId;

        UpdatePlayerTickInfos(playerId, targetTick, tickInfos);
    }
    #endregion //tick
#endregion  //MsgHandlers

    #region Private tick infos class
    /// <summary>
    /// Accumulates the inputs of every player for one tick; its lists only grow until the entry is
    /// removed.
    /// </summary>
    private class TickInfos
    {
        private ArrayList itemInfos;

        private ArrayList strategyCMDInfos;

        private ArrayList warBaseMovementInfos;

        public TickInfos()
        {
            itemInfos = new ArrayList();
            strategyCMDInfos = new ArrayList();
            warBaseMovementInfos = new ArrayList();
        }

        public void UpdateItemInfos(ArrayList items)
        {
            // A player that sends no items for this tick leaves the list as it is.
            if (items == null)
            {
                return;
            }

            for(int i=0; i<items.Count; i++)
            {
                this.itemInfos.Add(items[i]);
            }
        }

        public void UpdateStrategyCMDInfos(ArrayList strategyCMDs)
        {
            if (strategyCMDs == null)
            {
                return;
            }

            for (int i = 0; i < strategyCMDs.Count; i++)
            {
                this.strategyCMDInfos.Add(strategyCMDs[i]);
            }
        }

        public void UpdateWBMovementInfos(ArrayList wbMovementInfos)
        {
            if (wbMovementInfos == null)
            {
                return;
            }

            for (int i = 0; i < wbMovementInfos.Count; i++)
            {
                this.warBaseMovementInfos.Add(wbMovementInfos[i]);
            }
        }

        /// <summary>
        /// Puts the live lists into the table rather than copies of them.
        /// </summary>
        public Hashtable SerializeToHashtable()
        {
            Hashtable result = new Hashtable();

            result.Add(tokenItemInfos, itemInfos);
            result.Add(tokenStrategyCMDInfos, strategyCMDInfos);
            result.Add(tokenWBMovementInfos, warBaseMovementInfos);

            return result;
        }
    }
    #endregion  //Private tick infos class
}
