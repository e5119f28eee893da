/*
 * Builds a tree of behaviour nodes from nested Hashtable options and then ticks it from the root.
 * GetNodeByOptions reads each table's "node" name and picks a node class, and composite nodes call
 * it again for every child table. The whole tree is therefore built once, depth first, inside the
 * BehaviourTree constructor. Subclasses of BehaviourActions, BehaviourContexts and BehaviourParams
 * turn option strings and tables into handlers, contexts and parameters. Each Update runs DoAction
 * down the tree, and a parent drops a child once that child succeeds and then reports IsDisabled.
 */
using System;
using System.Collections;

public class BehaviourTree
{
    private BehaviourNode root;

    public BehaviourTree(
        BehaviourActions actions,
        BehaviourContexts contexts,
        BehaviourParams behaviourParams,
        Hashtable rootOptions)
    {
        // The root options table must carry a "node" name, and the factory recurses into any
        // children from here.
        root = BehaviourNode.GetNodeByOptions(actions, contexts, behaviourParams, rootOptions);
    }

    public void Update()
    {
        // Every tick passes a null context down the tree; only loop conditions can substitute a
        // stored context of their own.
        root.DoAction(null);
    }
}

/// <summary>
/// Maps action names from the options to handlers; the protected constructor means only a subclass
/// can be created.
/// </summary>
public class BehaviourActions
{
    // 函数指针类型
    public delegate BehaviourStatus BehaviourActionHandler(object context, object actionParams);

    // protected 构造
    protected BehaviourActions() { }

    // virtual 函数
    public virtual BehaviourActionHandler GetActionHandler(string actionTypeStr)
    {
        // With this base lookup, plain nodes get a null actionHandler, so they succeed without
        // acting and report IsDisabled.
        return null;
    }
}

/// <summary>
/// Maps context names from the options to context objects; it can only be created through a
/// subclass.
/// </summary>
public class BehaviourContexts
{
    // protected 构造
    protected BehaviourContexts() { }

    // virtual 函数
    public virtual object GetContext(string contextStr)
    {
        return null;
    }
}

/// <summary>
/// Turns a nested params table from the options into a parameter object for a handler; it can only
/// be created through a subclass.
/// </summary>
public class BehaviourParams
{
    // protected 构造
    protected BehaviourParams() { }

    // virtual 函数
    public virtual object GetParams(Hashtable options)
    {
        return null;
    }
}

/// <summary>
/// Leaf node that runs one action handler; it is also the base for the composites and holds the
/// success counter and its cap.
/// </summary>
public class BehaviourNode
{
	// static 常量
	private static string ACTION_KEY = "action";
	private static string ACTION_CONTEXT_KEY = "context";
	private static string ACTION_PARAMS_KEY = "params";
	protected static string CHILDREN_KEY = "children";
	protected static string COUNTER_KEY = "counter";

	// protected 成员
	protected BehaviourActions.BehaviourActionHandler actionHandler;
	protected object actionContext;
	protected object actionParams;
	/// <summary>
	/// counter counts SUCCESS results, and maxCounter caps it, with 0 meaning no cap.
	/// </summary>
	protected int counter;
	protected int maxCounter;

	// protected 构造
	protected BehaviourNode() {}

	// public 构造
    public BehaviourNode(
		BehaviourActions actions, 
		BehaviourContexts contexts, 
		BehaviourParams behaviourParams, 
		Hashtable options)
	{
		// Each key is optional, and an absent key leaves the matching field null.
		if (options.ContainsKey(ACTION_KEY))
		{
			actionHandler = actions.GetActionHandler(options[ACTION_KEY] as string);
		}

		if (options.ContainsKey(ACTION_CONTEXT_KEY))
		{
			actionContext = contexts.GetContext(options[ACTION_CONTEXT_KEY] as string);
		}

		if (options.ContainsKey(ACTION_PARAMS_KEY))
		{
			actionParams = behaviourParams.GetParams(options[ACTION_PARAMS_KEY] as Hashtable);
		}

		// Without a counter key, maxCounter stays 0 and the node may succeed any number of times.
		maxCounter = 0;
		counter = 0;
		if(options.ContainsKey(COUNTER_KEY))
			maxCounter = Convert.ToInt32(options[COUNTER_KEY]);
	}

	// 枚举类型
	private enum BehaviourNodeType
	{
		NORMAL,
		SEQUENCE,
		SELECTION,
		PARALLEL,
		LOOP,
		PRIORITY_SELECTION,
		PARALLEL_SELECTION
	}

