/*
 * Animates a troop by swapping its MeshRenderer's shared material and turning it to face a grid
 * direction, driven by a finite-state machine with init, idle, run, stand-and-attack and
 * run-and-attack states. Reset must run first: it stores the material types, the direction and the
 * mesh type, then sends RESET, which moves the machine from init to idle. PlayRun, StopRun,
 * PlayAttack and StopAttack send events. UpdateAnims must be called every tick so an attack state
 * can end itself once its animation time has passed on the TickManager war clock.
 */
using System.Collections.Generic;
using UnityEngine;

public class TroopAnimController
{
	private const float MAX_RIGHT_ANGLES = 179;
	
	private Transform mTrans;
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;
	private WarMatManager warMatManager;
	private WarUtils.WarPos curDir;
	private WarUtils.WarPos expectedRunDir;
	private WarUtils.WarPos expectedAttackDir;
	private WarUtils.WarPos expectedStandDir;
	
	private TickManager tickManager;
	
	private FSMMachine fsmMachine;
	/// <summary>
	/// War-clock time at which the current attack state sends STOP_ATTACK to itself.
	/// </summary>
	private float finishAttackTime;
	
	private int colorId;
	
	private WarMatType idleMatType;
	private WarMatType runMatType;
	private WarMatType chargeMatType;
	private WarMatType moveMatType;
	private WarMatType attackMatType;
	private WarMatType strikeMatType;
	
	/// <summary>
	/// Filled through ref by GetMatByWarMatType on every SetMat, so it holds the length reported
	/// for the most recently set material.
	/// </summary>
	private float animTime;
	
	private WarMeshType meshType;
	
	public TroopAnimController (Transform transform)
	{
		mTrans = transform;
		meshFilter = mTrans.GetComponent<MeshFilter> ();
		meshRenderer = mTrans.GetComponent<MeshRenderer> ();
		
		tickManager = TickManager.Instance;
		
		warMatManager = WarMatManager.Instance;
	
		InitFSMMachine ();
	}
	
