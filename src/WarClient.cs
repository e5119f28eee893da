/*
 * Client side of the pre-battle handshake, in an offline and an online form built on a shared
 * WarItem base. Offline goes straight to showing the pre-war infos when the ready state is
 * entered. Online listens for the load broadcast from construction, and sets isWarLoadTime when
 * that broadcast arrives. On entering the ready state it swaps that listener for the start
 * listener and tells the server it is ready. The start handler turns the server's relative delay
 * into a local Time.time deadline and seeds the tick manager's locked tick.
 */
using UnityEngine;
using System.Collections;
using System;
using MFrame.Utilities;

public class WarClient: WarItem
{
    protected bool isWarLoadTime = false;

    public WarClient() 
        : base()
    {   
    }

    public bool IsWarLoadTime
    {
        get
        {
            return isWarLoadTime;
        }
    }
}

public class WarClient_Offline: WarClient
{
    public WarClient_Offline()
        : base()
    {
    }

    public override void Reset()
    {
        base.Reset();
    }

    public override void WarReady_Enter()
    {
        WarManager.Instance.TryToShowBeforeWarInfos();
    }
}

public class WarClient_Online: WarClient
{
    public WarClient_Online()
        : base()
    {
        RegisterMsgHandlers_BeforeWarReady();
    }

    public override void Reset()
    {
        base.Reset();        
    }

    public override void WarReady_Enter()
    {
        UnregisterMsgHandlers_BeforeWarReady();

        // Registered before NOTIFY_WAR_READY goes out, so the start broadcast that the notice
        // leads to finds a handler.
        NetDispatcher.GetInstance().RegistHandler(NetMessage.BROADCAST_WAR_START, BroadcastWarStartMsgHandler);
        NetController.Instance.SendMsgToServer(NetMessage.NOTIFY_WAR_READY, null);  
    }

    public override void WarReady_Exit()
    {
        NetDispatcher.GetInstance().UnregistHandler(NetMessage.BROADCAST_WAR_START, BroadcastWarStartMsgHandler);
    }

#region BeforeWarReady, WarReadyState时的消息处理逻辑
    private void RegisterMsgHandlers_BeforeWarReady()
    {
        NetDispatcher.GetInstance().RegistHandler(NetMessage.BROADCAST_WAR_LOAD, BroadcastWarLoadMsgHandler);   
    }

    private void UnregisterMsgHandlers_BeforeWarReady()
    {
        NetDispatcher.GetInstance().UnregistHandler(NetMessage.BROADCAST_WAR_LOAD, BroadcastWarLoadMsgHandler); 
    }

    private void BroadcastWarLoadMsgHandler(object msgObj)
    {
        Hashtable msgTable = msgObj as Hashtable;

        // The host skips this because the server built the list from this same PlayerMgr.
        if(!NetController.Instance.IsServer)
        {
            ArrayList allPlayerInfos = msgTable[WarServer.tokenPlayerInfosList] as ArrayList;
            WarInfos.Instance.PlayerMgr.ResetPlayerInfos(allPlayerInfos);
        }

        isWarLoadTime = true;
    }

    private void BroadcastWarStartMsgHandler(object msgObj)
    {
        Hashtable msgTable = msgObj as Hashtable;

        WarManager warManager = WarManager.Instance;
        double lastTransTime = NetController.Instance.CurNetInfos.LastMsgTransitionTime;

        int startWarAfterMilliSecs = Convert.ToInt32(msgTable[WarServer.tokenStartWarAfterMillSecs]);
        
        // The delay in seconds, minus the message's transit time, is shifted onto Time.time: 3000
        // ms, 0.2 s of transit and a Time.time of 10 give 12.8.
        float startWarTime = Convert.ToSingle((startWarAfterMilliSecs / 1000d) - lastTransTime + Time.time);
        warManager.SetWarStartTime(startWarTime);

        //初始化锁定的tick
        long initLockedTick = Convert.ToInt64(msgTable[WarServer.tokenInitLockedTick]);
        TickManager.Instance.SetInitLockedTick(initLockedTick);
        
        warManager.SetWarWaitToStart();
    }
#endregion  //BeforeWarReady
}