	// virtual 属性
	public virtual bool IsDisabled
	{
		get 
		{
			// Example: with counter 2 in the options, the second SUCCESS raises counter to 2, so
			// the node reports disabled and a composite parent removes it.
			return actionHandler == null || (maxCounter != 0 && counter >= maxCounter);
		}
	}

	// virtual 函数
	public virtual void Reset()
	{}

	// virtual 函数
	public virtual BehaviourStatus DoAction(object context)
	{
		// A node with no handler succeeds at once without counting.
		if(actionHandler == null)
			return BehaviourStatus.SUCCESS;

		BehaviourStatus ret = actionHandler.Invoke(context, actionParams);
		// Only SUCCESS counts toward maxCounter; RUNNING and FAILED leave the counter as it is.
		if (ret == BehaviourStatus.SUCCESS)
			counter++;
		return ret;
	}

    // public 静态函数
	public static BehaviourNode GetNodeByOptions(
		BehaviourActions actions, 
		BehaviourContexts contexts, 
		BehaviourParams behaviourParams, 
		Hashtable options)
	{
		// Enum.Parse is case-sensitive here, so the "node" value must match a member name exactly,
		// and a missing or unknown name throws.
		BehaviourNodeType type = (BehaviourNodeType)Enum.Parse(typeof(BehaviourNodeType), options["node"] as string);

		if (type == BehaviourNodeType.SEQUENCE)
		{
			return new SequenceBehaviourNode(actions, contexts, behaviourParams, options);
		}
		else if (type == BehaviourNodeType.SELECTION)
		{
			return new SelectionBehaviourNode(actions, contexts, behaviourParams, options);
		}
		else if (type == BehaviourNodeType.PARALLEL)
		{
			return new ParallelBehaviourNode(actions, contexts, behaviourParams, options);
		}
		else if (type == BehaviourNodeType.LOOP)
		{
			return new LoopBehaviourNode(actions, contexts, behaviourParams, options);
		}
		else if (type == BehaviourNodeType.PRIORITY_SELECTION)
		{
			return new PrioritySelectionBehaviourNode(actions, contexts, behaviourParams, options);
		}
		else if (type == BehaviourNodeType.PARALLEL_SELECTION)
		{
			return new ParallelSelectionBehaviourNode(actions, contexts, behaviourParams, options);
		}
		else
		{
			// NORMAL lands here and builds a plain leaf node.
			return new BehaviourNode(actions, contexts, behaviourParams, options);
		}
	}
}

/// <summary>
/// Ticks every child on each call and reports RUNNING if any child is still running, otherwise
/// SUCCESS, so FAILED children never fail this node.
/// </summary>
public class ParallelBehaviourNode
    : BehaviourNode
{
	// private 变量
	private MFList<BehaviourNode> childrenNodes;

	public ParallelBehaviourNode(
		BehaviourActions actions, 
		BehaviourContexts contexts, 
		BehaviourParams behaviourParams, 
		Hashtable options)
		: base(actions, contexts, behaviourParams, options)
	{
        childrenNodes = new MFList<BehaviourNode>();
		// The children entry must be an ArrayList of option tables, and each table is built
		// recursively in order.
		ArrayList childrenOptions = options[CHILDREN_KEY] as ArrayList;
		for (int i = 0; i < childrenOptions.Count; i++)
		{
			childrenNodes.Add(BehaviourNode.GetNodeByOptions(actions, contexts, behaviourParams, childrenOptions[i] as Hashtable));
		}
	}

	// virtual 属性
	public override bool IsDisabled
	{
		get 
		{
			// Composites ignore their own actionHandler and become disabled once all children are
			// removed or the counter cap is reached.
			return childrenNodes.size == 0 || (maxCounter != 0 && counter >= maxCounter);
		}
	}

	public override void Reset()
	{}

	// virtual 函数
	public override BehaviourStatus DoAction(object context)
	{
		if(childrenNodes.size == 0)
			return BehaviourStatus.SUCCESS;

		BehaviourStatus ret = BehaviourStatus.SUCCESS;


		BehaviourStatus childRet = BehaviourStatus.SUCCESS;
		BehaviourNode child = null;
		// Example: children returning SUCCESS, FAILED and RUNNING make this call return RUNNING
		// without counting; a later tick where none runs returns SUCCESS and counts.
		for (int i = 0; i < childrenNodes.size; i++)
		{
			child = childrenNodes[i];
			childRet = child.DoAction(context);
			if (childRet == BehaviourStatus.SUCCESS)
			{
				if (child.IsDisabled)
				{
					// i is stepped back after the removal so the next pass reads slot i again
					// instead of moving past it.
					childrenNodes.RemoveAt(i);
					i--;
				}
			}
			else if (childRet == BehaviourStatus.RUNNING)
			{
				ret = BehaviourStatus.RUNNING;
			}
		}

		if (ret == BehaviourStatus.SUCCESS)
		{
			counter++;
		}

		return ret;
	}
}