	private void InitFSMMachine ()
	{
		// Transition table: ATTACK while running goes to run-and-attack, and STOP_ATTACK from
		// there goes back to run instead of idle. Init only accepts RESET, and idle has entries
		// only for ATTACK and RUN.
		Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict = 
			new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>{			
			{FSMState.TROOP_ANIMS_INIT, new Dictionary<FSMEvent, FSMState> {
					{FSMEvent.TROOP_ANIMS_RESET, FSMState.TROOP_ANIMS_IDLE}}},	
             
			{FSMState.TROOP_ANIMS_IDLE, new Dictionary<FSMEvent, FSMState> { 
					{FSMEvent.TROOP_ANIMS_ATTACK, FSMState.TROOP_ANIMS_STAND_AND_ATTACK},						
					{FSMEvent.TROOP_ANIMS_RUN, FSMState.TROOP_ANIMS_RUN}}},
             
			{FSMState.TROOP_ANIMS_RUN_AND_ATTACK, new Dictionary<FSMEvent, FSMState> {
					{FSMEvent.TROOP_ANIMS_ATTACK, FSMState.TROOP_ANIMS_RUN_AND_ATTACK},
					{FSMEvent.TROOP_ANIMS_STOP_RUN, FSMState.TROOP_ANIMS_STAND_AND_ATTACK},
					{FSMEvent.TROOP_ANIMS_STOP_ATTACK, FSMState.TROOP_ANIMS_RUN},
					{FSMEvent.TROOP_ANIMS_RESET, FSMState.TROOP_ANIMS_IDLE}}},
             
			{FSMState.TROOP_ANIMS_STAND_AND_ATTACK, new Dictionary<FSMEvent, FSMState> {					
					{FSMEvent.TROOP_ANIMS_ATTACK, FSMState.TROOP_ANIMS_STAND_AND_ATTACK},	
					{FSMEvent.TROOP_ANIMS_RUN, FSMState.TROOP_ANIMS_RUN_AND_ATTACK},						
					{FSMEvent.TROOP_ANIMS_STOP_ATTACK, FSMState.TROOP_ANIMS_IDLE},
					{FSMEvent.TROOP_ANIMS_RESET, FSMState.TROOP_ANIMS_IDLE}}},	
            				
			{FSMState.TROOP_ANIMS_RUN, new Dictionary<FSMEvent, FSMState> {					
					{FSMEvent.TROOP_ANIMS_ATTACK, FSMState.TROOP_ANIMS_RUN_AND_ATTACK},						
					{FSMEvent.TROOP_ANIMS_RUN, FSMState.TROOP_ANIMS_RUN},		
					{FSMEvent.TROOP_ANIMS_STOP_RUN, FSMState.TROOP_ANIMS_IDLE},
					{FSMEvent.TROOP_ANIMS_RESET, FSMState.TROOP_ANIMS_IDLE}}}		
			
		};
		
		Dictionary<FSMState, FSMMachine.StateFunc> dictStartFunc = new Dictionary<FSMState, FSMMachine.StateFunc> {{
				FSMState.TROOP_ANIMS_INIT, OnInit_Start}, 
			{FSMState.TROOP_ANIMS_IDLE, OnIdle_Start},
			{FSMState.TROOP_ANIMS_RUN_AND_ATTACK, OnRunAndAttack_Start},
			{FSMState.TROOP_ANIMS_STAND_AND_ATTACK, OnStandAndAttack_Start},
			{FSMState.TROOP_ANIMS_RUN, OnRun_Start}
		};
		
		Dictionary<FSMState, FSMMachine.StateFunc> dictUpdateFunc = new Dictionary<FSMState, FSMMachine.StateFunc> {{
				FSMState.TROOP_ANIMS_INIT, OnInit_Update}, 
			{FSMState.TROOP_ANIMS_IDLE, OnIdle_Update},
			{FSMState.TROOP_ANIMS_RUN_AND_ATTACK, OnRunAndAttack_Update},
			{FSMState.TROOP_ANIMS_STAND_AND_ATTACK, OnStandAndAttack_Update},
			{FSMState.TROOP_ANIMS_RUN, OnRun_Update}
		};
		
		Dictionary<FSMState, FSMMachine.StateFunc> dictEndFunc = new Dictionary<FSMState, FSMMachine.StateFunc> {{
				FSMState.TROOP_ANIMS_INIT, OnInit_End}, 
			{FSMState.TROOP_ANIMS_IDLE, OnIdle_End},
			{FSMState.TROOP_ANIMS_RUN_AND_ATTACK, OnRunAndAttack_End},
			{FSMState.TROOP_ANIMS_STAND_AND_ATTACK, OnStandAndAttack_End},
			{FSMState.TROOP_ANIMS_RUN, OnRun_End}
		};
		
		FSMState initState = FSMState.TROOP_ANIMS_INIT;
		
		fsmMachine = new FSMMachine (
			stateEventDict, 
			dictStartFunc, 
			dictUpdateFunc, 
			dictEndFunc, 
			initState);	
	}
	
	private void OnInit_Start ()
	{
	}
	
	private void OnInit_Update ()
	{
	}
	
	private void OnInit_End ()
	{
	}
	
	private void OnIdle_Start ()
	{
		TryToSetDirection (expectedStandDir);
		SetMat (idleMatType);
	}

	private void OnIdle_Update ()
	{
	}
	
	private void OnIdle_End ()
	{
	}
	
	private void OnRunAndAttack_Start ()
	{
		TryToSetDirection (expectedAttackDir);
		SetMat (attackMatType);
		
		// Example: at WarTime 10 with animTime 0.5, the attack ends on the first update where
		// WarTime is at least 10.5.
		finishAttackTime = tickManager.WarTime + animTime;
	}

	private void OnRunAndAttack_Update ()
	{
		// Uses <= so that an animTime of zero ends the attack on the first update after entry.
		if (finishAttackTime <= tickManager.WarTime) {
			fsmMachine.OnEvent (FSMEvent.TROOP_ANIMS_STOP_ATTACK);
			return;
		}
	}
	
	private void OnRunAndAttack_End ()
	{
	}
	
	private void OnStandAndAttack_Start ()
	{		
		TryToSetDirection (expectedAttackDir);
		SetMat (attackMatType);
		
		finishAttackTime = tickManager.WarTime + animTime;
	}

	private void OnStandAndAttack_Update ()
	{
		if (finishAttackTime <= tickManager.WarTime) {
			fsmMachine.OnEvent (FSMEvent.TROOP_ANIMS_STOP_ATTACK);
			return;
		}
	}
	
	private void OnStandAndAttack_End ()
	{
	}
	
