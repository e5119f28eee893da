/*
 * Maps the action names of the computer player's behaviour-tree leaves to handlers that each
 * return SUCCESS, FAILED or RUNNING for one side, which is fixed by the owner's player id and
 * isPlayer. Leaves that span several ticks (waits, moves, mop-ups) keep their progress in
 * dictionaries keyed by their params object, and drop it when they finish or lose their formation.
 * Formation ids travel through the leaf's context: CreateStrategy and CreateStrategiesGroup write
 * them into a STRATEGY_ID or STRATEGY_IDS_GROUP context, and the movement and war-base handlers
 * read them back through GetStrategyByIndex, which treats ended formations as absent. The managers
 * and the war scene are read once in the constructor, so an instance serves the war it was built
 * in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The computer player's actions, called by name from the leaves of its behaviour tree. Each one
/// works for the owner's side only, straight through the managers: every client runs the same
/// tree on the same ticks, so nothing goes through the lockstep command queues.
/// </summary>
public class AIActions : BehaviourActions
{
    /// <summary>
    /// The last move a movement leaf gave: the formation it went to and its clamped target, so
    /// later calls can tell an order already given from a new one.
    /// </summary>
    private struct MoveOrder
    {
        public int StrategyId;
        public WarUtils.WarPos TargetPos;

        public MoveOrder(int strategyId, WarUtils.WarPos targetPos)
        {
            StrategyId = strategyId;
            TargetPos = targetPos;
        }
    }

    private int playerId;
    /// <summary>
    /// Picks which side's troop type list IsTroopTypeReady checks and which side counts as enemy in
    /// StrategyMopUpRect; waves are counted only when it is false.
    /// </summary>
    private bool isPlayer;

    private TroopsManager troopsManager;
    private StrategyManager strategyManager;
    private WarBaseManager warBaseManager;
    private TickManager tickManager;
    private WarScene curWarScene;

    private Dictionary<string, BehaviourActionHandler> handlersDict;

    // Keyed by the leaf's own params object, so every leaf keeps its own state.
    private Dictionary<object, long> waitEndTickDict;
    /// <summary>
    /// StrategyFollowTarget keeps its entry after SUCCESS so the next call can compare the new
    /// target with the last one; the other movement leaves drop their entry when they end.
    /// </summary>
    private Dictionary<object, MoveOrder> moveOrdersDict;

    // The tick of the last wave sent; every troop sent on one tick belongs to that wave.
    private long lastWaveTick;

    public AIActions(WarPlayer_AI owner)
    {
        playerId = owner.MyInfos.PlayerId;
        isPlayer = owner.IsPlayer;

        troopsManager = TroopsManager.Instance;
        strategyManager = StrategyManager.Instance;
        warBaseManager = WarBaseManager.Instance;
        tickManager = TickManager.Instance;
        curWarScene = WarManager.Instance.CurWarScene;

        waitEndTickDict = new Dictionary<object, long>();
        moveOrdersDict = new Dictionary<object, MoveOrder>();
        // Starting at -1 lets a first DEFENCE_WAVES send on tick 0 count as a new wave.
        lastWaveTick = -1;

        // Dictionary.Add throws on a repeated name, so each action name is registered once.
        handlersDict = new Dictionary<string, BehaviourActionHandler>();
        handlersDict.Add("TICKS", Ticks);
        handlersDict.Add("CHECK_TICKS", CheckTicks);
        handlersDict.Add("DEPLOY_TROOPS", DeployTroops);
        handlersDict.Add("SEND_TROOPS_INTO_WAR", SendTroopsIntoWar);
        handlersDict.Add("TROOPS_COUNT", TroopsCount);
        handlersDict.Add("WB_FOLLOW_TARGET", WBFollowTarget);
        handlersDict.Add("CREATE_STRATEGY", CreateStrategy);
        handlersDict.Add("CREATE_STRATEGIES_GROUP", CreateStrategiesGroup);
        handlersDict.Add("STRATEGY_MOVE", StrategyMove);
        handlersDict.Add("STRATEGY_MOVE_TO_TARGET", StrategyMoveToTarget);
        handlersDict.Add("STRATEGY_MOP_UP_RECT", StrategyMopUpRect);
        handlersDict.Add("STRATEGY_FOLLOW_TARGET", StrategyFollowTarget);
    }

    public override BehaviourActionHandler GetActionHandler(string actionTypeStr)
    {
        // Null or unregistered names give a null handler, which the caller has to handle.
        BehaviourActionHandler handler = null;
        if (actionTypeStr != null)
        {
            handlersDict.TryGetValue(actionTypeStr, out handler);
        }
        return handler;
    }

    #region Timer
    // Waits the given ticks (RUNNING), then marks the phase in a TICK_RECORD context.
    private BehaviourStatus Ticks(object context, object actionParams)
    {
        AIParams.Params_Ticks p = actionParams as AIParams.Params_Ticks;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        long curTick = tickManager.CurTick;
        long endTick;
        // The first call of a wait stores its end tick: Ticks 30 at tick 100 gives 130, so the
        // leaf is RUNNING through tick 129 and succeeds on tick 130. A zero or negative Ticks
        // succeeds on the first call.
        if (!waitEndTickDict.TryGetValue(actionParams, out endTick))
        {
            endTick = curTick + p.Ticks;
            waitEndTickDict.Add(actionParams, endTick);
        }
        if (curTick < endTick)
        {
            return BehaviourStatus.RUNNING;
        }
        // Removing the entry lets the next run of this leaf start a fresh wait; a run left while
        // RUNNING keeps its entry, and its next run waits only until the stored tick.
        waitEndTickDict.Remove(actionParams);

        AIContexts.AIContext_TickRecord tickRecord = context as AIContexts.AIContext_TickRecord;
        if (tickRecord != null)
        {
            // CheckTicks measures its ticks from this mark.
            tickRecord.Tick = curTick;
        }
        return BehaviourStatus.SUCCESS;
    }

    // Ticks since the phase mark (since the war began without a TICK_RECORD context):
    // greaterThan 1 succeeds once they reach the value, greaterThan 0 while they are below it.
    private BehaviourStatus CheckTicks(object context, object actionParams)
    {
        AIParams.Params_Check_Ticks p = actionParams as AIParams.Params_Check_Ticks;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        long passedTicks = tickManager.CurTick;
        AIContexts.AIContext_TickRecord tickRecord = context as AIContexts.AIContext_TickRecord;
        if (tickRecord != null)
        {
            passedTicks -= tickRecord.Tick;
        }

        // With the mark at tick 100, tick 150 and Ticks 40 give 50 passed ticks: SUCCESS when
        // IsGreaterThan is set, FAILED otherwise.
        bool isPassed = p.IsGreaterThan ? passedTicks >= p.Ticks : passedTicks < p.Ticks;
        return isPassed ? BehaviourStatus.SUCCESS : BehaviourStatus.FAILED;
    }
    #endregion

    #region Troops
    private BehaviourStatus DeployTroops(object context, object actionParams)
    {
        AIParams.Params_Deploy_Troops p = actionParams as AIParams.Params_Deploy_Troops;
        if (p == null || !IsTroopTypeReady(p.DeployTroopType))
        {
            return BehaviourStatus.FAILED;
        }

        MFList<bool> rowList = null;
        // DeployMap is a grid of flags whose first cell lies on (StartRow, StartCol): flag [1][2]
        // with start (2,5) deploys on row 3, col 7. Cells that CheckWarPosIsValid rejects are
        // skipped, and the leaf succeeds even when no cell is deployed.
        for (int i = 0; i < p.DeployMap.size; i++)
        {
            rowList = p.DeployMap[i];
            for (int j = 0; j < rowList.size; j++)
            {
                int row = p.StartRow + i;
                int col = p.StartCol + j;
                if (rowList[j] && curWarScene.CheckWarPosIsValid(row, col))
                {
                    troopsManager.CreateAndDeployTroops(playerId, isPlayer, p.DeployTroopType, row, col);
                }
            }
        }
        return BehaviourStatus.SUCCESS;
    }

    // In a DEFENCE_WAVES war the opponent's troops sent on one tick make one wave, and no troops
    // are sent once every wave is out.
    private BehaviourStatus SendTroopsIntoWar(object context, object actionParams)
    {
        AIParams.Params_Send_Troops_Into_War p = actionParams as AIParams.Params_Send_Troops_Into_War;
        if (p == null || p.Units <= 0 || !IsTroopTypeReady(p.SendTroopType))
        {
            return BehaviourStatus.FAILED;
        }

        long curTick = tickManager.CurTick;
        // Take two leaves sending on tick 500: the first sees lastWaveTick differ, checks the wave
        // cap, sends, counts a wave and stores 500; the second finds 500 and joins that wave with
        // no check and no count. The player's side and other war types never count waves.
        bool isNewWave = !isPlayer && WarManager.Instance.CurWarType == WarType.DEFENCE_WAVES && curTick != lastWaveTick;
        if (isNewWave && troopsManager.CurAIOpponentWaves >= troopsManager.TotalAIOpponentWaves)
        {
            return BehaviourStatus.FAILED;
        }

        ErrorType error;
        // A negative StartRow sends on a row drawn from MyRandom across the war rows, and a
        // negative EndRow sends on StartRow alone. Otherwise the send covers the rows between the
        // two, given in either order: StartRow 9 and EndRow 3 give rows 3 to 9, each clamped to
        // the war area.
        if (p.StartRow < 0)
        {
            int row = MyRandom.Range(curWarScene.MinWarRow, curWarScene.MaxWarRow);
            error = troopsManager.CreateTroop(playerId, isPlayer, p.SendTroopType, row, p.Units, p.IgnoreSpace);
        }
        else if (p.EndRow < 0)
        {
            error = troopsManager.CreateTroop(playerId, isPlayer, p.SendTroopType, ClampRow(p.StartRow), p.Units, p.IgnoreSpace);
        }
        else
        {
            int minRow = ClampRow(Math.Min(p.StartRow, p.EndRow));
            int maxRow = ClampRow(Math.Max(p.StartRow, p.EndRow));
            error = troopsManager.CreateTroop(playerId, isPlayer, p.SendTroopType, minRow, maxRow, p.Units, p.IgnoreSpace);
        }

        if (error != ErrorType.NONE)
        {
            return BehaviourStatus.FAILED;
        }

        // The wave is counted only after a troop was made, so a failed send leaves the same tick
        // free to open it.
        if (isNewWave)
        {
            troopsManager.IncreaseAIWaves();
            lastWaveTick = curTick;
        }
        return BehaviourStatus.SUCCESS;
    }

    // Succeeds when the side has at least count troops of the type in the war, in formations or
    // not.
    private BehaviourStatus TroopsCount(object context, object actionParams)
    {
        AIParams.Params_Troops_Count p = actionParams as AIParams.Params_Troops_Count;
        if (p == null || !IsTroopTypeReady(p.MTroopType))
        {
            return BehaviourStatus.FAILED;
        }

        // A Count of zero or below succeeds whenever the type is registered for this side.
        return troopsManager.GetActiveTroopsCountByTroopType(p.MTroopType, isPlayer) >= p.Count ? BehaviourStatus.SUCCESS : BehaviourStatus.FAILED;
    }
    #endregion

    #region War base
    private BehaviourStatus WBFollowTarget(object context, object actionParams)
    {
        AIParams.Params_WB_Follow_Target p = actionParams as AIParams.Params_WB_Follow_Target;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        // The base must not be dying or retreating and must be able to move: a formation at (4,10)
        // with offsets (0,-2) sends it toward (4,8).
        Strategy strategy = GetStrategyByIndex(context, p.StrategyIndex);
        WarBase warBase = warBaseManager.GetWarBaseByPlayerId(playerId);
        if (strategy == null || warBase == null || warBase.IsDying || warBase.IsRetreating || !warBase.Data.CanMove)
        {
            return BehaviourStatus.FAILED;
        }

        // SetupMoveTarget keeps the target inside the war area and ignores an unchanged one.
        warBase.SetupMoveTarget(new WarUtils.WarPos(strategy.CurRow + p.RowOffset, strategy.CurCol + p.ColOffset));
        return BehaviourStatus.SUCCESS;
    }
    #endregion

    #region Strategy creation
    // With a STRATEGY_ID context a living formation is kept; with a STRATEGY_IDS_GROUP context
    // the new one takes the first ended slot, or is added at the end.
    private BehaviourStatus CreateStrategy(object context, object actionParams)
    {
        AIParams.Params_Create_Strategy p = actionParams as AIParams.Params_Create_Strategy;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        AIContexts.AIContext_StrategyId idContext = context as AIContexts.AIContext_StrategyId;
        // When a STRATEGY_ID context already holds a living formation, the leaf succeeds without
        // creating one, so it can run every tick to keep one formation alive.
        if (idContext != null && GetLiveStrategy(idContext.StrategyId) != null)
        {
            return BehaviourStatus.SUCCESS;
        }

        int strategyId = 0;
        if (strategyManager.CreateStrategy(playerId, isPlayer, p.CreateStrategyType, p.StrategyInfos, ref strategyId) != ErrorType.NONE)
        {
            return BehaviourStatus.FAILED;
        }

        if (idContext != null)
        {
            idContext.StrategyId = strategyId;
        }

        AIContexts.AIContext_StrategyIdsGroup groupContext = context as AIContexts.AIContext_StrategyIdsGroup;
        if (groupContext != null)
        {
            // Ids [7, 9] with formation 7 ended put the new id in slot 0; with both alive, the
            // array grows to three and the new id takes slot 2. Array.Resize makes a new array, so
            // the array is stored back into the context.
            int[] strategyIds = groupContext.StrategyIds == null ? new int[0] : groupContext.StrategyIds;
            int index = 0;
            while (index < strategyIds.Length && GetLiveStrategy(strategyIds[index]) != null)
            {
                index++;
            }
            if (index == strategyIds.Length)
            {
                Array.Resize(ref strategyIds, strategyIds.Length + 1);
            }
            strategyIds[index] = strategyId;
            groupContext.StrategyIds = strategyIds;
        }
        return BehaviourStatus.SUCCESS;
    }

    // Slot i of the STRATEGY_IDS_GROUP context holds the formation made from infos[i]; only the
    // slots whose formation has ended are made again.
    private BehaviourStatus CreateStrategiesGroup(object context, object actionParams)
    {
        AIParams.Params_Create_Strategy_Group p = actionParams as AIParams.Params_Create_Strategy_Group;
        AIContexts.AIContext_StrategyIdsGroup groupContext = context as AIContexts.AIContext_StrategyIdsGroup;
        if (p == null || groupContext == null)
        {
            return BehaviourStatus.FAILED;
        }

        // New slots start at id 0, which counts as ended unless GetStrategyById(0) gives a live
        // formation; slots beyond the count of infos are kept but never refilled.
        int[] strategyIds = groupContext.StrategyIds == null ? new int[0] : groupContext.StrategyIds;
        if (strategyIds.Length < p.CreateStrategyInfos.size)
        {
            Array.Resize(ref strategyIds, p.CreateStrategyInfos.size);
        }
        groupContext.StrategyIds = strategyIds;

        BehaviourStatus status = BehaviourStatus.SUCCESS;
        AIParams.CreateStrategyInfosStruct infos;
        // A failed slot does not stop the others: the leaf then reports FAILED even though other
        // slots were made, and its next run retries only the ended slots.
        for (int i = 0; i < p.CreateStrategyInfos.size; i++)
        {
            if (GetLiveStrategy(strategyIds[i]) != null)
            {
                continue;
            }

            infos = p.CreateStrategyInfos[i];
            int strategyId = 0;
            if (strategyManager.CreateStrategy(playerId, isPlayer, infos.CreateStrategyType, infos.StrategyInfos, ref strategyId) == ErrorType.NONE)
            {
                strategyIds[i] = strategyId;
            }
            else
            {
                status = BehaviourStatus.FAILED;
            }
        }
        return status;
    }
    #endregion

    #region Strategy movement
    private BehaviourStatus StrategyMove(object context, object actionParams)
    {
        AIParams.Params_Strategy_Move p = actionParams as AIParams.Params_Strategy_Move;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        Strategy strategy = GetStrategyByIndex(context, p.StrategyIndex);
        if (strategy == null)
        {
            moveOrdersDict.Remove(actionParams);
            return BehaviourStatus.FAILED;
        }
        // The offset is taken from where the formation stands on the first call, and MoveAndWait
        // orders only once per formation, so later positions do not shift the target. At (5,5)
        // with offsets (0,3) the formation heads for (5,8).
        return MoveAndWait(actionParams, strategy, strategy.CurRow + p.RowOffset, strategy.CurCol + p.ColOffset);
    }

    private BehaviourStatus StrategyMoveToTarget(object context, object actionParams)
    {
        AIParams.Params_Strategy_Move_To_Target p = actionParams as AIParams.Params_Strategy_Move_To_Target;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        // A null formation (ended, or an index outside the context) fails inside MoveAndWait.
        return MoveAndWait(actionParams, GetStrategyByIndex(context, p.StrategyIndex), p.Row, p.Col);
    }

    // Keeps the following formation at an offset from the followed one.
    private BehaviourStatus StrategyFollowTarget(object context, object actionParams)
    {
        AIParams.Params_Strategy_Follow_Target p = actionParams as AIParams.Params_Strategy_Follow_Target;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        Strategy following = GetStrategyByIndex(context, p.FollowingIndex);
        Strategy followed = GetStrategyByIndex(context, p.FollowedIndex);
        // A STRATEGY_ID context gives one formation for every index, so with that context this
        // leaf always fails on following == followed.
        if (following == null || followed == null || following == followed)
        {
            moveOrdersDict.Remove(actionParams);
            return BehaviourStatus.FAILED;
        }
        // While the follower masses, no order is given and the leaf waits.
        if (following.IsMassing)
        {
            return BehaviourStatus.RUNNING;
        }

        // Succeeds on every call after ordering; the entry stays so OrderMove can skip targets
        // that barely changed.
        OrderMove(actionParams, following, followed.CurRow + p.RowOffset, followed.CurCol + p.ColOffset);
        return BehaviourStatus.SUCCESS;
    }

    // Heads for the nearest enemy in the rect while there is one (RUNNING); SUCCESS once the
    // rect is clear.
    private BehaviourStatus StrategyMopUpRect(object context, object actionParams)
    {
        AIParams.Params_Strategy_Mop_up_Rect p = actionParams as AIParams.Params_Strategy_Mop_up_Rect;
        if (p == null)
        {
            return BehaviourStatus.FAILED;
        }

        Strategy strategy = GetStrategyByIndex(context, p.Index);
        if (strategy == null)
        {
            moveOrdersDict.Remove(actionParams);
            return BehaviourStatus.FAILED;
        }

        // Corners may come in either order and are clamped to the war area before the scan.
        int minRow = ClampRow(Math.Min(p.MinRow, p.MaxRow));
        int maxRow = ClampRow(Math.Max(p.MinRow, p.MaxRow));
        int minCol = ClampCol(Math.Min(p.MinCol, p.MaxCol));
        int maxCol = ClampCol(Math.Max(p.MinCol, p.MaxCol));

        int nearestDistance = int.MaxValue;
        WarUtils.WarPos nearestPos = new WarUtils.WarPos();
        // Every cell is tested on each call; when distances are equal, the cell met first, lower
        // row then lower column, is kept.
        for (int row = minRow; row <= maxRow; row++)
        {
            for (int col = minCol; col <= maxCol; col++)
            {
                if (!curWarScene.CheckHasAnyEnemyInPos(isPlayer, row, col))
                {
                    continue;
                }

                int distance = curWarScene.CalSceneDistance(strategy.CurRow, strategy.CurCol, row, col);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestPos = new WarUtils.WarPos(row, col);
                }
            }
        }

        if (nearestDistance == int.MaxValue)
        {
            moveOrdersDict.Remove(actionParams);
            return BehaviourStatus.SUCCESS;
        }
        // A massing formation gets no new order, but the leaf stays RUNNING.
        if (!strategy.IsMassing)
        {
            OrderMove(actionParams, strategy, nearestPos.Row, nearestPos.Col);
        }
        return BehaviourStatus.RUNNING;
    }

    // Issues the move once, then stays RUNNING until the formation stands again.
    private BehaviourStatus MoveAndWait(object actionParams, Strategy strategy, int targetRow, int targetCol)
    {
        if (strategy == null)
        {
            moveOrdersDict.Remove(actionParams);
            return BehaviourStatus.FAILED;
        }
        if (strategy.IsMassing)
        {
            return BehaviourStatus.RUNNING;
        }

        MoveOrder order;
        // An order goes out when this leaf has none yet, or when its record is for another
        // formation, as after a group slot was refilled; a changed target alone never gives a new
        // order.
        if (!moveOrdersDict.TryGetValue(actionParams, out order) || order.StrategyId != strategy.StrategyId)
        {
            WarUtils.WarPos targetPos = new WarUtils.WarPos(ClampRow(targetRow), ClampCol(targetCol));
            // A formation already standing on the clamped target needs no Move, but the order is
            // still recorded so that the standing check below succeeds.
            if (!strategy.IsStanding || targetPos.Row != strategy.CurRow || targetPos.Col != strategy.CurCol)
            {
                strategy.Move(targetPos.Row, targetPos.Col);
            }
            moveOrdersDict[actionParams] = new MoveOrder(strategy.StrategyId, targetPos);
        }

        // SUCCESS comes on the first call, after the order is recorded, on which the formation
        // stands; the entry is dropped so the next run orders again.
        if (strategy.IsStanding)
        {
            moveOrdersDict.Remove(actionParams);
            return BehaviourStatus.SUCCESS;
        }
        return BehaviourStatus.RUNNING;
    }

    // A moving formation starts its step again on every order, so a new target is given only
    // while it stands, or when the target has moved away by more than one cell.
    private void OrderMove(object actionParams, Strategy strategy, int targetRow, int targetCol)
    {
        WarUtils.WarPos targetPos = new WarUtils.WarPos(ClampRow(targetRow), ClampCol(targetCol));

        MoveOrder order;
        // Only a record for the same formation can hold back the order: an identical target never
        // gives a new order, and while the formation moves, neither does one at most 1 from the
        // last target by CalSceneDistance.
        if (moveOrdersDict.TryGetValue(actionParams, out order) && order.StrategyId == strategy.StrategyId)
        {
            if (order.TargetPos.Row == targetPos.Row && order.TargetPos.Col == targetPos.Col)
            {
                return;
            }
            if (!strategy.IsStanding && curWarScene.CalSceneDistance(order.TargetPos.Row, order.TargetPos.Col, targetPos.Row, targetPos.Col) <= 1)
            {
                return;
            }
        }

        // A standing formation already on the target gets no Move; recording the target keeps
        // later identical targets from ordering.
        if (strategy.IsStanding && targetPos.Row == strategy.CurRow && targetPos.Col == strategy.CurCol)
        {
            moveOrdersDict[actionParams] = new MoveOrder(strategy.StrategyId, targetPos);
            return;
        }
        strategy.Move(targetPos.Row, targetPos.Col);
        moveOrdersDict[actionParams] = new MoveOrder(strategy.StrategyId, targetPos);
    }
    #endregion

    #region Helpers
    // The type must be registered for this side, or the troop counters do not hold it.
    private bool IsTroopTypeReady(TroopType troopType)
    {
        return isPlayer ? troopsManager.PlayerTroopTypeList.Contains(troopType) : troopsManager.OpponentTroopTypeList.Contains(troopType);
    }

    private Strategy GetLiveStrategy(int strategyId)
    {
        // Unknown ids and ended formations both give null, so every handler treats an ended
        // formation as missing.
        Strategy strategy = strategyManager.GetStrategyById(strategyId);
        return strategy == null || strategy.IsEnd ? null : strategy;
    }

    // A STRATEGY_ID context holds one formation whatever the index; a STRATEGY_IDS_GROUP context
    // is indexed.
    private Strategy GetStrategyByIndex(object context, int index)
    {
        AIContexts.AIContext_StrategyId idContext = context as AIContexts.AIContext_StrategyId;
        if (idContext != null)
        {
            return GetLiveStrategy(idContext.StrategyId);
        }

        AIContexts.AIContext_StrategyIdsGroup groupContext = context as AIContexts.AIContext_StrategyIdsGroup;
        // A negative or too large index, or a context of neither kind, gives null and so a failed
        // leaf.
        if (groupContext == null || groupContext.StrategyIds == null || index < 0 || index >= groupContext.StrategyIds.Length)
        {
            return null;
        }
        return GetLiveStrategy(groupContext.StrategyIds[index]);
    }

    private int ClampRow(int row)
    {
        // Mathf.Clamp keeps both bounds: with rows 0 to 9, -3 becomes 0 and 12 becomes 9.
        return Mathf.Clamp(row, curWarScene.MinWarRow, curWarScene.MaxWarRow);
    }

    private int ClampCol(int col)
    {
        return Mathf.Clamp(col, curWarScene.MinWarCol, curWarScene.MaxWarCol);
    }
    #endregion
}
