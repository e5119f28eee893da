/*
 * Models a side's base as a grid unit in a tick-driven war scene: it moves, attacks, takes damage
 * and retreats. WarBaseData turns a Hashtable config into attributes and registers the base's
 * bullets, materials and sounds with their managers. The WarBase constructor caches manager
 * singletons and scene bounds, builds visuals in ResetObj and adds the base to the scene. Callers
 * then use Update_PerFrame for tweening and animation and Update_PerTick for logic. Each tick
 * commits a half-finished step to CurPos, attacks from the side's potential map, then picks the
 * next step toward the target or along the retreat direction. At zero live, GoToDying removes the
 * base from the scene, and Destroy releases its pooled object and its own material.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;



public class WarBase : IAttackableItem {

#region Constants

	//战斗期间,基地被攻击时,会显示一个烈焰喷发特效,这是这个特效的持续时间
	private const long BEATTACKED_EFFECT_PARTICLE_DURATION_TICKS = 28;
	//基地的选中特效,受到攻击时的特效的尺寸
	private const float HIGHLIGHT_PARTICLE_SIZE_NORAML = 6;
	/// <summary>
	/// Applied when the base is hit; ShowBeAttackedParticles and Update_PerTick swap between this
	/// and the normal size.
	/// </summary>
	private const float HIGHLIGHT_PARTICLE_SIZE_BIG = 12;
	//冷却时间,在小于这个时间的2次受攻击提示将被忽略
	private const long BEATTACKED_HINTS_MIN_INTERVAL_TICKS = 80;
	//一般音效的策划层级
	private const int AUDIO_LEVEL = 1;

#endregion



#region Public member

	/// <summary>
	/// PlayerId selects the highlight colour and the background material variant in ResetObj.
	/// </summary>
	public int Id;
	public int PlayerId;
	public WarBaseData Data;

#endregion



#region Static method

	/// <summary>
	/// Blocks parameterless construction, so every instance passes through the full constructor and
	/// is registered in the scene.
	/// </summary>
	private WarBase() {}

#endregion



#region Constructor

	/// <summary>
	/// Initializes a new instance of the <see cref="WarBase"/> class.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="playerId">Player identifier.</param>
	/// <param name="isPlayer">If set to <c>true</c> is player.</param>
	/// <param name="data">Data.</param>
	/// <param name="pos">Position.</param>
	/// <param name="obj">Object.</param>
	public WarBase(int id, int playerId, bool isPlayer, WarBaseData data, WarUtils.WarPos pos, GameObject obj) {
		WarManager wm = WarManager.Instance;

		// These fields must be set before ResetObj runs below, because it reads curWarScene,
		// warParticleManager, the shader ids, CurPos, Data, isPlayer and PlayerId.
		this.curWarScene = wm.CurWarScene;
		this.troopsManager = TroopsManager.Instance;
		this.objManager = ObjManager.Instance;
		this.meshManager = MeshManager.Instance;
		this.warMatManager = WarMatManager.Instance;
		this.wbManager = WarBaseManager.Instance;
		this.attackCtrl = wm.AttackCtrl;
		this.inputCtrl = WarInputController.Instance;
		this.warParticleManager = WarParticleManager.Instance;
		this.e2AudioCtrl = E2AudioController.Instance;
		this.tickManager = TickManager.Instance;
		this.uiManager = UIManager.Instance;
		this.shaderId_Color = Shader.PropertyToID("_Color");
		this.shaderId_Factor = Shader.PropertyToID("_Factor");

		this.minSceneRow = curWarScene.MinWarRow;
		this.minSceneCol = curWarScene.MinWarCol;
		this.maxSceneRow = curWarScene.MaxWarRow;
		this.maxSceneCol = curWarScene.MaxWarCol;
		this.sceneRows = curWarScene.SceneRows;
		this.sceneCols = curWarScene.SceneCols;
		// Each side reads its own potential map; TryToAttack looks up the cell under CurPos in it
		// to decide whether an enemy is in reach.
		this.attackMap = isPlayer ? curWarScene.PlayerAttackMap : curWarScene.OpponentAttackMap;

		this.Id = id;
		this.PlayerId = playerId;
		this.isPlayer = isPlayer;
		// Input handling and the "protect" warning depend on this, so a replay never reacts to
		// clicks or shows the hint even for a controlled player.
		this.isControlled = wm.PlayerMgr.GetPlayerInfosByPlayerId(playerId).IsControlled && !wm.IsReplaying;
		this.Data = data;
		this.dynamicAttr = this.Data.BaseAttr;
		// Captured once here and passed to every CheckPosCanBeBooked call; later AddBaseAttrValues
		// or SubtractBaseAttrValues calls do not change it.
		this.enemyStrike = this.dynamicAttr.Strike;
		// The player side plays its sounds with +1, the opponent with -1, in Attack and
		// BeAttacked.
		this.audioStereo = isPlayer ? 1f : -1f;

		this.CurPos = pos;
		// Target and step both start at the spawn cell, so the first TryToMove_Normal finds
		// orientation 0 and stays idle until SetupMoveTarget changes the target.
		this.movementInfos.targetPos = this.CurPos;
		this.movementInfos.stepPos = this.CurPos;
		this.movementInfos.nextUpdateMovementTick = TickManager.Instance.CurTick;
		// -1 means no step is pending, so TryToAdjustPos commits nothing until a move has been
		// chosen.
		this.movementInfos.nextUpdatePosTick = -1;

		// Used as the key into MovementCheckPointListDict during a retreat, the same dictionary
		// TryToMove_Normal indexes with GetOrientationKey results.
		this.retreatDir = isPlayer ? 1 : -1;

		//第一次攻击和第一次受攻击都延迟控制
		this.nextAttackTick = -1;
		this.dynamicAttr = data.BaseAttr;
		this.obj = obj;
		this.ResetObj();
		this.isLiveBarFullType = true;
		this.nextBeAttackHintsTick = -1;
		this.resetHighlightParticleTick = -1;
		// Registers this base at CurPos; UpdateCurPos and the dying paths depend on this entry,
		// removing and re-adding it.
		this.AddSelfToScene();
		this.isDying = false;
	}

#endregion



#region Private member

	//基地的UI
	private static string LIVE_BAR_MAT_PATH = "Materials/ParticlesAndStuffs/LiveBar_WarBase";//血条材质
	private bool isPlayer;
	private bool isControlled;
	/// <summary>
	/// Tracks whether ProcessInput is currently registered with the input controller, so
	/// SetControlled never registers or unregisters it twice.
	/// </summary>
	private bool isBeingControlled;
	private TroopAttribute dynamicAttr;//动态属性的数值,主要用于战斗时的动态改变
	private int enemyStrike;

	//移动,攻击
	public WarUtils.WarPos CurPos;
	private MovementInfos movementInfos;
	/// <summary>
	/// Filled by reference in attackCtrl.UpdateAttackInfos, then read by Attack for both the attack
	/// call and the animation direction.
	/// </summary>
	private WarUtils.WarPos attackTargetPos;
	private PotencialMap attackMap;
	/// <summary>
	/// The next tick at which TryToAttack looks for a target; it is advanced by AttackInterval on
	/// each check, whether or not an attack happens.
	/// </summary>
	private long nextAttackTick;

	//战斗环境
	private int minSceneRow, minSceneCol, maxSceneRow, maxSceneCol;
	private int sceneRows, sceneCols;

	//追踪,索敌,撤离
	private int retreatDir;
	private int retreatUpdateTimes;//统计撤退更新的次数,用于防止陷入死循环


	//其他成员
	private GameObject obj;//本体和内部的前景
	private Transform objTrans;//体积小,存取频繁的对象最好都缓存起来,不要去GetComponent
	private Material liveBarMat;
	/// <summary>
	/// True until the live bar has switched to the danger colour; BeAttacked flips it once so the
	/// colour is set only a single time.
	/// </summary>
	private bool isLiveBarFullType;
	private MoveController moveCtrl;
	private TroopAnimController animCtrl;
	private WarParticle_U3D highlightParticle;
	private int shaderId_Color, shaderId_Factor;
	/// <summary>
	/// The tick at which Update_PerTick shrinks the highlight back; -1 means no shrink is
	/// scheduled.
	/// </summary>
	private long resetHighlightParticleTick;
	//控制受伤提示信息出现的频率
	private long nextBeAttackHintsTick;
	private bool isDying;
	//为了最后的额外添加功能,撤退功能.
	private bool isRetreating;
	private float audioStereo;

	//战斗环境的引用
	private WarScene curWarScene;
	//管理者的引用
	private TroopsManager troopsManager;
	private ObjManager objManager;
	private MeshManager meshManager;
	private WarMatManager warMatManager;
	private WarBaseManager wbManager;
	private AttackController attackCtrl;
	private WarInputController inputCtrl;
	private WarParticleManager warParticleManager;
	private E2AudioController e2AudioCtrl;
	private TickManager tickManager;
	private UIManager uiManager;

#endregion



#region Structures

	/// <summary>
	/// targetPos is the final destination and stepPos the cell being entered. nextUpdatePosTick is
	/// when stepPos becomes CurPos, and nextUpdateMovementTick is when the next step is chosen.
	/// Both ticks are compared for equality, so a missed tick skips that action.
	/// </summary>
	private struct MovementInfos {
		public WarUtils.WarPos targetPos;
		public WarUtils.WarPos stepPos;
		public long nextUpdatePosTick;
		public long nextUpdateMovementTick;
	}
#endregion



#region Public properties

	public bool IsPlayer {
		get {
			return this.isPlayer;
		}
	}

	public WarUtils.WarPos TargetPos {
		get {
			return movementInfos.targetPos;
		}
	}

	/// <summary>
	/// A base whose config sets canMove to anything other than 1 counts as a building.
	/// </summary>
	public bool IsBuilding {
		get {
			return !this.Data.CanMove;
		}
	}

	public bool IsDying {
		get {
			return this.isDying;
		}
	}

	public bool IsRetreating {
		get {
			return this.isRetreating;
		}
	}

#endregion



#region Private method 1--Use Component

	/// <summary>
	/// Requires children named exactly "LiveBar" and "Body" under obj, and at least one child under
	/// Body; a missing one leaves its transform null and the setup below fails on first use.
	/// </summary>
	private void ResetObj() {
		//1.缓存需要存取的变量
		this.objTrans = this.obj.transform;
		this.objTrans.localScale = Vector3.one;

		//2.初始化移动控制
		this.moveCtrl = new MoveController(this.objTrans);
		Vector3 toPos = this.curWarScene.ConvertScenePosToWorldPos(CurPos, WarUtils.WAR_BASE_WORLD_POS_Z, true);
		// Puts the object on the world position of its spawn cell with a duration of 0 ticks.
		this.moveCtrl.Move(0, toPos);

		//3.初始化动作控制
		Transform childTrans = null, liveBarTrans = null, bodyTrans = null;
		for(int i = 0, count_child = objTrans.childCount; i < count_child; ++i) {
			childTrans = objTrans.GetChild(i);
			if(childTrans.name == "LiveBar") {
				liveBarTrans = childTrans;
				continue;
			}
			if(childTrans.name == "Body") {
				bodyTrans = childTrans;
				continue;
			}
		}

		//3.1 初始化body
		bodyTrans.localScale = new Vector3(this.Data.ScaleX, this.Data.ScaleY, 1f);
		this.animCtrl = new TroopAnimController(bodyTrans);
		WarUtils.WarPos initDir = isPlayer ? new WarUtils.WarPos(0, -1) : new WarUtils.WarPos(0, 1);//基地朝向的方向
		// The -1 and the four material types configure the body animations; the base faces
		// down-screen for the player (row -1) and up-screen for the opponent.
		this.animCtrl.Reset(-1,
				this.Data.IdleMatType, this.Data.RunMatType, this.Data.ChargeMatType, this.Data.StrikeMatType,
				initDir, this.Data.WBMeshType);//不需要防守动作

		//3.2 初始化liveBar
		MeshManager meshMgr = MeshManager.Instance;
		WarMatManager matMgr = WarMatManager.Instance;

		// Placed 1.6 world units above the base at its own z, so it draws in a fixed layer
		// relative to the body.
		liveBarTrans.position = new Vector3(objTrans.position.x, objTrans.position.y + 1.6f, WarUtils.LIVEBAR_WARBASE_WORLD_POS_Z);
		liveBarTrans.rotation = Quaternion.identity;
		liveBarTrans.localScale = Vector3.one;
		GameObject liveBarObj = liveBarTrans.gameObject;
		liveBarObj.GetComponent<MeshFilter>().sharedMesh = meshMgr.GetMeshByType(WarMeshType.PLANE_LIVE_BAR_WAR_BASE, true);

		// A per-base copy of the material, so setting the factor and colour for this base's health
		// does not alter the shared asset or other bases.
		liveBarMat = MonoBehaviour.Instantiate(Resources.Load<Material>(WarBase.LIVE_BAR_MAT_PATH)) as Material;
		liveBarObj.GetComponent<MeshRenderer>().sharedMaterial = liveBarMat;
		// Factor 0 with the full colour shows an undamaged bar; BeAttacked raises the factor
		// toward 1 as live drops.
		this.liveBarMat.SetFloat(this.shaderId_Factor, 0);
		this.liveBarMat.SetColor(this.shaderId_Color, ColorManager.LiveBarColor_Full);

		//3.3 初始化'选中特效'
		Transform bgTrans = bodyTrans.GetChild(0);
		bgTrans.localScale = new Vector3(this.Data.BgScale, this.Data.BgScale, 1f);
		GameObject bgObj = bgTrans.gameObject;
		bgObj.GetComponent<MeshFilter>().sharedMesh = meshMgr.GetMeshByType(WarMeshType.PLANE_MESH_ONE_ONE_ROTATE, true);
		float unusefulTempValue = 0;
		// The background material comes through GetOrCreateMatByMatType with this base's PlayerId,
		// so each owner can get its own variant; the out value is not used.
		bgObj.GetComponent<MeshRenderer>().sharedMaterial = matMgr.GetOrCreateMatByMatType(this.Data.BgMatType, this.PlayerId, ref unusefulTempValue);

		//以下略作hack...
		//这个特效在场景中一直显示
		Vector3 highlight_toPos = toPos;
		highlight_toPos.z = WarUtils.WARBASE_HIGHLIGHT_EFFECT_WORLD_POS_Z;
		this.highlightParticle = this.warParticleManager.
				CreateU3DParticle(highlight_toPos, ColorManager.Instance.GetColorByColorId(PlayerId), WarParticleType.WARBASE_PARTICLE_HIGHLIGHT_U3D) 
				as WarParticle_U3D;
		// Parenting to the base makes the highlight follow it while it moves; DestroyObj unparents
		// it before the object goes back to the pool.
		this.highlightParticle.SetParticlesParent(objTrans);
	}

	private void ScaleUpHighlightParticle() {
		if(this.highlightParticle == null) { return; }//防止退出场景之后崩溃
		this.highlightParticle.UpdateParticleSize(HIGHLIGHT_PARTICLE_SIZE_BIG);
	}

	private void ScaleDownHightlightParticle() {
		if(this.highlightParticle == null) { return; }//防止退出场景之后崩溃
		this.highlightParticle.UpdateParticleSize(HIGHLIGHT_PARTICLE_SIZE_NORAML);
	}

	/// <summary>
	/// Tweens toward stepPos over TicksPerGrid ticks, while the logical cell only changes later, in
	/// TryToAdjustPos; moveDir is the relative offset used to orient the run animation.
	/// </summary>
	private void Move(WarUtils.WarPos moveDir) {
		moveCtrl.Move(this.dynamicAttr.TicksPerGrid, curWarScene.
				ConvertScenePosToWorldPos(movementInfos.stepPos, WarUtils.WAR_BASE_WORLD_POS_Z, true));
		animCtrl.PlayRun(moveDir);
	}

	private void StopMove() {
		moveCtrl.Stop();
		animCtrl.StopRun();
	}

	private void Attack() {
		// The -1 argument and isPlayer are passed as they stand; the world position comes from the
		// tween, so a moving base fires from where it is drawn.
		attackCtrl.TryToAttack( Data.BType, dynamicAttr.Attack, dynamicAttr.BuildingDamage, (int)dynamicAttr.AttackInterval, dynamicAttr.Strike, dynamicAttr.StrikeLevel,
				this.CurPos, moveCtrl.CurPos, attackTargetPos, -1, isPlayer);
		// Offset from the base to its target, e.g. target (5,3) from (4,3) gives (1,0) for the
		// attack animation.
		WarUtils.WarPos animDir = this.attackTargetPos;
		animDir.Row -= CurPos.Row;
		animDir.Col -= CurPos.Col;
		this.animCtrl.PlayAttack(animDir);

		e2AudioCtrl.Play_WarEffectSound(Data.StrikeEffectSound, AUDIO_LEVEL, audioStereo);
	}

	private void StopAttack() {
		this.animCtrl.StopAttack();
	}

	private void ShowSelectedEffect() {

	}

	private void HideSelectedEffect() {

	}

	//动量粒子
	private void ShowMoveTargetConfirmedEffect(WarUtils.WarPos targetPos) {
		Vector3 toPos = curWarScene.ConvertScenePosToWorldPos(targetPos, WarUtils.PARTICLE_WORLD_POS_Z, false);
		this.warParticleManager.CreateU3DParticle(toPos, WarParticleType.TARGET_CONFIRMED_PARTICLE_U3D);
	}

	/// <summary>
	/// Unparents and stops the highlight before the object is returned to the pool, so the particle
	/// system is not carried along with the pooled object.
	/// </summary>
	private void DestroyObj() {
		if(this.highlightParticle != null) {
			this.highlightParticle.SetParticlesParent(null);
			this.highlightParticle.Stop();
			this.highlightParticle = null;
		}
		ObjManager.Instance.ReturnObj(ObjType.WB_OBJ, obj);
		obj = null;
		objTrans = null;
		this.moveCtrl.Stop();
		this.moveCtrl = null;
		this.animCtrl = null;

		MonoBehaviour.Destroy(this.liveBarMat);//特别注意:这个材质是每个基地独有的.因此战斗结束要摧毁
		this.liveBarMat = null;
	}
#endregion



#region Private method 2--Logic

	/// <summary>
	/// The order matters: nextAttackTick is advanced before the target check, so a check that finds
	/// no enemy still waits a full interval before the next one.
	/// </summary>
	private void TryToAttack(long tick) {
		//WARNING:攻击前必须检查范围内是否有可攻击目标,若没有就立刻停止.
		//没有选择攻击的目标id直接攻击时，攻击方法里面判断无攻击目标，就停止攻击动画并return，但是nextAttackTick更新到tick + attackInterval使得停止攻击仍然出现延迟。应该没有更新nextAttackTick，但是攻击方法不能退出！
		//3.攻击目标不存在-->按'暂停'处理
		//因此,停止攻击的正确顺序是:tryToAttack失败-->StopAttack()-->nextAttackTick等到攻击间隔时间之后再更新
		if(tick >= nextAttackTick) {
			this.nextAttackTick += dynamicAttr.AttackInterval;
			PotencialItem item = this.attackMap.GetCurItem(CurPos.Row, CurPos.Col);
			// An attack needs both an occupant id on the potential map cell and a potential at
			// least AttackablePFPoint; otherwise the attack animation is stopped.
			if(item.Id != 0 && item.Point >= this.dynamicAttr.AttackablePFPoint) {
				this.attackCtrl.UpdateAttackInfos(CurPos, item.Id, ref attackTargetPos);
				Attack();
			} else {
				StopAttack();
			}
		}
	}

	/// <summary>
	/// Runs at the midpoint of a step. Example: a step chosen at tick 100 with TicksPerGrid 10
	/// commits stepPos to CurPos at tick 100 + CalHalfTick(10), and the next step decision comes at
	/// tick 110.
	/// </summary>
	private void TryToAdjustPos(long tick) {
		if(this.movementInfos.nextUpdatePosTick == tick) {
			UpdateCurPos(movementInfos.stepPos.Row, movementInfos.stepPos.Col);
			//如果执行精准移动修改之后,与进军路线中其他单位的坐标相冲突,立刻进行躲闪(一直执行直到没有冲突)
			if(curWarScene.CheckWBCountIsMoreThanOne(this.CurPos.Row, this.CurPos.Col)) {
				// Runs on the same tick as the commit and may choose a new step at once, replacing
				// the pending normal step and rescheduling nextUpdateMovementTick.
				TryToMove_KeepAwayFromAnotherWB(tick);
			}
		}
	}

	//核心1--继续移动
	//0.这里作了最简化的处理,行为被写死为:在目标位置远离另一个基地
	//1.此函数被调用时,基地已经满足:移动时间到达-->卡着格子中央
	//2.将对精准移动进行一些修改
	protected virtual void TryToMove_KeepAwayFromAnotherWB(long tick) {
		// If no evacuation offset can be booked, nothing else changes and the base stays on the
		// shared cell until later ticks.
		this.movementInfos.nextUpdateMovementTick = tick + this.dynamicAttr.TicksPerGrid;
		WarUtils.WarPos checkPos = new WarUtils.WarPos(0, 0);
		WarUtils.WarPos nextPos = this.CurPos;
//核心:
		MFList<WarUtils.WarPos> checkList = this.troopsManager.EvacuationCheckPointList;
		// The first offset accepted by CheckPosCanBeBooked wins, so the order of
		// EvacuationCheckPointList sets the preferred escape direction.
		for(int i = 0; i < checkList.size; ++i) {
			checkPos = checkList[i];
			nextPos = new WarUtils.WarPos(this.CurPos.Row + checkPos.Row, this.CurPos.Col + checkPos.Col);

			//三大条件:不越界,此点的攻击对象需要相等(因为不想引入新的集合,限制其他集合满足这个条件.更重要的是,集合为了这个条件如果分了分支,逻辑判断会十分的复杂
			//与相冲突的对象必须是基地
			if(this.curWarScene.CheckPosCanBeBooked(nextPos.Row, nextPos.Col, isPlayer, true, enemyStrike,
					this.CurPos.Row, this.CurPos.Col, checkPos.Row, checkPos.Col, false))//WARNING:四舍五入后的整数
			{//满足条件就占领+标志移动+return
				this.movementInfos.stepPos = nextPos;
				this.movementInfos.nextUpdatePosTick = tick + WarUtils.CalHalfTick(dynamicAttr.TicksPerGrid);//精准移动需要更新位置,tick需要向上取整
				//检查动画的参数是一个Row,Col组成的向量坐标,表示战斗单位在动画相对自己的方向上是移动还是攻击.
				Move(checkPos);
				return;
			}
		}
	}

	protected virtual void TryToMove_Normal(long tick) {
		if(this.movementInfos.nextUpdateMovementTick == tick) {
			//超出视野或者达到目标返回:计算出目标后,每次移动前检查是否移动完成,若完成就标记完成.
			int orient = this.troopsManager.GetOrientationKey(this.CurPos, this.movementInfos.targetPos);
			// Orientation key 0 means the base is already at its target. Setting the movement tick
			// to 0 parks it, and the equality check will not fire again until SetupMoveTarget or
			// StartRetreat sets a new tick.
			if(orient == 0) {
				this.movementInfos.targetPos = this.CurPos;
				this.movementInfos.stepPos = this.CurPos;
				this.StopMove();
				this.movementInfos.nextUpdateMovementTick = 0;
				return;
			}
			this.movementInfos.nextUpdateMovementTick = tick + this.dynamicAttr.TicksPerGrid;
			WarUtils.WarPos checkPos = new WarUtils.WarPos(0, 0);
			WarUtils.WarPos nextPos = this.CurPos;

//核心:
			//根据攻击类型的不同返回的MFList不同,这个MFList中的坐标相对基地的转移坐标向量,需要相对移动I的转换.
			MFList<WarUtils.WarPos> checkList = this.troopsManager.MovementCheckPointListDict[orient];
			for(int i = 0; i < checkList.size; ++i) {
				checkPos = checkList[i];
				nextPos = new WarUtils.WarPos(this.CurPos.Row + checkPos.Row, this.CurPos.Col + checkPos.Col);

			//三大条件:不越界,此点的攻击对象需要相等(因为不想引入新的集合,限制其他集合满足这个条件.更重要的是,集合为了这个条件如果分了分支,逻辑判断会十分的复杂
			//与相冲突的对象必须是基地
				if(this.curWarScene.CheckPosCanBeBooked(nextPos.Row, nextPos.Col, isPlayer, true, 
						enemyStrike, this.CurPos.Row, this.CurPos.Col, checkPos.Row, checkPos.Col, false))
				{//满足条件就占领+标志移动+return
					this.movementInfos.stepPos = nextPos;
					this.movementInfos.nextUpdatePosTick = tick + WarUtils.CalHalfTick(dynamicAttr.TicksPerGrid);//精准移动需要更新位置,tick需要向上取整
					//检查动画的参数是一个Row,Col组成的向量坐标,表示战斗单位在动画相对自己的方向上是移动还是攻击.
					Move(checkPos);
					return;
				}
			}
			//如果死卡,就原地站着不动...
			this.movementInfos.stepPos = this.CurPos;
			this.StopMove();
		}
	}

	protected virtual void TryToMove_Retreat(long tick) {
		if(this.movementInfos.nextUpdateMovementTick == tick) {
			this.retreatUpdateTimes++;
			// The retreat ends in GoToDisappear either after MAX_RETREAT_UPDATE_TIMES step
			// decisions or once the current column is no longer valid for the scene. The column
			// test covers a base that has walked off the field edge.
			if(this.retreatUpdateTimes > WarUtils.MAX_RETREAT_UPDATE_TIMES || !this.curWarScene.CheckWarPosColIsValid(CurPos.Col)) {
				this.movementInfos.targetPos = CurPos;
				this.movementInfos.stepPos = CurPos;
				this.StopMove();
				GoToDisappear();
				return;
			}
			this.movementInfos.nextUpdateMovementTick = tick + this.dynamicAttr.TicksPerGrid;
			WarUtils.WarPos checkPos = new WarUtils.WarPos(0, 0);
			WarUtils.WarPos nextPos = this.CurPos;

//核心:
			//根据攻击类型的不同返回的MFList不同,这个MFList中的坐标相对基地的转移坐标向量,需要相对移动I的转换.
			MFList<WarUtils.WarPos> checkList = this.troopsManager.MovementCheckPointListDict[retreatDir];
			for(int i = 0; i < checkList.size; ++i) {
				checkPos = checkList[i];
				nextPos = new WarUtils.WarPos(this.CurPos.Row + checkPos.Row, this.CurPos.Col + checkPos.Col);
				//三大条件:不越界,此点的攻击对象需要相等(因为不想引入新的集合,限制其他集合满足这个条件.更重要的是,集合为了这个条件如果分了分支,逻辑判断会十分的复杂
				if(!this.curWarScene.CheckWarPosRowIsValid(nextPos.Row)) { continue; }
	
				if(this.curWarScene.CheckPosCanBeBooked(nextPos.Row, nextPos.Col, this.isPlayer, true, enemyStrike, 
						this.CurPos.Row, this.CurPos.Col, checkPos.Row, checkPos.Col, false))
				{//满足条件就占领+标志移动+return
					this.movementInfos.stepPos = nextPos;
					this.movementInfos.nextUpdatePosTick = tick + WarUtils.CalHalfTick(dynamicAttr.TicksPerGrid);//精准移动需要更新位置,tick需要向上取整
					//检查动画的参数是一个Row,Col组成的向量坐标,表示战斗单位在动画相对自己的方向上是移动还是攻击.
					this.Move(checkPos);
					return;
				}
			}
			//如果死卡,就原地站着不动...
			this.movementInfos.stepPos = this.CurPos;
			this.StopMove();
		}
	}

	/// <summary>
	/// Remove, change, re-add: the scene must drop the entry under the old cell before the
	/// coordinates change, or it would hold a stale position.
	/// </summary>
	private void UpdateCurPos(int row, int col) {
		this.RemoveSelfFromScene();
		this.CurPos.Row = row;
		this.CurPos.Col = col;
		this.AddSelfToScene();
	}

	private void AddSelfToScene() {
		this.curWarScene.AddWarBaseToScene(this);
	}

	private void RemoveSelfFromScene() {
		this.curWarScene.RemoveWarBaseFromScene(this);
	}

	//CoreLogic-设置进军目的地
	private bool ProcessInput(Vector3 screenPos) {
		WarUtils.WarPos mouseToWarPos = new WarUtils.WarPos();
		if(this.curWarScene.ConvertScreenPosToScenePos(screenPos.x, screenPos.y, ref mouseToWarPos)) {
			ShowMoveTargetConfirmedEffect(mouseToWarPos);
			this.wbManager.RegisterWBMovementInfos(this, mouseToWarPos);
			return true;
		}
		return false;
	}
#endregion



#region Public override interface

	//白色装甲,伤害取决与间隔,这个辅助函数用于忽略攻击间隔的影响(无伤)
	protected virtual int GetDamage(Bullet bullet) {
		// Uses the bullet's raw attack; subclasses can override this to change how incoming damage
		// is computed before defense.
		return bullet.Attack;
	}

	private void ShowBeAttackedParticles() {
		Vector3 toPos = this.moveCtrl.CurPos;
		toPos.z = WarUtils.TROOPS_HURTED_PARTICLES_POS_Z;
		this.warParticleManager.CreateParticle(toPos, WarParticleType.TROOPS_PARTICLE_HURTED, PlayerId);

		//控制特效高亮
		long curTick = this.tickManager.CurTick;
		// A hit enlarges the highlight only when no shrink is pending. Example: a hit at tick 500
		// enlarges it until tick 528, and hits at ticks 501–528 do not extend that.
		if(curTick > resetHighlightParticleTick) {
			this.ScaleUpHighlightParticle();
			resetHighlightParticleTick = curTick + BEATTACKED_EFFECT_PARTICLE_DURATION_TICKS;
		}
		//我的基地受到攻击,有提示
		if(this.isControlled && curTick > this.nextBeAttackHintsTick) {
			this.uiManager.ShowWarning("Protect your commander!");
			this.nextBeAttackHintsTick = curTick + BEATTACKED_HINTS_MIN_INTERVAL_TICKS;
		}
	}

	/// <summary>
	/// Sets the bar factor to 1 for an empty bar and leaves the scene, while the GameObject remains
	/// until Destroy is called.
	/// </summary>
	private void GoToDying() {
		this.isDying = true;
		this.liveBarMat.SetFloat(this.shaderId_Factor, 1);

		Vector3 toPos = this.moveCtrl.CurPos;
		toPos.z = WarUtils.WARBASE_DEAD_BOOM_PARTICLES_POS_Z;
		this.warParticleManager.CreateU3DParticle(toPos, WarParticleType.WARBASE_PARTICLE_DEAD_BOOM_U3D);
		RemoveSelfFromScene();
	}

	/// <summary>
	/// Unlike GoToDying, it leaves the live bar as it was and uses a black send-into-war particle
	/// instead of the explosion.
	/// </summary>
	private void GoToDisappear() {
		this.isDying = true;
		Vector3 toPos = this.moveCtrl.CurPos;
		toPos.z = WarUtils.PARTICLE_WORLD_POS_Z;
		this.warParticleManager.CreateParticle(toPos, WarParticleType.TROOPS_PARTICLE_SEND_INTO_WAR, ColorManager.COLOR_ID_BLACK);
		this.RemoveSelfFromScene();
	}

#endregion



#region Public method

	/// <summary>
	/// Registers ProcessInput as a click handler while the base is being controlled and removes it
	/// otherwise; passing the current state does nothing.
	/// </summary>
	public void SetControlled(bool isBeingControlled) {
		if(this.isBeingControlled == isBeingControlled) { return; }
		if(isBeingControlled) {
			this.ShowSelectedEffect();
			this.inputCtrl.RegisterClickHandler(this.ProcessInput);
		}
		else {
			HideSelectedEffect();
			this.inputCtrl.UnregisterClickHandler(this.ProcessInput);
		}
		this.isBeingControlled = isBeingControlled;
	}

	public void SetupMoveTarget(WarUtils.WarPos targetPos) {
		// The comparison is made before clamping, so an out-of-range request is compared
		// unclamped.
		if(targetPos.Row == movementInfos.targetPos.Row && targetPos.Col == movementInfos.targetPos.Col) { return; }
		//判定合法性
		if(targetPos.Row > maxSceneRow) {
			targetPos.Row = this.maxSceneRow;
		}
		else if(targetPos.Row < minSceneRow) {
			targetPos.Row = this.minSceneRow;
		}

		if(targetPos.Col > maxSceneCol) {
			targetPos.Col = this.maxSceneCol;
		}
		else if(targetPos.Col < minSceneCol) {
			targetPos.Col = this.minSceneCol;
		}

		this.movementInfos.targetPos = targetPos;
		//有目标改变则将这个计时器设置为1
		this.movementInfos.nextUpdateMovementTick = TickManager.Instance.CurTick + 1;
	}
#endregion



#region Core logic

	public void Destroy() {//这个东西只能调动一次,第二次调用就会违反运行时逻辑正确性问题
		DestroyObj();
	}

	/// <summary>
	/// Once isDying is set, neither this nor Update_PerTick does anything, so tweening and
	/// animation freeze where they were.
	/// </summary>
	public void Update_PerFrame() {//调用这个函数时已经检查对象处于活跃状态,未死亡
		//0.不活跃的游戏对象不更新
		if(this.isDying) { return; }
		//1.移动动作
		moveCtrl.UpdateMovement();

		//2.战斗动画
		animCtrl.UpdateAnims();
	}

	public void Update_PerTick(long tick) {//调用这个函数时已经检查对象处于活跃状态,未死亡
		if(this.isDying) { return; }
		//0.停止攻击特效粒子
		if(tick == this.resetHighlightParticleTick) {
			this.ScaleDownHightlightParticle();
		}

		//0.调整位置
		TryToAdjustPos(tick);

		//1.攻击
		this.TryToAttack(tick);

		//2.移动动作,撤退中则按撤退方向移动
		if(this.isRetreating) {
			TryToMove_Retreat(tick);
		}else {
			TryToMove_Normal(tick);
		}
	}

	public void StartRetreat(long tick) {
		this.isRetreating = true;
		this.StopMove();
		// The first retreat step is delayed by two grid steps plus a random offset from MyRandom,
		// and retreatUpdateTimes restarts from 0.
		this.movementInfos.nextUpdateMovementTick = tick + (MyRandom.GetValue() / 100) + (this.dynamicAttr.TicksPerGrid << 1);
		this.retreatUpdateTimes = 0;
	}

#endregion

#region IAttackableItem methods

	public TroopType MTroopType {
		get {
			return Data.MType;
		}
	}
	//只是用于重力器效果.虽然战舰按照blinkLine效果走,但他还是按照左右走的.
	public TroopType RelateEnvTroopType {
		get {
			return Data.MType;
		}
	}

	public int Score {
		get {
			return Data.Score;
		}
	}

	public void AddBaseAttrValues(TroopAttribute attrAdd) {
		// Attribute changes go into dynamicAttr through TroopAttribute's operators. Movement
		// speed, attack and defense read the changed values, but enemyStrike keeps its value from
		// construction.
		this.dynamicAttr += attrAdd;
	}

	public void SubtractBaseAttrValues(TroopAttribute attrMinus) {
		this.dynamicAttr -= attrMinus;
	}

	public int EnemyResistance {
		get {
			return this.dynamicAttr.Strike;
		}
	}

	//因为基地没有远程攻击的能力,因此这个函数直接原地返回
	public WarUtils.WarPos GetTheBestAttackTargetPos(WarUtils.WarPos sourcePos) {
		// Returns the base's own cell for any sourcePos.
		return CurPos;
	}

	public void BeAttacked(Bullet bullet) {
		if(this.isDying) {return;}
		//1.计算掉血
		int damage = GetDamage(bullet) - dynamicAttr.Defense;
		if(damage < 1) {
			damage = 1;
		}
		damage = damage * bullet.AttackPeriod;
		dynamicAttr.Live -= damage;
		//2.播放被攻击的音频 && 更新血条显示
		this.ShowBeAttackedParticles();

		e2AudioCtrl.Play_WarEffectSound(Data.InjuredEffectSound, AUDIO_LEVEL, this.audioStereo);
		if(this.dynamicAttr.Live <= 0) {
			this.GoToDying();
			return;
		}

		// The bar fills relative to Data.BaseAttr.Live. Example: 300 of 1000 left gives factor
		// 0.7, above 0.68, so the colour switches to danger.
		float factor = 1.0f - (float)this.dynamicAttr.Live / (float)this.Data.BaseAttr.Live;
		this.liveBarMat.SetFloat(this.shaderId_Factor, factor);
		if(factor > 0.68f && this.isLiveBarFullType) {
			this.isLiveBarFullType = false;
			this.liveBarMat.SetColor(this.shaderId_Color, ColorManager.LiveBarColor_Danger);
		}
	}
#endregion
}


/// <summary>
/// Built from one Hashtable config node. The constructor parses it and registers this base's bullet
/// types, materials and sounds with the managers before any WarBase uses them.
/// </summary>
public class WarBaseData {
	//基本信息
	public TroopType MType;
	public bool CanMove;
	public BulletType BType;
	public BulletType CSBType;
	public TroopAttribute BaseAttr;

	//因为各个玩家的基地形态可能不同
	public Dictionary<TroopType, TroopAttribute> TroopsAttrsAddDict;

	//Relate Troop
	public int Score;//建被击杀时,给不同玩家的奖励

	//显示
	public WarMatType BgMatType;
	public WarMatType IdleMatType;
	public WarMatType RunMatType;
	public WarMatType ChargeMatType;
	public WarMatType StrikeMatType;
	public WarMeshType WBMeshType;

	//声音
	public E2AudioType StrikeEffectSound;
	public E2AudioType InjuredEffectSound;

	//游戏对象
	public float BgScale;
	public float ScaleX;
	public float ScaleY;


	public WarBaseData(TroopType warBaseType, Hashtable options) {
		this.MType = warBaseType;

		//一王,七建
		this.CanMove = Convert.ToInt32(options["canMove"]) == 1;
		this.Score = Convert.ToInt32(options["score"]);

		CreateBulletInfos(options);
		LoadRendererInfos(options);
		LoadEffectSound(options);
		LoadBaseAttr(options);
		LoadTroopsAttrsAddDict(options);
	}

	private void CreateBulletInfos(Hashtable options) {
		MFList<int> colorIds = new MFList<int>();
		colorIds.Add(-1);
		// Enum.Parse throws when the key is missing or names no enum member, so a bad config fails
		// during construction.
		this.BType = (BulletType)Enum.Parse(typeof(BulletType), options["bulletType"] as string);
		this.CSBType = (BulletType)Enum.Parse(typeof(BulletType), options["csBulletType"] as string);
		// The same colorIds list, holding only -1, is passed for both bullet types.
		BulletsManager.Instance.RegisterBulletType(this.BType, colorIds);
		BulletsManager.Instance.RegisterBulletType(this.CSBType, colorIds);
	}

	private void LoadRendererInfos(Hashtable options) {
		MFList<int> colorIds = new MFList<int>();
		colorIds.Add(-1);
		this.BgMatType = (WarMatType)Enum.Parse(typeof(WarMatType), options["bgMatType"] as string);
		this.IdleMatType = (WarMatType)Enum.Parse(typeof(WarMatType), options["idleMatType"] as string);
		this.RunMatType = (WarMatType)Enum.Parse(typeof(WarMatType), options["runMatType"] as string);
		this.ChargeMatType = (WarMatType)Enum.Parse(typeof(WarMatType), options["chargeMatType"] as string);
		this.StrikeMatType = (WarMatType)Enum.Parse(typeof(WarMatType), options["strikeMatType"] as string);
		// Only these four animation materials are registered here; BgMatType is fetched in
		// ResetObj through GetOrCreateMatByMatType instead.
		WarMatManager.Instance.RegisterCurWarMatType(this.IdleMatType, colorIds);
		WarMatManager.Instance.RegisterCurWarMatType(this.RunMatType, colorIds);
		WarMatManager.Instance.RegisterCurWarMatType(this.ChargeMatType, colorIds);
		WarMatManager.Instance.RegisterCurWarMatType(this.StrikeMatType, colorIds);
		this.WBMeshType = (WarMeshType)Enum.Parse(typeof(WarMeshType), options["meshType"] as string);
		// Convert.ToSingle also gives 0 for a missing key, which would scale the body or
		// background to zero size.
		this.BgScale = Convert.ToSingle(options["bgScale"]);
		this.ScaleX = Convert.ToSingle(options["scaleX"]);
		this.ScaleY = Convert.ToSingle(options["scaleY"]);
	}

	private void LoadEffectSound(Hashtable options) {
		this.StrikeEffectSound = (E2AudioType)Enum.Parse(typeof(E2AudioType), options["strikeSound"] as string);
		this.InjuredEffectSound = (E2AudioType)Enum.Parse(typeof(E2AudioType), options["injuredSound"] as string);
		E2AudioController audioCtrl = E2AudioController.Instance;
		audioCtrl.RegisterWarEffectSounds(this.StrikeEffectSound);
		audioCtrl.RegisterWarEffectSounds(this.InjuredEffectSound);
	}

	private void LoadBaseAttr(Hashtable options) {
		Hashtable attrNode = options["attrs"] as Hashtable;
		this.BaseAttr = new TroopAttribute();
		// LoadAllDatas reads the full attribute set, unlike LoadDiffDatas, which the bonus entries
		// use.
		this.BaseAttr.LoadAllDatas(attrNode);
	}

	private void LoadTroopsAttrsAddDict(Hashtable options) {
		this.TroopsAttrsAddDict = new Dictionary<TroopType, TroopAttribute>();
		ArrayList addNode = (options["add"] as ArrayList);
		if(addNode == null) { return; }
		//否则一定执行下面这个循环
		Hashtable troopAddNode = null;
		TroopType troopType;
		TroopAttribute attr_add;
		for(int i = 0; i < addNode.Count; ++i) {
			troopAddNode = addNode[i] as Hashtable;
			// Each entry needs a "troopType" and an "attrs" node; a troop type that appears twice
			// makes Dictionary.Add throw.
			troopType = (TroopType)Enum.Parse(typeof(TroopType), troopAddNode["troopType"] as string);
			attr_add = new TroopAttribute();
			attr_add.LoadDiffDatas(troopAddNode["attrs"] as Hashtable);
			this.TroopsAttrsAddDict.Add(troopType, attr_add);
		}
	}
}
