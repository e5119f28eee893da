/*
 * Binds a player item to a WarBase and switches that base's controlled flag through a small ticked
 * state machine. After init, ITEM_ACTIVE puts the item into waiting-controlled; selection moves it
 * to being-controlled and unselection moves it back, and each state's start handler calls
 * SetControlled with true or false. LoadDatas fixes one unit at zero cost. SetHandledWarBase
 * supplies the base, takes its icon name from the base data and loads the UI; if either controlled
 * state starts before that call, handledWarBase is still null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using FSM_STATE = FSMState;
using FSM_EVENT = FSMEvent;

public class PlayerItem_WarBase : PlayerItem {

    // WarBase 的 数据和状态机，由WarBase自己获取和运行，PlayerItem_WarBase 只监听 WarBase 的数据和切换状态机
    // 所以导致PlayerItem 和 WarBase 的信息不能互相共享【两者的Update执行顺序不一样】
    // PlayerItem 中只保留 当前的 WarBase 的Quality 信息，用于更新 UI

    private WarBase handledWarBase = null;


    public PlayerItem_WarBase(int itemId, int playerId, PlayerItemType itemType)
        : base(itemId, string.Empty, playerId, itemType, null) 
    {
        
    }

    protected override void LoadDatas(Hashtable options)
    {
        // Options are ignored and base.LoadDatas is not called; only units and cost are set.
        units = 1;
        cmdPointCost = 0;
    }
    // 初始化 状态机
    protected override void InitFSMMachine()
    {
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> dicTransform = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicStart = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicUpdate = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine_TM.StateFunc_TM> dicUpdate_TM = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicEnd = new Dictionary<FSMState, FSMMachine.StateFunc>();


        // ITEM_ACTIVE leads to waiting-controlled, whose start handler needs handledWarBase.
        dicTransform.Add(FSM_STATE.ITEM_INIT, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_ACTIVE, FSM_STATE.ITEM_WAITING_CONTROLLED},
        });

        dicTransform.Add(FSM_STATE.ITEM_BEING_CONTROLLED, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_UNSELECTED, FSM_STATE.ITEM_WAITING_CONTROLLED},
            { FSM_EVENT.ITEM_RESET, FSM_STATE.ITEM_WAITING_CMD},
        });

        // Selection hands control to the base; OnBeingControlled_Start sets it true.
        dicTransform.Add(FSM_STATE.ITEM_WAITING_CONTROLLED, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_SELECTED, FSM_STATE.ITEM_BEING_CONTROLLED },
            { FSM_EVENT.ITEM_RESET, FSM_STATE.ITEM_WAITING_CMD},
        });

        // start 
        dicStart.Add(FSM_STATE.ITEM_INIT, this.OnInit_Start);

        dicStart.Add(FSM_STATE.ITEM_BEING_CONTROLLED, this.OnBeingControlled_Start);
        dicStart.Add(FSM_STATE.ITEM_WAITING_CONTROLLED, this.OnWaitingControlled_Start);


        // update
        dicUpdate.Add(FSM_STATE.ITEM_INIT, this.OnInit_Update);

        dicUpdate.Add(FSM_STATE.ITEM_BEING_CONTROLLED, this.OnBeingControlled_Update);
        dicUpdate.Add(FSM_STATE.ITEM_WAITING_CONTROLLED, this.OnWaitingControlled_Update);


        // update per tick
        dicUpdate_TM.Add(FSM_STATE.ITEM_INIT, this.OnInit_Update_PerTick);

        dicUpdate_TM.Add(FSM_STATE.ITEM_BEING_CONTROLLED, this.OnBeingControlled_Update_PerTick);
        dicUpdate_TM.Add(FSM_STATE.ITEM_WAITING_CONTROLLED, this.OnWaitingControlled_Update_PerTick);


        // end
        dicEnd.Add(FSM_STATE.ITEM_INIT, this.OnInit_End);

        dicEnd.Add(FSM_STATE.ITEM_BEING_CONTROLLED, this.OnBeingControlled_End);
        dicEnd.Add(FSM_STATE.ITEM_WAITING_CONTROLLED, this.OnWaitingControlled_End);


        FSM_STATE initState = FSM_STATE.ITEM_INIT;

        fsmMachine = new FSMMachine_TM(dicTransform, dicStart, dicUpdate, dicUpdate_TM, dicEnd, initState);
    }


    /// <summary>
    /// Sets the flag on entering the state; the flag is cleared when OnWaitingControlled_Start runs
    /// on unselection.
    /// </summary>
    private void OnBeingControlled_Start()
    {
        handledWarBase.SetControlled(true);
    }
    private void OnBeingControlled_Update()
    { }
    private void OnBeingControlled_Update_PerTick(long tick)
    { 
    }
    private void OnBeingControlled_End()
    { }
    /// <summary>
    /// Also runs right after init, so the base starts out uncontrolled.
    /// </summary>
    private void OnWaitingControlled_Start()
    {
        handledWarBase.SetControlled(false);
    }
    private void OnWaitingControlled_Update()
    { }
    private void OnWaitingControlled_Update_PerTick(long tick)
    {
    }
    private void OnWaitingControlled_End()
    { }



    // 加载 UI 源数据
    protected override void LoadUISource()
    {
        uiWarWnd = UIManager.Instance.GetWindow("UIWar") as UIWar;
        itemBtnCtrl = uiWarWnd.GetWBItemBtnByItemId(this.itemId, this.iconName, this.cmdPointCost, myPlayer.IsPlayer);

        // The button is activated as soon as it is loaded, here rather than when init ends.
        UpdateUIActive(true);
    }


    // 外界调用的处理函数
    public void SetHandledWarBase(WarBase warBase)
    {
        handledWarBase = warBase;
        // The icon name is the name of the base's MType value and must be set before LoadUISource
        // passes it to the button.
        this.iconName = warBase.Data.MType.ToString();

        LoadUISource();
    }
}
