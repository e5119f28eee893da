/*
 * Takes a strategy item from setup, through placement, to command processing and then to control
 * of the strategy it creates. LoadDatas reads the strategy type and saves the command-point cost.
 * InitFSMMachine picks one of two transition tables, depending on whether the item is controlled
 * locally. While the item is selected, screen input builds a pooled preview object, clamps it
 * inside the war scene and reports the clamped cell upward. Process stores the command payload and
 * fires the processing event. Its start handler spends points only when creation succeeds, clears
 * the payload, and routes the machine to a control, hold-on or failed state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A strategy-producing player item. Each instance holds at most one pending payload, one preview
/// object and one handled strategy id at a time.
/// </summary>
public class PlayerItem_Strategy : PlayerItem
{
    #region Data
    // 战略类型
    Hashtable pendingInfos;
    /// <summary>
    /// Parsed from the "strategyType" option in LoadDatas. It is used to register the type, to look
    /// up its data for the preview and pooling, and to create the strategy.
    /// </summary>
    StrategyType pendingStrategyType;

    // 内部状态
    int handlingStrategyId;

    /// <summary>
    /// Preview object borrowed from the object manager by CreateStrategyObj. It is handed to
    /// CreateStrategy when present, then dropped on success or returned to the pool on failure or
    /// destroy.
    /// </summary>
    GameObject strategyObj;

    // Ctrl组件
    StrategyCtrlBtnCtrl strategyBtnCtrl;

    // 临时数值存储数据
    int originCMDPointCost;
    #endregion

    #region Functions
    public PlayerItem_Strategy(int itemId, string typeId, int playerId, PlayerItemType itemType, Hashtable itemTypeOptions) : base(itemId, typeId, playerId, itemType, itemTypeOptions)
    {

    }

    protected override void LoadDatas(Hashtable options)
    {
        base.LoadDatas(options);
        // Enum.Parse throws if the option is missing or names no StrategyType member, so the
        // options must carry a valid name.
        this.pendingStrategyType = (StrategyType)System.Enum.Parse(typeof(StrategyType), (options["strategyType"] as string));

        this.units = 1;
        this.handlingStrategyId = -1;
        // Captured after the base call, so the saved value reflects cmdPointCost as it stands once
        // base loading has run.
        this.originCMDPointCost = this.cmdPointCost;
    }

    protected override void InitFSMMachine()
    {
        // Local items get the table with selection and control states. Other players' items get a
        // shorter table that parks in ITEM_HOLD_ON after a processed command.
        if(this.isControlled)
            this.InitFSMMachine_IsMine();
        else
            this.InitFSMMachine_IsNotMine();
    }

    // 自己的控制物
    private void InitFSMMachine_IsMine()
    {
        // Five tables feed FSMMachine_TM: event transitions per state, then start, update,
        // per-tick update and end handlers. Every state in the transition table is registered in
        // all four handler tables.
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateTransDict = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>();
        Dictionary<FSMState, FSMMachine.StateFunc> stateStartFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine.StateFunc> stateUpdateFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine_TM.StateFunc_TM> stateUpdateFuncDict_TM = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        Dictionary<FSMState, FSMMachine.StateFunc> stateEndFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();

        stateTransDict.Add(
            FSMState.ITEM_INIT,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_ACTIVE, FSMState.ITEM_WAITING_CMD},
            }
        );

        // From WAITING_CMD the item can either be selected to take input, or go straight to
        // processing when a command arrives through Process.
        stateTransDict.Add(
            FSMState.ITEM_WAITING_CMD,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_SELECTED, FSMState.ITEM_SELECTED},
                {FSMEvent.ITEM_CMD_PROCESS, FSMState.ITEM_CMD_PROCESSING},
            }
        );

        stateTransDict.Add(
            FSMState.ITEM_SELECTED,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_UNSELECTED, FSMState.ITEM_WAITING_CMD},
                {FSMEvent.ITEM_CMD_PROCESS, FSMState.ITEM_CMD_PROCESSING}
            }
        );

        // FAILED can go to SELECTED, which OnFailed_Start uses to keep a currently selected item
        // ready for another target.
        stateTransDict.Add(
            FSMState.ITEM_FAILED,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_RESET, FSMState.ITEM_WAITING_CMD},
                {FSMEvent.ITEM_SELECTED, FSMState.ITEM_SELECTED},
            }
        );

        // Processing exits through the selection events sent by OnCMDProcessing_Start after a
        // success: selected leads to direct control of the new strategy, and unselected leads to
        // waiting control.
        stateTransDict.Add(
            FSMState.ITEM_CMD_PROCESSING,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_SELECTED, FSMState.ITEM_BEING_CONTROLLED},
                {FSMEvent.ITEM_UNSELECTED, FSMState.ITEM_WAITING_CONTROLLED},
                {FSMEvent.ITEM_FAILED, FSMState.ITEM_FAILED},
            }
        );

        stateTransDict.Add(
            FSMState.ITEM_BEING_CONTROLLED,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_UNSELECTED, FSMState.ITEM_WAITING_CONTROLLED},
                {FSMEvent.ITEM_RESET, FSMState.ITEM_WAITING_CMD},
            }
        );

        // WAITING_CONTROLLED and BEING_CONTROLLED swap on selection events, and only ITEM_RESET
        // takes the item back to waiting for a command.
        stateTransDict.Add(
            FSMState.ITEM_WAITING_CONTROLLED,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_SELECTED, FSMState.ITEM_BEING_CONTROLLED},
                {FSMEvent.ITEM_RESET, FSMState.ITEM_WAITING_CMD},
            }
        );

        stateStartFuncDict.Add(FSMState.ITEM_INIT, OnInit_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_INIT, OnInit_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_INIT, OnInit_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_INIT, OnInit_End);

        stateStartFuncDict.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_Start_IsMine);
        stateUpdateFuncDict.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_End);

        stateStartFuncDict.Add(FSMState.ITEM_SELECTED, OnSelected_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_SELECTED, OnSelected_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_SELECTED, OnSelected_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_SELECTED, OnSelected_End);

        stateStartFuncDict.Add(FSMState.ITEM_FAILED, OnFailed_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_FAILED, OnFailed_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_FAILED, OnFailed_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_FAILED, OnFailed_End);

        stateStartFuncDict.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_Update_PerTick_IsMine);
        stateEndFuncDict.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_End);

        stateStartFuncDict.Add(FSMState.ITEM_BEING_CONTROLLED, OnBeingControlled_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_BEING_CONTROLLED, OnBeingControlled_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_BEING_CONTROLLED, OnBeingControlled_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_BEING_CONTROLLED, OnBeingControlled_End);

        stateStartFuncDict.Add(FSMState.ITEM_WAITING_CONTROLLED, OnWaitingControlled_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_WAITING_CONTROLLED, OnWaitingControlled_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_WAITING_CONTROLLED, OnWaitingControlled_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_WAITING_CONTROLLED, OnWaitingControlled_End);

        // The machine starts in ITEM_INIT, and ITEM_ACTIVE is the only event that leaves it.
        FSMState initState = FSMState.ITEM_INIT;
        this.fsmMachine = new FSMMachine_TM(
            stateTransDict, stateStartFuncDict, stateUpdateFuncDict,
            stateUpdateFuncDict_TM, stateEndFuncDict, initState);
    }

    // 非自己的控制物
    private void InitFSMMachine_IsNotMine()
    {
        // Same five tables as the local version, but without selection and control states.
        // OnSelected_Start, the only place input is registered, is not used here.
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateTransDict = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>();
        Dictionary<FSMState, FSMMachine.StateFunc> stateStartFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine.StateFunc> stateUpdateFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine_TM.StateFunc_TM> stateUpdateFuncDict_TM = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        Dictionary<FSMState, FSMMachine.StateFunc> stateEndFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();

        stateTransDict.Add(
            FSMState.ITEM_INIT,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_ACTIVE, FSMState.ITEM_WAITING_CMD},
            }
        );

        stateTransDict.Add(
            FSMState.ITEM_WAITING_CMD,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_CMD_PROCESS, FSMState.ITEM_CMD_PROCESSING},
            }
        );

        // A successful command sends ITEM_CMD_PROCESSED and parks the item in ITEM_HOLD_ON, whose
        // handlers are empty. ITEM_RESET is its only way out.
        stateTransDict.Add(
            FSMState.ITEM_CMD_PROCESSING,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_CMD_PROCESSED, FSMState.ITEM_HOLD_ON},
                {FSMEvent.ITEM_FAILED, FSMState.ITEM_FAILED},
            }
        );

        stateTransDict.Add(
            FSMState.ITEM_FAILED,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_RESET, FSMState.ITEM_WAITING_CMD},
            }
        );

        stateTransDict.Add(
            FSMState.ITEM_HOLD_ON,
            new Dictionary<FSMEvent, FSMState>()
            {
                {FSMEvent.ITEM_RESET, FSMState.ITEM_WAITING_CMD},
            }
        );

        stateStartFuncDict.Add(FSMState.ITEM_INIT, OnInit_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_INIT, OnInit_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_INIT, OnInit_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_INIT, OnInit_End);

        // Uses the variant that restores the cost and the id without touching UI, since these
        // items have no button control.
        stateStartFuncDict.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_Start_IsNotMine);
        stateUpdateFuncDict.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_WAITING_CMD, OnWaitingCMD_End);
        
        stateStartFuncDict.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_Update_PerTick_IsNotMine);
        stateEndFuncDict.Add(FSMState.ITEM_CMD_PROCESSING, OnCMDProcessing_End);
        
        stateStartFuncDict.Add(FSMState.ITEM_FAILED, OnFailed_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_FAILED, OnFailed_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_FAILED, OnFailed_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_FAILED, OnFailed_End);
        
        stateStartFuncDict.Add(FSMState.ITEM_HOLD_ON, OnHoldOn_Start);
        stateUpdateFuncDict.Add(FSMState.ITEM_HOLD_ON, OnHoldOn_Update);
        stateUpdateFuncDict_TM.Add(FSMState.ITEM_HOLD_ON, OnHoldOn_Update_PerTick);
        stateEndFuncDict.Add(FSMState.ITEM_HOLD_ON, OnHoldOn_End);

        FSMState initState = FSMState.ITEM_INIT;
        this.fsmMachine = new FSMMachine_TM(
            stateTransDict, stateStartFuncDict, stateUpdateFuncDict,
            stateUpdateFuncDict_TM, stateEndFuncDict, initState);
    }

    #region FSM State Event Functions
    // [Mine][Not Mine] ITEM_INIT
    protected override void OnInit_Start()
    {
        // Registration runs for every item whatever its owner. Only local items load the UI and
        // keep the button control.
        strategyManager.RegisterStrategyType(this.pendingStrategyType, this.playerId);
        if(this.isControlled)
        {
            this.LoadUISource();
            // The as-cast yields null if the loaded control is not a StrategyCtrlBtnCtrl; the
            // null-guarded UI hooks then do nothing.
            this.strategyBtnCtrl = this.itemBtnCtrl as StrategyCtrlBtnCtrl;
        }
    }

    // [Not Mine] ITEM_WAITING_CMD
    private void OnWaitingCMD_Start_IsNotMine()
    {
        this.cmdPointCost = this.originCMDPointCost;
        this.handlingStrategyId = -1;
    }

    // [Mine] ITEM_WAITING_CMD
    private void OnWaitingCMD_Start_IsMine()
    {
        // The UI is deactivated on returning to waiting and reactivated by OnCMDProcessing_Start
        // after a successful creation.
        this.cmdPointCost = this.originCMDPointCost;
        this.UpdateUIActive(false);
        this.handlingStrategyId = -1;
    }

    // [Mine] [Not Mine] ITEM_WAITING_CMD
    private void OnWaitingCMD_Update()
    {

    }

    // [Mine] [Not Mine] ITEM_WAITING_CMD
    private void OnWaitingCMD_Update_PerTick(long tick)
    {

    }

    // [Mine] [Not Mine] ITEM_WAITING_CMD
    private void OnWaitingCMD_End()
    {

    }

    // [Mine] ITEM_SELECTED
    private void OnSelected_Start()
    {
        // Selection starts a fresh attempt: the cost and the id are reset as on waiting, and input
        // is registered so ProcessInput can place a preview.
        this.cmdPointCost = this.originCMDPointCost;
        this.UpdateUIActive(false);
        // 手上同样只能拿住一个指令
        this.handlingStrategyId = -1;
        // 输入监听
        this.RegisterInputProcesser();
    }

    // [Mine] ITEM_SELECTED
    private void OnSelected_Update()
    {
    }

    // [Mine] ITEM_SELECTED
    private void OnSelected_Update_PerTick(long tick)
    {

    }

    // [Mine] ITEM_SELECTED
    private void OnSelected_End()
    {
        // Input stops as soon as the item leaves SELECTED, whether it was unselected or a command
        // started processing.
        this.UnRegisterInputProcesser();
    }

    // [Mine] [Not Mine] ITEM_CMD_PROCESSING
    private void OnCMDProcessing_Start()
    {
        // The points are checked first and spent only once the strategy is created.
        if(this.scoreManager.CheckCommandPoint(this.myPlayer.IsPlayer, this.cmdPointCost))
        {
            // The point check above uses myPlayer.IsPlayer, while creation looks up the war player
            // by playerId and passes that player's IsPlayer.
            WarPlayer warPlayer = this.playerMgr.GetWarPlayerByPlayerId(this.playerId);
            if (warPlayer != null)
            {
                // A preview placed by ProcessInput is passed to CreateStrategy. Without one, the
                // overload that takes no object is called.
                if(this.strategyObj != null)
                {
                    this.processError = this.strategyManager.CreateStrategy(this.playerId, warPlayer.IsPlayer, this.pendingStrategyType, this.pendingInfos,
                        ref this.handlingStrategyId, this.itemId, this.strategyObj);
                }
                else
                {
                    this.processError = this.strategyManager.CreateStrategy(this.playerId, warPlayer.IsPlayer, this.pendingStrategyType, this.pendingInfos,
                        ref this.handlingStrategyId, this.itemId);
                }
                // Points are deducted only when creation reports no error, so a failed creation
                // costs nothing.
                if (this.processError == ErrorType.NONE)
                {
                    this.scoreManager.TryToUseCommandPoint(this.myPlayer.IsPlayer, this.cmdPointCost);
                }
            }
            else
            {
                this.processError = ErrorType.INVALID_PLAYER;
            }
        }
        else
        {
            this.processError = ErrorType.NOT_ENOUGH_CMD_POINT;
        }

        // The payload is consumed once, so a later Process call must supply a new one.
        this.pendingInfos = null;
        // On failure strategyObj is left set, so OnFailed_Start can return it to the pool.
        if (this.processError != ErrorType.NONE)
        {
            this.fsmMachine.OnEvent(FSMEvent.ITEM_FAILED);
        }
        else
        {
            // On success the preview reference is dropped rather than returned, so neither
            // DestroyStrategyObj nor Destroy sends that object back to the pool afterwards.
            this.strategyObj = null;
            if (this.isControlled)
            {
                this.UpdateUIActive(true);
                // The next state depends on whether this item is the current selection. If it is,
                // the item moves to ITEM_BEING_CONTROLLED with the control zone shown; otherwise
                // it moves to ITEM_WAITING_CONTROLLED.
                if (this.itemManager.CurSelectedItemId == this.itemId)
                {
                    this.fsmMachine.OnEvent(FSMEvent.ITEM_SELECTED);
                }
                else
                {
                    this.fsmMachine.OnEvent(FSMEvent.ITEM_UNSELECTED);
                }
            }
            else
            {
                // Other players' items have no control states, so they settle in ITEM_HOLD_ON.
                this.fsmMachine.OnEvent(FSMEvent.ITEM_CMD_PROCESSED);
            }
        }
    }

    // [Mine] [Not Mine] ITEM_CMD_PROCESSING
    private void OnCMDProcessing_Update()
    {

    }

    // [Not Mine] ITEM_CMD_PROCESSING
    private void OnCMDProcessing_Update_PerTick_IsNotMine(long tick)
    {

    }

    // [Mine] ITEM_CMD_PROCESSING
    private void OnCMDProcessing_Update_PerTick_IsMine(long tick)
    {

    }

    // [Mine] [Not Mine] ITEM_CMD_PROCESSING
    private void OnCMDProcessing_End()
    {

    }

    // [Mine] [Not Mine] ITEM_FAILED
    private void OnFailed_Start()
    {
        // A rejected preview goes back to the pool before the errors are shown.
        this.DestroyStrategyObj();
        this.ShowErrorInfos();
        // If this item is still the current selection, ITEM_SELECTED moves it back to SELECTED so
        // a new target can be placed; otherwise the base Reset is called.
        if (this.itemManager.CurSelectedItemId == this.itemId)
        {
            this.fsmMachine.OnEvent(FSMEvent.ITEM_SELECTED);
        }
        else
        {
            this.Reset();
        }
    }

    // [Mine] [Not Mine] ITEM_FAILED
    private void OnFailed_Update()
    {
    }

    // [Mine] [Not Mine] ITEM_FAILED
    private void OnFailed_Update_PerTick(long tick)
    {

    }

    // [Mine] [Not Mine] ITEM_FAILED
    private void OnFailed_End()
    {

    }

    // [Not Mine] ITEM_HOLD_ON
    private void OnHoldOn_Start()
    {

    }

    // [Not Mine] ITEM_HOLD_ON
    private void OnHoldOn_Update()
    {

    }

    // [Not Mine] ITEM_HOLD_ON
    private void OnHoldOn_Update_PerTick(long tick)
    {

    }

    // [Not Mine] ITEM_HOLD_ON
    private void OnHoldOn_End()
    {

    }

    // [Mine] ITEM_BEING_CONTROLLED
    private void OnBeingControlled_Start()
    {
        // Uses the id filled by CreateStrategy to mark the strategy as controlled and to show its
        // control zone on the button.
        Strategy strategy = this.strategyManager.GetStrategyById(this.handlingStrategyId);
        strategy.SetControlled(true);
        this.strategyBtnCtrl.ShowCtrlZone(strategy);
    }

    // [Mine] ITEM_BEING_CONTROLLED
    private void OnBeingControlled_Update()
    {

    }

    // [Mine] ITEM_BEING_CONTROLLED
    private void OnBeingControlled_Update_PerTick(long tick)
    {

    }

    // [Mine] ITEM_BEING_CONTROLLED
    private void OnBeingControlled_End()
    {
        // The zone is hidden whether the item leaves by unselection or by reset.
        this.strategyBtnCtrl.HideCtrlZone();
    }

    // [Mine] ITEM_WAITING_CONTROLLED
    private void OnWaitingControlled_Start()
    {
        // The strategy is marked not controlled but the id is kept, so reselecting returns to
        // BEING_CONTROLLED with the same strategy.
        Strategy strategy = this.strategyManager.GetStrategyById(this.handlingStrategyId);
        strategy.SetControlled(false);
    }

    // [Mine] ITEM_WAITING_CONTROLLED
    private void OnWaitingControlled_Update()
    {

    }

    // [Mine] ITEM_WAITING_CONTROLLED
    private void OnWaitingControlled_Update_PerTick(long tick)
    {

    }

    // [Mine] ITEM_WAITING_CONTROLLED
    private void OnWaitingControlled_End()
    {

    }
    #endregion

    /// <summary>
    /// Called with a screen position while input is registered. Returns false and builds nothing
    /// when the position cannot be converted to a scene cell.
    /// </summary>
    protected override bool ProcessInput(Vector3 screenPos)
    {
        WarUtils.WarPos warPos = new WarUtils.WarPos();
        if(this.curWarScene.ConvertScreenPosToScenePos(screenPos.x, screenPos.y, ref warPos))
        {
            int targetRow = warPos.Row;
            int targetCol = warPos.Col;
            // Row and column are passed by reference because CreateStrategyObj may shift them to
            // keep the object inside the scene. The shifted values are the ones reported.
            this.CreateStrategyObj(ref targetRow, ref targetCol);
            Hashtable hash = new Hashtable();
            hash.Add("itemId", this.itemId);
            hash.Add("row", targetRow);
            hash.Add("col", targetCol);
            // The item manager receives the clamped cell under the keys itemId, row and col.
            this.itemManager.NotifyItemInfos(hash);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Replaces any existing preview with a fresh pooled object of the strategy's object type. It
    /// then clamps the target so the footprint fits, and places, skins, scales and rotates the
    /// object.
    /// </summary>
    private void CreateStrategyObj(ref int targetRow, ref int targetCol)
    {
        this.DestroyStrategyObj();
        StrategyData strategyData = this.strategyManager.GetStrategyDataByType(this.pendingStrategyType);
        this.strategyObj = this.objManager.BorrowObj(strategyData.StrategyObjType);
        Transform trans = this.strategyObj.transform;
        // Local-player items face right and others face left. The orientation selects the
        // footprint size, the mesh side and the rotation of 90 or -90.
        StrategyOrientation orientation = this.myPlayer.IsPlayer ? StrategyOrientation.RIGHT : StrategyOrientation.LEFT;
        // 目标点自适应战争场景范围
        int objRows = strategyData.MapInfosDict[orientation].Rows;
        // Integer halving puts the target near the footprint's centre. For a size of 3 there is
        // one cell on each side; for a size of 4 there are two cells before the target and one
        // after.
        int objLeftRows = objRows / 2;
        int objCols = strategyData.MapInfosDict[orientation].Cols;
        int objLeftCols = objCols / 2;
        // Example: 3 rows, target row 0 and MinWarRow 0 give objMinWarRow -1, so targetRow becomes
        // 1. With 4 cols, target col 10 and MaxWarCol 10, the span is 8 to 11, so targetCol
        // becomes 9.
        int objMinWarRow = targetRow - objLeftRows;
        int objMaxWarRow = objMinWarRow + objRows - 1;
        int objMinWarCol = targetCol - objLeftCols;
        int objMaxWarCol = objMinWarCol + objCols - 1;
        // 行自适应
        if (objMinWarRow < this.curWarScene.MinWarRow)
        {
            // Only one edge per axis is corrected: once the low edge has been shifted, the high
            // edge is not checked again.
            targetRow += (this.curWarScene.MinWarRow - objMinWarRow);
        }
        else if (objMaxWarRow > this.curWarScene.MaxWarRow)
        {
            targetRow -= (objMaxWarRow - this.curWarScene.MaxWarRow);
        }
        // 列自适应
        if (objMinWarCol < this.curWarScene.MinWarCol)
        {
            targetCol += (this.curWarScene.MinWarCol - objMinWarCol);
        }
        else if (objMaxWarCol > this.curWarScene.MaxWarCol)
        {
            targetCol -= (objMaxWarCol - this.curWarScene.MaxWarCol);
        }

        // The position comes from the clamped cell at the fixed strategy depth
        // WarUtils.STRATEGY_WORLD_POS_Z.
        trans.position = this.curWarScene.ConvertScenePosToWorldPos(targetRow, targetCol, WarUtils.STRATEGY_WORLD_POS_Z, false);
        this.strategyObj.GetComponent<MeshFilter>().sharedMesh = MeshManager.Instance.GetMeshByType(
            strategyData.NormalMesh, strategyData.MapInfosDict[orientation].isLeftMesh);
        // The material varies by owner, because playerId is added to
        // ColorManager.COLOR_ADDITIONAL_FACTOR.
        this.strategyObj.GetComponent<MeshRenderer>().sharedMaterial = WarMatManager.Instance.GetMatByWarMatType(
            strategyData.NormalMaterial, ColorManager.COLOR_ADDITIONAL_FACTOR + this.playerId);
        trans.localScale = new Vector3(strategyData.ScaleX, strategyData.ScaleY, 1);
        trans.rotation = orientation == StrategyOrientation.LEFT ? WarUtils.GetQuaternionByEulerAngles(90) : WarUtils.GetQuaternionByEulerAngles(-90);
    }

    /// <summary>
    /// Returns the preview under the object type of pendingStrategyType and clears the field. It
    /// does nothing when no preview is held, so repeated calls are harmless.
    /// </summary>
    private void DestroyStrategyObj()
    {
        if(this.strategyObj != null)
        {
            StrategyData strategyData = this.strategyManager.GetStrategyDataByType(this.pendingStrategyType);
            this.objManager.ReturnObj(strategyData.StrategyObjType, this.strategyObj);
            this.strategyObj = null;
        }
    }

    /// <summary>
    /// These UI hooks do nothing on items whose button control was never set, such as other
    /// players' items.
    /// </summary>
    public override void UpdateUIMask(int curCount, int targetCount)
    {
        if (this.strategyBtnCtrl == null)
            return;
        this.strategyBtnCtrl.UpdateMask(curCount, targetCount);
    }

    public override void HighlightUI()
    {
        if (this.strategyBtnCtrl == null)
            return;
        this.strategyBtnCtrl.Highlight();
    }

    public override void NotifyCMDStatusChanged()
    {
        // The control zone is refreshed only while the strategy is under direct control, the one
        // state in which it is shown.
        if (this.fsmMachine.State != FSMState.ITEM_BEING_CONTROLLED || this.strategyBtnCtrl == null)
            return;
        this.strategyBtnCtrl.UpdateCtrlZone(this.strategyManager.GetStrategyById(this.handlingStrategyId));
    }

    public override void OnCtrlByAction(PlayerItemCtrlActionType actionType)
    {
        // Actions are ignored unless the item is in BEING_CONTROLLED, which is reached only after
        // a successful creation.
        if (this.fsmMachine.State != FSMState.ITEM_BEING_CONTROLLED)
            return;
        switch(actionType)
        {
            case PlayerItemCtrlActionType.STRATEGY_DISMISS:
                // STRATEGY_DISMISS dismisses the strategy. Any other action type does nothing.
                this.strategyManager.GetStrategyById(this.handlingStrategyId).TryToDismiss();
                break;
        }
    }

    // 由上层调用数据的接口
    public override void Process(Hashtable infos)
    {
        // The payload is stored before the event because the processing start handler reads it.
        this.pendingInfos = infos;
        this.fsmMachine.OnEvent(FSMEvent.ITEM_CMD_PROCESS);
    }


    // 销毁接口
    public override void Destroy()
    {
        // The preview is returned to the pool before the base teardown runs.
        this.DestroyStrategyObj();
        base.Destroy();
    }
    #endregion
}
