/*
 * A single battlefield unit on a grid of rows and columns, with logic split between Update_OnTick
 * for discrete game ticks and Update_OnWarUpdate for per-frame movement, animation and live bar
 * updates. On each tick, a troop not owned by a strategy first commits any move whose scene tick
 * has arrived (AdjustPos), then either retreats sideways or picks and books a neighbouring cell,
 * and finally checks its side's potential map to decide whether to attack. Incoming bullets reduce
 * dynamicAttr.Live and may kill the troop or knock it one cell back with a short stun. MoveTarget
 * holds the booked cell plus two ticks: one to commit the scene position and one to make the next
 * path decision. The lifecycle is construction or ResetDatas, then SendIntoWar before any tick
 * update, and finally Dead to return the pooled object; TroopAttribute is the stat struct that
 * bonuses are added to and subtracted from.
 */
using System.Collections;
using UnityEngine;
public class Troop : IAttackableItem
{
    /// <summary>
    /// Passed as the level argument to Play_WarEffectSound for both the attack sound and the
    /// injured sound.
    /// </summary>
    private const int AUDIO_LEVEL = 1;
    /// <summary>
    /// 部队攻击时随机几率区间：0-1000
    /// </summary>
    private const int DISPLAY_PARTICLE_RAND = 900;

    /// <summary> 被击退后停留tick </summary>
    private const long BE_KNOCKED_USED_TICK = 1;
    /// <summary> 被击退后停留半tick </summary>
    private const long HALF_BE_KNOCKED_USED_TICK = 1;

    /// <summary>
    /// Ticks added to the current tick in BeKnocked to set nextHealthTick. Until that tick,
    /// TryToAttack skips attacking and UpdateMoveTarget only waits.
    /// </summary>
    private const long VERTIGO_DURATION = 2;
    public int Id;
    /// <summary>
    /// Besides identifying the owner, PlayerId selects the war base and serves as the colour id for
    /// background materials and dead or hurt particles.
    /// </summary>
    public int PlayerId;
    public TroopData Data;

    /// <summary> 当前用来计算是否受地区影响的部队类型 </summary>
    private TroopType relateEnvTroopType;

    /// <summary> 当前所在位置 </summary>
    public WarUtils.WarPos CurPos;
    /// <summary> 下一个目标坐标相关(设计坐标系) </summary>
    private MoveTarget nextMoveTarget;
    /// <summary> 当前移动方向 </summary>
    private WarUtils.WarPos moveDir;

    /// <summary> 撤退方向 左：-1 右：1 </summary>
    private int retreatDir;
    /// <summary> 撤退时,已经计算地图的次数 </summary>
    private int retreatUpdateTimes;

    /// <summary> 该部队属于哪个策略 -1:无所属 </summary>
    private int handledByStrategyId;
    /// <summary>
    /// Earliest tick at which TryToAttack evaluates again. It is rearmed by AttackInterval on every
    /// evaluation, whether or not an attack happens.
    /// </summary>
    private long nextAttackTick;
    /// <summary>
    /// Filled by reference through attackCtrl.UpdateAttackInfos, then read by Attack to pick the
    /// attack animation direction.
    /// </summary>
    private WarUtils.WarPos attackTargetPos;

    /// <summary>
    /// Side flag that selects the attack map, retreat direction, stereo sign, initial facing and
    /// default attack column.
    /// </summary>
    private bool isPlayer;
    /// <summary>
    /// Potential map for this troop's side; a cell whose Id is non-zero and whose Point reaches
    /// AttackablePFPoint means a target can be attacked from that cell.
    /// </summary>
    private PotencialMap attackMap;
    /// <summary>
    /// ResetDatas sets this to -1, so a fresh troop is never treated as stunned; BeKnocked moves it
    /// into the future.
    /// </summary>
    private long nextHealthTick;
    /// <summary>
    /// War base of this troop's player: its TargetPos orients normal movement, and its per-type
    /// entry in TroopsAttrsAddDict is added on reset and removed on retreat.
    /// </summary>
    private WarBase myWB;
    private WarParticleType attackParticleType;
    private WarParticleType beAttackedParticleType;
    private WarParticleType retreatParticleType;
    /// <summary>
    /// +1 for the player side and -1 for the other, passed as the stereo value of every sound this
    /// troop plays.
    /// </summary>
    private float audioStereo;

    /// <summary>
    /// Captured once in the constructor, so a pooled troop reused through ResetDatas keeps the
    /// scene that was current when it was built.
    /// </summary>
    protected WarScene curWarScene;
    private TroopsManager troopsManager;
    private AttackController attackCtrl;
    private StrategyManager strategyManager;
    private TickManager tickManager;
    private WarMatManager matManager;
    private ObjManager objManager;
    private MeshManager meshManager;
    private WarParticleManager warParticleManager;
    private E2AudioController e2AudioCtrl;
    private GameObject troopObj;
    /// <summary>
    /// Z depth used every time a scene cell is converted to a world position; set by the virtual
    /// SetObjZPos so subclasses can change it.
    /// </summary>
    protected float troopObjZPos;
    private Transform troopTrans, bodyTrans, bgTrans;
    private MeshRenderer bgRenderer;
    private MoveController moveCtrl;
    private TroopAnimController animCtrl;
    private TroopLiveBarController livebarCtrl;

    /// <summary>
    /// Material colour ids for the background plate; the highlight id is -1 when
    /// Data.UseDefaultBgColor is set.
    /// </summary>
    private int bgNormalColorId;
    private int bgHighlightColorId;
    /// <summary>
    /// Column direction for the attack animation when the target cell is the troop's own cell: -1
    /// for the player side, 1 otherwise.
    /// </summary>
    private int defaultAttackDirCol;

    /// <summary>
    /// Once set by GoToDying or GoToDisappear, tick updates, frame updates and BeAttacked all
    /// return early; only ResetDatas clears it.
    /// </summary>
    private bool isDying;
    private bool isRetreating;
    /// <summary>
    /// Runtime stats: Data.BaseAttr plus the war base bonus, plus any terrain or external bonuses
    /// added later. Live is also decremented here as damage is taken.
    /// </summary>
    private TroopAttribute dynamicAttr;

