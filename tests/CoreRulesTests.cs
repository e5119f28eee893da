/*
 * Tests two shared helpers. One is the finite-state machine: it runs the start callback of the
 * state it leaves for and the end callback of the state it leaves, and it ignores events with no
 * entry in the current state's table. The other is MyRandom, which hands out a shared seed list in
 * turn and can be rewound to its beginning.
 */
using System.Collections.Generic;
using Xunit;

public class CoreRulesTests
{
	/// <summary>
	/// Builds a three-state chain, SHOW to FADE_OUT to HIDE, where HIDE has no outgoing events.
	/// Each state's start and end callbacks write a line to log, so a test can read back the exact
	/// order of calls.
	/// </summary>
	private static FSMMachine MsgMachine(List<string> log)
	{
		var transitions = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>
		{
			{ FSMState.UI_MSG_SHOW, new Dictionary<FSMEvent, FSMState> { { FSMEvent.UI_MSG_FADE_OUT, FSMState.UI_MSG_FADE_OUT } } },
			{ FSMState.UI_MSG_FADE_OUT, new Dictionary<FSMEvent, FSMState> { { FSMEvent.UI_MSG_HIDE, FSMState.UI_MSG_HIDE } } },
			{ FSMState.UI_MSG_HIDE, new Dictionary<FSMEvent, FSMState>() },
		};
		var starts = new Dictionary<FSMState, FSMMachine.StateFunc>();
		var ends = new Dictionary<FSMState, FSMMachine.StateFunc>();
		foreach (FSMState s in transitions.Keys)
		{
			// Copies the loop variable into a local so that each pair of lambdas keeps its own
			// state name.
			FSMState state = s;
			starts[state] = () => log.Add("start " + state);
			ends[state] = () => log.Add("end " + state);
		}
		// The machine starts in UI_MSG_SHOW, and the constructor already runs that state's start
		// callback, as the first assert shows.
		return new FSMMachine(transitions, starts, new Dictionary<FSMState, FSMMachine.StateFunc>(), ends, FSMState.UI_MSG_SHOW);
	}

	[Fact]
	public void FSMMachineEndsTheOldStateThenStartsTheNewOneAndIgnoresUnlistedEvents()
	{
		List<string> log = new List<string>();
		FSMMachine fsm = MsgMachine(log);
		Assert.Equal(new[] { "start UI_MSG_SHOW" }, log);

		// HIDE is not in SHOW's table, so this event leaves the state unchanged and logs nothing.
		fsm.OnEvent(FSMEvent.UI_MSG_HIDE);
		Assert.Equal(FSMState.UI_MSG_SHOW, fsm.State);
		Assert.False(fsm.CheckEvent(FSMEvent.UI_MSG_HIDE));

		fsm.OnEvent(FSMEvent.UI_MSG_FADE_OUT);
		fsm.OnEvent(FSMEvent.UI_MSG_HIDE);
		Assert.Equal(FSMState.UI_MSG_HIDE, fsm.State);
		Assert.Equal(new[] { "start UI_MSG_SHOW", "end UI_MSG_SHOW", "start UI_MSG_FADE_OUT", "end UI_MSG_FADE_OUT", "start UI_MSG_HIDE" }, log);
	}

	[Fact]
	public void MyRandomRepeatsTheSharedSeedSequenceAfterAReset()
	{
		MFList<int> seeds = new MFList<int>();
		foreach (int v in new[] { 10, 742, 501, 3 }) seeds.Add(v);
		// MyRandom is static, so this seed list and its read position are shared by every caller
		// until the next update or reset.
		MyRandom.UpdateRandomSeeds(seeds);

		// The index advances before reading, and Range counts both bounds.
		Assert.Equal(742, MyRandom.GetValue());
		Assert.True(MyRandom.GetBoolean());
		// Range takes the fourth seed, 3. Counting both bounds, the span is 5 - 3 + 1 = 3, which
		// gives 3 + 3 % 3 = 3.
		Assert.Equal(3 + 3 % 3, MyRandom.Range(3, 5));
		// After the last seed the index wraps round to the first, 10.
		Assert.Equal(10, MyRandom.GetValue());
		// Equal bounds give a span of 1, so whatever the seed, the result is 7.
		Assert.Equal(7, MyRandom.Range(7, 7));

		MyRandom.ResetRandomSeedsStatus();
		Assert.Equal(742, MyRandom.GetValue());
	}
}
