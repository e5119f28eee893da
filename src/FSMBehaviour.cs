/*
 * Base component that builds an FSMMachine in Awake from tables that subclasses fill by overriding
 * three hooks. Each frame it forwards to the current state's update function, and OnEvent forwards
 * events that may trigger transitions. Subclasses overriding Awake must still reach
 * InitFSMMachine.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSMBehaviour : MonoBehaviour {
	protected FSMMachine fsmMachine;

	public FSMState State {
		get {
			return fsmMachine.State;
		}
	}

	public virtual void Awake() {
		InitFSMMachine ();
	}

	void Update() {
		fsmMachine.Update();
	}

	protected void InitFSMMachine() {
		// Maps each state to its event-to-target table; FSMMachine indexes this by the current
		// state directly, so every state that can receive events needs an entry, even an empty
		// one.
		Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> ();
		InitFiniteStateMachine (stateEventDict);
		
		Dictionary<FSMState, FSMMachine.StateFunc> startFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc> ();
		Dictionary<FSMState, FSMMachine.StateFunc> endFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc> ();
		Dictionary<FSMState, FSMMachine.StateFunc> updateFuncDict = new Dictionary<FSMState, FSMMachine.StateFunc> ();
		InitStateFunc (startFuncDict, updateFuncDict, endFuncDict);
		
		FSMState initState = GetInitFSMState ();
		
		// The machine constructor runs the initial state's start function, so anything it uses
		// must be ready before this call.
		fsmMachine = new FSMMachine (stateEventDict, startFuncDict, updateFuncDict, endFuncDict, initState);
	}

	/// <summary>
	/// 初始化有限状态机(FSM)
	/// </summary>
	protected virtual void InitFiniteStateMachine(Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict) {

	}

	/// <summary>
	/// 初始化各个状态对应的方法
	/// </summary>
	protected virtual void InitStateFunc(Dictionary<FSMState, FSMMachine.StateFunc> stateStartFuncDict, Dictionary<FSMState, FSMMachine.StateFunc> stateUpdateFuncDict, Dictionary<FSMState, FSMMachine.StateFunc> stateEndFuncDict) {

	}

	/// <summary>
	/// 得到初始化FSM状态
	/// </summary>
	protected virtual FSMState GetInitFSMState() {
		// Subclasses override this to start in a different state.
		return FSMState.NORMAL;
	}

	public void OnEvent(FSMEvent fsmEvent) {
		fsmMachine.OnEvent (fsmEvent);
	}
}
