/*
 * Adds a per-tick callback table to the base state machine. Update_PerTick looks up the current
 * state's tick function and calls it with the tick; a state without an entry does nothing on
 * ticks.
 */
using System.Collections.Generic;

public class FSMMachine_TM : FSMMachine
{
    public delegate void StateFunc_TM(long tick);
    private Dictionary<FSMState, StateFunc_TM> mStateUpdateFuncDict_TM;

    public FSMMachine_TM(
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict,
        Dictionary<FSMState, StateFunc> stateStartFuncDict,
        Dictionary<FSMState, StateFunc> stateUpdateFuncDict,
        Dictionary<FSMState, StateFunc_TM> stateUpdateFuncDict_TM,
        Dictionary<FSMState, StateFunc> stateEndFuncDict,
        FSMState initState
    ) : base(stateEventDict, stateStartFuncDict, stateUpdateFuncDict, stateEndFuncDict, initState)
    {
        this.mStateUpdateFuncDict_TM = stateUpdateFuncDict_TM;
    }

    private void OnUpdateCurState_TM(long tick)
    {
        // States registered without a tick callback are skipped rather than treated as an error.
        if (mStateUpdateFuncDict_TM.ContainsKey(curState))
        {
            var stateFunc = mStateUpdateFuncDict_TM[curState];
            stateFunc(tick);
        }
    }

    public void Update_PerTick(long tick)
    {
        OnUpdateCurState_TM(tick);
    }
}