    /// <summary>
    /// Caches the manager singletons; the protected constructor chains here so these are ready
    /// before ResetDatas uses curWarScene or troopsManager.
    /// </summary>
    public Troop()
    {
        attackCtrl = WarManager.Instance.AttackCtrl;
        troopsManager = TroopsManager.Instance;
        strategyManager = StrategyManager.Instance;
        tickManager = TickManager.Instance;
        matManager = WarMatManager.Instance;
        objManager = ObjManager.Instance;
        meshManager = MeshManager.Instance;
        warParticleManager = WarParticleManager.Instance;
        curWarScene = WarManager.Instance.CurWarScene;
        e2AudioCtrl = E2AudioController.Instance;
    }

    protected Troop(int id, int playerId, bool isPlayer, TroopData troopData, GameObject troopObj)
        : this()
    {
        // ResetDatas reads curWarScene, WarBaseManager and the pooled object, so it must run after
        // the cached managers above are assigned.
        ResetDatas(id, playerId, isPlayer, troopData, troopObj);
    }

    #region 属性
    /// <summary>
    /// Value -1 means the troop is free and moves by itself; any other value is the id of the
    /// strategy controlling it.
    /// </summary>
    public int HandledByStrategyId
    {
        get { return handledByStrategyId; }
        set
        {
            // Setting the same value again returns early, so the free-troop counter in
            // TroopsManager is not changed twice for one transition.
            if (value == handledByStrategyId)
            {
                return;
            }
            handledByStrategyId = value;
            // Becoming free removes the highlight and increments the free count; joining a
            // strategy highlights the troop and decrements the count.
            if (value == -1)
            {
                ToggleHighlightObj(false);

                troopsManager.IncreaseFreeTroopsCount(this);
            }
            else
            {
                ToggleHighlightObj(true);

                troopsManager.DecreaseFreeTroopCount(this);
            }
        }
    }

    public bool IsBuilding { get { return !Data.CanMove; } }

    /// <summary>
    /// Returns Vector3.zero once Dead has nulled moveCtrl.
    /// </summary>
    public Vector3 WorldPos
    {
        get
        {
            if (moveCtrl == null)
            {
                return Vector3.zero;
            }
            return moveCtrl.CurPos;
        }
    }

    public bool IsDying { get { return isDying; } }
    public bool IsRetreating { get { return isRetreating; } }
    /// <summary>
    /// True while a different cell is booked in nextMoveTarget. Once AdjustPos commits the move or
    /// StopMove resets the target to CurPos, it becomes false.
    /// </summary>
    public bool HasBookingPos { get { return !nextMoveTarget.TargetPos.Equals(CurPos); } }

    public int Strike { get { return dynamicAttr.Strike; } }
    /// <summary>
    /// Clamped to at least 1 because summed bonuses can push the raw value to zero or below; for
    /// example, 3 with a -4 adjustment gives -1, which returns 1. This keeps move durations
    /// positive and the next decision tick strictly after the current one.
    /// </summary>
    public long TicksPerGrid
    {
        get
        {
            if (dynamicAttr.TicksPerGrid < 1)
            {
                return 1;
            }
            else
            {
                return dynamicAttr.TicksPerGrid;
            }
        }
    }

    public int BattleSpace
    {
        get { return Data.BattleSpace; }
    }
    #endregion

    #region 初始化
    /// <summary>
    /// Reinitialises the troop, including a pooled one, for a new entry into battle.
    /// handledByStrategyId is written directly here, bypassing the property, so the free-troop
    /// counter is not touched.
    /// </summary>
    public void ResetDatas(int id, int playerId, bool isPlayer, TroopData troopData, GameObject troopObj)
    {
        handledByStrategyId = -1;
        nextHealthTick = -1;
        isDying = false;

        Id = id;
        PlayerId = playerId;
        this.isPlayer = isPlayer;
        Data = troopData;
        relateEnvTroopType = Data.MType;
        // dynamicAttr must be reset from BaseAttr before AddWBAttrsAddition adds the war base
        // bonus; otherwise bonuses from a previous use would accumulate.
        dynamicAttr = Data.BaseAttr;
        attackMap = isPlayer ? curWarScene.PlayerAttackMap : curWarScene.OpponentAttackMap;
        myWB = WarBaseManager.Instance.GetWarBaseByPlayerId(playerId);
        // Used as the key into MovementCheckPointListDict while retreating, so the player side
        // retreats using list 1 and the other side using list -1.
        retreatDir = isPlayer ? 1 : -1;
        isRetreating = false;
        audioStereo = isPlayer ? 1 : -1;

        AddWBAttrsAddition();

        // troopObj must be assigned before ResetTroopObj reads it, and SetBgColorId must run first
        // because ResetTroopObj calls ToggleHighlightObj, which uses the colour ids.
        this.troopObj = troopObj;
        SetObjZPos();
        SetBgColorId();
        ResetTroopObj();
    }

    /// <summary>
    /// Adds the war base's bonus for this troop type, if one is defined. StartRetreat subtracts the
    /// same entry, so the bonus applies only until retreat.
    /// </summary>
    private void AddWBAttrsAddition()
    {
        if (!myWB.Data.TroopsAttrsAddDict.ContainsKey(Data.MType))
        {
            return;
        }
        dynamicAttr += myWB.Data.TroopsAttrsAddDict[Data.MType];
    }

    /// <summary>
    /// 更新所在位置相关
    /// </summary>
    private void UpdatePos(int row, int col)
    {
        // The troop is removed from its old cell before CurPos changes, because removal is keyed
        // by the old coordinates.
        curWarScene.RemoveTroopFromScenePos(this, CurPos.Row, CurPos.Col);
        CurPos.Row = row;
        CurPos.Col = col;
        curWarScene.AddTroopToScenePos(this, row, col);
    }
    #endregion

