/*
 * Drives the map editor's on-screen controls. It finds the terrain, save, back and toggle buttons
 * by child name, wires their clicks to EditMapController, and mirrors the controller's editing and
 * saved state back onto the buttons. Each terrain click moves a shared highlight over the clicked
 * button and passes an EnvironmentType to the controller. InitWnd must run before the window is
 * shown, because OnDisplay_Start selects the river tool and reads IsEditing and IsSaved to set the
 * toggle sprite and the save button.
 */
using UnityEngine;

public class UIMapEditor : UIBehaviour
{
	/// <summary>
	/// Sprite names swapped onto the toggle button's normalSprite by UpdateToggleBtn, chosen by
	/// editMapCtrl.IsEditing.
	/// </summary>
	private static string TOGGLE_BTN_SPRITE_EDITING = "EditorStatusBar_Editing"; // 设置为编辑时的显示
	private static string TOGGLE_BTN_SPRITE_MOVING = "EditorStatusBar_Moving"; // 设置为移动过镜头时的显示

	// ToolsBox
	private GameObject mToolsBoxObj;

	private UIButton mTerrainRiverBtn; // UI地形编辑器按钮
	private UIButton mTerrainMountainBtn; // UI地形编辑器按钮
	private UIButton mTerrainForestBtn; // UI地形编辑器按钮
	private UIButton mTerrainEraserBtn; // UI橡皮擦地形编辑器按钮
	/// <summary>
	/// Highlight marker shared by the four terrain buttons. It is hidden during setup and shown at
	/// the first terrain click; after that only its position changes.
	/// </summary>
	private Transform mTerrainSelectedTrans;
	private GameObject mTerrainSelectedObj;

	private UIButton mToggleEditBtn; // UI切换编辑按钮

	// SaveBtn
	private UIButton mSaveBtn; // UI保存按钮
	private UILabel mSaveBtnLbl;

	// BackBtn
	private UIButton mBackBtn; // UI后退按钮


	private EditMapController editMapCtrl; // 地图编辑器控制器


	protected override void InitWnd()
	{
		// Cached controller used by most callbacks. The save and back callbacks read
		// EditMapController.Instance directly instead.
		editMapCtrl = EditMapController.Instance;

		// 遍历所有对象
		Transform targetTrans = null;
		for (int i = 0; i < mTransRef.childCount; ++i)
		{
			targetTrans = mTransRef.GetChild(i);
			if (targetTrans.name == "EditorToolsBox")
			{
				InitToolsBoxDatas(targetTrans);
			}
			else if (targetTrans.name == "TopCenter")
			{
				// Only the first child of TopCenter is taken as the toggle button; any other
				// children are ignored.
				mToggleEditBtn = targetTrans.GetChild(0).GetComponent<UIButton>();
				EventDelegate.Add(mToggleEditBtn.onClick, OnClickToggleEditBtn);
			}
		}

		base.InitWnd();
	}

	protected override void ClearWnd()
	{
		// These removals assume InitWnd found every named button. A missing child leaves its field
		// null, and reading onClick from it would throw.
		EventDelegate.Remove(mTerrainRiverBtn.onClick, OnClickTerrainRiverBtn);
		EventDelegate.Remove(mTerrainMountainBtn.onClick, OnClickTerrainMountainBtn);
		EventDelegate.Remove(mTerrainForestBtn.onClick, OnClickTerrainForestBtn);
		EventDelegate.Remove(mTerrainEraserBtn.onClick, OnClickTerrainEraserBtn);

		EventDelegate.Remove(mSaveBtn.onClick, OnClickSaveBtn);

		EventDelegate.Remove(mBackBtn.onClick, OnClickBackBtn);

		EventDelegate.Remove(mToggleEditBtn.onClick, OnClickToggleEditBtn);

		base.ClearWnd();
	}

	protected override void OnDisplay_Start()
	{
		base.OnDisplay_Start();

		// Reselects the river tool on every display, so the highlight and the controller's terrain
		// type start at RIVER whatever was chosen last time.
		OnClickTerrainRiverBtn();

		UpdateToggleBtn();

		UpdateSaveBtn(editMapCtrl.IsSaved);
	}

