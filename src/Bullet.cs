/*
 * Drives one projectile from launch to impact. ResetDatas stores the combat values and builds one
 * of two state machines. With a fly effect, Fire moves the bullet from READY to FLYING, and it
 * reaches END once the tick clock hits the planned hit tick. Without one, Fire goes straight from
 * READY to END. Per-frame updates move the pooled visual object, while per-tick updates decide
 * when the hit happens. Entering END hands the bullet to the attack controller, and Dead returns
 * the visual object to its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Common;

public class Bullet
{
    /// <summary>
    /// Replaced on every ResetDatas call and cleared by Dead, so Fire and both update methods need
    /// ResetDatas to have run first.
    /// </summary>
    private FSMMachine_TM fsmMachine;

    /* 初始属性 */
    private BulletData  data;
    private int         colorId;
    private bool        isPlayer;
    private int         attack;
    private int         damage;
    private int         attackPeriod;
    private int         strike;
    private int         strikeLevel;
    private WarUtils.WarPos sourcePos;
    private WarUtils.WarPos targetPos;
    private WarUtils.WarPos bulletDir;

    /// <summary>
    /// Tick at which a flying bullet hits. PlanHitTick sets it when FLYING starts, and it is
    /// compared with the tick clock on each tick.
    /// </summary>
    private long            expectedHitTick;
    private GameObject      obj;
    private Transform       objTrans;
    private MoveController  flyCtrl;

    private WarManager      warManager;
    private WarScene        curWarScene;

    public WarUtils.WarPos TargetPos
    {
        get { return targetPos; }
    }

    public WarUtils.WarPos BulletDir
    {
        get { return bulletDir; }
    }

    public int Attack
    {
        get { return attack; }
    }

    public int Damage
    {
        get { return damage; }
    }

    public int AttackPeriod
    {
        get { return attackPeriod; }
    }

    public int Strike
    {
        get { return strike; }
    }

    public int StrikeLevel
    {
        get { return strikeLevel; }
    }

    public bool IsPlayer
    {
        get { return isPlayer; }
    }


    public AttackController.AttackStyle AttackStyle
    {
        get { return data.AttackStyle; }
    }

    public FSMState CurState
    {
        get { return fsmMachine.State; }
    }


    /// <summary>
    /// Caches the war manager and the scene that is current at construction, so the bullet keeps
    /// using that scene for distances and validity checks.
    /// </summary>
    public Bullet()
    {
        warManager = WarManager.Instance;
        curWarScene = warManager.CurWarScene;
    }


    /// <summary>
    /// Each call overwrites every value and builds a fresh state machine in READY, so an instance
    /// can be reused. Without a fly effect, obj is not stored and no target error is applied.
    /// </summary>
    public void ResetDatas(BulletData data, int attack, int damage, int attackPeriod, int strike, int strikeLevel, GameObject obj, WarUtils.WarPos sourcePos, Vector3 sourceWorldPos, WarUtils.WarPos targetPos, int colorId, bool isPlayer)
    {
        this.data = data;

        this.colorId = colorId;
        this.isPlayer = isPlayer;

        this.attack = attack;
        this.damage = damage;
        this.attackPeriod = attackPeriod;
        this.strike = strike;
        this.strikeLevel = strikeLevel;

        this.sourcePos = sourcePos;
        this.targetPos = targetPos;

        if (data.HaveFlyEffect)
        {
            this.obj = obj;

            AdjustTargetPos(targetPos);
            UpdateBulletDir();

            ResetGameObject(sourceWorldPos);

            InitFSMMachine_HaveFlyEffect();
        }
        else
        {
            UpdateBulletDir();

            InitFSMMachine_HaveNotFlyEffect();
        }
    }

    /// <summary>
    /// Three states, each with start, update, per-tick and end callbacks; only BULLET_FIRE and
    /// BULLET_HIT cause transitions, and END has no exits.
    /// </summary>
    private void InitFSMMachine_HaveFlyEffect()
    {
        //状态转移规则表
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> mStateEventDict = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>
        {
            { FSMState.BULLET_READY, new Dictionary<FSMEvent, FSMState> {
                { FSMEvent.BULLET_FIRE, FSMState.BULLET_FLYING }
            }},
            { FSMState.BULLET_FLYING, new Dictionary<FSMEvent, FSMState> {
                { FSMEvent.BULLET_HIT, FSMState.BULLET_END }
            }},
            { FSMState.BULLET_END, new Dictionary<FSMEvent, FSMState> {
            }}
        };

        //状态表
        var mStateStartFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        var mStateUpdateFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        var mStateUpdateFuncDict_TM = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        var mStateEndFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();

        //Ready
        mStateStartFuncDict.Add(FSMState.BULLET_READY, OnReady_Start);
        mStateUpdateFuncDict.Add(FSMState.BULLET_READY, OnReady_Update);
        mStateUpdateFuncDict_TM.Add(FSMState.BULLET_READY, OnReady_Update_PerTick);
        mStateEndFuncDict.Add(FSMState.BULLET_READY, OnReady_End);

        //Flying
        mStateStartFuncDict.Add(FSMState.BULLET_FLYING, OnFlying_Start);
        mStateUpdateFuncDict.Add(FSMState.BULLET_FLYING, OnFlying_Update);
        mStateUpdateFuncDict_TM.Add(FSMState.BULLET_FLYING, OnFlying_Update_PerTick);
        mStateEndFuncDict.Add(FSMState.BULLET_FLYING, OnFlying_End);

        //End
        mStateStartFuncDict.Add(FSMState.BULLET_END, OnEnd_Start);
        mStateUpdateFuncDict.Add(FSMState.BULLET_END, OnEnd_Update);
        mStateUpdateFuncDict_TM.Add(FSMState.BULLET_END, OnEnd_Update_PerTick);
        mStateEndFuncDict.Add(FSMState.BULLET_END, OnEnd_End);

        FSMState mInitState = FSMState.BULLET_READY;

        fsmMachine = new FSMMachine_TM(mStateEventDict, mStateStartFuncDict, mStateUpdateFuncDict, mStateUpdateFuncDict_TM, mStateEndFuncDict, mInitState);
    }

    /// <summary>
    /// Two states, with BULLET_FIRE going straight from READY to END, so the attack happens inside
    /// the Fire call with no flight delay.
    /// </summary>
    private void InitFSMMachine_HaveNotFlyEffect()
    {
        //状态转移规则表
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> mStateEventDict = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>
        {
            { FSMState.BULLET_READY, new Dictionary<FSMEvent, FSMState> {
                { FSMEvent.BULLET_FIRE, FSMState.BULLET_END }
            }},
        };

        //状态表
        var mStateStartFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        var mStateUpdateFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();
        var mStateUpdateFuncDict_TM = new Dictionary<FSMState, FSMMachine_TM.StateFunc_TM>();
        var mStateEndFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc>();

        //Ready
        mStateStartFuncDict.Add(FSMState.BULLET_READY, OnReady_Start);
        mStateUpdateFuncDict.Add(FSMState.BULLET_READY, OnReady_Update);
        mStateUpdateFuncDict_TM.Add(FSMState.BULLET_READY, OnReady_Update_PerTick);
        mStateEndFuncDict.Add(FSMState.BULLET_READY, OnReady_End);

        //End
        mStateStartFuncDict.Add(FSMState.BULLET_END, OnEnd_Start);
        mStateUpdateFuncDict.Add(FSMState.BULLET_END, OnEnd_Update);
        mStateUpdateFuncDict_TM.Add(FSMState.BULLET_END, OnEnd_Update_PerTick);
        mStateEndFuncDict.Add(FSMState.BULLET_END, OnEnd_End);

        FSMState mInitState = FSMState.BULLET_READY;

        fsmMachine = new FSMMachine_TM(mStateEventDict, mStateStartFuncDict, mStateUpdateFuncDict, mStateUpdateFuncDict_TM, mStateEndFuncDict, mInitState);
    }

    private void OnReady_Start()
    {
    }

    private void OnReady_Update()
    {
    }

    private void OnReady_Update_PerTick(long tick)
    {
    }

    private void OnReady_End()
    {
    }

    /// <summary>
    /// PlanHitTick must run before ActiveFlyEffect, because the flight duration is the gap between
    /// the hit tick and the current tick.
    /// </summary>
    private void OnFlying_Start()
    {
        PlanHitTick();
        ActiveFlyEffect();

        // When the hit tick is already reached, as with zero distance or zero flight speed, the
        // hit fires at once; the zero duration also makes the move snap to the target.
        if (TickManager.Instance.CurTick >= expectedHitTick)
        {
            fsmMachine.OnEvent(FSMEvent.BULLET_HIT);
        }
    }

    private void OnFlying_Update()
    {
        flyCtrl.UpdateMovement();
    }

    /// <summary>
    /// Ends the flight on the first tick at or past the planned hit tick, wherever the visual
    /// object happens to be.
    /// </summary>
    private void OnFlying_Update_PerTick(long tick)
    {
        if (tick >= expectedHitTick)
        {
            fsmMachine.OnEvent(FSMEvent.BULLET_HIT);
        }
    }

    private void OnFlying_End()
    {
    }

    /// <summary>
    /// A target that lies off the scene, including one pushed off by the error in AdjustTargetPos,
    /// ends with no attack.
    /// </summary>
    private void OnEnd_Start()
    {
        if (!curWarScene.CheckScenePosIsValid(targetPos.Row, targetPos.Col))
        {
            return;
        }

        warManager.AttackCtrl.DoAttack(this);
    }

    private void OnEnd_Update()
    {
    }

    private void OnEnd_Update_PerTick(long tick)
    {
    }

    private void OnEnd_End()
    {
    }

    private void ResetGameObject(Vector3 sourceWorldPos)
    {
        objTrans = obj.transform;
        objTrans.localScale = new Vector3(data.ScaleX, data.ScaleY, 0);

        flyCtrl = new MoveController(objTrans);
        // A zero tick count makes MoveController snap to the source at once; the depth matches the
        // flight target in ActiveFlyEffect.
        flyCtrl.Move(0, new Vector3(sourceWorldPos.x, sourceWorldPos.y, WarUtils.BULLET_WORLD_POS_Z));

        SetDirection();
    }

    /// <summary>
    /// Uses the raw, unclamped offset from source to target for the visual, unlike bulletDir, with
    /// the same side-based fallback when the two cells coincide.
    /// </summary>
    private void SetDirection()
    {
        var dir = new WarUtils.WarPos(targetPos.Row - sourcePos.Row, targetPos.Col - sourcePos.Col);
        if (dir.Row == 0 && dir.Col == 0)
        {
            dir.Col = isPlayer ? -1 : 1;
        }
        WarUtils.SetObjDirection(dir, objTrans, obj.GetComponent<MeshFilter>(), data.FlyMeshType);
    }

    /// <summary>
    /// Hands the object back to the pool, stops any movement and drops the references, so the
    /// bullet no longer touches the pooled object.
    /// </summary>
    private void ReturnObj()
    {
        ObjManager.Instance.ReturnObj(data.BulletObjType, obj);
        flyCtrl.Stop();
        flyCtrl = null;
        objTrans = null;
        obj = null;
    }

    private void ActiveFlyEffect()
    {
        obj.GetComponent<MeshRenderer>().sharedMaterial = WarMatManager.Instance.GetMatByWarMatType(data.FlyMatType, colorId);

        var pos = curWarScene.ConvertScenePosToWorldPos(targetPos, WarUtils.BULLET_WORLD_POS_Z, false);
        // Example: a hit planned at tick 112 with the current tick at 100 gives a move lasting 12
        // ticks.
        var usedTick = expectedHitTick - TickManager.Instance.CurTick;
        flyCtrl.Move(usedTick, pos);
    }

    /// <summary>
    /// The parameter shadows the field: the distance uses the passed value, while the error is
    /// added to this.targetPos, which ResetDatas has just set to the same value.
    /// </summary>
    private void AdjustTargetPos(WarUtils.WarPos targetPos)
    {
        if (data.AllowError)
        {
            var dis = curWarScene.CalSceneDistance(sourcePos.Row, sourcePos.Col, targetPos.Row, targetPos.Col);
            // Only targets more than 2 cells away get an error; at distance 2 or less the bullet
            // keeps its exact target.
            if (dis > 2)
            {
                var error = BulletsManager.Instance.GetBulletError(dis);
                this.targetPos.Row += error.Row;
                this.targetPos.Col += error.Col;
            }
        }
    }

    /// <summary>
    /// Clamps each component of the offset to -1, 0 or 1. Example: source (2,3) and target (5,1)
    /// give (3,-2), stored as (1,-1).
    /// </summary>
    private void UpdateBulletDir()
    {
        bulletDir = new WarUtils.WarPos(targetPos.Row - sourcePos.Row, targetPos.Col - sourcePos.Col);
        
        if (bulletDir.Row < -1)
        {
            bulletDir.Row = -1;
        }
        else if (bulletDir.Row > 1)
        {
            bulletDir.Row = 1;
        }

        if (bulletDir.Col < -1)
        {
            bulletDir.Col = -1;
        }
        else if (bulletDir.Col > 1)
        {
            bulletDir.Col = 1;
        }

        // When source and target coincide, the direction falls back to column -1 for a player
        // bullet and +1 otherwise, so bulletDir is never zero.
        if (bulletDir.Row == 0 && bulletDir.Col == 0)
        {
            bulletDir.Col = isPlayer ? -1 : 1;
        }
    }

    /// <summary>
    /// Flight time in ticks is scene distance times FlightSpeed. Example: current tick 100,
    /// distance 4 and FlightSpeed 3 give a hit tick of 112.
    /// </summary>
    private void PlanHitTick()
    {
        var dis = curWarScene.CalSceneDistance(sourcePos.Row, sourcePos.Col, targetPos.Row, targetPos.Col);
        expectedHitTick = TickManager.Instance.CurTick + dis * data.FlightSpeed;
    }

    public void Update_PerFrame()
    {
        fsmMachine.Update();
    }

    public void Update_PerTick(long tick)
    {
        fsmMachine.Update_PerTick(tick);
    }

    public void Fire()
    {
        fsmMachine.OnEvent(FSMEvent.BULLET_FIRE);
    }

    /// <summary>
    /// Releases the visual object only when one was used, then drops the state machine; the bullet
    /// needs ResetDatas before any further use.
    /// </summary>
    public void Dead()
    {
        if (data.HaveFlyEffect)
        {
            ReturnObj();
        }

        fsmMachine = null;
    }
}