    /// <summary>
    /// 尝试寻找敌人攻击 EveryTick
    /// </summary>
    protected void TryToAttack(long tick)
    {
        // The interval is rearmed before the stun and zero-attack checks. For example, with
        // AttackInterval 5, an evaluation at tick 10 means the next one is at tick 15, even if
        // this one returned early.
        if (nextAttackTick <= tick)
        {
            nextAttackTick = tick + dynamicAttr.AttackInterval;
            if (tick < nextHealthTick || dynamicAttr.Attack <= 0)
            {
                return;
            }
            PotencialItem item = attackMap.GetCurItem(CurPos.Row, CurPos.Col);
            // Id 0 means the map has no target here; a Point below AttackablePFPoint means a
            // target exists but is out of this troop's range.
            if (item.Id != 0 && item.Point >= dynamicAttr.AttackablePFPoint)
            {//把自己当成不可进入区域，靠近敌人后就会被自己的寻路遮盖阻挡，同时也可开始攻击
                attackCtrl.UpdateAttackInfos(CurPos, item.Id, ref attackTargetPos);
                Attack();
            }
            else
            {
                StopAttack();
            }
        }
    }

    /// <summary>
    /// Runs only on the tick equal to TargetPFTick. A strategy gets the first chance to take the
    /// troop. A crowded cell triggers evacuation to a less contested neighbour; otherwise the troop
    /// steps toward the war base target. If no cell qualifies, it waits TicksPerGrid ticks.
    /// </summary>
    protected virtual void UpdateMoveTarget(long tick)
    {
        if (!CheckIsNeedToUpdateMovementTarget(tick))
        {//地图未更新
            return;
        }
        if (tick < nextHealthTick)
        {//还有一下下被击退时间
            // Setting the wait to nextHealthTick makes TargetPFTick equal that tick, so the next
            // path decision happens exactly when the stun ends.
            StopMove(nextHealthTick);
        }
        else
        {
            if (strategyManager.RequestJoinStrategy(this))
            {
                return;
            }

            long usedTick = TicksPerGrid;
            int targetRow = 0;
            int targetCol = 0;
            MFList<WarUtils.WarPos> checkPointList = null;
            WarUtils.WarPos checkPoint;
            int curExpectedTroopCount = curWarScene.GetExpectedTroopCountInPosByCamp(CurPos.Row, CurPos.Col, isPlayer);
            // A count above 1 means another troop of the same camp stands on or has booked this
            // cell.
            if (curExpectedTroopCount > 1)
            {//当前点有别人占位置或预约了 找到空闲或别人也准备来的地方
                int expectedCount = 0;
                int bestRow = 0, bestCol = 0;
                bool hasLessCrowdedPos = false;
                checkPointList = troopsManager.EvacuationCheckPointList;
                for (int i = 0; i < checkPointList.size; i++)
                {
                    checkPoint = checkPointList[i];
                    targetRow = checkPoint.Row + CurPos.Row;
                    targetCol = checkPoint.Col + CurPos.Col;
                    if (!curWarScene.CheckWarPosIsValid(targetRow, targetCol))
                    {
                        continue;
                    }
                    expectedCount = curWarScene.GetExpectedTroopCountInPosByCamp(targetRow, targetCol, isPlayer);
                    // The strict "less than" test, together with updating curExpectedTroopCount,
                    // means each candidate must beat the best found so far. For example, from 3
                    // with candidates counting 2, 1, 1, the first cell with 1 is kept and ties do
                    // not replace it.
                    if (expectedCount < curExpectedTroopCount
                        && curWarScene.CheckPosCanBeBooked(targetRow, targetCol, isPlayer, true, dynamicAttr.Strike, CurPos.Row, CurPos.Col, checkPoint.Row, checkPoint.Col, false))
                    {//避让到博弈占位数更少的地方
                        curExpectedTroopCount = expectedCount;
                        bestRow = targetRow;
                        bestCol = targetCol;
                        hasLessCrowdedPos = true;
                    }
                }
                if (hasLessCrowdedPos)
                {
                    Vector3 bestTargetPos = curWarScene.ConvertScenePosToWorldPos(bestRow, bestCol, troopObjZPos, true);
                    // The scene position switches at the half tick through AdjustPos, while the
                    // next path decision is due at the full tick + usedTick.
                    nextMoveTarget.Reset(new WarUtils.WarPos(bestRow, bestCol), bestTargetPos, tick + usedTick, tick + WarUtils.CalHalfTick(usedTick));
                    curWarScene.BookPosForTroop(bestRow, bestCol, this);
                    Move(usedTick);
                }
                else
                {
                    StopMove(tick + usedTick);
                }
            }
            else
            {
                // The orientation key from CurPos toward myWB.TargetPos selects a pre-ordered
                // offset list; the first valid, bookable offset wins, so list order is the move
                // priority.
                checkPointList = troopsManager.MovementCheckPointListDict[troopsManager.GetOrientationKey(CurPos, myWB.TargetPos)];
                for (int i = 0; i < checkPointList.size; i++)
                {
                    checkPoint = checkPointList[i];
                    targetRow = checkPoint.Row + CurPos.Row;
                    targetCol = checkPoint.Col + CurPos.Col;
                    if (!curWarScene.CheckWarPosIsValid(targetRow, targetCol))
                    {
                        continue;
                    }
                    if (curWarScene.CheckPosCanBeBooked(targetRow, targetCol, isPlayer, false, dynamicAttr.Strike, CurPos.Row, CurPos.Col, checkPoint.Row, checkPoint.Col, false))
                    {
                        Vector3 targetPos = curWarScene.ConvertScenePosToWorldPos(targetRow, targetCol, troopObjZPos, true);
                        nextMoveTarget.Reset(new WarUtils.WarPos(targetRow, targetCol), targetPos, tick + usedTick, tick + WarUtils.CalHalfTick(usedTick));
                        curWarScene.BookPosForTroop(targetRow, targetCol, this);
                        Move(usedTick);
                        return;
                    }
                }
                StopMove(tick + usedTick);
            }
        }
    }
    /// <summary>
    /// Each decision pass counts toward MAX_RETREAT_UPDATE_TIMES. Candidates are filtered by row
    /// only, so a step may leave the valid column range, and the column check at the start of the
    /// next pass then makes the troop disappear.
    /// </summary>
    protected virtual void UpdateMoveTarget_Retreat(long tick)
    {
        if (!CheckIsNeedToUpdateMovementTarget(tick))
        {//地图未更新
            return;
        }
        retreatUpdateTimes++;
        if (retreatUpdateTimes > WarUtils.MAX_RETREAT_UPDATE_TIMES || !curWarScene.CheckWarPosColIsValid(CurPos.Col))
        {//逃离屏幕外，部队直接销毁
            GoToDisappear();
            return;
        }
        ShowRetreatParticles();

        long usedTick = TicksPerGrid;
        int targetRow = 0;
        int targetCol = 0;
        WarUtils.WarPos checkPoint;
        MFList<WarUtils.WarPos> checkPointList = troopsManager.MovementCheckPointListDict[retreatDir];
        for (int i = 0; i < checkPointList.size; i++)
        {
            checkPoint = checkPointList[i];
            targetRow = checkPoint.Row + CurPos.Row;
            targetCol = checkPoint.Col + CurPos.Col;
            if (!curWarScene.CheckWarPosRowIsValid(targetRow))
            {
                continue;
            }
            if (curWarScene.CheckPosCanBeBooked(targetRow, targetCol, isPlayer, false, dynamicAttr.Strike, CurPos.Row, CurPos.Col, checkPoint.Row, checkPoint.Col, false))
            {
                Vector3 targetPos = curWarScene.ConvertScenePosToWorldPos(targetRow, targetCol, troopObjZPos, true);
                nextMoveTarget.Reset(new WarUtils.WarPos(targetRow, targetCol), targetPos, tick + usedTick, tick + WarUtils.CalHalfTick(usedTick));
                curWarScene.BookPosForTroop(targetRow, targetCol, this);
                Move(usedTick);
                return;
            }
        }
        StopMove(tick + usedTick);
    }

