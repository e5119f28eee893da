using System.Collections.Generic;

public class FSMMachine {
	/// <summary>
	/// 状态函数委托
	/// </summary>
	public delegate void StateFunc();

	/// <summary>
	/// 当前状态
	/// </summary>
	protected FSMState curState;
	/// <summary>
	/// 状态机有限状态
	/// </summary>
	private Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict;
	/// <summary>
	/// 下一个状态
	/// </summary>
	protected FSMState nextState;
	/// <summary>
	/// 各个状态的启动方法
	/// </summary>
	private Dictionary<FSMState, StateFunc> stateStartFuncDict;
	/// <summary>
	/// 各个状态的更新方法
	/// </summary>
	private Dictionary<FSMState, StateFunc> stateUpdateFuncDict;
	/// <summary>
	/// 各个状态的结束方法
	/// </summary>
	private Dictionary<FSMState, StateFunc> stateEndFuncDict;

	/// <summary>
	/// 实例化一个状态机实例。
	/// </summary>
	/// <param name="stateEventDict">State event dict.</param>
	/// <param name="stateStartFuncDict">State start func dict</param>
	/// <param name="stateUpdateFuncDict">State update func dict.</param>
	/// <param name="stateEndFuncDict">State end func dict.</param>
	/// <param name="initState">Init state.</param>
	public FSMMachine(Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict,
	                  Dictionary<FSMState, StateFunc> stateStartFuncDict, Dictionary<FSMState, StateFunc> stateUpdateFuncDict, 
	                  Dictionary<FSMState, StateFunc> stateEndFuncDict, FSMState initState) {
		this.stateEventDict = stateEventDict;
		curState = initState;
		this.stateStartFuncDict = stateStartFuncDict;
		this.stateUpdateFuncDict = stateUpdateFuncDict;
		this.stateEndFuncDict = stateEndFuncDict;
		
		// The start callback runs inside the constructor, before the owner's fsmMachine field is
		// assigned, so it must not use that field.
		OnStartCurState ();
	}

	public FSMState State {
		get {
			return curState;
		}
	}

	public FSMState NextState {
		get {
			return nextState;
		}
	}

	/// <summary>
	/// 启动当前状态(curState)
	/// </summary>
	private void OnStartCurState() {
		if (stateStartFuncDict.ContainsKey (curState)) {
			StateFunc startFunc = stateStartFuncDict[curState];
			startFunc ();
		}
	}

	/// <summary>
	/// 结束当前状态(curState)
	/// </summary>
	private void OnEndCurState() {
		if (stateEndFuncDict.ContainsKey (curState)) {
			StateFunc endFunc = stateEndFuncDict[curState];
			endFunc ();
		}
	}

	/// <summary>
	/// 更新当前状态下的实例(curState)
	/// </summary>
	private void OnUpdateCurState() {
		if (stateUpdateFuncDict.ContainsKey (curState)) {
			StateFunc updateFunc = stateUpdateFuncDict[curState];
			updateFunc ();
		}
	}

	public void Update() {
		OnUpdateCurState ();
	}

	/// <summary>
	/// Ons the event.
	/// </summary>
	/// <param name="fsmEvent">FSM event.</param>
	public void OnEvent(FSMEvent fsmEvent) {
		// Every state that can be current needs an entry in the table; an absent state makes the
		// indexer throw, while an unknown event is ignored.
		Dictionary<FSMEvent, FSMState> eventDict = stateEventDict [curState];
		if (!eventDict.ContainsKey (fsmEvent)) {
			return;
		}
		
		nextState = eventDict [fsmEvent];
		// Order matters: the old state's end runs while curState is still old, then the new
		// state's start; a transition to the same state still runs end and start.
		OnEndCurState ();
		curState = nextState;
		OnStartCurState ();
	}

	/// <summary>
	/// Reports whether an event would cause a transition, without performing it.
	/// </summary>
	public bool CheckEvent(FSMEvent fsmEvent) {
		Dictionary<FSMEvent, FSMState> eventDict = stateEventDict [curState];
		return eventDict.ContainsKey (fsmEvent);
	}
}
