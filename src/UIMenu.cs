/*
 * Builds the main menu. It binds the campaign, map collection and tutorial buttons found under the
 * Center child, and routes their clicks to MenuController, Analytics events and a tutorial replay
 * panel. The map collection button is enabled only when GameUser reports a current battle above
 * zero. The tutorial button is shown only when TutorialsManager lists at least one played
 * tutorial. Opening the panel builds one list item per played tutorial and registers a back
 * handler with InputController; every way of closing it unregisters that handler and clears the
 * items.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class UIMenu : UIBehaviour
{
	private static string TUTORIAL_ITEM_PREF_PATH = "UI/Prefabs/TutorialItem"; // 教程列表条目的预设资源的路径

	/// <summary>
	/// Vertical spacing between rows in UpdateTutorialList.
	/// </summary>
	private const int TUTORIAL_ITEM_HEIGHT = 100; // 教程列表条目的高度

	private UIButton mCampaignBtn; // “战役”选择按钮
	private UIButton mMapCollectionBtn; // “图鉴”按钮
	private UILabel mMapCollectionBtnLbl; // “图鉴”按钮的Label
	private GameObject mUnlockMCLblObj; // “解锁图鉴”提示语Label对象

	private UIButton mTutorialBtn; // “教程”按钮
	private GameObject mTutorialBtnObj; // “教程”按钮对象
	/// <summary>
	/// Read once in InitCenterZone. The panel rebuilds its items from this same list each time it
	/// opens.
	/// </summary>
	private MFList<string> mTutorialNameList; // 已经打开的教程名列表
	private GameObject mTutorialZoneObj; // 教程相关区的对象
	private GameObject mTutorialMask; // 教程相关区的蒙板，用于拦截点击
	private UIButton mTutorialExitBtn; // 退出教程按钮
	private Transform mTutorialListRoot; // 教程列表的根节点
	private UIScrollView mTutorialListScrollView; // 教程列表的ScrollView

	/// <summary>
	/// Stays null until the tutorial panel first opens, which is why UnregisterInputHandlers checks
	/// for null.
	/// </summary>
	private InputController inputCtrl;


	protected override void InitWnd()
	{
		base.InitWnd();

		Transform targetTrans = null;
		for (int i = 0; i < mTransRef.childCount; ++i)
		{
			targetTrans = mTransRef.GetChild(i);
			if (targetTrans.name == "Center")
			{
				InitCenterZone(targetTrans);
			}
		}
	}

	protected override void ClearWnd()
	{
		// Runs even if the panel was never opened; the null check inside makes that case a no-op.
		UnregisterInputHandlers();

		EventDelegate.Remove(mCampaignBtn.onClick, OnClickCampaignBtn);
		EventDelegate.Remove(mMapCollectionBtn.onClick, OnClickMapCollectionBtn);

		EventDelegate.Remove(mTutorialBtn.onClick, OnClickTutorialBtn);
		// The mask is bound through UIEventListener rather than EventDelegate, so it is released
		// by clearing its delegate.
		UIEventListener.Get(mTutorialMask).onClick = null;
		EventDelegate.Remove(mTutorialExitBtn.onClick, OnClickTutorialExitBtn);

		base.ClearWnd();
	}


	/*** 初始化中央区 ***/
	private void InitCenterZone(Transform centerTrans)
	{
		Transform targetTrans = null;
		for (int i = 0; i < centerTrans.childCount; ++i)
		{
			targetTrans = centerTrans.GetChild(i);
			if (targetTrans.name == "CampaignBtn")
			{
				mCampaignBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mCampaignBtn.onClick, OnClickCampaignBtn);
			}
			else if (targetTrans.name == "MapCollectionBtn")
			{
				mMapCollectionBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mMapCollectionBtn.onClick, OnClickMapCollectionBtn);

				Transform subTargetTrans = null;
				for (int j = 0; j < targetTrans.childCount; ++j)
				{
					subTargetTrans = targetTrans.GetChild(j);
					if (subTargetTrans.name == "MapCollectionBtnLbl")
					{
						mMapCollectionBtnLbl = subTargetTrans.GetComponent<UILabel>();
					}
					else if (subTargetTrans.name == "UnlockMCLbl")
					{
						mUnlockMCLblObj = subTargetTrans.gameObject;
					}
				}
			}
			else if (targetTrans.name == "TutorialBtn")
			{
				mTutorialBtnObj = targetTrans.gameObject;

				mTutorialBtn = mTutorialBtnObj.GetComponent<UIButton>();
				EventDelegate.Add(mTutorialBtn.onClick, OnClickTutorialBtn);

				// The list is captured here, during setup, and this class never reads it again.
				mTutorialNameList = TutorialsManager.Instance.GetPlayedTutorialList();
				if (mTutorialNameList.size == 0)
				{
					mTutorialBtn.isEnabled = false;
					mTutorialBtnObj.SetActive(false);
				}
				else
				{
					mTutorialBtn.isEnabled = true;
					mTutorialBtnObj.SetActive(true);
				}
			}
			else if (targetTrans.name == "TutorialsZone")
			{
				InitTutorialZone(targetTrans);
			}
		}

		// 根据图鉴解锁状态，对应修改“图鉴”按钮和相关文本
		int playerCurBattle = GameUser.GetPlayerCurBattle();
		// Any value above zero unlocks the collection. At zero or below, the button is disabled,
		// its label greyed and the unlock hint shown.
		if (playerCurBattle > 0)
		{
			mMapCollectionBtn.isEnabled = true;
			mMapCollectionBtnLbl.color = ColorManager.WBColor;
			mUnlockMCLblObj.SetActive(false);
		}
		else
		{
			mMapCollectionBtn.isEnabled = false;
			mMapCollectionBtnLbl.color = ColorManager.DISABLE_BTN_COLOR;
			mUnlockMCLblObj.SetActive(true);
		}
	}

	//初始化教程相关区
	private void InitTutorialZone(Transform tutorialZoneTrans)
	{
		mTutorialZoneObj = tutorialZoneTrans.gameObject;

		Transform targetTrans = null;
		for (int i = 0; i < tutorialZoneTrans.childCount; ++i)
		{
			targetTrans = tutorialZoneTrans.GetChild(i);
			if (targetTrans.name == "Mask")
			{
				mTutorialMask = targetTrans.gameObject;
				UIEventListener.Get(mTutorialMask).onClick = OnClickTutorialMaskObj;
			}
			else if (targetTrans.name == "TutorialExitBtn")
			{
				mTutorialExitBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mTutorialExitBtn.onClick, OnClickTutorialExitBtn);
			}
			else if (targetTrans.name == "TutorialsListRoot")
			{
				mTutorialListRoot = targetTrans;
				mTutorialListScrollView = targetTrans.GetComponent<UIScrollView>();
			}
		}
	}

	// 清除已播放教程列表
	private void ClearTutorialList()
	{
		ClearChildren(mTutorialListRoot);
	}
	
	// 生成并显示已播放教程列表
	private void UpdateTutorialList()
	{
		// With no played tutorials there is nothing to build, so the prefab is not even loaded.
		if (mTutorialNameList.size == 0)
		{
			return;
		}

		// The prefab is loaded once per rebuild and instantiated once per name.
		GameObject tutorialItemPref = Resources.Load<GameObject>(TUTORIAL_ITEM_PREF_PATH);
		GameObject itemObj = null;
		Transform itemTrans = null;
		TutorialItemCtrl tutorialItemCtrl = null;
		for (int i = 0; i < mTutorialNameList.size; ++i)
		{
			itemObj = Instantiate(tutorialItemPref);
			itemTrans = itemObj.transform;
			// Local rotation and scale are set after parenting, so each item lines up in the list
			// whatever transform the prefab carries.
			itemTrans.parent = mTutorialListRoot;
			// Item i sits at y = -i * 100; for example, the third item (i = 2) is at -200.
			itemTrans.localPosition = new Vector3(0f, -i * TUTORIAL_ITEM_HEIGHT, 0f);
			itemTrans.localRotation = Quaternion.identity;
			itemTrans.localScale = Vector3.one;

			tutorialItemCtrl = itemObj.GetComponent<TutorialItemCtrl>();
			tutorialItemCtrl.ResetDatas(mTutorialNameList[i]);
		}
	}

	// 显示教程相关区
	private void ShowTutorialZone()
	{
		// Returning when the panel is already active stops repeated clicks from building a second
		// set of items or registering the back handler twice.
		if (mTutorialZoneObj.activeSelf)
		{
			return;
		}

		// 动态生成已播放教程列表
		UpdateTutorialList();

		mTutorialZoneObj.SetActive(true);
		// Items are built before activation and the scroll view is reset afterwards, so the panel
		// opens at the first entry.
		mTutorialListScrollView.ResetPosition();
		RegisterInputHandlers();
	}

	// 隐藏教程相关区
	private void HideTutorialZone()
	{
		if (!mTutorialZoneObj.activeSelf)
		{
			return;
		}

		// Reverses ShowTutorialZone: the handler is dropped first, then the items are cleared and
		// the panel hidden.
		UnregisterInputHandlers();
		ClearTutorialList();

		mTutorialZoneObj.SetActive(false);
	}

	private void RegisterInputHandlers()
	{
		inputCtrl = InputController.Instance;

		inputCtrl.RegisterBackHandler(ProcessBack);
	}

	private void UnregisterInputHandlers()
	{
		if (inputCtrl != null)
		{
			inputCtrl.UnregisterBackHandler(ProcessBack);
		}
	}

	private bool ProcessBack()
	{
		// When the menu is not displaying, it returns false so the back press is not treated as
		// handled. Otherwise it closes the panel and reports the press as consumed.
		if (!IsDisplaying)
		{
			return false;
		}

		HideTutorialZone();

		return true;
	}

	/*** 回调函数区 ***/

	private void OnClickCampaignBtn()
	{
		Analytics.CustomEvent("ClickCampaignBtn");
		MenuController.Instance.GoToWarSelectScene();
	}

	private void OnClickMapCollectionBtn()
	{
		Analytics.CustomEvent("ClickMapCollectionBtn");
		MenuController.Instance.GoToMapCollectionScene();
	}

	private void OnClickTutorialBtn()
	{
		ShowTutorialZone();
	}

	private void OnClickTutorialMaskObj(GameObject sender)
	{
		HideTutorialZone();
	}

	private void OnClickTutorialExitBtn()
	{
		HideTutorialZone();
	}

	// 统计手动播放教程的教程名
	public void TryToPlayTutorial(string tutorialName)
	{
		// Acts only while the tutorial panel is open; a replay request made while it is closed is
		// ignored.
		if (!mTutorialZoneObj.activeSelf)
		{
			return;
		}

		string customEventName = "ManuallyPlayTutorial";
		// The tutorial name is sent as an event parameter, so manual replays can be counted per
		// tutorial.
		System.Collections.Generic.Dictionary<string, object> eventDict = new System.Collections.Generic.Dictionary<string, object>();
		eventDict.Add("tutorialName", tutorialName);
		Analytics.CustomEvent(customEventName, eventDict);

		TutorialsManager.Instance.PlayTutorialByName(tutorialName);
		// Closing afterwards unregisters the back handler and clears the list, just as the other
		// ways of leaving the panel do.
		HideTutorialZone();
	}
}