    /// <summary>
    /// 进入死亡模式
    /// </summary>
    private void GoToDying()
    {
        isDying = true;

        if (handledByStrategyId != -1)
        {
            Strategy myStrategy = strategyManager.GetStrategyById(handledByStrategyId);
            if (myStrategy != null)
            {
                myStrategy.ReleaseTroop(this);
                ShowLeaveStrategyParticles();
            }
        }

        Vector3 particalWorldPos = moveCtrl.CurPos;
        particalWorldPos.z = WarUtils.TROOPS_DEAD_PARTICLES_POS_Z;
        warParticleManager.CreateParticle(particalWorldPos, WarParticleType.TROOPS_PARTICLE_DEAD, PlayerId);

        // Star tips appear when the dead troop is not on the local player's side, or in every
        // death when the battle type is LH_VS_RH.
        if (isPlayer != WarManager.Instance.PlayerMgr.MyInfos.IsPlayer || WarManager.Instance.BType == BattleType.LH_VS_RH)
        {//敌方部队死亡
            particalWorldPos.z = WarUtils.PARTICLE_WORLD_POS_Z;
            warParticleManager.CreateStarTips(particalWorldPos, !isPlayer);
        }
        if (HasBookingPos)
        {
            curWarScene.CancelBookPosForTroop(nextMoveTarget.TargetPos.Row, nextMoveTarget.TargetPos.Col, this);
        }
        curWarScene.RemoveTroopFromScenePos(this, CurPos.Row, CurPos.Col);

        ScoreManager.Instance.TroopBeKill(this);

        TroopsManager.Instance.RegisterDyingTroop(this);
    }

    /// <summary>
    /// Removal without a kill: there is no score and no strategy release, only a black
    /// send-into-war particle and freeing of the scene cells.
    /// </summary>
    private void GoToDisappear()
    {
        isDying = true;

        Vector3 particalWorldPos = moveCtrl.CurPos;
        particalWorldPos.z = WarUtils.PARTICLE_WORLD_POS_Z;
        warParticleManager.CreateParticle(particalWorldPos, WarParticleType.TROOPS_PARTICLE_SEND_INTO_WAR, ColorManager.COLOR_ID_BLACK);

        if (HasBookingPos)
        {
            curWarScene.CancelBookPosForTroop(nextMoveTarget.TargetPos.Row, nextMoveTarget.TargetPos.Col, this);
        }
        curWarScene.RemoveTroopFromScenePos(this, CurPos.Row, CurPos.Col);

        TroopsManager.Instance.RegisterDyingTroop(this);
    }

    /// <summary>
    /// 部队子弹命中触发
    /// </summary>
    private void BeKnocked(WarUtils.WarPos knockedDir)
    {
        if (handledByStrategyId != -1)
        {
            Strategy myStrategy = strategyManager.GetStrategyById(handledByStrategyId);
            if (myStrategy != null)
            {
                myStrategy.ReleaseTroop(this);
                ShowLeaveStrategyParticles();
            }
        }

        nextHealthTick = tickManager.CurTick + VERTIGO_DURATION;
        WarUtils.WarPos knockedPos = CurPos;
        knockedPos.Row += knockedDir.Row;
        knockedPos.Col += knockedDir.Col;
        if (!curWarScene.CheckWarPosIsValid(knockedPos.Row, knockedPos.Col)
            || !curWarScene.CheckPosCanBeBooked(knockedPos.Row, knockedPos.Col, isPlayer, true, WarUtils.MAX_STRIKE_NUM, CurPos.Row, CurPos.Col, knockedDir.Row, knockedDir.Col, false))
        {
            return;
        }
        // Both durations are 1, so the scene position switches and the next path decision falls on
        // the very next tick.
        SetMoveTarget(knockedPos, 1, 1);
    }

    protected virtual void Retreat(long tick)
    {
        AdjustPos(tick);
        UpdateMoveTarget_Retreat(tick);
    }

    /// <summary>
    /// Hook for subclasses to change raw damage before defense is applied in BeAttacked.
    /// </summary>
    protected virtual int GetDamage(Bullet bullet)
    {
        return bullet.Attack;
    }

    protected virtual void SetObjZPos()
    {
        troopObjZPos = WarUtils.TROOP_WORLD_POS_Z;
    }

