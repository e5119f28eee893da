/*
 * Gathers troops of configured types onto the cells of a grid formation, then moves, turns,
 * charges or holds them as one block, all driven by a tick-based state machine that starts in
 * MASSING. While massing, troops already standing on the formation's cells are taken at once,
 * others are booked to free cells through RequestJoin and stepped toward them each tick until
 * MassingFinishedCount stand on their cells; then bonuses are applied and the machine switches to
 * DEFENCE. A click only registers a command with the strategy manager through TryToMove; Move
 * carries it out by choosing defence, turn, charge or move from the target cell. The per-tick
 * handlers compare the tick with nextUpdatePosTick (half a grid step, snap positions and advance
 * the centre) and nextUpdateMovementTick (a full step, plan the next move), and dismiss the
 * formation once handledTroops falls to DismissCount. The END state releases every troop and its
 * bonuses, and Destroy gives back particles and the pooled view object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Strategy
{
    /// <summary>
    /// Priority level passed to every Play_WarEffectSound call made by this class.
    /// </summary>
    private const int AUDIO_LEVEL = 2;
    /// <summary>
    /// Cells checked on each side of the move target when deciding to charge; 1 gives a 3x3 area.
    /// </summary>
    private const int CHARGE_DETECTION_RADIUS = 1;
    /// <summary>
    /// Caps the formation size used in CalEffectScale, so particle scale never exceeds 5 * 1.6 = 8.
    /// </summary>
    private const int MAX_PARTICLE_SIZE_ON_GRID = 5;
    /// <summary>
    /// A move or charge particle is spawned for a troop whenever MyRandom.GetValue() is at most
    /// this value.
    /// </summary>
    private const int ACTION_PARTICLE_CHANCE = 100;

    #region Inner Class
    /// <summary>
    /// Per troop type bookkeeping during massing: the booked troop that is farthest from its cell,
    /// and where RequestJoin resumes its search for a free cell.
    /// </summary>
    private class MassingTroopsInfos
    {
        /// <summary>
        /// -1 means no troop has been measured yet, so the first distance compared always replaces
        /// it.
        /// </summary>
        public int FarestTroopDistance = -1;
        /// <summary>
        /// Index into handledTroops, not into a per-type list; RequestJoin releases the troop at
        /// this index when a closer candidate arrives.
        /// </summary>
        public int FarestTroopIndex;
        /// <summary>
        /// Index into TroopTypeRefsPosIndexDict for this type; RequestJoin only moves it forward,
        /// so cells already found booked are not scanned again until Reset sets it back to 0.
        /// </summary>
        public int SearchingIndex;

        public MassingTroopsInfos()
        {

        }

        /// <summary>
        /// Called at the start of every AdjustMassingTroopPos, so the farthest troop is recomputed
        /// from current positions each tick.
        /// </summary>
        public void Reset()
        {
            FarestTroopDistance = -1;
            FarestTroopIndex = 0;
            SearchingIndex = 0;
        }
    }
    #endregion

    #region  Variables
    //玩家是否是您(也可以说是否是左边的玩家-该字段代表玩家的方向）True 表示左边为我方阵营
    public bool IsPlayer;
    //玩家或电脑对象Id
    public int PlayerId;
    //阵法Setting
    public StrategyData Data;
    //是否是电脑对象
    private bool isAI;

    //阵法Id
    private int strategyId;
    //阵法引用的ItemId
    private int refsItemId;
    //阵法朝向
    private StrategyOrientation strategyOrientation;
    //目标朝向
    private StrategyOrientation targetOrientation;
    //阵法的承接兵
    private MFList<Troop> handledTroops;
    //阵法移动目标位置
    private WarUtils.WarPos moveTargetPos;

    //音效的左右声道偏移
    private float audioStereo;

    //管理器引用
    private WarScene curWarScene;
    /// <summary>
    /// Manager singletons cached once in the constructor.
    /// </summary>
    private StrategyManager strategyManager;
    private WarInputController inputCtrl;
    private PlayerItemManager itemManager;
    private WarParticleManager warParticleManager;
    private ScoreManager scoreManager;
    private E2AudioController e2AudioCtrl;
    private TickManager tickManager;
    private TroopsManager troopsManager;

    //阵法当前位置信息
    private int curRow;
    private int curCol;
    //阵法旋转时对应的行数变更
    private int strategyRows;
    /// <summary>
    /// Integer half size used to place the centre inside the rectangle: 5 rows gives 2, covering
    /// curRow-2..curRow+2; 4 rows also gives 2, covering curRow-2..curRow+1.
    /// </summary>
    private int strategyHalfRows;
    //阵法旋转时对应的列数变更
    private int strategyCols;
    private int strategyHalfCols;
    //下一次移动方向偏移值
    private WarUtils.WarPos moveOffset;
    //调整后的阵法坐标
    private int adjustRow;
    /// <summary>
    /// Candidate centre that AdjustStrategyPos clamps before it is committed; SetCurPos copies the
    /// committed centre back into it.
    /// </summary>
    private int adjustCol;
    //当前阵法范围（左下角坐标、右上角坐标）
    private int minRow;
    /// <summary>
    /// Inclusive bounds of the occupied rectangle, recomputed only by SetCurPos.
    /// </summary>
    private int maxRow;
    private int minCol;
    private int maxCol;

    //阵法CMD点消耗
    private int curCMDPointCost;

    //集结时兵是否仍未集满
    private bool isMassingMoreTroops;

    //用于刷新移动数据的Tick数
    private long nextUpdateMovementTick;
    //用于刷新阵法位置的Tick数
    private long nextUpdatePosTick;
    //兵种每格移动所需Tick数
    private long curTicksPerGrid;
    /// <summary>
    /// Result of WarUtils.CalHalfTick on curTicksPerGrid; the position update is scheduled this
    /// many ticks after each movement step.
    /// </summary>
    private long halfUsedTicks;
    //当前属性加成
    private Dictionary<TroopType, TroopAttribute> curTroopAttrAddDict;
    /// <summary>
    /// Layout of the current orientation keyed by strategy position id; each entry's MTRow/MTCol is
    /// the step a troop on that cell takes during defence, and it is swapped when a turn finishes.
    /// </summary>
    private Dictionary<int, StrategyData.ImportantStrategyPos> importantPosDict;

    //对象"重要位置-对象"字典，即位置已分配记录，阵容未集结满时有效
    private Dictionary<int, Troop> posBookingDict;
    //对象"对象-坐标"字典，即兵种对应的阵容位置，阵容未集结满时有效
    private Dictionary<Troop, WarUtils.WarPos> troopBookPosDict;
    //记录兵种对应的阵容位置对应的转向目标点
    private Dictionary<Troop, WarUtils.WarPos> troopRefsTargetPos;
    //对象"对象-坐标"字典，记录当前兵种所在的正确阵容位置
    private Dictionary<Troop, WarUtils.WarPos> troopStandByDict;
    //收编兵时如果阵容里非空位，就使用这个信息来管理兵种对应的阵容位置
    private Dictionary<TroopType, MassingTroopsInfos> massingTroopsInfosDict;

    /// <summary>
    /// Owns the current state; the per-frame and per-tick entry points forward to it, and the state
    /// properties read from it.
    /// </summary>
    private FSMMachine_TM fsmMachine;

    //阵法开始移动或攻击时的引擎Tick数（阵法长时间的移动及冲锋会获得更高的攻击力）
    private long startMoveOrChargeTick;

    /// <summary>
    /// True from the moment a move or dismiss command is registered until Move or Dismiss carries
    /// it out.
    /// </summary>
    private bool isWaitingOrders = false;

    //是否被玩家操控中
    private bool isControlled;

    //视图对象
    private GameObject strategyObj;
    /// <summary>
    /// View objects for the formation; all are dropped by ReturnObj and Destroy.
    /// </summary>
    private Transform strategyTrans;
    private MFList<WarParticle> massingParticles;
    private MFList<WarParticle> bgParticles;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private MoveController moveCtrl;
    private RotateController rotateCtrl;
    private Color strategyColor;
    private MFList<WarParticle> selectedParticles;
    private float commonParticleScale;
    private WarParticleType moveParticleType;
    #endregion
    #region Properties
    //阵法Id
    public int StrategyId
    {
        get { return strategyId; }
    }

    public StrategyOrientation Orientation
    {
        get { return strategyOrientation; }
    }

    public TroopType MainTroopType
    {
        get
        {
            // Returns the first influenced type, or DEFAULT when the list is empty.
            return Data.InfluenceTroopTypeList.size == 0 ? TroopType.DEFAULT : Data.InfluenceTroopTypeList[0];
        }
    }

    public int CurRow
    {
        get { return curRow; }
    }

    public int CurCol
    {
        get { return curCol; }
    }

    public int StrategyRows
    {
        get { return strategyRows; }
    }

    public int StrategyCols
    {
        get { return strategyCols; }
    }

    public WarUtils.WarPos MoveTargetPos
    {
        get { return moveTargetPos; }
    }

    //由多少个兵负责
    public int HandlingTroopsCount
    {
        get { return handledTroops.size; }
    }

    public bool IsEnd
    {
        get { return fsmMachine.State == FSMState.STRATEGY_END; }
    }

    public bool IsStanding
    {
        get { return fsmMachine.State == FSMState.STRATEGY_DEFENCE; }
    }

    public bool IsMassing
    {
        get { return fsmMachine.State == FSMState.STRATEGY_MASSING; }
    }

    //是否在移动中或移动到目标位置（两格之间也算）持续了较长时间
    public bool IsMoveOrChargeLongTime
    {
        // curTicksPerGrid << 1 is two grid steps: with a start at tick 100 and 10 ticks per grid
        // this turns true once CurTick passes 120.
        get { return (fsmMachine.State == FSMState.STRATEGY_MOVING || fsmMachine.State == FSMState.STRATEGY_CHARGE) && (startMoveOrChargeTick + (curTicksPerGrid << 1)) < tickManager.CurTick; } 
    }

    public bool IsWaitingOrders
    {
        get { return isWaitingOrders; }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Order matters: orientation and Data come before ResetStrategyRect, the rectangle before
    /// AdjustStrategyPos, the committed position before ResetStrategyObj and CalEffectScale, and
    /// InitFSMMachine last so every collection the massing handlers use already exists.
    /// </summary>
    public Strategy(int sid, int playerId, bool isPlayer, StrategyData data, int initRow, int initCol, GameObject strategyObj, int refsItemId)
    {
        curWarScene = WarManager.Instance.CurWarScene;
        strategyManager = StrategyManager.Instance;
        inputCtrl = WarInputController.Instance;
        itemManager = PlayerItemManager.Instance;
        warParticleManager = WarParticleManager.Instance;
        scoreManager = ScoreManager.Instance;
        e2AudioCtrl = E2AudioController.Instance;
        tickManager = TickManager.Instance;
        troopsManager = TroopsManager.Instance;

        strategyId = sid;
        PlayerId = playerId;
        IsPlayer = isPlayer;
        // Decides whether Move spends command points.
        isAI = WarManager.Instance.PlayerMgr.GetPlayerInfosByPlayerId(playerId).IsAI;
        // The player's formation faces right and the opponent's faces left; no turn is pending at
        // the start.
        strategyOrientation = isPlayer ? StrategyOrientation.RIGHT : StrategyOrientation.LEFT;
        targetOrientation = strategyOrientation;

        Data = data;

        // Defence move offsets for the starting orientation; replaced when a turn completes.
        importantPosDict = Data.MapInfosDict[strategyOrientation].StrategyPosDict;

        this.refsItemId = refsItemId;

        InitCurTroopAttrAddDict();

        curCMDPointCost = Data.CMDPointCost;
        // Pushes the starting command point cost to the linked item's UI.
        UpdateCMDPointCostToItem();

        // Pans this formation's sounds fully to one side depending on which player owns it.
        audioStereo = isPlayer ? 1.0f : -1.0f;

        //对象数据初始化
        ResetStrategyRect();
        // Clamp the requested centre so the whole rectangle stays on the board: with 5 rows (half
        // 2) and initRow equal to MinWarRow, minRow is two rows short, so adjustRow is moved down
        // by 2.
        adjustRow = initRow;
        adjustCol = initCol;
        AdjustStrategyPos(strategyRows, strategyHalfRows, strategyCols, strategyHalfCols);
        SetCurPos(adjustRow, adjustCol);
        // The move target starts at the centre, so no movement is pending.
        moveTargetPos = new WarUtils.WarPos(curRow, curCol);

        isControlled = false;

        // The same id offset by COLOR_ADDITIONAL_FACTOR is used for the material in
        // ResetStrategyObj, so the formation colour and material match the player.
        strategyColor = ColorManager.Instance.GetColorByColorId(ColorManager.COLOR_ADDITIONAL_FACTOR + playerId);
        this.strategyObj = strategyObj;
        ResetStrategyObj();
        CalEffectScale();

        //创建阵容相关对象
        handledTroops = new MFList<Troop>();
        troopRefsTargetPos = new Dictionary<Troop, WarUtils.WarPos>();
        posBookingDict = new Dictionary<int, Troop>();
        troopBookPosDict = new Dictionary<Troop, WarUtils.WarPos>();
        troopStandByDict = new Dictionary<Troop, WarUtils.WarPos>();
        massingTroopsInfosDict = new Dictionary<TroopType, MassingTroopsInfos>();

        isWaitingOrders = false;

        InitFSMMachine();
    }
    #endregion
    #region FSM
    //初始化状态机
    private void InitFSMMachine()
    {
        // Transition table: MASSING leads only to DEFENCE or END, so a forming formation cannot
        // move or turn, which Move and TryToMove test through CheckEvent; every active state can
        // reach turn, move, charge, defence or end.
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> fsmStatesDict = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>();
        fsmStatesDict.Add(FSMState.STRATEGY_MASSING, new Dictionary<FSMEvent, FSMState>
        {
            { FSMEvent.STRATEGY_DISMISS, FSMState.STRATEGY_END },
            { FSMEvent.STRATEGY_DEFENCE, FSMState.STRATEGY_DEFENCE },
        });
        fsmStatesDict.Add(FSMState.STRATEGY_DEFENCE, new Dictionary<FSMEvent, FSMState>
        {
            { FSMEvent.STRATEGY_DISMISS, FSMState.STRATEGY_END },
            { FSMEvent.STRATEGY_TURN, FSMState.STRATEGY_TURNING },
            { FSMEvent.STRATEGY_MOVE, FSMState.STRATEGY_MOVING },
            { FSMEvent.STRATEGY_CHARGE, FSMState.STRATEGY_CHARGE },
        });
        fsmStatesDict.Add(FSMState.STRATEGY_TURNING, new Dictionary<FSMEvent, FSMState>
        {
            { FSMEvent.STRATEGY_DEFENCE, FSMState.STRATEGY_DEFENCE },
            { FSMEvent.STRATEGY_TURN, FSMState.STRATEGY_TURNING },
            { FSMEvent.STRATEGY_MOVE, FSMState.STRATEGY_MOVING },
            { FSMEvent.STRATEGY_CHARGE, FSMState.STRATEGY_CHARGE },
            { FSMEvent.STRATEGY_DISMISS, FSMState.STRATEGY_END },
        });
        fsmStatesDict.Add(FSMState.STRATEGY_MOVING, new Dictionary<FSMEvent, FSMState>
        {
            { FSMEvent.STRATEGY_DEFENCE, FSMState.STRATEGY_DEFENCE },
            { FSMEvent.STRATEGY_TURN, FSMState.STRATEGY_TURNING },
            { FSMEvent.STRATEGY_MOVE, FSMState.STRATEGY_MOVING },
            { FSMEvent.STRATEGY_CHARGE, FSMState.STRATEGY_CHARGE },
            { FSMEvent.STRATEGY_DISMISS, FSMState.STRATEGY_END },
        });
        fsmStatesDict.Add(FSMState.STRATEGY_CHARGE, new Dictionary<FSMEvent, FSMState>
        {
            { FSMEvent.STRATEGY_DEFENCE, FSMState.STRATEGY_DEFENCE },
            { FSMEvent.STRATEGY_TURN, FSMState.STRATEGY_TURNING },
            { FSMEvent.STRATEGY_MOVE, FSMState.STRATEGY_MOVING },
            { FSMEvent.STRATEGY_CHARGE, FSMState.STRATEGY_CHARGE },
            { FSMEvent.STRATEGY_DISMISS, FSMState.STRATEGY_END },
        });
        // END has no outgoing events, so once dismissed the formation stays ended and CheckEvent
        // fails for every command.
        fsmStatesDict.Add(FSMState.STRATEGY_END, new Dictionary<FSMEvent, FSMState>());

        Dictionary<FSMState, FSMMachine.StateFunc> fsmStartDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        Dictionary<FSMState, FSMMachine.StateFunc> fsmUpdateDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        // Moving and charging share one per-tick handler; only their start and end handlers
        // differ.
        Dictionary<FSMState, FSMMachine_TM.StateFunc_TM> fsmUpdate_PerTickDict = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        Dictionary<FSMState, FSMMachine.StateFunc> fsmEndDict = new Dictionary<FSMState, FSMMachine.StateFunc>();

        fsmStartDict.Add(FSMState.STRATEGY_MASSING, OnMassing_Start);
        fsmUpdateDict.Add(FSMState.STRATEGY_MASSING, OnMassing_Update);
        fsmUpdate_PerTickDict.Add(FSMState.STRATEGY_MASSING, OnMassing_Update_PerTick);
        fsmEndDict.Add(FSMState.STRATEGY_MASSING, OnMassing_End);

        fsmStartDict.Add(FSMState.STRATEGY_DEFENCE, OnDefence_Start);
        fsmUpdateDict.Add(FSMState.STRATEGY_DEFENCE, OnDefence_Update);
        fsmUpdate_PerTickDict.Add(FSMState.STRATEGY_DEFENCE, OnDefence_Update_PerTick);
        fsmEndDict.Add(FSMState.STRATEGY_DEFENCE, OnDefence_End);

        fsmStartDict.Add(FSMState.STRATEGY_TURNING, OnTurning_Start);
        fsmUpdateDict.Add(FSMState.STRATEGY_TURNING, OnTurning_Update);
        fsmUpdate_PerTickDict.Add(FSMState.STRATEGY_TURNING, OnTurning_Update_PerTick);
        fsmEndDict.Add(FSMState.STRATEGY_TURNING, OnTurning_End);

        fsmStartDict.Add(FSMState.STRATEGY_MOVING, OnMoving_Start);
        fsmUpdateDict.Add(FSMState.STRATEGY_MOVING, OnMoving_Update);
        fsmUpdate_PerTickDict.Add(FSMState.STRATEGY_MOVING, OnMovingOrCharge_Update_PerTick);
        fsmEndDict.Add(FSMState.STRATEGY_MOVING, OnMoving_End);

        fsmStartDict.Add(FSMState.STRATEGY_CHARGE, OnCharge_Start);
        fsmUpdateDict.Add(FSMState.STRATEGY_CHARGE, OnCharge_Update);
        fsmUpdate_PerTickDict.Add(FSMState.STRATEGY_CHARGE, OnMovingOrCharge_Update_PerTick);
        fsmEndDict.Add(FSMState.STRATEGY_CHARGE, OnCharge_End);

        fsmStartDict.Add(FSMState.STRATEGY_END, OnEnd_Start);
        fsmUpdateDict.Add(FSMState.STRATEGY_END, OnEnd_Update);
        fsmUpdate_PerTickDict.Add(FSMState.STRATEGY_END, OnEnd_Update_PerTick);
        fsmEndDict.Add(FSMState.STRATEGY_END, OnEnd_End);

        // The machine begins in MASSING.
        fsmMachine = new FSMMachine_TM(fsmStatesDict, fsmStartDict, fsmUpdateDict, fsmUpdate_PerTickDict, fsmEndDict, FSMState.STRATEGY_MASSING);
    }
    #endregion
    #region Massing State
    /// <summary>
    /// Troops already standing on matching cells are taken first; only if that is not enough does
    /// the formation wait for more troops to join.
    /// </summary>
    private void OnMassing_Start()
    {
        //集结时自动获取同属性的兵种
        GetAllTroopsInStrategyPos();

        //兵是否已集满
        isMassingMoreTroops = handledTroops.size < Data.MassingFinishedCount;
        // Massing extras (farthest-troop records, waiting registration, outward particles, sound)
        // are set up only when troops are still missing; OnMassing_End undoes them under the same
        // flag.
        if(isMassingMoreTroops)
        {
            //初始化，用于兵的替换
            InitFarestTroopInfos();

            //注册到阵法管理器正在等待集结的序列
            strategyManager.RegisterWaitingStrategy(this);

            //显示向外标记的粒子
            ShowMassingParticles();
            e2AudioCtrl.Play_WarEffectSound(Data.MassingSound, AUDIO_LEVEL, audioStereo);
        }

        //显示背景粒子
        ActiveMassingEffect();
    }

    private void OnMassing_Update()
    {
    }
    /// <summary>
    /// Each tick either completes the formation or keeps steering booked troops toward their cells.
    /// </summary>
    private void OnMassing_Update_PerTick(long tick)
    {
        //兵是否已集满
        if(troopStandByDict.Count >= Data.MassingFinishedCount)
        {
            // All completion work happens before the DEFENCE event, because leaving MASSING runs
            // OnMassing_End, which sets the massing dictionaries to null.
            AddNormalAttrToAllTroops();

            //直接修改兵的下一次攻击时间，使兵能更快攻击敌兵
            if (Data.NeedResetAttackTick)
            {
                ResetAllTroopsNextAttackTick(tick);
            }

            //直接修改兵的实际兵种，用于获取不同的属性数据
            if(Data.RelateEnvTroopType != TroopType.DEFAULT)
            {
                UpdateAllTroopsRelateEnvTroopType();
            }

            ShowMassingSuccessParticles();

            itemManager.HighlightItemUI(refsItemId);
            e2AudioCtrl.Play_WarEffectSound(Data.MassSuccessSound, AUDIO_LEVEL, audioStereo);
            //阵法收到事件通知，以Defence状态结束
            fsmMachine.OnEvent(FSMEvent.STRATEGY_DEFENCE);
        }
        else
        {
            //调整兵位置
            AdjustMassingTroopPos();

            //更新阵法图标的遮罩显示
            itemManager.UpdateItemUIMask(refsItemId, troopStandByDict.Count, Data.MassingFinishedCount);
        }
    }

    /// <summary>
    /// Runs on both ways out of massing: completion into DEFENCE and dismissal into END.
    /// </summary>
    private void OnMassing_End()
    {
        //兵补充完，或阵法解散，集结兵结束时的数据清理
        ClearAllMassingDatas();

        //如果阵法解散掉了，兵仍然没有满员时，此时的状态是Defence状态而不是Massing状态，不用清除
        if(isMassingMoreTroops)
        {
            // Only undone when OnMassing_Start registered and showed them.
            strategyManager.UnregisterWaitingStrategy(this);
            StopMassingParticles();
            isMassingMoreTroops = false;
        }
    }
    #endregion

    #region Defence State
    /// <summary>
    /// Entered after massing, after a move or charge reaches its target, and after a turn that
    /// leaves the formation at its target.
    /// </summary>
    private void OnDefence_Start()
    {
        //清除移动偏移数据，准备触发更新阵法位置的行为
        moveOffset = new WarUtils.WarPos(0, 0);

        ShowBgParticles();

        if(Data.HasDefenceTacticalOperation)
        {
            //阵法可以调整兵线位置时，开始战术操作
            StartDefenceTacticalOperation();
        }
        else
        {
            //否则让兵停止移动，直到他们第一次到达移动后的位置（取handledTroops[0]是为了方便）
            long targetTick = tickManager.CurTick + handledTroops[0].TicksPerGrid;
            for (int i = 0; i < handledTroops.size; i++)
            {
                handledTroops[i].StopMoveUntilTargetTick(targetTick);
            }
        }
    }

    private void OnDefence_Update()
    {

    }

    /// <summary>
    /// Dismisses first; the rest runs only when enough troops remain.
    /// </summary>
    private void OnDefence_Update_PerTick(long tick)
    {
        if(handledTroops.size <= Data.DismissCount)
        {
            fsmMachine.OnEvent(FSMEvent.STRATEGY_DISMISS);
            return;
        }

        // Both updates fire only on the exact ticks scheduled by
        // TryToProcessDefenceTacticalOperation.
        if (Data.HasDefenceTacticalOperation && tick == nextUpdatePosTick)
        {
            UpdateTroopsPos(tick);
        }

        if (Data.HasDefenceTacticalOperation && tick == nextUpdateMovementTick)
        {
            TryToProcessDefenceTacticalOperation(tick);

            //如果拥有战术操作，处理操作后兵因为兵种被踢而挂接兵量少于解散量时，应通知解散
            if (handledTroops.size <= Data.DismissCount)
            {
                fsmMachine.OnEvent(FSMEvent.STRATEGY_DISMISS);
            }
        }
    }

    private void OnDefence_End()
    {
        
    }
    #endregion

    #region Turning State
    /// <summary>
    /// StartTurn plans every troop's target cell and starts the first step; background particles
    /// are hidden while turning.
    /// </summary>
    private void OnTurning_Start()
    {
        StartTurn();

        StopBgParticles();
    }

    /// <summary>
    /// Per-frame animation of the view's slide and rotation.
    /// </summary>
    private void OnTurning_Update()
    {
        //旋转移动
        moveCtrl.UpdateMovement();
        rotateCtrl.Update();
    }

    /// <summary>
    /// Same schedule as defence: snap positions at the half step, plan the next step at the full
    /// step.
    /// </summary>
    private void OnTurning_Update_PerTick(long tick)
    {
        if (handledTroops.size <= Data.DismissCount)
        {
            fsmMachine.OnEvent(FSMEvent.STRATEGY_DISMISS);
            return;
        }

        if (tick == nextUpdatePosTick)
        {
            UpdateTroopsPos(tick);
        }

        if (tick == nextUpdateMovementTick)
        {
            TryToProcessTurn(tick);

            //处理操作后兵因为兵种被踢而挂接兵量少等于解散量时，应通知解散
            if (handledTroops.size <= Data.DismissCount)
            {
                fsmMachine.OnEvent(FSMEvent.STRATEGY_DISMISS);
            }
        }
    }

    /// <summary>
    /// Clearing the targets matters because StartTurn adds entries with Dictionary.Add, which
    /// throws if a troop still has one.
    /// </summary>
    private void OnTurning_End()
    {
        //清除兵种的转向目标点
        troopRefsTargetPos.Clear();

        rotateCtrl.Stop();
        // Snaps the view to the exact angle of the committed orientation in case the rotation
        // animation had not finished.
        strategyTrans.rotation = GetRotationByOrientation();
    }
    #endregion

    #region Moving State
    /// <summary>
    /// StartMove records the start tick, clamps the target and plans the first step.
    /// </summary>
    private void OnMoving_Start()
    {
        StartMove();
        moveParticleType = WarParticleType.STRATEGY_PARTICLE_MOVE;

        ShowBgParticles();

        e2AudioCtrl.Play_WarEffectSound(Data.MovingSound, AUDIO_LEVEL, audioStereo);
    }

    private void OnMoving_Update()
    {
        //移动
        moveCtrl.UpdateMovement();
    }

    /// <summary>
    /// If the move ends on the tick scheduled for the position update, the centre is advanced and
    /// troops are snapped here so that half step is not lost with the state.
    /// </summary>
    private void OnMoving_End()
    {
        StopMoveObj();
        if (tickManager.CurTick == nextUpdatePosTick)
        {
            SetCurPos(curRow + moveOffset.Row, curCol + moveOffset.Col);
            UpdateTroopsPos(nextUpdatePosTick);
        }
    }
    #endregion

    #region Charge State
    /// <summary>
    /// The charge bonus is added before the first step so troops charge with it; OnCharge_End
    /// subtracts the same amount.
    /// </summary>
    private void OnCharge_Start()
    {
        AddChargingAttrToAllTroops();
        StartCharge();
        moveParticleType = WarParticleType.STRATEGY_PARTICLE_CHARGE;

        ShowBgParticles();

        e2AudioCtrl.Play_WarEffectSound(Data.ChargingSound, AUDIO_LEVEL, audioStereo);
    }

    private void OnCharge_Update()
    {
        //移动
        moveCtrl.UpdateMovement();
    }

    /// <summary>
    /// Undoes OnCharge_Start in the same spirit as OnMoving_End, plus removing the charge bonus and
    /// ending each troop's charge.
    /// </summary>
    private void OnCharge_End()
    {
        SubtractChargingAttrToAllTroops();
        StopMoveObj();
        if (tickManager.CurTick == nextUpdatePosTick)
        {
            SetCurPos(curRow + moveOffset.Row, curCol + moveOffset.Col);
            UpdateTroopsPos(nextUpdatePosTick);
        }
        
        //冲锋结束的兵应恢复下一次攻击tick，推荐放在最后，因为上面的SubtractChargingAttrToAllTroops中会设置下一次的攻击tick
        for (int i = 0; i < handledTroops.size; i++)
        {
            handledTroops[i].StopCharge();
        }
    }
    #endregion

    #region Moving or Charge State
    /// <summary>
    /// Shared by moving and charging: at the half step the centre moves one cell by moveOffset, at
    /// the full step the next step is planned or the move finishes.
    /// </summary>
    private void OnMovingOrCharge_Update_PerTick(long tick)
    {
        if (handledTroops.size <= Data.DismissCount)
        {
            fsmMachine.OnEvent(FSMEvent.STRATEGY_DISMISS);
            return;
        }
        
        // For example, with 10 ticks per grid planned at tick 100, the centre moves at 100 plus
        // the half-tick value and the next plan comes at tick 110.
        if (tick == nextUpdatePosTick)
        {
            //更新阵法位置
            SetCurPos(curRow + moveOffset.Row, curCol + moveOffset.Col);
            UpdateTroopsPos(tick);
        }
        if (tick == nextUpdateMovementTick)
        {
            //更新兵的行动目标，行动目标现行方案与更新阵法位置并不一定同步，看兵的具体移动速度
            TryToProcessMoveOrCharge(tick);

            //处理兵的移动目标时，阵法根据兵的状态，有可能解散多余兵，判断挂接兵量少等于解散量时，应通知解散
            if (handledTroops.size <= Data.DismissCount)
            {
                fsmMachine.OnEvent(FSMEvent.STRATEGY_DISMISS);
            }
        }
    }
    #endregion

    #region End State
    //通知阵法结束时的处理
    private void OnEnd_Start()
    {
        //阵法在被阵法管理器管理时会激活全员道具，到解散时需重置为全员激活，表示无有效的阵法效果
        PlayerItemManager.Instance.ResetItem(refsItemId);

        ActiveDismissEffect();
        e2AudioCtrl.Play_WarEffectSound(Data.DismissSound, AUDIO_LEVEL, audioStereo);

        //清除当前所有承接兵
        ReleaseAllTroops();
    }

    private void OnEnd_Update()
    {
        
    }

    private void OnEnd_Update_PerTick(long tick)
    {
        
    }

    //阵法从阵管对象管理器移除时的处理
    private void OnEnd_End()
    {
        
    }
    #endregion

    #region 视图
    /// <summary>
    /// Builds move and rotate controllers for the transform, places it at the centre and applies
    /// the normal mesh, material, scale and rotation.
    /// </summary>
    private void ResetStrategyObj()
    {
        strategyTrans = strategyObj.transform;
        meshFilter = strategyObj.GetComponent<MeshFilter>();
        meshRenderer = strategyObj.GetComponent<MeshRenderer>();
        moveCtrl = new MoveController(strategyTrans);
        rotateCtrl = new RotateController(strategyTrans);
        massingParticles = null;
        selectedParticles = new MFList<WarParticle>();
        ResetStrategyObjPos();

        // Material colour id uses the same player offset as strategyColor in the constructor.
        UpdateObjEffect(Data.NormalMesh, Data.NormalMaterial, ColorManager.COLOR_ADDITIONAL_FACTOR + PlayerId, Data.ScaleX, Data.ScaleY);
    }

    /// <summary>
    /// The orientation's integer value is passed as the angle.
    /// </summary>
    private Quaternion GetRotationByOrientation()
    {
        return WarUtils.GetQuaternionByEulerAngles((int)strategyOrientation);
    }

    /// <summary>
    /// Passes 0 ticks, where MoveObj passes curTicksPerGrid.
    /// </summary>
    private void ResetStrategyObjPos()
    {
        Vector3 worldPos = curWarScene.ConvertScenePosToWorldPos(curRow, curCol, WarUtils.STRATEGY_WORLD_POS_Z, false);
        moveCtrl.Move(0, worldPos);
    }

    //显示背景粒子
    private void ShowBgParticles()
    {
        if (bgParticles != null && bgParticles.size > 0)
            return;

        MFList<int> strategyPosIdList = Data.MapInfosDict[strategyOrientation].StrategyPosList;
        WarUtils.WarPos warBoardPos;
        Vector3 worldPos;

        if (bgParticles == null)
            bgParticles = new MFList<WarParticle>();
        else
            bgParticles.Clear();

        WarParticle particle = null;
        for (int i = 0; i < Data.BgParticlesPosList.size; i++)
        {
            // BgParticlesPosList holds indices into the orientation's position id list; each id is
            // turned into a board cell around the current centre.
            warBoardPos = StrategyManager.GetWarPosByStrategyPosId(strategyPosIdList[Data.BgParticlesPosList[i]], curRow, curCol);

            worldPos = curWarScene.ConvertScenePosToWorldPos(warBoardPos.Row, warBoardPos.Col, WarUtils.STRATEGY_BG_PARTICLE_POS_Z, false);
            particle = warParticleManager.CreateU3DParticle(worldPos, strategyColor, Data.BgParticle);
            // Parented to the formation so the particles follow it while it moves.
            particle.SetParticlesParent(strategyTrans);

            bgParticles.Add(particle);
        }
    }

    /// <summary>
    /// Detaches each particle from the formation before stopping it, then empties the list so
    /// ShowBgParticles builds new ones next time.
    /// </summary>
    private void StopBgParticles()
    {
        if (bgParticles == null || bgParticles.size <= 0)
            return;

        WarParticle particle;
        for (int i = 0; i < bgParticles.size; i++)
        {
            particle = bgParticles[i];
            particle.SetParticlesParent(null);
            particle.Stop();
        }
        bgParticles.Clear();
    }

    /// <summary>
    /// The mesh variant depends on isLeftMesh of the current orientation's layout.
    /// </summary>
    private void UpdateObjEffect(WarMeshType meshType, WarMatType matType, int colorId, float scaleX, float scaleY)
    {
        meshFilter.sharedMesh = MeshManager.Instance.GetMeshByType(meshType, Data.MapInfosDict[strategyOrientation].isLeftMesh);
        meshRenderer.sharedMaterial = WarMatManager.Instance.GetMatByWarMatType(matType, colorId);
        strategyTrans.localScale = new Vector3(scaleX, scaleY, 1f);
        strategyTrans.rotation = GetRotationByOrientation();
    }

    private void ActiveMassingEffect()
    {
        ShowBgParticles();
    }

    //显示已调整位置的粒子
    private void ShowMassingParticles()
    {
        MFList<int> strategyPosIdList = Data.MapInfosDict[strategyOrientation].StrategyPosList;
        WarUtils.WarPos warBoardPos;
        Vector3 worldPos;
        massingParticles = new MFList<WarParticle>();
        for (int i = 0; i < Data.MassingEffectPosList.size; i++)
        {
            warBoardPos = StrategyManager.GetWarPosByStrategyPosId(strategyPosIdList[Data.MassingEffectPosList[i]], curRow, curCol);

            worldPos = curWarScene.ConvertScenePosToWorldPos(warBoardPos.Row, warBoardPos.Col, WarUtils.STRATEGY_PARTICLES_WORLD_POS_Z, false);
            massingParticles.Add(warParticleManager.CreateU3DParticle(worldPos, ColorManager.WBColor, commonParticleScale, Data.MassingParticle));
        }
    }

    //显示集结成功的粒子
    private void ShowMassingSuccessParticles()
    {
        MFList<int> posOffset = Data.MassingEffectPosList;
        WarUtils.WarPos warBoardPos;
        Vector3 worldPos;

        MFList<int> strategyPosIdList = Data.MapInfosDict[strategyOrientation].StrategyPosList;
        for (int i = 0; i < posOffset.size; i++)
        {
            warBoardPos = StrategyManager.GetWarPosByStrategyPosId(strategyPosIdList[posOffset[i]], curRow, curCol);
            worldPos = curWarScene.ConvertScenePosToWorldPos(warBoardPos.Row, warBoardPos.Col, WarUtils.STRATEGY_PARTICLES_WORLD_POS_Z, false);
            warParticleManager.CreateU3DParticle(worldPos, ColorManager.WBColor, commonParticleScale, Data.MassingSuccessParticle);
        }
    }

    private void StopMassingParticles()
    {
        if (massingParticles != null)
        {
            for (int i = 0; i < massingParticles.size; i++)
            {
                massingParticles[i].Stop();
            }
            massingParticles.Clear();
            massingParticles = null;
        }
    }

    private void ShowMsg_HaveNotEnoughCMDPoint()
    {
        UIManager.Instance.ShowWarning("Not enough Command Points!");
    }

    private void ShowMoveTargetConfirmedEffect(int targetRow, int targetCol)
    {
        Vector3 worldPos = curWarScene.ConvertScenePosToWorldPos(new WarUtils.WarPos(targetRow, targetCol), WarUtils.PARTICLE_WORLD_POS_Z, false);
        warParticleManager.CreateU3DParticle(worldPos, WarParticleType.TARGET_CONFIRMED_PARTICLE_U3D);
    }

    //当阵法解散时，全体有效颜色的小花炸开
    private void ActiveDismissEffect()
    {
        Vector3 worldPos = curWarScene.ConvertScenePosToWorldPos(curRow, curCol, WarUtils.STRATEGY_PARTICLES_WORLD_POS_Z, false);
        warParticleManager.CreateU3DParticle(worldPos, ColorManager.WBColor, commonParticleScale, WarParticleType.STRATEGY_PARTICLE_DISMISS_U3D);
    }

    /// <summary>
    /// Uses the larger side of the rectangle capped at MAX_PARTICLE_SIZE_ON_GRID, times 1.6: 3 rows
    /// by 7 cols gives 5 * 1.6 = 8, and 4 rows by 2 cols gives 4 * 1.6 = 6.4.
    /// </summary>
    private void CalEffectScale()
    {
        if (strategyRows <= strategyCols)
            commonParticleScale = (strategyCols <= MAX_PARTICLE_SIZE_ON_GRID ? strategyCols : MAX_PARTICLE_SIZE_ON_GRID) * 1.6f;
        else
            commonParticleScale = (strategyRows <= MAX_PARTICLE_SIZE_ON_GRID ? strategyRows : MAX_PARTICLE_SIZE_ON_GRID) * 1.6f;
    }

    //创建选中时显示的粒子
    private WarParticle CreateSelectedParticle(float x, float y, float angles)
    {
        // Converts a local corner point to world space, then overrides z so the marker draws at
        // its own depth.
        Vector3 pos = strategyTrans.TransformPoint(x, y, 0);
        pos.z = WarUtils.STRATEGY_SELECTED_PARTICLES_WORLD_POS_Z;
        // The marker's angle is added to the formation's current z rotation, so arrows stay
        // aligned when the formation is turned.
        WarParticle particle = warParticleManager.CreateParticle(pos, WarParticleType.STRATEGY_PARTICLE_SELECTED, ColorManager.COLOR_ID_BLACK, 1, 1, WarUtils.GetQuaternionByEulerAngles(angles + strategyTrans.localEulerAngles.z));
        particle.SetParticlesParent(strategyTrans);

        return particle;
    }

    //创建选中四边箭头
    private void ShowSelectedEffect()
    {
        // Four markers on the corners of the unit square in local space, each rotated a further 90
        // degrees; the size check prevents a second set.
        if (selectedParticles.size == 0)
        {
            selectedParticles.Add(CreateSelectedParticle(-0.5f, 0.5f, 0));
            selectedParticles.Add(CreateSelectedParticle(0.5f, 0.5f, -90));
            selectedParticles.Add(CreateSelectedParticle(-0.5f, -0.5f, 90));
            selectedParticles.Add(CreateSelectedParticle(0.5f, -0.5f, 180));
        }
    }

    /// <summary>
    /// Detaches each marker before stopping it, then empties the list so ShowSelectedEffect can
    /// create a new set.
    /// </summary>
    private void HideSelectedEffect()
    {
        if (selectedParticles.size > 0)
        {
            WarParticle particle;
            for (int i = 0; i < selectedParticles.size; i++)
            {
                particle = selectedParticles[i];
                particle.SetParticlesParent(null);
                particle.Stop();
            }
            selectedParticles.Clear();
        }
    }

    /// <summary>
    /// Slides the view to the cell over one grid step at the troops' average speed, so it keeps
    /// pace with them.
    /// </summary>
    private void MoveObj(WarUtils.WarPos targetPos)
    {
        Vector3 worldPos = curWarScene.ConvertScenePosToWorldPos(targetPos.Row, targetPos.Col, WarUtils.STRATEGY_WORLD_POS_Z, false);
        moveCtrl.Move(curTicksPerGrid, worldPos);
    }

    private void StopMoveObj()
    {
        moveCtrl.Stop();
    }

    //还原对象
    private void ReturnObj()
    {
        if(strategyObj == null)
        {
            return;
        }

        ObjManager.Instance.ReturnObj(Data.StrategyObjType, strategyObj);
        strategyObj = null;
        meshFilter = null;
        meshRenderer = null;
        moveCtrl.Stop();
        moveCtrl = null;
        rotateCtrl.Stop();
        rotateCtrl = null;
        strategyTrans = null;
    }
    #endregion
    #region 移动逻辑
    /// <summary>
    /// Registered as the click handler while the formation is controlled; returns true when the
    /// click lands on a board cell.
    /// </summary>
    private bool ProcessInput(Vector3 screenPos)
    {
        WarUtils.WarPos warPos = new WarUtils.WarPos();
        if (curWarScene.ConvertScreenPosToScenePos(screenPos.x, screenPos.y, ref warPos))
        {
            TryToMove(warPos.Row, warPos.Col);
            return true;
        }
        return false;
    }

    //点击后先发送命令至阵法管理器，并播放行军命令的特效，统一检测并处理命令
    //之所以不直接处理，一个原因是保证其他兵种都收到命令再执行，这样强制了转向的统一，重要的原因是为了网络同步命令，以保证两边都能执行同样的效果
    private void TryToMove(int targetRow, int targetCol)
    {
        if (scoreManager.CheckCommandPoint(IsPlayer, curCMDPointCost) == false)
        {
            this.ShowMsg_HaveNotEnoughCMDPoint();
            return;
        }

        if (fsmMachine.CheckEvent(FSMEvent.STRATEGY_MOVE) == false)
        {
            return;
        }

        // A click on the centre while holding position does nothing.
        if (fsmMachine.State == FSMState.STRATEGY_DEFENCE && targetRow == curRow && targetCol == curCol)
        {
            return;
        }

        ShowMoveTargetConfirmedEffect(targetRow, targetCol);

        // The command is queued with the manager rather than run here; isWaitingOrders stays true
        // until Move or Dismiss clears it.
        strategyManager.RegisterStrategyCMDInfos(strategyId, StrategyActionType.MOVE, targetRow, targetCol);
        isWaitingOrders = true;
        itemManager.NotifyItemCMDStatusChanged(refsItemId);
    }

    //目标方向以目标点相对于阵法目标点的偏移量较大的那个方向为主
    private void CalTargetOrientation()
    {
        int rowOffset = moveTargetPos.Row - curRow;
        int colOffset = moveTargetPos.Col - curCol;

        // At the target the orientation stays as it is.
        if (rowOffset == 0 && colOffset == 0)
        {
            targetOrientation = strategyOrientation;
            return;
        }

        if (Math.Abs(rowOffset) > Math.Abs(colOffset))
        {
            if (rowOffset > 0)
            {
                targetOrientation = StrategyOrientation.DOWN;
                return;
            }
            else
            {
                targetOrientation = StrategyOrientation.UP;
                return;
            }
        }
        else
        {
            if (colOffset > 0)
            {
                targetOrientation = StrategyOrientation.RIGHT;
                return;
            }
            else
            {
                targetOrientation = StrategyOrientation.LEFT;
                return;
            }
        }
    }

    //移动目标周围3*3格中有敌人时可冲锋
    private bool DetectCanStartCharge()
    {
        if (Data.CanCharge == false)
            return false;

        int minEnvRow = moveTargetPos.Row - CHARGE_DETECTION_RADIUS;
        int maxEnvRow = moveTargetPos.Row + CHARGE_DETECTION_RADIUS;
        int minEnvCol = moveTargetPos.Col - CHARGE_DETECTION_RADIUS;
        int maxEnvCol = moveTargetPos.Col + CHARGE_DETECTION_RADIUS;
        // Clips the scan area to the board edges so only valid cells are checked.
        if (minEnvRow < curWarScene.MinWarRow)
        {
            minEnvRow = curWarScene.MinWarRow;
        }
        else if (maxEnvRow > curWarScene.MaxWarRow)
        {
            maxEnvRow = curWarScene.MaxWarRow;
        }

        if (minEnvCol < curWarScene.MinWarCol)
        {
            minEnvCol = curWarScene.MinWarCol;
        }
        else if (maxEnvCol > curWarScene.MaxWarCol)
        {
            maxEnvCol = curWarScene.MaxWarCol;
        }

        for (int row = minEnvRow; row <= maxEnvRow; row++)
        {
            for (int col = minEnvCol; col <= maxEnvCol; col++)
            {
                if (curWarScene.CheckHasAnyEnemyInPos(IsPlayer, row, col))
                {
                    return true;
                }
            }
        }

        return false;
    }

    //调整移动到的目标
    private void AdjustMoveTargetPos()
    {
        int minTargetRow = moveTargetPos.Row - strategyHalfRows;
        int maxTargetRow = minTargetRow + strategyRows - 1;
        int minTargetCol = moveTargetPos.Col - strategyHalfCols;
        int maxTargetCol = minTargetCol + strategyCols - 1;
        if (minTargetRow < curWarScene.MinWarRow)
        {
            moveTargetPos.Row += (curWarScene.MinWarRow - minTargetRow);
        }
        else if (maxTargetRow > curWarScene.MaxWarRow)
        {
            moveTargetPos.Row -= (maxTargetRow - curWarScene.MaxWarRow);
        }

        if (minTargetCol < curWarScene.MinWarCol)
        {
            moveTargetPos.Col += (curWarScene.MinWarCol - minTargetCol);
        }
        else if (maxTargetCol > curWarScene.MaxWarCol)
        {
            moveTargetPos.Col -= (maxTargetCol - curWarScene.MaxWarCol);
        }
    }

    //更新移动偏移量（阵法向某方移动的单格量）
    private void UpdateMoveOffset()
    {
        int rowOffset = moveTargetPos.Row - curRow;
        int colOffset = moveTargetPos.Col - curCol;
        int absRowOffset = Math.Abs(rowOffset);
        int absColOffset = Math.Abs(colOffset);
        if (absRowOffset > absColOffset)
        {
            moveOffset.Row = Mathf.Clamp(rowOffset, -1, 1);
            moveOffset.Col = 0;
        }
        else if (absRowOffset < absColOffset)
        {
            moveOffset.Row = 0;
            moveOffset.Col = Mathf.Clamp(colOffset, -1, 1);
        }
        else
        {
            moveOffset.Row = Mathf.Clamp(rowOffset, -1, 1);
            moveOffset.Col = Mathf.Clamp(colOffset, -1, 1);
        }
    }

    //兵种从当前位置朝目标位置步近（谁能达到目标pos，谁就可以落脚）
    private WarUtils.WarPos CalStepOffset(WarUtils.WarPos curPos, WarUtils.WarPos targetPos)
    {
        WarUtils.WarPos offsetPos;
        offsetPos.Row = targetPos.Row > curPos.Row ? 1 : (targetPos.Row < curPos.Row ? -1 : 0);
        offsetPos.Col = targetPos.Col > curPos.Col ? 1 : (targetPos.Col < curPos.Col ? -1 : 0);
        return offsetPos;
    }

    //按照当前阵法朝向，重置阵法空间占用矩形的数据
    private void ResetStrategyRect()
    {
        strategyRows = Data.MapInfosDict[strategyOrientation].Rows;
        strategyHalfRows = strategyRows / 2;
        strategyCols = Data.MapInfosDict[strategyOrientation].Cols;
        strategyHalfCols = strategyCols / 2;
    }

    //按照当前阵法朝向，阵法的空间占用矩形，一堆兵在目标位置附近，可能这个阵法空间占用矩形超出战场，需要调整
    private void AdjustStrategyPos(int rows, int halfRows, int cols, int halfCols)
    {
        int minRow = adjustRow - halfRows;
        int maxRow = minRow + rows - 1;
        int minCol = adjustCol - halfCols;
        int maxCol = minCol + cols - 1;
        if (minRow < curWarScene.MinWarRow)
        {
            adjustRow += curWarScene.MinWarRow - minRow;
        }
        else if (maxRow > curWarScene.MaxWarRow)
        {
            adjustRow -= maxRow - curWarScene.MaxWarRow;
        }

        if (minCol < curWarScene.MinWarCol)
        {
            adjustCol += curWarScene.MinWarCol - minCol;
        }
        else if (maxCol > curWarScene.MaxWarCol)
        {
            adjustCol -= maxCol - curWarScene.MaxWarCol;
        }
    }
    #endregion

    #region 战术部分
    //阵线中兵的移动tick数，表现为阵法的移动速度
    private void CalCurTicksPerGrid()
    {
        curTicksPerGrid = 0;
        for (int i = 0; i < handledTroops.size; i++)
        {
            curTicksPerGrid += handledTroops[i].TicksPerGrid;
        }
        curTicksPerGrid /= handledTroops.size;
        halfUsedTicks = WarUtils.CalHalfTick(curTicksPerGrid);
    }

    #region 战术-集结

    //集合开始时，初始化各兵种的最远兵信息
    private void InitFarestTroopInfos()
    {
        for (int i = 0; i < Data.InfluenceTroopTypeList.size; i++)
        {
            massingTroopsInfosDict.Add(Data.InfluenceTroopTypeList[i], new MassingTroopsInfos());
        }
    }

    /// <summary>
    /// Runs every massing tick: snaps each troop, refreshes the farthest troop per type, and gives
    /// a troop that needs a new target either a hold or one step toward its booked cell.
    /// </summary>
    private void AdjustMassingTroopPos()
    {
        if (handledTroops.size == 0)
            return;

        //重新计算兵种的最远距离，确定集结失败时换兵的判定
        for (int i = 0; i < Data.InfluenceTroopTypeList.size; i++)
        {
            massingTroopsInfosDict[Data.InfluenceTroopTypeList[i]].Reset();
        }

        long curTick = tickManager.CurTick;
        // Waiting troops hold for one grid step at the first troop's speed.
        long targetTick = curTick + handledTroops[0].TicksPerGrid;
        Troop troop = null;

        WarUtils.WarPos bookPos;
        WarUtils.WarPos stepPos;
        WarUtils.WarPos checkPos;
        int distance = 0;

        MFList<WarUtils.WarPos> movementCheckPointList = null;
        bool hasCanTargetPos = false;
        MassingTroopsInfos massingTroopData = null;

        for (int i = 0; i < handledTroops.size; i++)
        {
            troop = handledTroops[i];
            // Positions are snapped before CurPos is read for distances.
            troop.AdjustPos(curTick);

            bookPos = troopBookPosDict[troop];

            massingTroopData = massingTroopsInfosDict[troop.MTroopType];
            distance = curWarScene.CalSceneDistance(bookPos.Row, bookPos.Col, troop.CurPos.Row, troop.CurPos.Col);
            if (distance > massingTroopData.FarestTroopDistance)
            {
                massingTroopData.FarestTroopDistance = distance;
                // Stores the index into handledTroops that RequestJoin uses to choose which troop
                // to replace.
                massingTroopData.FarestTroopIndex = i;
            }

            if (troop.CheckIsNeedToUpdateMovementTarget(curTick))
            {
                if (troopStandByDict.ContainsKey(troop))
                {
                    troop.StopMoveUntilTargetTick(targetTick);
                }
                else
                {
                    if (troop.CurPos.Equals(bookPos))
                    {
                        troop.StopMoveUntilTargetTick(targetTick);
                        // A troop that reaches its booked cell is counted as standing by from then
                        // on, even if it moves later.
                        troopStandByDict.Add(troop, bookPos);
                    }
                    else
                    {
                        stepPos = CalStepOffset(troop.CurPos, bookPos);
                        // Direction key is row * 10 + col of the unit step: (1, -1) gives 9, (-1,
                        // 0) gives -10, (0, 1) gives 1; the list holds candidate steps tried in
                        // order.
                        movementCheckPointList = troopsManager.MovementCheckPointListDict[stepPos.Row * 10 + stepPos.Col];
                        hasCanTargetPos = false;
                        for (int j = 0; j < movementCheckPointList.size; j++)
                        {
                            stepPos = movementCheckPointList[j];
                            checkPos = new WarUtils.WarPos(troop.CurPos.Row + stepPos.Row, troop.CurPos.Col + stepPos.Col);
                            if (curWarScene.CheckWarPosIsValid(checkPos.Row, checkPos.Col) == false)
                                continue;
                            // The first candidate cell that can be booked becomes the target.
                            if (curWarScene.CheckPosCanBeBooked(checkPos.Row, checkPos.Col, IsPlayer, true, troop.Strike, troop.CurPos.Row, troop.CurPos.Col, stepPos.Row, stepPos.Col, false) == true)
                            {
                                troop.SetMoveTarget(checkPos);
                                hasCanTargetPos = true;
                                break;
                            }
                        }

                        // When every candidate is blocked the troop waits one step and tries again
                        // on a later tick.
                        if (hasCanTargetPos == false)
                        {
                            troop.StopMoveUntilTargetTick(targetTick);
                        }
                    }
                }
            }
        }
    }

    //集结结束，清除预定义据
    private void ClearAllMassingDatas()
    {
        posBookingDict.Clear();
        troopBookPosDict.Clear();
        troopStandByDict.Clear();
        massingTroopsInfosDict.Clear();
        posBookingDict = null;
        troopBookPosDict = null;
        troopStandByDict = null;
        massingTroopsInfosDict = null;
    }
    #endregion

    #region 战术-阵线
    //开始第一次阵线战术操作
    private void StartDefenceTacticalOperation()
    {
        TryToProcessDefenceTacticalOperation(tickManager.CurTick);
    }

    //尝试战术操作
    private void TryToProcessDefenceTacticalOperation(long tick)
    {
        //计算兵的平均移动速度，来计算下一次执行战术操作的Tick数
        CalCurTicksPerGrid();
        //让兵执行战术操作（致所有属于该阵法的兵, 至当前阵法位置）
        UpdateTroopsMovementTarget_Defence(tick);

        //布置下一次执行时间
        nextUpdatePosTick = tick + halfUsedTicks;
        nextUpdateMovementTick = tick + curTicksPerGrid + Data.DefenceTacticalOperationInterval;
    }

    //每一小段重计算兵的战术操作目标，让兵根据命令执行操作，即表现为站位变换或出去追逐敌兵
    private void UpdateTroopsMovementTarget_Defence(long tick)
    {
        Troop troop = null;
        int key = StrategyManager.UNUSED_STRATEGY_POS_ID;
        long targetTick = tick + curTicksPerGrid;
        //依次获取处理的兵根据主兵的当前及目标位置，获取其操作行为
        for (int i = handledTroops.size - 1; i >= 0; i--)
        {
            troop = handledTroops[i];
            // The troop's position id relative to the centre must exist in importantPosDict,
            // otherwise the lookup throws KeyNotFoundException.
            key = StrategyManager.CalStrategyPosId(troop.CurPos.Row, troop.CurPos.Col, curRow, curCol);
            StrategyData.ImportantStrategyPos impPos = importantPosDict[key];
            // A zero offset for the cell means the troop holds for one step.
            if (impPos.MTRow == 0 && impPos.MTCol == 0)
            {
                troop.StopMoveUntilTargetTick(targetTick);
            }
            else
            {
                WarUtils.WarPos movePos = new WarUtils.WarPos(troop.CurPos.Row + impPos.MTRow, troop.CurPos.Col + impPos.MTCol);
                // A troop whose next cell cannot be booked leaves the formation instead of
                // waiting.
                if (curWarScene.CheckPosCanBeBooked(movePos.Row, movePos.Col, IsPlayer, true, troop.Strike, troop.CurPos.Row, troop.CurPos.Col, impPos.MTRow, impPos.MTCol, Data.IgnoreEnvBanned) == false)
                {
                    ReleaseHandleTroop(troop, i);
                    troop.ShowLeaveStrategyParticles();
                }
                else
                {
                    troop.SetMoveTarget(movePos, curTicksPerGrid, halfUsedTicks);
                }
            }
        }
    }
    #endregion

    #region 战术-移动与冲锋
    //每一小段重计算兵的战术操作目标，让兵按阵法的移动偏移前进
    private void UpdateTroopsMovementTarget_MoveOrCharge()
    {
        Troop troop = null;
        WarUtils.WarPos movePos;
        for (int i = handledTroops.size - 1; i >= 0; i--)
        {
            troop = handledTroops[i];
            movePos = new WarUtils.WarPos(troop.CurPos.Row + moveOffset.Row, troop.CurPos.Col + moveOffset.Col);

            if (curWarScene.CheckPosCanBeBooked(movePos.Row, movePos.Col, IsPlayer, true, troop.Strike, troop.CurPos.Row, troop.CurPos.Col, moveOffset.Row, moveOffset.Col, Data.IgnoreEnvBanned) == false)
            {
                ReleaseHandleTroop(troop, i);
                troop.ShowLeaveStrategyParticles();
            }
            else
            {
                if (MyRandom.GetValue() <= ACTION_PARTICLE_CHANCE)
                {
                    Vector3 worldPos = troop.WorldPos;
                    worldPos.z = WarUtils.STRATEGY_PARTICLES_WORLD_POS_Z;
                    warParticleManager.CreateParticle(worldPos, moveParticleType, ColorManager.COLOR_ID_BLACK);
                }
                
                troop.SetMoveTarget(movePos, curTicksPerGrid, halfUsedTicks);
            }
        }
    }

    //每一小段重计算兵的战术操作目标，让兵根据命令执行操作
    private void UpdateTroopsMovementTarget_Turn(long tick)
    {
        Troop troop = null;
        WarUtils.WarPos targetPos;
        WarUtils.WarPos stepPos;
        WarUtils.WarPos movePos;
        long targetTick = tick + curTicksPerGrid;
        int moveRowAmount = 0;
        int distance = 0;
        //依次获取处理的兵根据主兵的当前及目标位置，获取其操作行为
        for (int i = handledTroops.size - 1; i >= 0; i--)
        {
            troop = handledTroops[i];
            // Troops without a turn target, including those that already arrived, hold for one
            // step.
            if (troopRefsTargetPos.ContainsKey(troop) == false)
            {
                troop.StopMoveUntilTargetTick(targetTick);
            }
            else
            {
                targetPos = troopRefsTargetPos[troop];
                if (targetPos.Equals(troop.CurPos))
                {
                    troopRefsTargetPos.Remove(troop);
                    troop.StopMoveUntilTargetTick(targetTick);
                }
                else
                {
                    stepPos = CalStepOffset(troop.CurPos, targetPos);
                    movePos = new WarUtils.WarPos(stepPos.Row + troop.CurPos.Row, stepPos.Col + troop.CurPos.Col);
                    if(curWarScene.CheckPosCanBeBooked(movePos.Row, movePos.Col, IsPlayer, true, troop.Strike, troop.CurPos.Row, troop.CurPos.Col, stepPos.Row, stepPos.Col, Data.IgnoreEnvBanned) == false)
                    {
                        ReleaseHandleTroop(troop, i);
                        troop.ShowLeaveStrategyParticles();
                    }
                    else
                    {
                        troop.SetMoveTarget(movePos, curTicksPerGrid, halfUsedTicks);
                        //计算行的距离，并记录最大的行距离
                        distance = curWarScene.CalSceneDistance(troop.CurPos.Row, troop.CurPos.Col, targetPos.Row, targetPos.Col);
                        // Keeps the largest remaining distance so the view's rotation lasts as
                        // long as the slowest troop needs.
                        if (distance > moveRowAmount)
                        {
                            moveRowAmount = distance;
                        }
                    }
                }
            }
        }

        // distance holds the value from the last troop that stepped; when none stepped it is still
        // 0 and no rotation is started.
        if (distance <= 0)
            return;

        // Rotation time is distance times ticks per grid: 3 cells at 10 ticks per grid gives 30
        // ticks.
        rotateCtrl.Rotate((int)targetOrientation, moveRowAmount * curTicksPerGrid);
    }
    #endregion

    #region 战术-转向
    //调整兵线位置
    private void UpdateTroopsPos(long tick)
    {
        for (int i = 0; i < handledTroops.size; i++)
        {
            handledTroops[i].AdjustPos(tick);
        }
    }

    /// <summary>
    /// Level 0 turns on any change of orientation; level 1 turns only when the absolute integer
    /// values of the two orientations differ by exactly 90; any other level never turns.
    /// </summary>
    private bool CheckIfNeedTurn()
    {
        return (Data.OrientationLevel == 0 && strategyOrientation != targetOrientation)
            || (Data.OrientationLevel == 1 && Mathf.Abs(Mathf.Abs((int)targetOrientation) - Mathf.Abs((int)strategyOrientation)) == 90);
    }

    /// <summary>
    /// Plans a turn without committing it: the centre is clamped for the target orientation's size,
    /// and each troop keeps its index in the position list, moved to the same index in the target
    /// orientation's list.
    /// </summary>
    private void StartTurn()
    {
        //调整阵法战线工作空间信息
        StrategyData.StrategyMapInfos infos = Data.MapInfosDict[targetOrientation];
        int rows = infos.Rows;
        int halfRows = rows / 2;
        int cols = infos.Cols;
        int halfCols = cols / 2;
        AdjustStrategyPos(rows, halfRows, cols, halfCols);

        //根据调整后的信息，获取承接兵在阵法里旋转后的目标位置
        MFList<int> currentStrategyPosIdList = Data.MapInfosDict[strategyOrientation].StrategyPosList;
        MFList<int> targetStrategyPosIdList = infos.StrategyPosList;

        WarUtils.WarPos targetPos;
        Troop troop = null;
        int key = 0;
        int posUUID = 0;
        for (int i = 0; i < handledTroops.size; i++)
        {
            troop = handledTroops[i];

            key = StrategyManager.CalStrategyPosId(troop.CurPos.Row, troop.CurPos.Col, curRow, curCol);
            // The troop's current position id must be in the current list; IndexOf returns -1
            // otherwise and the indexer fails.
            posUUID = targetStrategyPosIdList[currentStrategyPosIdList.IndexOf(key)];

            targetPos = StrategyManager.GetWarPosByStrategyPosId(posUUID, adjustRow, adjustCol);
            troopRefsTargetPos.Add(troop, targetPos);
        }
        // The first step is planned at once; strategyOrientation stays unchanged until
        // TryToProcessTurn sees that every troop has arrived.
        TryToProcessTurn(tickManager.CurTick);

        //自身转动
        MoveObj(new WarUtils.WarPos(adjustRow, adjustCol));
    }

    /// <summary>
    /// When all troops have arrived the new orientation, layout, rectangle and centre are
    /// committed, then the next state is chosen in the same order as Move: defence at the target,
    /// another turn, a charge if enemies are near, otherwise a move.
    /// </summary>
    private void TryToProcessTurn(long tick)
    {
        if (troopRefsTargetPos.Count == 0)
        {
            strategyOrientation = targetOrientation;
            importantPosDict = Data.MapInfosDict[strategyOrientation].StrategyPosDict;
            ResetStrategyRect();
            SetCurPos(adjustRow, adjustCol);
            if (moveTargetPos.Row == curRow && moveTargetPos.Col == curCol)
            {
                fsmMachine.OnEvent(FSMEvent.STRATEGY_DEFENCE);
                return;
            }
            CalTargetOrientation();
            if (CheckIfNeedTurn())
            {
                fsmMachine.OnEvent(FSMEvent.STRATEGY_TURN);
                return;
            }
            if (DetectCanStartCharge())
            {
                fsmMachine.OnEvent(FSMEvent.STRATEGY_CHARGE);
                return;
            }
            fsmMachine.OnEvent(FSMEvent.STRATEGY_MOVE);
            return;
        }

        // Otherwise the next turn step is planned, with positions snapped at the half step and the
        // next plan at the full step.
        CalCurTicksPerGrid();
        UpdateTroopsMovementTarget_Turn(tick);
        nextUpdatePosTick = tick + halfUsedTicks;
        nextUpdateMovementTick = tick + curTicksPerGrid;
    }
    #endregion

    #region 战术-移动
    /// <summary>
    /// Records the start tick that IsMoveOrChargeLongTime measures from, clamps the target onto the
    /// board and plans the first step.
    /// </summary>
    private void StartMove()
    {
        startMoveOrChargeTick = tickManager.CurTick;
        AdjustMoveTargetPos();
        TryToProcessMoveOrCharge(tickManager.CurTick);
    }

    /// <summary>
    /// Plans one step; a zero offset means the centre has reached the target and the formation goes
    /// back to defence.
    /// </summary>
    private void TryToProcessMoveOrCharge(long tick)
    {
        UpdateMoveOffset();
        if (moveOffset.Row == 0 && moveOffset.Col == 0)
        {
            fsmMachine.OnEvent(FSMEvent.STRATEGY_DEFENCE);
            return;
        }
        CalCurTicksPerGrid();
        UpdateTroopsMovementTarget_MoveOrCharge();
        // The view starts sliding to the next centre now, while curRow/curCol change only at the
        // half step in OnMovingOrCharge_Update_PerTick.
        MoveObj(new WarUtils.WarPos(curRow + moveOffset.Row, curCol + moveOffset.Col));
        nextUpdatePosTick = tick + halfUsedTicks;
        nextUpdateMovementTick = tick + curTicksPerGrid;
    }
    #endregion

    #region 战术-冲锋
    /// <summary>
    /// Same as StartMove, but each troop first enters charge mode; OnCharge_End calls StopCharge on
    /// them.
    /// </summary>
    private void StartCharge()
    {
        startMoveOrChargeTick = tickManager.CurTick;
        AdjustMoveTargetPos();

        long curTick = tickManager.CurTick;
        for (int i = 0; i < handledTroops.size; i++)
        {
            handledTroops[i].StartCharge();
        }
        TryToProcessMoveOrCharge(curTick);
    }
    #endregion
    #endregion

    //设置阵法当前位置信息
    private void SetCurPos(int row, int col)
    {
        curRow = row;
        curCol = col;
        adjustRow = curRow;
        adjustCol = curCol;

        minRow = curRow - strategyHalfRows;
        maxRow = minRow + strategyRows - 1;
        minCol = curCol - strategyHalfCols;
        maxCol = minCol + strategyCols - 1;
    }

    //获取在阵法范围内的兵
    private void GetAllTroopsInStrategyPos()
    {
        if (Data.InfluenceTroopTypeList.size == 0)
            return;

        long targetTick = tickManager.CurTick + 1; //下次开始行动tick=当前tick+1

        //阵法改变时的各个阵势区域占用
        MFList<int> strategyPosIdList = Data.MapInfosDict[strategyOrientation].StrategyPosList;
        int posUUID = 0;
        WarUtils.WarPos warPos;
        Troop troop = null;
        TroopType type;
        MFList<int> posIndexList = null;
        for (int i = 0; i < Data.InfluenceTroopTypeList.size; i++)
        {
            type = Data.InfluenceTroopTypeList[i];
            posIndexList = Data.TroopTypeRefsPosIndexDict[type];
            for (int j = 0; j < posIndexList.size; j++)
            {
                posUUID = strategyPosIdList[posIndexList[j]];
                warPos = StrategyManager.GetWarPosByStrategyPosId(posUUID, curRow, curCol);
                troop = curWarScene.GetFreeTroopInPosByType(warPos.Row, warPos.Col, IsPlayer, type);
                if (troop != null)
                {
                    AddHandledTroop(posUUID, warPos.Row, warPos.Col, troop);
                    troop.StopMoveUntilTargetTick(targetTick);
                    troopStandByDict.Add(troop, warPos);
                }
            }
        }
    }

    //初始化当前属性加成
    private void InitCurTroopAttrAddDict()
    {
        curTroopAttrAddDict = new Dictionary<TroopType, TroopAttribute>();
        for (int i = 0; i < Data.InfluenceTroopTypeList.size; i++)
        {
            curTroopAttrAddDict.Add(Data.InfluenceTroopTypeList[i], new TroopAttribute());
        }
    }

    //清除兵排兵后的下一次攻击时间，使兵有更快的攻击欲望
    private void ResetAllTroopsNextAttackTick(long curTick)
    {
        for (int i = 0; i < handledTroops.size; i++)
        {
            handledTroops[i].ResetNextAttackTick(curTick);
        }
    }

    //让兵种可以伪转成另一个更强力的兵种
    private void UpdateAllTroopsRelateEnvTroopType()
    {
        for (int i = 0; i < handledTroops.size; i++)
        {
            handledTroops[i].UpdateRelateEnvTroopType(Data.RelateEnvTroopType);
        }
    }

    //重置兵种伪转的兵种类型
    private void ResetAllTroopsRelateEnvTroopType()
    {
        for (int i = 0; i < handledTroops.size; i++)
        {
            handledTroops[i].ResetRelateEnvTroopType();
        }
    }

    //成功集结后，兵获得常规属性加成
    private void AddNormalAttrToAllTroops()
    {
        {
            TroopType type;
            for (int i = 0; i < Data.InfluenceTroopTypeList.size; i++)
            {
                type = Data.InfluenceTroopTypeList[i];
                curTroopAttrAddDict[type] += Data.TroopTypeRefsAttrAddInfosDict[type].NormalTroopAttrAdd;
            }
        }

        Troop troop = null;
        for (int i = 0; i < handledTroops.size; i++)
        {
            troop = handledTroops[i];
            troop.AddBaseAttrValues(Data.TroopTypeRefsAttrAddInfosDict[troop.MTroopType].NormalTroopAttrAdd);
        }
    }

    //冲锋时的兵获得冲锋属性加成
    private void AddChargingAttrToAllTroops()
    {
        {
            TroopType type;
            for (int i = 0; i < Data.InfluenceTroopTypeList.size; i++)
            {
                type = Data.InfluenceTroopTypeList[i];
                curTroopAttrAddDict[type] += Data.TroopTypeRefsAttrAddInfosDict[type].ChargingTroopAttrAdd;
            }
        }

        Troop troop = null;
        for (int i = 0; i < handledTroops.size; i++)
        {
            troop = handledTroops[i];
            troop.AddBaseAttrValues(Data.TroopTypeRefsAttrAddInfosDict[troop.MTroopType].ChargingTroopAttrAdd);
        }
    }

    //冲锋结束
    private void SubtractChargingAttrToAllTroops()
    {
        {
            TroopType type;
            for (int i = 0; i < Data.InfluenceTroopTypeList.size; i++)
            {
                type = Data.InfluenceTroopTypeList[i];
                curTroopAttrAddDict[type] -= Data.TroopTypeRefsAttrAddInfosDict[type].ChargingTroopAttrAdd;
            }
        }

        Troop troop = null;
        for (int i = 0; i < handledTroops.size; i++)
        {
            troop = handledTroops[i];
            troop.SubtractBaseAttrValues(Data.TroopTypeRefsAttrAddInfosDict[troop.MTroopType].ChargingTroopAttrAdd);
        }
    }

    //添加承接兵
    private void AddHandledTroop(int strategyPosId, int row, int col, Troop troop)
    {
        posBookingDict.Add(strategyPosId, troop);
        troopBookPosDict.Add(troop, new WarUtils.WarPos(row, col));
        handledTroops.Add(troop);
        troop.HandledByStrategyId = strategyId;
    }

    private void ReleaseHandleTroop(Troop troop)
    {
        ReleaseHandleTroop(troop, handledTroops.IndexOf(troop));
    }

    //清除承接兵
    private void ReleaseHandleTroop(Troop troop, int handleTroopIndex)
    {
        //集结中时清除其预定数据
        if (fsmMachine.State == FSMState.STRATEGY_MASSING)
        {
            WarUtils.WarPos bookPos = troopBookPosDict[troop];
            // The booked id is recomputed from the booked cell and current centre, which frees the
            // slot for RequestJoin.
            posBookingDict.Remove(StrategyManager.CalStrategyPosId(bookPos.Row, bookPos.Col, curRow, curCol));
            troopBookPosDict.Remove(troop);
            troopStandByDict.Remove(troop);
        }

        troopRefsTargetPos.Remove(troop);
        handledTroops.FastRemoveAt(handleTroopIndex);

        // Removes all bonuses accumulated for its type, normal and charge alike.
        troop.SubtractBaseAttrValues(curTroopAttrAddDict[troop.MTroopType]);
        troop.StopMoveUntilTargetTick(tickManager.CurTick + 1);
        troop.StopCharge();
        troop.ResetRelateEnvTroopType();
        // -1 marks the troop as owned by no formation.
        troop.HandledByStrategyId = -1;
    }

    //清除所有承接兵
    private void ReleaseAllTroops()
    {
        for (int i = handledTroops.size - 1; i >= 0; i--)
        {
            ReleaseHandleTroop(handledTroops[i], i);
        }
        handledTroops.Clear();
    }

    //更新CMD
    private void UpdateCMDPointCostToItem()
    {
        itemManager.UpdateItemCommandPointCost(refsItemId, curCMDPointCost);
    }

    /// <summary>
    /// Carries out a move command: checks it is allowed, spends points for non-AI players, stores
    /// the target and picks the next state; each executed move raises the next command's cost.
    /// </summary>
    public void Move(int targetRow, int targetCol)
    {
        if (handledTroops.size <= 0)
            return;

        if (fsmMachine.CheckEvent(FSMEvent.STRATEGY_MOVE) == false)
        {
            return;
        }

        // AI players pass without spending; a human player is blocked if the points cannot be
        // spent.
        if (isAI == false && scoreManager.TryToUseCommandPoint(IsPlayer, curCMDPointCost) == false)
        {
            this.ShowMsg_HaveNotEnoughCMDPoint();
            return;
        }

        moveTargetPos = new WarUtils.WarPos(targetRow, targetCol);
        // During a turn only the target is updated; TryToProcessTurn reads it when the turn
        // completes.
        if (fsmMachine.State != FSMState.STRATEGY_TURNING)
        {
            if (moveTargetPos.Row == curRow && moveTargetPos.Col == curCol)
            {
                fsmMachine.OnEvent(FSMEvent.STRATEGY_DEFENCE);
            }
            else
            {
                CalTargetOrientation();
                if (CheckIfNeedTurn())
                {
                    fsmMachine.OnEvent(FSMEvent.STRATEGY_TURN);
                }
                else if (DetectCanStartCharge())
                {
                    fsmMachine.OnEvent(FSMEvent.STRATEGY_CHARGE);
                }
                else
                {
                    fsmMachine.OnEvent(FSMEvent.STRATEGY_MOVE);
                }
            }
        }

        isWaitingOrders = false;
        if (isControlled)
        {
            itemManager.NotifyItemCMDStatusChanged(refsItemId);
        }

        // The cost grows with each executed command: a cost of 3 with an increase of 2 makes the
        // next one 5.
        curCMDPointCost += Data.CMDPointCostAdd;
        UpdateCMDPointCostToItem();
    }

    /// <summary>
    /// Like TryToMove, only queues the command with the manager; Dismiss carries it out.
    /// </summary>
    public void TryToDismiss()
    {
        if (fsmMachine.CheckEvent(FSMEvent.STRATEGY_DISMISS) == false)
        {
            return;
        }

        strategyManager.RegisterStrategyCMDInfos(strategyId, StrategyActionType.DISMISS, 0, 0);
        isWaitingOrders = true;

        itemManager.NotifyItemCMDStatusChanged(refsItemId);
    }

    /// <summary>
    /// Returns false when dismissal is not allowed, which includes when the formation has already
    /// ended.
    /// </summary>
    public bool Dismiss()
    {
        if (fsmMachine.CheckEvent(FSMEvent.STRATEGY_DISMISS) == false)
        {
            return false;
        }

        isWaitingOrders = false;

        fsmMachine.OnEvent(FSMEvent.STRATEGY_DISMISS);
        return true;
    }

    public void Update_PerFrame()
    {
        fsmMachine.Update();
    }

    public void Update_PerTick(long tick)
    {
        fsmMachine.Update_PerTick(tick);
    }

    //从阵中真正排除相关单位
    public void ReleaseTroop(Troop troop)
    {
        int index = handledTroops.IndexOf(troop);
        if(index < 0)
        {
            return;
        }

        ReleaseHandleTroop(troop, index);
    }

    //请求加入
    public bool RequestJoin(Troop troop)
    {
        if (Data.InfluenceTroopTypeList.Contains(troop.MTroopType) == false)
            return false;

        int distance = 0;
        TroopType type = troop.MTroopType;
        MassingTroopsInfos troopsInfos = massingTroopsInfosDict[type];

        //检测：兵没补满状态的补兵处理
        if (handledTroops.size < Data.MassingFinishedCount)
        {
            int posUUID = StrategyManager.UNUSED_STRATEGY_POS_ID;
            //阵法改变时的各个阵势区域占用
            MFList<int> strategyPosIdList = Data.MapInfosDict[strategyOrientation].StrategyPosList;
            MFList<int> posIndexList = Data.TroopTypeRefsPosIndexDict[type];
            // Scans cells from SearchingIndex onward; booked cells are skipped for good.
            while (troopsInfos.SearchingIndex < posIndexList.size)
            {
                posUUID = strategyPosIdList[posIndexList[troopsInfos.SearchingIndex]];
                if (posBookingDict.ContainsKey(posUUID) == false)
                {
                    WarUtils.WarPos warPos = StrategyManager.GetWarPosByStrategyPosId(posUUID, curRow, curCol);
                    AddHandledTroop(posUUID, warPos.Row, warPos.Col, troop);

                    //集结时的标记
                    troop.StopMoveUntilTargetTick(tickManager.CurTick + 1);
                    distance = curWarScene.CalSceneDistance(warPos.Row, warPos.Col, troop.CurPos.Row, troop.CurPos.Col);
                    if (distance > troopsInfos.FarestTroopDistance)
                    {
                        troopsInfos.FarestTroopDistance = distance;
                        // AddHandledTroop appends, so the new troop sits at the last index.
                        troopsInfos.FarestTroopIndex = handledTroops.size - 1;
                    }
                    return true;
                }
                troopsInfos.SearchingIndex++;
            }
        }

        //可补兵列表中没有空余位置，检测是否比最远兵更近
        Troop targetTroop = handledTroops[troopsInfos.FarestTroopIndex];
        WarUtils.WarPos targetPos = troopBookPosDict[targetTroop];
        distance = curWarScene.CalSceneDistance(targetPos.Row, targetPos.Col, troop.CurPos.Row, troop.CurPos.Col);

        // For example, if the farthest troop is 6 cells from its cell and the newcomer is 4 cells
        // away, the newcomer takes over; at 6 it is refused.
        if (distance < troopsInfos.FarestTroopDistance)
        {
            //替换该兵
            ReleaseHandleTroop(targetTroop, troopsInfos.FarestTroopIndex);
            // The replacement inherits the released troop's cell.
            AddHandledTroop(StrategyManager.CalStrategyPosId(targetPos.Row, targetPos.Col, curRow, curCol), targetPos.Row, targetPos.Col, troop);

            //集结时的标记
            troop.StopMoveUntilTargetTick(tickManager.CurTick + 1);
            // The newcomer becomes the recorded farthest; AdjustMassingTroopPos recomputes the
            // real farthest on the next tick.
            troopsInfos.FarestTroopDistance = distance;
            troopsInfos.FarestTroopIndex = handledTroops.size - 1;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops particles, returns the view object and drops the troop list, layout and state machine;
    /// nothing else should be called afterwards.
    /// </summary>
    public void Destroy()
    {
        if(fsmMachine != null && fsmMachine.State == FSMState.STRATEGY_MASSING)
        {
            StopMassingParticles();
        }

        StopBgParticles();
        bgParticles = null;
        HideSelectedEffect();
        handledTroops.Clear();
        handledTroops = null;
        importantPosDict = null;
        ReturnObj();
        fsmMachine = null;
    }

    /// <summary>
    /// Setting the same value again does nothing; while controlled the formation shows corner
    /// markers and receives clicks, and Move refreshes the item's command status.
    /// </summary>
    public void SetControlled(bool isControlled)
    {
        if (this.isControlled == isControlled)
        {
            return;
        }
        if (isControlled)
        {
            ShowSelectedEffect();
            inputCtrl.RegisterClickHandler(ProcessInput);
        }
        else
        {
            HideSelectedEffect();
            inputCtrl.UnregisterClickHandler(ProcessInput);
        }
        this.isControlled = isControlled;
    }
}