	private void OnRun_Start ()
	{
		TryToSetDirection (expectedRunDir);
		SetMat (moveMatType);
	}
	
	private void OnRun_Update ()
	{
	}
	
	private void OnRun_End ()
	{
	}
	
	/// <summary>
	/// moveMatType starts as the run material and attackMatType as the strike material. Charge and
	/// PlayAttack later switch these working copies, not the stored originals.
	/// </summary>
	private void SetAndInitAnims (
		int colorId,
		WarMatType idleMatType,
		WarMatType runMatType,
		WarMatType chargeMatType,
		WarMatType strikeMatType)
	{
		this.colorId = colorId;
		
		this.idleMatType = idleMatType;
		this.runMatType = runMatType;
		this.chargeMatType = chargeMatType;
		moveMatType = runMatType;
		
		this.strikeMatType = strikeMatType;
		attackMatType = strikeMatType;
		
		SetMat (idleMatType);
	}
	
	private bool CheckIfDirIsNotEqual (WarUtils.WarPos dir1, WarUtils.WarPos dir2)
	{
		// Two WarPos values count as equal only when both Row and Col match.
		return dir1.Row != dir2.Row || dir1.Col != dir2.Col;
	}
	
	private void TryToSetDirection (WarUtils.WarPos dir)
	{		
		// Skips reorienting the transform and mesh when the troop already faces dir.
		if (CheckIfDirIsNotEqual (dir, curDir)) {
			SetDirection (dir);
		}
	}
	
	private void SetDirection (WarUtils.WarPos dir)
	{
		WarUtils.SetObjDirection (dir, mTrans, meshFilter, meshType);
		curDir = dir;
	}
	
	private void SetMat (WarMatType matType)
	{
		// sharedMaterial avoids the per-renderer material copy that Unity makes when the material
		// property is used.
		meshRenderer.sharedMaterial = warMatManager.GetMatByWarMatType (matType, colorId, ref animTime);
	}
	
	public void Reset (
		int colorId,
		WarMatType idleMatType,
		WarMatType runMatType,
		WarMatType chargeMatType,
		WarMatType strikeMatType,
		WarUtils.WarPos dir, 
		WarMeshType meshType)
	{
		SetAndInitAnims (colorId,
			idleMatType, 
			runMatType,
			chargeMatType, 
			strikeMatType);
		
		// All three expected directions take the reset direction, so any state entered next faces
		// dir until a Play call changes it.
		expectedRunDir = dir;
		expectedAttackDir = dir;
		expectedStandDir = dir;
		
		// The constructor already builds the machine, so normally the RESET branch runs.
		if (fsmMachine == null) {
			InitFSMMachine ();
		} else {
			fsmMachine.OnEvent (FSMEvent.TROOP_ANIMS_RESET);
		}
		
		this.meshType = meshType;
		
		// Unconditional, unlike TryToSetDirection, so the orientation is applied with the newly
		// stored meshType even when dir equals curDir.
		SetDirection (dir);
	}
	
	/// <summary>
	/// The only path by which attack states reach their timeout, so without this call an attack
	/// never finishes on its own.
	/// </summary>
	public void UpdateAnims ()
	{
		fsmMachine.Update ();
	}
	
	public void PlayRun (WarUtils.WarPos runDir)
	{
		// Stored before the event so OnRun_Start reads the new direction when the run state
		// begins.
		expectedRunDir = runDir;
		
		fsmMachine.OnEvent (FSMEvent.TROOP_ANIMS_RUN);
	}
	
	public void StopRun ()
	{
		fsmMachine.OnEvent (FSMEvent.TROOP_ANIMS_STOP_RUN);
	}
	
	public void PlayAttack (WarUtils.WarPos attackDir)
	{
		// Resets attackMatType to the strike material on every attack before the event fires.
		attackMatType = strikeMatType;
		expectedAttackDir = attackDir;
		
		fsmMachine.OnEvent (FSMEvent.TROOP_ANIMS_ATTACK);
	}
	
	public void StopAttack ()
	{
		fsmMachine.OnEvent (FSMEvent.TROOP_ANIMS_STOP_ATTACK);
	}
	
	public void StartCharge ()
	{		
		// Changes only which material the next run start uses. A run already in progress keeps its
		// current material.
		moveMatType = chargeMatType;
	}
	
	public void StopCharge ()
	{
		moveMatType = runMatType;
	}
}