    /// <summary>
    /// Skipped when Data.IgnoreBG is set, in which case ToggleHighlightObj never reads the ids.
    /// </summary>
    private void SetBgColorId()
    {
        if (Data.IgnoreBG)
        {
            return;
        }
        bgNormalColorId = PlayerId;
        bgHighlightColorId = Data.UseDefaultBgColor ? -1 : PlayerId;
    }

    /// <summary>
    /// Binds the pooled object's transform, scale and child parts, then creates fresh move,
    /// animation and live bar controllers. Children named exactly "Body" and "Bg" are required,
    /// because their transforms are dereferenced right after the loop.
    /// </summary>
    private void ResetTroopObj()
    {
        troopTrans = troopObj.transform;
        troopTrans.localScale = Vector3.one;
        troopTrans.rotation = Quaternion.identity;

        moveCtrl = new MoveController(troopTrans);

        Transform childTrans = null;
        for (int i = 0; i < troopTrans.childCount; i++)
        {
            childTrans = troopTrans.GetChild(i);
            if (childTrans.name == "Body")
            {
                bodyTrans = childTrans;
            }
            else if (childTrans.name == "Bg")
            {
                bgTrans = childTrans;
            }
        }
        bodyTrans.localScale = new Vector3(Data.Scale, Data.Scale, 1);
        bgTrans.localScale = new Vector3(Data.BgScale, Data.BgScale, 1);

        GameObject bgObj = bgTrans.gameObject;
        bgObj.GetComponent<MeshFilter>().sharedMesh = meshManager.GetMeshByType(WarMeshType.PLANE_MESH_ONE_ONE_ROTATE, true);
        bgRenderer = bgObj.GetComponent<MeshRenderer>();

        animCtrl = new TroopAnimController(bodyTrans);

        livebarCtrl = new TroopLiveBarController(troopTrans);

        ToggleHighlightObj(false);

        // Each reset picks one of two particle variants for attack, hit and retreat, which stay
        // fixed until the next reset.
        attackParticleType = MyRandom.GetBoolean() ? WarParticleType.PARTICLE_BAO_H : WarParticleType.PARTICLE_BAO_E_LZ;
        beAttackedParticleType = MyRandom.GetBoolean() ? WarParticleType.PARTICLE_PENQIANG_H : WarParticleType.PARTICLE_PENQIANG_E;
        retreatParticleType = MyRandom.GetBoolean() ? WarParticleType.TROOPS_RETREAT_E_CZ : WarParticleType.TROOPS_RETREAT_E_JK;

        defaultAttackDirCol = isPlayer ? -1 : 1;
    }

    private void ResetAnims()
    {
        // Initial facing is column -1 for the player side and column +1 otherwise.
        animCtrl.Reset(PlayerId, Data.IdleMatType, Data.RunMatType, Data.ChargeMatType, Data.AttackMatType, isPlayer ? new WarUtils.WarPos(0, -1) : new WarUtils.WarPos(0, 1), Data.TroopMeshType);
    }

    private void InitObjPos(int initRow, int initCol)
    {
        Vector3 worldPos = curWarScene.ConvertScenePosToWorldPos(initRow, initCol, troopObjZPos, true);
        // A duration of 0 ticks places the object at the starting cell's world position.
        moveCtrl.Move(0, worldPos);
    }

    /// <summary>
    /// Thresholds are checked from Level3 upward, so the lowest matching level wins. For example,
    /// with Level1=60, Level2=40 and Level3=20, a Live of 30 shows bar 2, while 70 shows bar 0.
    /// </summary>
    private void ShowLiveBar()
    {
        int showBarId = 0;
        if (dynamicAttr.Live <= Data.LiveLevel3)
        {
            showBarId = 3;
        }
        else if (dynamicAttr.Live <= Data.LiveLevel2)
        {
            showBarId = 2;
        }
        else if (dynamicAttr.Live <= Data.LiveLevel1)
        {
            showBarId = 1;
        }

        livebarCtrl.ShowLiveBar(showBarId);
    }
    #region part1.2:消息处理部分
    private void ToggleHighlightObj(bool isHighlight)
    {
        // Background-less troops get no material and have their renderer disabled; the enabled
        // flag is only written when it actually changes.
        if (Data.IgnoreBG)
        {
            bgRenderer.sharedMaterial = null;
            if (bgRenderer.enabled)
            {
                bgRenderer.enabled = false;
            }
            return;
        }

        if (!bgRenderer.enabled)
        {
            bgRenderer.enabled = true;
        }
        if (isHighlight)
        {
            bgRenderer.sharedMaterial = matManager.GetMatByWarMatType(Data.BgHighlightMatType, bgHighlightColorId);
        }
        else
        {
            bgRenderer.sharedMaterial = matManager.GetMatByWarMatType(Data.BgNormalMatType, bgNormalColorId);
        }
    }
    /// <summary>
    /// 部队进入战场特效
    /// </summary>
    private void ShowEnterWarParticles()
    {
        Vector3 particalWorldPos = moveCtrl.CurPos;
        particalWorldPos.z = WarUtils.TROOP_ENTER_WAR_PARTICLE_WORLD_POS_Z;
        warParticleManager.CreateParticle(particalWorldPos, WarParticleType.TROOPS_PARTICLE_SEND_INTO_WAR, ColorManager.COLOR_ID_BLACK);
    }

    private void ShowAttackParticles()
    {
        // Only random values above DISPLAY_PARTICLE_RAND show the extra attack particle.
        if (MyRandom.GetValue() > DISPLAY_PARTICLE_RAND)
        {
            Vector3 particalWorldPos = moveCtrl.CurPos;
            particalWorldPos.z = WarUtils.PARTICLE_WORLD_POS_Z;
            warParticleManager.CreateParticle(particalWorldPos, attackParticleType, ColorManager.COLOR_ID_BLACK, 2.8f, 2.8f);
        }
    }