/// <summary>
/// Ticks children in order until one succeeds; that success ends the call at once, so later
/// children are not run on that tick.
/// </summary>
public class ParallelSelectionBehaviourNode
	: BehaviourNode
{
	// private 变量
	private MFList<BehaviourNode> childrenNodes;

	public ParallelSelectionBehaviourNode(
		BehaviourActions actions, 
		BehaviourContexts contexts, 
		BehaviourParams behaviourParams, 
		Hashtable options)
		: base(actions, contexts, behaviourParams, options)
	{
		childrenNodes = new MFList<BehaviourNode>();
		ArrayList childrenOptions = options[CHILDREN_KEY] as ArrayList;
		for (int i = 0; i < childrenOptions.Count; i++)
		{
			childrenNodes.Add(BehaviourNode.GetNodeByOptions(actions, contexts, behaviourParams, childrenOptions[i] as Hashtable));
		}
	}

	// virtual 属性
	public override bool IsDisabled
	{
		get 
		{
			return childrenNodes.size == 0 || (maxCounter != 0 && counter >= maxCounter);
		}
	}

	public override void Reset()
	{}

	// virtual 函数
	public override BehaviourStatus DoAction(object context)
	{
		if(childrenNodes.size == 0)
			return BehaviourStatus.SUCCESS;

		// If no child succeeds, the result is RUNNING when any child reported RUNNING, and
		// otherwise FAILED.
		BehaviourStatus ret = BehaviourStatus.FAILED;


		BehaviourStatus childRet = BehaviourStatus.SUCCESS;
		BehaviourNode child = null;
		for (int i = 0; i < childrenNodes.size; i++)
		{
			child = childrenNodes[i];
			childRet = child.DoAction(context);
			if (childRet == BehaviourStatus.SUCCESS)
			{
				if (child.IsDisabled)
				{
					// No step back of the index is needed here because the method returns right
					// after the removal.
					childrenNodes.RemoveAt(i);
				}
				counter++;
				return BehaviourStatus.SUCCESS;
			}
			else if (childRet == BehaviourStatus.RUNNING)
			{
				ret = BehaviourStatus.RUNNING;
			}
		}


		return ret;
	}
}

/// <summary>
/// Runs one child per call, starting at curNodeIndex; it moves to the next child after each failure
/// and returns to the first after a success.
/// </summary>
public class PrioritySelectionBehaviourNode
: BehaviourNode
{
	// private 变量
	private MFList<BehaviourNode> childrenNodes;
	private int curNodeIndex;

	public PrioritySelectionBehaviourNode(
		BehaviourActions actions, 
		BehaviourContexts contexts, 
		BehaviourParams behaviourParams, 
		Hashtable options)
		: base(actions, contexts, behaviourParams, options)
	{
		childrenNodes = new MFList<BehaviourNode>();
		ArrayList childrenOptions = options[CHILDREN_KEY] as ArrayList;
		for (int i = 0; i < childrenOptions.Count; i++)
		{
			childrenNodes.Add(BehaviourNode.GetNodeByOptions(actions, contexts, behaviourParams, childrenOptions[i] as Hashtable));
		}

		curNodeIndex = 0;
	}

	// virtual 属性
	public override bool IsDisabled
	{
		get 
		{
			return childrenNodes.size == 0 || (maxCounter != 0 && counter >= maxCounter);
		}
	}

	public override void Reset()
	{
		curNodeIndex = 0;
	}

	// virtual 函数
	public override BehaviourStatus DoAction(object context)
	{
		if(childrenNodes.size == 0)
			return BehaviourStatus.SUCCESS;

		// curNodeIndex stays in range because it wraps on failure, and Reset sets it to 0 after
		// any removal.
		BehaviourNode child = childrenNodes[curNodeIndex];

		BehaviourStatus childRet = child.DoAction(context);
		// A running child leaves the index unchanged, so the same child resumes on the next tick.
		if (childRet == BehaviourStatus.RUNNING)
			return childRet;

	
		if (childRet == BehaviourStatus.SUCCESS)
		{
			if (child.IsDisabled)
				childrenNodes.RemoveAt(curNodeIndex);
			Reset();
			counter++;
			return BehaviourStatus.SUCCESS;
		}
		else 
		{
			// Example: with three children and index 2, a failure wraps the index to 0, and the
			// failure is returned to the parent.
			curNodeIndex++;
			if(curNodeIndex >= childrenNodes.size)
				curNodeIndex = 0;
			return childRet;
		} 
	}
}

