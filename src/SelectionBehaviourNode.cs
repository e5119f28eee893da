using UnityEngine;
using System.Collections;

/// <summary>
/// 选择节点的行为树节点.
/// </summary>
public class SelectionBehaviourNode : BehaviourNode {
	/// <summary>
	/// 儿子节点集合.
	/// </summary>
	private MFList<BehaviourNode> childrenNodes;
	/// <summary>
	/// 当前操作的节点索引.
	/// </summary>
	private int curNodeIndex;
	/// <summary>
	/// 节点索引的偏移量.
	/// </summary>
	private int indexOffset;

	/// <summary>
	/// 初始化一个SelectionBehaviourNode的新实例.
	/// </summary>
	/// <collection>
	/// <paramref name="actions"/>为行为节点可以调用的行为方法集合.<br/>
	/// <paramref name="contexts"/>为行为树的操作对象.<br/>
	/// <paramref name="behaviourParams"/>为行为树参数.<br/>
	/// <paramref name="options"/>为行为树配置参数.
	/// </collection>
	public SelectionBehaviourNode(BehaviourActions actions, BehaviourContexts contexts, BehaviourParams behaviourParams, Hashtable options)
		: base(actions, contexts, behaviourParams, options) {
		// 临时寄存儿子节点列表的集合
		childrenNodes = new MFList<BehaviourNode>();
		ArrayList childrenArr = options[CHILDREN_KEY] as ArrayList;
		// 根据节点配置，添加儿子节点
		for (int i = 0; i < childrenArr.Count; i++) {
			childrenNodes.Add(BehaviourNode.GetNodeByOptions(actions, contexts, behaviourParams, childrenArr[i] as Hashtable));
		}
		// 重置
		ResetNodeIndexAndOffset();
	}

	/// <summary>
	/// 节点是否处于『禁用状态』.
	/// </summary>
	/// <value><c>true</c> 禁用;<c>false</c> 未禁用.</value>
	/// <remarks>禁用节点表明，该节点已结束工作，下一次开始行为不会再进入该节点；而且不会被Selection节点选中.</remarks>
	public override bool IsDisabled {
		get {
			// A node with no children left, or one that has succeeded maxCounter times, is
			// finished; maxCounter 0 means unlimited.
			return childrenNodes.size == 0 || (maxCounter != 0 && counter >= maxCounter);
		}
	}

	/// <summary>
	/// 重置该节点
	/// </summary>
	public override void Reset() {
		ResetNodeIndexAndOffset();
	}

	/// <summary>
	/// 重置节点索引和偏移量
	/// </summary>
	private void ResetNodeIndexAndOffset() {
		// Picks a random stride in [1, size-1] (MyRandom.Range includes both bounds) so failed
		// children are retried in a shuffled order; with one or two children the stride is 1.
		indexOffset = MyRandom.Range(1, childrenNodes.size - 1);
		curNodeIndex = indexOffset;
	}

	/// <summary>
	/// 实现行为操作.
	/// </summary>
	/// <returns>行为状态.</returns>
	/// <param name="context">行为操作对象.</param>
	public override BehaviourStatus DoAction(object context) {
		if (childrenNodes.size == 0) {
			return BehaviourStatus.SUCCESS;
		}

		// 获取当前操作的儿子节点
		BehaviourNode curNode = childrenNodes[curNodeIndex];
		BehaviourStatus status = curNode.DoAction(context);
		// curNode不可以一次性完成行为操作时，返回RUNNING
		if (status == BehaviourStatus.RUNNING) {
			return status;
		}

		// 重置
		if (status == BehaviourStatus.SUCCESS) {
			if (curNode.IsDisabled) {
				// A finished child is dropped only after success; the index is then reset, so
				// removal never leaves curNodeIndex pointing past the shifted list.
				childrenNodes.RemoveAt(curNodeIndex);
			}
			Reset();
			counter ++;
			return BehaviourStatus.SUCCESS;
		}

		// curNode不可以完成行为操作时，切换下一个node
		curNodeIndex += indexOffset;
		if (curNodeIndex >= childrenNodes.size) {
			curNodeIndex %= childrenNodes.size;
		}

		// A failed child is reported upward as failure; the next call tries the child at the new
		// index.
		return status;
	}
}