    private void ShowBeAttackedParticles()
    {
        // The hurt particle coloured by PlayerId is shown on every hit; the extra hit particle is
        // shown only when the random value passes DISPLAY_PARTICLE_RAND.
        Vector3 particalWorldPos = moveCtrl.CurPos;
        if (MyRandom.GetValue() > DISPLAY_PARTICLE_RAND)
        {
            particalWorldPos.z = WarUtils.PARTICLE_WORLD_POS_Z;
            warParticleManager.CreateParticle(particalWorldPos, beAttackedParticleType, ColorManager.COLOR_ID_BLACK, 2.8f, 2.8f);
        }
        particalWorldPos.z = WarUtils.TROOPS_HURTED_PARTICLES_POS_Z;
        warParticleManager.CreateParticle(particalWorldPos, WarParticleType.TROOPS_PARTICLE_HURTED, PlayerId);
    }

    private void ShowRetreatParticles()
    {
        if (MyRandom.GetValue() > DISPLAY_PARTICLE_RAND)
        {
            Vector3 particalWorldPos = moveCtrl.CurPos;
            particalWorldPos.z = WarUtils.PARTICLE_WORLD_POS_Z;
            warParticleManager.CreateParticle(particalWorldPos, retreatParticleType, ColorManager.COLOR_ID_BLACK, 2.8f, 2.8f);
        }
    }
    #endregion

    #region 移动&攻击相关
    /// <summary>
    /// Resets the target to CurPos with scene tick 0, so HasBookingPos turns false and AdjustPos
    /// has nothing to commit. targetTick becomes the next decision tick. Any existing booking is
    /// not cancelled here; StopMoveUntilTargetTick and SetMoveTarget do that first.
    /// </summary>
    private void StopMove(long targetTick)
    {
        nextMoveTarget.Reset(CurPos, moveCtrl.CurPos, targetTick, 0);

        moveCtrl.Stop();
        animCtrl.StopRun();
    }

    /// <summary>
    /// 向移动目标坐标移动
    /// </summary>
    private void Move(long useTick)
    {
        moveCtrl.Move(useTick, nextMoveTarget.TargetWorldPos);
        // CurPos still holds the old cell until AdjustPos runs, so this difference is the step
        // direction used by the run animation.
        moveDir.Row = nextMoveTarget.TargetPos.Row - CurPos.Row;
        moveDir.Col = nextMoveTarget.TargetPos.Col - CurPos.Col;
        animCtrl.PlayRun(moveDir);
    }

    private void Attack()
    {
        // The attack itself is delegated to AttackController with the current stats; this method
        // then drives only the animation, particles and sound.
        attackCtrl.TryToAttack(Data.BType, dynamicAttr.Attack, dynamicAttr.BuildingDamage, (int)dynamicAttr.AttackInterval,
                               dynamicAttr.Strike, dynamicAttr.StrikeLevel, CurPos, moveCtrl.CurPos, attackTargetPos, PlayerId, isPlayer);
        //攻击动画根据方向增加

        WarUtils.WarPos attackDir = attackTargetPos;
        attackDir.Row -= CurPos.Row;
        attackDir.Col -= CurPos.Col;
        // A target on the troop's own cell gives a zero direction, so the side's default column is
        // used instead.
        if (attackDir.Row == 0 && attackDir.Col == 0)
        {//用默认朝向
            attackDir.Col = defaultAttackDirCol;
        }
        animCtrl.PlayAttack(attackDir);
        ShowAttackParticles();
        e2AudioCtrl.Play_WarEffectSound(Data.AttackEffectSound, AUDIO_LEVEL, audioStereo);
    }

    private void StopAttack()
    {
        //攻击动画停止
        animCtrl.StopAttack();
    }

    public void StartCharge()
    {
        animCtrl.StartCharge();
    }

    public void StopCharge()
    {
        animCtrl.StopCharge();
    }
    #endregion

    /// <summary>
    /// Must be called before Update_OnTick, because nextMoveTarget is created here. The object is
    /// placed and registered on its cell, and the decision tick is set to the current tick so that
    /// a tick update at this value makes a path decision immediately.
    /// </summary>
    public void SendIntoWar(int row, int col, long tick, bool ignoreParticles)
    {
        nextAttackTick = tick + dynamicAttr.AttackInterval;

        moveDir = new WarUtils.WarPos(0, 0);
        InitObjPos(row, col);
        UpdatePos(row, col);
        ResetAnims();

        nextMoveTarget = new MoveTarget();
        nextMoveTarget.Reset(CurPos, moveCtrl.CurPos, tick, 0);

        if (ignoreParticles)
        {
            return;
        }
        ShowEnterWarParticles();
    }

    public void ResetNextAttackTick(long tick)
    {
        nextAttackTick = tick + dynamicAttr.AttackInterval;
    }

    /// <summary>
    /// Only an exact match triggers, so each scheduled decision tick produces one decision.
    /// </summary>
    public bool CheckIsNeedToUpdateMovementTarget(long curTick)
    {
        return nextMoveTarget.TargetPFTick == curTick;
    }

    /// <summary>
    /// At the scheduled scene tick, the troop moves into its booked cell in the scene, and the
    /// booking is cancelled because it now occupies that cell. CurPos then equals TargetPos, so
    /// HasBookingPos becomes false.
    /// </summary>
    public void AdjustPos(long tick)
    {
        if (nextMoveTarget.TargetSceneTick == tick && HasBookingPos)
        {
            int targetRow = nextMoveTarget.TargetPos.Row;
            int targetCol = nextMoveTarget.TargetPos.Col;
            UpdatePos(targetRow, targetCol);
            curWarScene.CancelBookPosForTroop(targetRow, targetCol, this);
        }
    }

    public void StopMoveUntilTargetTick(long targetTick)
    {
        if (HasBookingPos)
        {
            curWarScene.CancelBookPosForTroop(nextMoveTarget.TargetPos.Row, nextMoveTarget.TargetPos.Col, this);
        }
        StopMove(targetTick);
    }

    /// <summary>
    /// Uses the standard step duration, with the scene switch at the half tick.
    /// </summary>
    public void SetMoveTarget(WarUtils.WarPos targetPos)
    {
        SetMoveTarget(targetPos, TicksPerGrid, WarUtils.CalHalfTick(TicksPerGrid));
    }