/// <summary>
/// Repeats its child, optionally checking a condition before each fresh run, and reports RUNNING
/// until the loop ends; every way of ending returns SUCCESS and counts.
/// </summary>
public class LoopBehaviourNode
: BehaviourNode
{
	// static常量
	private static string CHILD_KEY = "child";
	private static string CONDITION_KEY = "condition";
	private static string CONDITION_CONTEXT_KEY = "conditionContext";
	private static string CONDITION_PARAMS_KEY = "conditionParams";

	// private 变量
	private BehaviourNode child;
	private BehaviourActions.BehaviourActionHandler conditionHandler;
	private object conditionContext;
	private object conditionParams;
	/// <summary>
	/// loopCount counts finished child runs, and isChildRunning stops the condition from being
	/// rechecked while the child is mid-run.
	/// </summary>
	private int loopCount;
	private int maxLoop;
	private bool isChildRunning;


	public LoopBehaviourNode(
		BehaviourActions actions, 
		BehaviourContexts contexts, 
		BehaviourParams behaviourParams, 
		Hashtable options)
		: base(actions, contexts, behaviourParams, options)
	{
		// The condition's context and params are read only when a condition key is present.
		if (options.ContainsKey(CONDITION_KEY))
		{
			conditionHandler = actions.GetActionHandler(options[CONDITION_KEY] as string);
			if (options.ContainsKey(CONDITION_CONTEXT_KEY))
				conditionContext = contexts.GetContext(options[CONDITION_CONTEXT_KEY] as string);
			if (options.ContainsKey(CONDITION_PARAMS_KEY))
				conditionParams = behaviourParams.GetParams(options[CONDITION_PARAMS_KEY] as Hashtable);
		}

		child = BehaviourNode.GetNodeByOptions(actions, contexts, behaviourParams, options[CHILD_KEY] as Hashtable);
		// A missing "maxLoop" entry gives Convert.ToInt32(null), which is 0, meaning no limit on
		// loops.
		maxLoop = Convert.ToInt32(options["maxLoop"]);
		loopCount = 0;
	}

	// virtual 属性
	public override bool IsDisabled
	{
		get
		{
			return child == null || (maxCounter != 0 && counter >= maxCounter);
		}
	}

	public override void Reset()
	{
		loopCount = 0;
		isChildRunning = false;
	}

	// virtual 函数
	public override BehaviourStatus DoAction(object context)
	{
		if (child == null)
			return BehaviourStatus.SUCCESS;

		if (!isChildRunning && conditionHandler != null)
		{
			// The loop's own condition context, when one is configured, replaces the context
			// passed down the tree.
			BehaviourStatus conditionRet = conditionHandler.Invoke(conditionContext != null ? conditionContext : context, conditionParams);
			// Only FAILED from the condition ends the loop; any other result lets the child run.
			if (conditionRet == BehaviourStatus.FAILED)
			{
				Reset();
				counter++;
				return BehaviourStatus.SUCCESS;
			}
		}

		BehaviourStatus childRet = child.DoAction(context);
		if (childRet == BehaviourStatus.RUNNING)
		{
			isChildRunning = true;
			return BehaviourStatus.RUNNING;
		}
		else
		{
			isChildRunning = false;
			loopCount++;
		}

		// A failed child ends the loop as a SUCCESS of this node, after that finished run has been
		// counted.
		if (childRet == BehaviourStatus.FAILED)
		{
			Reset();
			counter++;
			return BehaviourStatus.SUCCESS;
		}

		// Example: with maxLoop 3 and a child that succeeds at once, the first two ticks return
		// RUNNING, and the third resets loopCount and returns SUCCESS.
		if (maxLoop != 0 && loopCount >= maxLoop)
		{
			Reset();
			counter++;
			return BehaviourStatus.SUCCESS;
		}

		// More runs remain, so the parent sees RUNNING, and the next tick starts a new run by
		// checking the condition first.
		return BehaviourStatus.RUNNING;
	}
}
