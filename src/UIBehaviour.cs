using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of every window. A window is built at instantiation (Awake runs InitWnd), then moves
/// READY -> DISPLAY on Show, DISPLAY -> HIDE on Hide and HIDE -> DISPLAY on Show again.
/// OnDisplay_End runs only when leaving DISPLAY, inside Hide.
/// </summary>
public class UIBehaviour : FSMBehaviour
{
	protected Transform mTransRef; // 窗体自身的Transform

	protected string mWndTitle; // 窗体标题

	private bool isCleared = false;

	public string WndTitle
	{
		get { return mWndTitle; }
	}

	public bool IsDisplaying
	{
		get { return State == FSMState.UI_WND_DISPLAY; }
	}

	/// <summary>
	/// mTransRef is set before InitWnd, as subclasses use it there; the machine is built after
	/// InitWnd, so entering READY resets a window that is already set up.
	/// </summary>
	public override void Awake()
	{
		mTransRef = transform;
		InitWnd();
		base.Awake();
	}

	protected override void InitFiniteStateMachine(Dictionary<FSMState, Dictionary<FSMEvent, FSMState>> stateEventDict)
	{
		stateEventDict.Add(FSMState.UI_WND_READY, new Dictionary<FSMEvent, FSMState>()
		{
			{ FSMEvent.UI_WND_SHOW, FSMState.UI_WND_DISPLAY },
		});
		stateEventDict.Add(FSMState.UI_WND_DISPLAY, new Dictionary<FSMEvent, FSMState>()
		{
			{ FSMEvent.UI_WND_HIDE, FSMState.UI_WND_HIDE },
		});
		stateEventDict.Add(FSMState.UI_WND_HIDE, new Dictionary<FSMEvent, FSMState>()
		{
			{ FSMEvent.UI_WND_SHOW, FSMState.UI_WND_DISPLAY },
		});
	}

	protected override void InitStateFunc(Dictionary<FSMState, FSMMachine.StateFunc> stateStartFuncDict, Dictionary<FSMState, FSMMachine.StateFunc> stateUpdateFuncDict, Dictionary<FSMState, FSMMachine.StateFunc> stateEndFuncDict)
	{
		stateStartFuncDict.Add(FSMState.UI_WND_READY, ResetWnd);

		stateStartFuncDict.Add(FSMState.UI_WND_DISPLAY, OnDisplay_Enter);
		stateUpdateFuncDict.Add(FSMState.UI_WND_DISPLAY, OnDisplay_Update);
		stateEndFuncDict.Add(FSMState.UI_WND_DISPLAY, OnDisplay_End);

		stateStartFuncDict.Add(FSMState.UI_WND_HIDE, HideWnd);
	}

	protected override FSMState GetInitFSMState()
	{
		return FSMState.UI_WND_READY;
	}

	// 激活窗体后再通知子类
	private void OnDisplay_Enter()
	{
		gameObject.SetActive(true);
		OnDisplay_Start();
	}

	#region hooks
	protected virtual void InitWnd()
	{
	}

	protected virtual void ClearWnd()
	{
	}

	protected virtual void ResetWnd()
	{
	}

	protected virtual void HideWnd()
	{
		gameObject.SetActive(false);
	}

	protected virtual void OnDisplay_Start()
	{
	}

	protected virtual void OnDisplay_Update()
	{
	}

	protected virtual void OnDisplay_End()
	{
	}
	#endregion

	/// <summary>
	/// A window already displayed is only activated again, since CreateWindow deactivates even a
	/// window that is on screen.
	/// </summary>
	public void Show()
	{
		if (IsDisplaying)
		{
			gameObject.SetActive(true);
			return;
		}

		OnEvent(FSMEvent.UI_WND_SHOW);
	}

	// Hiding a window that is not displayed does nothing.
	public void Hide()
	{
		OnEvent(FSMEvent.UI_WND_HIDE);
	}

	public void PrepareToBeDestroyed()
	{
		if (isCleared)
		{
			return;
		}
		isCleared = true;

		ClearWnd();
	}

	// 按名字查找子物体（递归，包括未激活的物体），找不到返回null
	protected Transform FindChildTrans(string childName)
	{
		return FindChildTrans(mTransRef, childName);
	}

	private Transform FindChildTrans(Transform parentTrans, string childName)
	{
		Transform child = null;
		Transform result = null;
		for (int i = 0; i < parentTrans.childCount; ++i)
		{
			child = parentTrans.GetChild(i);
			if (child.name == childName)
			{
				return child;
			}

			result = FindChildTrans(child, childName);
			if (result != null)
			{
				return result;
			}
		}

		return null;
	}

	protected GameObject FindChildObj(string childName)
	{
		Transform childTrans = FindChildTrans(childName);
		return childTrans == null ? null : childTrans.gameObject;
	}

	/// <summary>
	/// Each child is detached before Destroy, so childCount drops at once although Destroy only
	/// takes effect at the end of the frame.
	/// </summary>
	protected void ClearChildren(Transform rootTrans)
	{
		Transform child = null;
		for (int i = rootTrans.childCount - 1; i >= 0; --i)
		{
			child = rootTrans.GetChild(i);
			child.parent = null;
			Destroy(child.gameObject);
		}
	}
}