    /// <summary>
    /// Used by BeKnocked and external callers. Targeting the current cell cancels any booking and
    /// waits usedTick; any other cell replaces the old booking with a new one and starts moving.
    /// </summary>
    public void SetMoveTarget(WarUtils.WarPos targetPos, long usedTick, long halfUsedTick)
    {
        long curTick = TickManager.Instance.CurTick;
        if (targetPos.Row == CurPos.Row && targetPos.Col == CurPos.Col)
        {
            if (HasBookingPos)
            {
                curWarScene.CancelBookPosForTroop(nextMoveTarget.TargetPos.Row, nextMoveTarget.TargetPos.Col, this);
            }
            StopMove(curTick + usedTick);
        }
        else
        {
            if (HasBookingPos)
            {
                curWarScene.CancelBookPosForTroop(nextMoveTarget.TargetPos.Row, nextMoveTarget.TargetPos.Col, this);
            }
            nextMoveTarget.Reset(targetPos, curWarScene.ConvertScenePosToWorldPos(targetPos, troopObjZPos, true), curTick + usedTick, curTick + halfUsedTick);
            curWarScene.BookPosForTroop(targetPos.Row, targetPos.Col, this);
            Move(usedTick);
        }
    }

    public void ShowLeaveStrategyParticles()
    {
        Vector3 particalWorldPos = moveCtrl.CurPos;
        particalWorldPos.z = WarUtils.PARTICLE_WORLD_POS_Z;
        // Each leave particle gets a random rotation derived from MyRandom.
        warParticleManager.CreateParticle(particalWorldPos, WarParticleType.TROOPS_PARTICLE_LEAVE_STRATEGY, PlayerId, WarUtils.GetQuaternionByEulerAngles(MyRandom.GetValue()));
    }

    public void ResetRelateEnvTroopType()
    {
        UpdateRelateEnvTroopType(Data.MType);
    }

    /// <summary>
    /// Swaps terrain bonuses: the bonus for the old type is subtracted and the bonus for the new
    /// type is added, both read at CurPos. The subtraction matches what was added only if that
    /// bonus was added at this same cell.
    /// </summary>
    public void UpdateRelateEnvTroopType(TroopType troopType)
    {
        if (troopType != relateEnvTroopType)
        {
            dynamicAttr -= curWarScene.GetEnvAddAttrByTroopType(CurPos.Row, CurPos.Col, relateEnvTroopType);
            relateEnvTroopType = troopType;
            dynamicAttr += curWarScene.GetEnvAddAttrByTroopType(CurPos.Row, CurPos.Col, relateEnvTroopType);
        }
    }

    #region Interface Share
    /// <summary>
    /// Returns the object to the pool and drops all controller and target references; the troop
    /// cannot move, animate or book again until ResetDatas and SendIntoWar run.
    /// </summary>
    public virtual void Dead()
    {
        isRetreating = false;
        livebarCtrl.Destroy();
        ToggleHighlightObj(false);
        objManager.ReturnObj(ObjType.TROOP_OBJ, troopObj);
        troopObj = null;
        troopTrans = null;
        bodyTrans = null;

        moveCtrl.Stop();
        moveCtrl = null;

        animCtrl = null;
        livebarCtrl = null;
        nextMoveTarget = null;
        attackMap = null;
    }

    public void Update_OnTick(long tick)
    {
        if (isDying)
        {
            return;
        }
        // A strategy-owned troop skips its own movement and only attacks; a retreating free troop
        // returns before TryToAttack and so never attacks.
        if (handledByStrategyId == -1)
        {//无所属时 Play独立寻路中
            if (isRetreating)
            {
                Retreat(tick);
                return;
            }
            else
            {
                AdjustPos(tick);
                UpdateMoveTarget(tick);
            }
        }
        TryToAttack(tick);
    }

    /// <summary>
    /// Frame-rate updates that interpolate movement, advance animations and refresh the live bar,
    /// separate from tick logic.
    /// </summary>
    public void Update_OnWarUpdate()
    {
        if (isDying)
        {
            return;
        }
        moveCtrl.UpdateMovement();
        animCtrl.UpdateAnims();
        livebarCtrl.Update();
    }
    #endregion


    #region interface IAttackableItem
    public bool IsPlayer { get { return isPlayer; } }

    /// <summary> 部队类型 </summary>
    public TroopType MTroopType { get { return Data.MType; } }

    /// <summary> 地区类型影响属性区分 </summary>
    public TroopType RelateEnvTroopType { get { return relateEnvTroopType; } }

    /// <summary> 分数 </summary>
    public int Score { get { return Data.Score; } }

    /// <summary> 抗击退值 </summary>
    public int EnemyResistance { get { return dynamicAttr.Strike; } }

    /// <summary> 增加属性值 </summary>
    public void AddBaseAttrValues(TroopAttribute attrAdd)
    {
        dynamicAttr += attrAdd;
    }
    /// <summary> 减少属性值 </summary>
    public void SubtractBaseAttrValues(TroopAttribute attrMinus)
    {
        dynamicAttr -= attrMinus;
    }
    /// <summary> 获得角色上的某个点作为攻击目标点 </summary>
    public WarUtils.WarPos GetTheBestAttackTargetPos(WarUtils.WarPos sourcePos)
    {
        // Every source position gets the troop's own cell as the attack target.
        return CurPos;
    }
    /// <summary> 被攻击 </summary>
    public void BeAttacked(Bullet bullet)
    {
        if (isDying)
        {
            return;
        }
        int effectiveDamage = GetDamage(bullet) - dynamicAttr.Defense;
        if (effectiveDamage < 1)
        {
            effectiveDamage = 1;
        }
        effectiveDamage *= bullet.AttackPeriod;

        dynamicAttr.Live -= effectiveDamage;
        ShowLiveBar();
        ShowBeAttackedParticles();
        e2AudioCtrl.Play_WarEffectSound(Data.InjuredEffectSound, AUDIO_LEVEL, audioStereo);

        if (dynamicAttr.Live <= 0)
        {
            GoToDying();
        }
        else if (bullet.StrikeLevel >= dynamicAttr.StrikeLevel
            && bullet.Strike + MyRandom.GetValue() >= dynamicAttr.Strike + MyRandom.GetValue())
        {
            BeKnocked(bullet.BulletDir);
        }
    }
    #endregion

