/*
 * Lets a player deploy a troop type into a row chosen on screen, driven by a ticked state machine
 * whose transitions depend on whether this item is controlled. LoadDatas reads the troop type and
 * unit count, and OnInit_Start registers that type with the troops manager and, for controlled
 * items, loads the UI button. While selected, input is registered; ProcessInput turns a screen
 * position into a row and broadcasts it through the item manager. Process takes the row from the
 * infos it receives, stores it and fires ITEM_CMD_PROCESS, whose start handler creates the troop
 * and routes to failed, selected or waiting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using FSM_STATE = FSMState;
using FSM_EVENT = FSMEvent;

public class PlayerItem_Troop : PlayerItem
{
    /// <summary>
    /// Parsed once in LoadDatas and reused both to register the type at init and for every troop
    /// creation.
    /// </summary>
    private TroopType pendingTroopType;

    /// <summary>
    /// Written by Process just before ITEM_CMD_PROCESS fires; OnCMDProcessing_Start reads it, so it
    /// always holds the row from the latest input.
    /// </summary>
    private int pendingRow;

    public PlayerItem_Troop(int itemId, string typeId, int playerId, PlayerItemType itemType, Hashtable itemTypeOptions)
        :base(itemId, typeId, playerId, itemType, itemTypeOptions)
    {
       
    }

    // 读取 角色相关的 配置数据
    protected override void LoadDatas(Hashtable options)
    {
        base.LoadDatas(options);

        // Copies the reinforcement flag at load time; ProcessInput reads
        // warManager.EnableReinforce again on each input.
        enableUI = warManager.EnableReinforce;

        // Enum.Parse throws if "troopType" is missing or is not a member name of TroopType.
        pendingTroopType = (TroopType)Enum.Parse(typeof(TroopType), options["troopType"] as string);
        // Convert.ToInt32 returns 0 for a missing "units" entry.
        units = Convert.ToInt32(options["units"]);
    }

    // 初始化 状态机
    protected override void InitFSMMachine()
    {
        // isControlled picks between two transition tables; only the controlled one has a selected
        // state.
        if (isControlled)
        {
            InitFSMMachine_IsMine();
        }
        else
        {
            InitFSMMachine_IsNotMine();
        }
    }

    // 初始化 我的 状态机
    private void InitFSMMachine_IsMine()
    {
        // Five tables: transitions, then start, update, per-tick and end handlers; every state
        // added below gets an entry in each of the four handler tables.
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> dicTransform = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicStart = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicUpdate = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine_TM.StateFunc_TM> dicUpdate_TM = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicEnd = new Dictionary<FSMState, FSMMachine.StateFunc>();

        dicTransform.Add(FSM_STATE.ITEM_INIT, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_ACTIVE, FSM_STATE.ITEM_WAITING_CMD },
        });

        // From waiting, a controlled item either gets selected for input or receives a broadcast
        // command to process.
        dicTransform.Add(FSM_STATE.ITEM_WAITING_CMD, new Dictionary<FSMEvent, FSMState>
        {      
            { FSM_EVENT.ITEM_SELECTED, FSM_STATE.ITEM_SELECTED },        
            { FSM_EVENT.ITEM_CMD_PROCESS, FSM_STATE.ITEM_CMD_PROCESSING },
        });

        dicTransform.Add(FSM_STATE.ITEM_SELECTED, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_UNSELECTED, FSM_STATE.ITEM_WAITING_CMD },
            { FSM_EVENT.ITEM_CMD_PROCESS, FSM_STATE.ITEM_CMD_PROCESSING },
        });

        // A failure leaves either by ITEM_RESET back to waiting or by ITEM_SELECTED when
        // OnFailed_Start finds this item still selected.
        dicTransform.Add(FSM_STATE.ITEM_FAILED, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_RESET, FSM_STATE.ITEM_WAITING_CMD },
            { FSM_EVENT.ITEM_SELECTED, FSM_STATE.ITEM_SELECTED },
        });

        // All three events out of this state are fired from OnCMDProcessing_Start, so processing
        // finishes within its start handler.
        dicTransform.Add(FSM_STATE.ITEM_CMD_PROCESSING, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_SELECTED, FSM_STATE.ITEM_SELECTED },
            { FSM_EVENT.ITEM_CMD_PROCESSED, FSM_STATE.ITEM_WAITING_CMD },
            { FSM_EVENT.ITEM_FAILED, FSM_STATE.ITEM_FAILED },
        });


        // start 
        dicStart.Add(FSM_STATE.ITEM_INIT, this.OnInit_Start);

        dicStart.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_Start);

        dicStart.Add(FSM_STATE.ITEM_SELECTED, this.OnSelected_Start);

        dicStart.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_Start);

        dicStart.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_Start);


        // update
        dicUpdate.Add(FSM_STATE.ITEM_INIT, this.OnInit_Update);

        dicUpdate.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_Update);

        dicUpdate.Add(FSM_STATE.ITEM_SELECTED, this.OnSelected_Update);

        dicUpdate.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_Update);

        dicUpdate.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_Update);


        // update per tick
        dicUpdate_TM.Add(FSM_STATE.ITEM_INIT, this.OnInit_Update_PerTick);

        dicUpdate_TM.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_Update_PerTick);

        dicUpdate_TM.Add(FSM_STATE.ITEM_SELECTED, this.OnSelected_Update_PerTick);

        dicUpdate_TM.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_Update_PerTick);

        dicUpdate_TM.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_Update_PerTick_IsMine);


        // end
        dicEnd.Add(FSM_STATE.ITEM_INIT, this.OnInit_End);

        dicEnd.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_End);

        dicEnd.Add(FSM_STATE.ITEM_SELECTED, this.OnSelected_End);

        dicEnd.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_End);

        dicEnd.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_End);

        FSM_STATE initState = FSM_STATE.ITEM_INIT;

        // The machine starts in ITEM_INIT and needs ITEM_ACTIVE to reach ITEM_WAITING_CMD.
        fsmMachine = new FSMMachine_TM(dicTransform, dicStart, dicUpdate, dicUpdate_TM, dicEnd, initState);
    }


    // 初始化 不是我的 状态机
    private void InitFSMMachine_IsNotMine()
    {
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> dicTransform = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicStart = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicUpdate = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine_TM.StateFunc_TM> dicUpdate_TM = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        Dictionary<FSMState, FSMMachine.StateFunc> dicEnd = new Dictionary<FSMState, FSMMachine.StateFunc>();


        dicTransform.Add(FSM_STATE.ITEM_INIT, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_ACTIVE, FSM_STATE.ITEM_WAITING_CMD },
        });

        // Without ITEM_SELECTED here, an uncontrolled item only ever moves on a broadcast command.
        dicTransform.Add(FSM_STATE.ITEM_WAITING_CMD, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_CMD_PROCESS, FSM_STATE.ITEM_CMD_PROCESSING },
        });

        // There is no selected state here. OnCMDProcessing_Start sends ITEM_CMD_PROCESSED for this
        // item after success, and OnFailed_Start gives ITEM_SELECTED only when this item is the
        // selected one.
        dicTransform.Add(FSM_STATE.ITEM_CMD_PROCESSING, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_CMD_PROCESSED, FSM_STATE.ITEM_WAITING_CMD },
            { FSM_EVENT.ITEM_FAILED, FSM_STATE.ITEM_FAILED },
        });

        // The only way out of failure for an uncontrolled item is ITEM_RESET.
        dicTransform.Add(FSM_STATE.ITEM_FAILED, new Dictionary<FSMEvent, FSMState>
        {
            { FSM_EVENT.ITEM_RESET, FSM_STATE.ITEM_WAITING_CMD },
        });

        // start
        dicStart.Add(FSM_STATE.ITEM_INIT, this.OnInit_Start);

        dicStart.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_Start);

        dicStart.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_Start);

        dicStart.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_Start);

        // update 
        dicUpdate.Add(FSM_STATE.ITEM_INIT, this.OnInit_Update);

        dicUpdate.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_Update);

        dicUpdate.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_Update);

        dicUpdate.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_Update);

        // update per tick
        dicUpdate_TM.Add(FSM_STATE.ITEM_INIT, this.OnInit_Update_PerTick);

        dicUpdate_TM.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_Update_PerTick);

        dicUpdate_TM.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_Update_PerTick_IsNotMine);

        dicUpdate_TM.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_Update_PerTick);

        // end
        dicEnd.Add(FSM_STATE.ITEM_INIT, this.OnInit_End);

        dicEnd.Add(FSM_STATE.ITEM_WAITING_CMD, this.OnWaitingCMD_End);

        dicEnd.Add(FSM_STATE.ITEM_CMD_PROCESSING, this.OnCMDProcessing_End);

        dicEnd.Add(FSM_STATE.ITEM_FAILED, this.OnFailed_End);

        FSM_STATE initState = FSM_STATE.ITEM_INIT;

        fsmMachine = new FSMMachine_TM(dicTransform, dicStart, dicUpdate, dicUpdate_TM, dicEnd, initState);
    }



    // Init 
    protected override void OnInit_Start()
    {
        // Runs for controlled and uncontrolled items alike, so each side's troop type is
        // registered before any command.
        troopsManager.RegisterTroopType(pendingTroopType, myPlayer.IsPlayer, playerId);

        if (isControlled)
        {
            LoadUISource();
        }
    }
    protected override void OnInit_End()
    {
        // LoadUISource ran in OnInit_Start, so the button exists by the time it is shown here.
        if (isControlled)
            UpdateUIActive(true);
    }


    // WaitingCMD
    private void OnWaitingCMD_Start()
    {

    }
    private void OnWaitingCMD_Update()
    {

    }
    private void OnWaitingCMD_Update_PerTick(long tick)
    {

    }
    private void OnWaitingCMD_End()
    {

    }


    // Selected
    private void OnSelected_Start()
    {
        // Input is only handled while selected; OnSelected_End unregisters it, so every exit from
        // this state, including into processing, stops input.
        RegisterInputProcesser();
    }
    private void OnSelected_Update()
    {

    }
    private void OnSelected_Update_PerTick(long tick)
    {

    }
    private void OnSelected_End()
    {
        UnRegisterInputProcesser();
    }



    // CMD Processing
    private void OnCMDProcessing_Start()
    {
        // 判断是否可以创建
        if (scoreManager.CheckCommandPoint(myPlayer.IsPlayer, cmdPointCost))
        {
            // 可以创建，实例化 Troop
            WarPlayer warPlayer = playerMgr.GetWarPlayerByPlayerId(playerId);
            // A player id with no war player gives INVALID_PLAYER.
            if (warPlayer != null)
            {
                // Points are checked first but spent only when CreateTroop returns NONE, so a
                // failed creation costs nothing.
                processError = troopsManager.CreateTroop(playerId, warPlayer.IsPlayer, pendingTroopType, pendingRow, units);
                if (processError == ErrorType.NONE)
                    scoreManager.TryToUseCommandPoint(myPlayer.IsPlayer, cmdPointCost);
            }
            else
                processError = ErrorType.INVALID_PLAYER;
            
        }
        else
        {          
            // Not enough points skips creation entirely.
            processError = ErrorType.NOT_ENOUGH_CMD_POINT;
        }

        // 创建失败
        if (processError != ErrorType.NONE)
        { 
            // Returning right after the event keeps the success routing below from firing a second
            // event.
            fsmMachine.OnEvent(FSM_EVENT.ITEM_FAILED);
            return; 
        }
           

        // 创建成功
        // 不是受控的
        if (!isControlled)
        {
            // Uncontrolled items have no selected state, so success sends them straight back to
            // waiting; controlled items go back to ITEM_SELECTED if they are still the current
            // selection, which registers input again, and otherwise to waiting.
            fsmMachine.OnEvent(FSM_EVENT.ITEM_CMD_PROCESSED);
            return;
        }

        // 是当前受控角色
        if (itemManager.CurSelectedItemId == itemId)        
            fsmMachine.OnEvent(FSM_EVENT.ITEM_SELECTED);
        
        // 非当前受控角色
        else        
            fsmMachine.OnEvent(FSM_EVENT.ITEM_CMD_PROCESSED);
        
    }
    private void OnCMDProcessing_Update()
    {

    }
    private void OnCMDProcessing_Update_PerTick_IsNotMine(long tick)
    {

    }
    private void OnCMDProcessing_Update_PerTick_IsMine(long tick)
    {
        
    }
    private void OnCMDProcessing_End()
    {

    }



    // Failed
    private void OnFailed_Start()
    {
        // The error is shown before routing, on both branches.
        ShowErrorInfos();

        // 是当前受控角色
        if (itemManager.CurSelectedItemId == itemId)
            fsmMachine.OnEvent(FSM_EVENT.ITEM_SELECTED);
        
        else
            Reset();               
     
    }
    private void OnFailed_Update()
    {

    }
    private void OnFailed_Update_PerTick(long tick)
    {

    }
    private void OnFailed_End()
    {

    }
   

    // 以下为功能性的 虚函数
    // 加载 UI 源数据
    protected override void LoadUISource()
    {
        // The as cast yields null if "UIWar" is not a UIWar window.
        uiWarWnd = UIManager.Instance.GetWindow("UIWar") as UIWar;

        // The button shows this item's icon, cost and unit count for the given side.
        itemBtnCtrl = uiWarWnd.GetTroopBtnByItemId(this.itemId, this.iconName, this.cmdPointCost, units, myPlayer.IsPlayer);
    }
    // 处理输入
    protected override bool ProcessInput(Vector3 screenPos)
    {
        WarUtils.WarPos warPos = new WarUtils.WarPos();
        // Returns false only when the screen point does not map into the scene; a mapped point
        // counts as handled even when reinforcements are disabled and nothing is broadcast.
        if (curWarScene.ConvertScreenPosToScenePos(screenPos.x, screenPos.y, ref warPos))
        {
            if (!warManager.EnableReinforce)
            {
                uiManager.ShowWarning("We have not any reinforcements!");
                return true;
            }

            // Process reads back the "row" key of this table.
            Hashtable hsInfos = new Hashtable();
            hsInfos.Add("itemId", itemId);
            hsInfos.Add("row", warPos.Row);

            // 广播出去
            itemManager.NotifyItemInfos(hsInfos);

            return true;
        }

        return false;
    }
    // 响应输入处理结果
    public override void Process(Hashtable infos)
    {
        // Stored before the event because OnCMDProcessing_Start reads pendingRow.
        pendingRow = Convert.ToInt32(infos["row"]);
       
        fsmMachine.OnEvent(FSM_EVENT.ITEM_CMD_PROCESS);
    }
    // 每个UI_Tick时，刷新 ItemUI
    public override void UpdateUI_PerTick()
    {
        // Only controlled items call LoadUISource, so others have no button and skip this.
        if (itemBtnCtrl == null)
            return;

        itemBtnCtrl.UpdateCommandPoint(cmdPointCost);
        // Enabled only when both checks pass: for example with a cost of 3 and 2 points the button
        // is disabled even if there is enough battle space for the units.
        UpdateUIEnable(scoreManager.CheckCommandPoint(myPlayer.IsPlayer, cmdPointCost) && troopsManager.CheckHaveEnoughBattleSpace(this.myPlayer.IsPlayer, units));
    }
}
