using UnityEngine;

/// <summary>
/// Confirmation dialog: a message with an OK and a Cancel button. Both buttons hide the dialog
/// first, then call their action if one was given. An empty cancel text hides the Cancel button;
/// the back key acts as Cancel while the dialog is displayed.
/// </summary>
public class UIConfirmation : UIBehaviour
{
	public delegate void ConfirmActionHandler();

	private UILabel mMsgLbl; // 提示信息
	private UIButton mOKBtn; // 确认按钮
	private UILabel mOKBtnLbl;
	private UIButton mCancelBtn; // 取消按钮
	private GameObject mCancelBtnObj;
	private UILabel mCancelBtnLbl;

	private ConfirmActionHandler okAction;
	private ConfirmActionHandler cancelAction;

	private InputController inputCtrl;


	protected override void InitWnd()
	{
		base.InitWnd();

		inputCtrl = InputController.Instance;

		mMsgLbl = FindChildTrans("Msg").GetComponent<UILabel>();

		mOKBtn = FindChildTrans("OKBtn").GetComponent<UIButton>();
		EventDelegate.Add(mOKBtn.onClick, OnClickOKBtn);
		mOKBtnLbl = FindChildTrans("OKBtnLbl").GetComponent<UILabel>();

		mCancelBtnObj = FindChildObj("CancelBtn");
		mCancelBtn = mCancelBtnObj.GetComponent<UIButton>();
		EventDelegate.Add(mCancelBtn.onClick, OnClickCancelBtn);
		mCancelBtnLbl = FindChildTrans("CancelBtnLbl").GetComponent<UILabel>();
	}

	protected override void ClearWnd()
	{
		UnregisterBackHandler();

		EventDelegate.Remove(mOKBtn.onClick, OnClickOKBtn);
		EventDelegate.Remove(mCancelBtn.onClick, OnClickCancelBtn);

		base.ClearWnd();
	}

	/// <summary>
	/// The back handler is registered only while the dialog is displayed.
	/// </summary>
	protected override void OnDisplay_Start()
	{
		base.OnDisplay_Start();
		RegisterBackHandler();
	}

	protected override void OnDisplay_End()
	{
		UnregisterBackHandler();
		base.OnDisplay_End();
	}

	private void RegisterBackHandler()
	{
		if (inputCtrl != null)
		{
			inputCtrl.RegisterBackHandler(ProcessBack);
		}
	}

	private void UnregisterBackHandler()
	{
		if (inputCtrl != null)
		{
			inputCtrl.UnregisterBackHandler(ProcessBack);
		}
	}

	private bool ProcessBack()
	{
		if (!IsDisplaying)
		{
			return false;
		}

		OnClickCancelBtn();

		return true;
	}

	public void ShowConfirmation(string msg, string okText, string cancelText, ConfirmActionHandler ok, ConfirmActionHandler cancel)
	{
		mMsgLbl.text = msg;
		mOKBtnLbl.text = okText;

		mCancelBtnLbl.text = cancelText;
		mCancelBtnObj.SetActive(!string.IsNullOrEmpty(cancelText));

		okAction = ok;
		cancelAction = cancel;

		Show();
	}

	/*** 回调函数区 ***/

	// The action is kept before hiding, as it may open this dialog again with new actions.
	private void OnClickOKBtn()
	{
		ConfirmActionHandler action = okAction;
		Hide();
		if (action != null)
		{
			action();
		}
	}

	private void OnClickCancelBtn()
	{
		ConfirmActionHandler action = cancelAction;
		Hide();
		if (action != null)
		{
			action();
		}
	}
}