	// 初始化编辑区的数据
	private void InitToolsBoxDatas(Transform toolsBoxTrans)
	{
		mToolsBoxObj = toolsBoxTrans.gameObject;

		Transform targetTrans = null;
		for (int i = 0; i < toolsBoxTrans.childCount; ++i)
		{
			targetTrans = toolsBoxTrans.GetChild(i);
			if (targetTrans.name == "TerrainBtn_River")
			{
				mTerrainRiverBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mTerrainRiverBtn.onClick, OnClickTerrainRiverBtn);
			}
			else if (targetTrans.name == "TerrainBtn_Mountain")
			{
				mTerrainMountainBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mTerrainMountainBtn.onClick, OnClickTerrainMountainBtn);
			}
			else if (targetTrans.name == "TerrainBtn_Forest")
			{
				mTerrainForestBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mTerrainForestBtn.onClick, OnClickTerrainForestBtn);
			}
			else if (targetTrans.name == "TerrainBtn_Eraser")
			{
				mTerrainEraserBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mTerrainEraserBtn.onClick, OnClickTerrainEraserBtn);
			}
			else if (targetTrans.name == "TerrainBtnSelected")
			{
				mTerrainSelectedTrans = targetTrans;
				mTerrainSelectedObj = mTerrainSelectedTrans.gameObject;
				// Stays hidden until a terrain button is clicked, when UpdateTerrainSelectedObj
				// turns it on.
				mTerrainSelectedObj.SetActive(false);
			}
			else if (targetTrans.name == "SaveBtn")
			{
				mSaveBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mSaveBtn.onClick, OnClickSaveBtn);

				Transform subTargetTrans = null;
				// The label is searched among the save button's own children, so UpdateSaveBtn can
				// recolour it together with the enabled state.
				for (int j = 0; j < targetTrans.childCount; ++j)
				{
					subTargetTrans = targetTrans.GetChild(j);
					if (subTargetTrans.name == "SaveBtnLbl")
					{
						mSaveBtnLbl = subTargetTrans.GetComponent<UILabel>();
					}
				}
			}
			else if (targetTrans.name == "BackBtn")
			{
				mBackBtn = targetTrans.GetComponent<UIButton>();
				EventDelegate.Add(mBackBtn.onClick, OnClickBackBtn);
			}
		}
	}

	private void UpdateTerrainSelectedObj(Vector3 pos)
	{
		if (!mTerrainSelectedObj.activeSelf)
		{
			mTerrainSelectedObj.SetActive(true);
		}
		// Uses the world position, so the highlight lands over the clicked button even if the two
		// have different parents.
		mTerrainSelectedTrans.position = pos;
	}

	private void UpdateToggleBtn()
	{
		if (editMapCtrl.IsEditing)
		{
			mToggleEditBtn.normalSprite = TOGGLE_BTN_SPRITE_EDITING;
		}
		else
		{
			mToggleEditBtn.normalSprite = TOGGLE_BTN_SPRITE_MOVING;
		}
	}

	/*** 回调函数区 ***/

	private void OnClickTerrainRiverBtn()
	{
		UpdateTerrainSelectedObj(mTerrainRiverBtn.transform.position);

		editMapCtrl.UpdateEditingEnvType(EnvironmentType.RIVER);
	}

	private void OnClickTerrainMountainBtn()
	{
		UpdateTerrainSelectedObj(mTerrainMountainBtn.transform.position);

		editMapCtrl.UpdateEditingEnvType(EnvironmentType.MOUNTAIN);
	}

	private void OnClickTerrainForestBtn()
	{
		UpdateTerrainSelectedObj(mTerrainForestBtn.transform.position);

		editMapCtrl.UpdateEditingEnvType(EnvironmentType.FOREST);
	}

	private void OnClickTerrainEraserBtn()
	{
		UpdateTerrainSelectedObj(mTerrainEraserBtn.transform.position);

		// The eraser has no terrain of its own; it sets the editing type back to NORMAL.
		editMapCtrl.UpdateEditingEnvType(EnvironmentType.NORMAL);
	}

	private void OnClickToggleEditBtn()
	{
		// The sprite is refreshed only after the controller flips its state, so it shows the new
		// IsEditing value.
		editMapCtrl.ToggleEdit();

		UpdateToggleBtn();
	}

	private void OnClickSaveBtn()
	{
		EditMapController.Instance.SaveCurMap();
	}

	private void OnClickBackBtn()
	{
		EditMapController.Instance.TryToBack();
	}

	/// <summary>
	/// Called from outside to report the save state. A saved map disables the button and greys its
	/// label; an unsaved one re-enables it with the normal colour.
	/// </summary>
	public void UpdateSaveBtn(bool isSaved)
	{
		if (isSaved)
		{
			mSaveBtn.isEnabled = false;
			mSaveBtnLbl.color = ColorManager.DISABLE_BTN_COLOR;
		}
		else
		{
			mSaveBtn.isEnabled = true;
			mSaveBtnLbl.color = ColorManager.WBColor;
		}
	}
}
