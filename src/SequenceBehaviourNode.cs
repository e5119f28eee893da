/*
 * Behaviour tree sequence node that runs its children in order within one call until a child fails
 * or reports running. After running it resumes from that child on the next call. Successful
 * children that report themselves disabled are removed. Success or failure restarts the sequence,
 * and success also advances the counter that IsDisabled compares with maxCounter.
 */
using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// 顺序节点的行为树节点.
/// </summary>
public class SequenceBehaviourNode : BehaviourNode {
	/// <summary>
	/// 儿子节点集合.
	/// </summary>
	private MFList<BehaviourNode> childrenNodes;
	/// <summary>
	/// 当前操作的节点索引.
	/// </summary>
	private int curNodeIndex;
	/// <summary>
	/// 是否使用父节点操作对象.
	/// </summary>
	private bool useParentContext = false;

	/// <summary>
	/// 初始化一个SequenceBehaviourNode的新实例.
	/// </summary>
	/// <collection>
	/// <paramref name="actions"/>为行为节点可以调用的行为方法集合.<br/>
	/// <paramref name="contexts"/>为行为树的操作对象.<br/>
	/// <paramref name="behaviourParams"/>为行为树参数.<br/>
	/// <paramref name="options"/>为行为树配置参数.
	/// </collection>
	public SequenceBehaviourNode(BehaviourActions actions, BehaviourContexts contexts, BehaviourParams behaviourParams, Hashtable options)
		: base(actions, contexts, behaviourParams, options) {
		// 临时寄存儿子节点列表的集合
		childrenNodes = new MFList<BehaviourNode>();
		// The children array must be present in the node options.
		ArrayList childrenArr = options[CHILDREN_KEY] as ArrayList;
		// 根据节点配置，添加儿子节点
		for (int i = 0; i < childrenArr.Count; i++) {
			childrenNodes.Add(BehaviourNode.GetNodeByOptions(actions, contexts, behaviourParams, childrenArr[i] as Hashtable));
		}
		// 重置
		curNodeIndex = 0;

		// A missing key yields null, which Convert.ToInt32 turns into 0, so the flag defaults to
		// false.
		useParentContext = Convert.ToInt32(options["useParentContext"]) == 1;
	}

	/// <summary>
	/// 节点是否处于『禁用状态』.
	/// </summary>
	/// <value><c>true</c> 禁用;<c>false</c> 未禁用.</value>
	/// <remarks>禁用节点表明，该节点已结束工作，下一次开始行为不会再进入该节点；而且不会被Selection节点选中.</remarks>
	public override bool IsDisabled {
		get {
			// A maxCounter of 0 means no limit on successful runs.
			return childrenNodes.size == 0 || (maxCounter != 0 && counter >= maxCounter);
		}
	}

	/// <summary>
	/// 重置该节点
	/// </summary>
	public override void Reset() {
		curNodeIndex = 0;
	}

	/// <summary>
	/// 实现行为操作.
	/// </summary>
	/// <returns>行为状态.</returns>
	/// <param name="context">行为操作对象.</param>
	public override BehaviourStatus DoAction(object context) {
		if (childrenNodes.size == 0) {
			// An empty sequence succeeds without advancing the counter.
			return BehaviourStatus.SUCCESS;
		}
		
		BehaviourStatus status = BehaviourStatus.SUCCESS;
		BehaviourNode curNode = null;
		// Children receive either the caller's context or this node's own context from the base
		// class.
		object nodeContext = useParentContext ? context : actionContext;
		while (curNodeIndex < childrenNodes.size) {
			curNode = childrenNodes[curNodeIndex];
			status = curNode.DoAction(nodeContext);
			// 操作失败
			if (status == BehaviourStatus.FAILED) {
				break;
			}
			// curNode不可以一次性完成行为操作时，返回RUNNING
			if (status == BehaviourStatus.RUNNING) {
				break;
			}
			
			// 移除禁用节点
			if (curNode.IsDisabled) {
				childrenNodes.RemoveAt(curNodeIndex);
				// Offsets the increment below so the same index now points at the next child, e.g.
				// removing index 1 of a, b, c leads to c.
				curNodeIndex --;
			}
			
			// 切换下一个node
			curNodeIndex ++;
		}

		// On RUNNING the index is kept so the next call resumes at the same child.
		if (status != BehaviourStatus.RUNNING) {
			// 重置
			if (status == BehaviourStatus.SUCCESS) {
				counter ++;
			}
			Reset();
		}
		
		return status;
	}
}