    /// <summary>
    /// Frees any booking and waits tick + random/100 + 2*TicksPerGrid before the first retreat
    /// decision. For example, with a random value of 450 and TicksPerGrid 3, the wait is tick + 4 +
    /// 6 = tick + 10 (integer division). The war base bonus is removed, while strategy ownership is
    /// left unchanged.
    /// </summary>
    public void StartRetreat(long tick)
    {
        if (isDying || isRetreating)
        {
            return;
        }
        StopMoveUntilTargetTick(tick + MyRandom.GetValue()/100 + (TicksPerGrid << 1));

        isRetreating = true;
        retreatUpdateTimes = 0;
        if (!myWB.Data.TroopsAttrsAddDict.ContainsKey(Data.MType))
        {
            return;
        }
        dynamicAttr -= myWB.Data.TroopsAttrsAddDict[Data.MType];
    }

    /// <summary>
    /// Reference-type holder for the booked cell, its world position, the path-decision tick and
    /// the scene-commit tick; Dead sets it to null.
    /// </summary>
    private class MoveTarget
    {
        public WarUtils.WarPos TargetPos;
        public Vector3 TargetWorldPos;
        public long TargetPFTick;
        public long TargetSceneTick;

        public MoveTarget()
        {
        }
        public void Reset(WarUtils.WarPos targetPos, Vector3 targetWorldPos, long targetPFTick, long targetSceneTick)
        {
            TargetPos = targetPos;
            TargetWorldPos = targetWorldPos;
            TargetPFTick = targetPFTick;
            TargetSceneTick = targetSceneTick;
        }
    }
}

/// <summary>
/// Value type, so each assignment and operator result is a copy. The operators keep the left side's
/// Live and ignore the right side's, so adding or removing bonuses never changes current health.
/// </summary>
public struct TroopAttribute
{
    public int Attack;
    public int Defense;
    public int BuildingDamage;
    public long TicksPerGrid;
    public int Strike;
    public int StrikeLevel;
    public int Live;
    public long AttackInterval;

    public int AttackRange;
    public int AttackablePFPoint;

    /// <summary>
    /// 从数据表中读取所有属性
    /// </summary>
    public void LoadAllDatas(Hashtable options)
    {
        Attack = System.Convert.ToInt32(options["attack"]);
        BuildingDamage = System.Convert.ToInt32(options["damage"]);
        Defense = System.Convert.ToInt32(options["defense"]);
        Live = System.Convert.ToInt32(options["live"]);
        TicksPerGrid = System.Convert.ToInt64(options["ticksPerGrid"]);
        Strike = System.Convert.ToInt32(options["strike"]);
        StrikeLevel = System.Convert.ToInt32(options["strikeLevel"]);
        AttackInterval = System.Convert.ToInt64(options["attackInterval"]);
        AttackRange = System.Convert.ToInt32(options["range"]);
        // A longer range gives a lower threshold, so TryToAttack accepts potential points further
        // below MAX_ATTACKABLE_PF_POINT.
        AttackablePFPoint = WarUtils.MAX_ATTACKABLE_PF_POINT - AttackRange * WarUtils.ATTACK_RANGE_PF_DIFF;
    }

    /// <summary>
    /// 从数据表中读取相对属性减成
    /// </summary>
    public void LoadDiffDatas(Hashtable options)
    {
        Attack = System.Convert.ToInt32(options["attack"]);
        BuildingDamage = System.Convert.ToInt32(options["damage"]);
        Defense = System.Convert.ToInt32(options["defense"]);
        TicksPerGrid = System.Convert.ToInt64(options["ticksPerGrid"]);
        Strike = System.Convert.ToInt32(options["strike"]);
        StrikeLevel = System.Convert.ToInt32(options["strikeLevel"]);
        AttackInterval = System.Convert.ToInt64(options["attackInterval"]);
        AttackRange = System.Convert.ToInt32(options["range"]);
        // Adding this to a full attribute gives (MAX - R*DIFF) + (-r*DIFF) = MAX - (R+r)*DIFF, the
        // same threshold a full load with range R+r would produce.
        AttackablePFPoint = -AttackRange * WarUtils.ATTACK_RANGE_PF_DIFF;
    }

    /// <summary>
    /// Sums every field except Live, which keeps the left operand's value.
    /// </summary>
    public static TroopAttribute operator +(TroopAttribute lhs, TroopAttribute rhs)
    {
        TroopAttribute tempRet = lhs;
        tempRet.Attack += rhs.Attack;
        tempRet.BuildingDamage += rhs.BuildingDamage;
        tempRet.Defense += rhs.Defense;
        tempRet.TicksPerGrid += rhs.TicksPerGrid;
        tempRet.Strike += rhs.Strike;
        tempRet.StrikeLevel += rhs.StrikeLevel;
        tempRet.AttackInterval += rhs.AttackInterval;
        tempRet.AttackRange += rhs.AttackRange;
        tempRet.AttackablePFPoint += rhs.AttackablePFPoint;
        return tempRet;
    }
    /// <summary>
    /// Subtracts every field except Live, so undoing a bonus exactly reverses the matching addition
    /// without touching health.
    /// </summary>
    public static TroopAttribute operator -(TroopAttribute lhs, TroopAttribute rhs)
    {
        TroopAttribute tempRet = lhs;
        tempRet.Attack -= rhs.Attack;
        tempRet.BuildingDamage -= rhs.BuildingDamage;
        tempRet.Defense -= rhs.Defense;
        tempRet.TicksPerGrid -= rhs.TicksPerGrid;
        tempRet.Strike -= rhs.Strike;
        tempRet.StrikeLevel -= rhs.StrikeLevel;
        tempRet.AttackInterval -= rhs.AttackInterval;
        tempRet.AttackRange -= rhs.AttackRange;
        tempRet.AttackablePFPoint -= rhs.AttackablePFPoint;
        return tempRet;
    }
}
