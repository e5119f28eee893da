/*
 * WarPlayer wraps one PlayerInfos record and takes its side from it; WarPlayer_AI adds a behaviour
 * tree that PrepareAI builds and updates once.
 */
using UnityEngine;
using System.Collections;

public class WarPlayer {
	public PlayerInfos MyInfos;

	public WarPlayer(PlayerInfos myInfos) {
		this.MyInfos = myInfos;
	}

	public bool IsPlayer {get {return MyInfos.IsPlayer;}}
}

public class WarPlayer_AI : WarPlayer {
	
	private TroopsManager troopsManager;
	private PlayerItemManager playerItemManager;

	private BehaviourTree behaviourTree;

	public WarPlayer_AI(PlayerInfos myInfos) : base(myInfos) {

	}

	public void PrepareAI(Hashtable options) {
		troopsManager = TroopsManager.Instance;
		playerItemManager = PlayerItemManager.Instance;

		behaviourTree = new BehaviourTree(
			new AIActions(this),
			new AIContexts(),
			new AIParams(),
			options
		);

		behaviourTree.Update();
	}

	/// <summary>
	/// Needs PrepareAI first, since behaviourTree is null until then; the tick value is not read.
	/// </summary>
	public void ProcessAIActionsPerTick(long tick) {
		behaviourTree.Update();
	}
}
