/*
 * Drives a lineup editing panel with three slots: a row of troop items, a scrollable row of
 * strategy (formation) items, and a single war base. Each row's root keeps its add button as the
 * first child, and every other child is one selected item, so a row holds childCount - 1 items.
 * ResetDatas fills the panel from outside. Selection windows call SelectTroop, SelectStrategy,
 * SelectWarBase and the delete methods back, and each of these re-lays the row and rewrites its
 * count title. Child windows opened from the panel are kept in a stack, and the device back key is
 * routed to it while the stack is open.
 */
using UnityEngine;
using System.Collections;

public class CohortsCtrl : MonoBehaviour {

	/// <summary>
	/// Resource path of the item prefab cloned for each selected troop.
	/// </summary>
	private static string SELECTED_TROOP_ITEM_PREF_PATH = "UI/Prefabs/SelectedTroopItem";

	private static string SELECTED_STRATEGY_ITEM_PREF_PATH = "UI/Prefabs/SelectedStrategyItem";

	/// <summary>
	/// NGUI color markup that wraps the count in red when a row is full.
	/// </summary>
	private static string RED_FONT_COLOR_STR_FORMAT = "[ff0000]{0}[-]";

	/// <summary>
	/// Horizontal spacing in local units between item slots; slot n sits at x = n * 105.
	/// </summary>
	private const int ITEM_WIDTH = 105;

	private Transform mTransRef = null;

	// Background atlas color setting
	private Color mColor;

	#region components
	private UILabel mTitle = null;
	
	private GameObject mTitleObj = null;

	// Troop components
	private Transform mTroopsItemRoot = null;

	private UILabel mTroopsTitleLbl = null;

	private GameObject mAddTroopIconObj = null;

	private Transform mAddTroopIconTrans = null;

	private UIButton mAddTroopIconBtn = null;

	/// <summary>
	/// Capacity of the troop row, set by UpdateTroopsItems and compared against childCount, which
	/// counts the add button too.
	/// </summary>
	private int totalTroopsCount = 0;

	// Strategy components
	private Transform mStrategyItemRoot = null;

	private UIScrollView mStrategyItemScrollView = null;

	private UILabel mStrategyTitleLbl = null;

	private GameObject mAddStrategyIconObj = null;

	private Transform mAddStrategyIconTrans = null;

	private UIButton mAddStrategyIconBtn = null;

	/// <summary>
	/// Capacity of the strategy row, handled the same way as totalTroopsCount.
	/// </summary>
	private int totalStrategyCount = 0;

	// WarBase
	private GameObject mWBObj = null;

	private GameObject mAddWBIconObj = null;

	private UIButton mAddWBIconBtn = null;

	private UIButton mWBItemBtn = null;

	private UISprite mWBIcon = null;

	private GameObject mWBLockedObj = null;

	private GameObject mDeleteWBObj = null;

	private UIButton mDeleteWBBtn = null;

	// UIStack
	private MFList<UIBehaviour> mUIWndsStack = null;

	private GameObject mUIStackObj = null;

	private GameObject mUIStackMask = null;

	private UIButton mUIStackExitBtn = null;

	private UIButton mUIStackBackBtn = null;

	private GameObject mUIStackBackBtnObj = null;

	private UILabel mUIStackTitleLbl = null;
	#endregion

	private InputController inputCtrl = null;

	#region Unity functions
	/// <summary>
	/// Everything is wired up here by walking the child hierarchy, so the expected child names must
	/// exist before ResetDatas or any click can run.
	/// </summary>
	void Awake () {
		mTransRef = transform;
		inputCtrl = InputController.Instance;
		InitDatas();
	}
	
	/// <summary>
	/// Releases the back handler and removes every click delegate added during InitDatas.
	/// </summary>
	void OnDestroy () {
		UnregisterBackHandler();
		ClearDatas();
	}
	#endregion

	#region Component functions
	/// <summary>
	/// Finds components by the exact names of direct children; a child with any other name is
	/// ignored. Inside TroopsRoot and StrategyRoot the add button must be child 0, because item
	/// positions and counts depend on that layout.
	/// </summary>
	private void InitDatas() {
		Transform child = null;
		for (int i = 0; i < mTransRef.childCount; i++) {
			child = mTransRef.GetChild(i);
			if (child.name == "Title") {
				mTitleObj = child.gameObject;
				mTitle = mTitleObj.GetComponent<UILabel>();
			} else if (child.name == "TroopsRoot") {
				mTroopsItemRoot = child;
				mAddTroopIconTrans = child.GetChild(0);
				mAddTroopIconObj = mAddTroopIconTrans.gameObject;
				mAddTroopIconBtn = mAddTroopIconObj.GetComponent<UIButton>();
				EventDelegate.Add(mAddTroopIconBtn.onClick, OnClickAddTroopIconBtn);
			} else if (child.name == "TroopsTitle") {
				mTroopsTitleLbl = child.GetComponent<UILabel>();
			} else if (child.name == "WBRoot") {
				InitWBItem(child);
			} else if (child.name == "StrategyRoot") {
				mStrategyItemRoot = child;
				mStrategyItemScrollView = child.GetComponent<UIScrollView>();
				mAddStrategyIconTrans = child.GetChild(0);
				mAddStrategyIconObj = mAddStrategyIconTrans.gameObject;
				mAddStrategyIconBtn = mAddStrategyIconObj.GetComponent<UIButton>();
				EventDelegate.Add(mAddStrategyIconBtn.onClick, OnClickAddStrategyIconBtn);
			} else if (child.name == "StrategyTitle") {
				mStrategyTitleLbl = child.GetComponent<UILabel>();
			} else if (child.name == "UIStack") {
				InitUIStack(child);
			}
		}
	}

	/// <summary>
	/// Removes the delegates in the same order they were added; it relies on every named child
	/// having been found, since each field is used without a null check.
	/// </summary>
	private void ClearDatas() {
		mUIWndsStack.Clear();
		UIEventListener.Get(mUIStackMask).onClick = null;
		EventDelegate.Remove(mAddTroopIconBtn.onClick, OnClickAddTroopIconBtn);
		EventDelegate.Remove(mAddStrategyIconBtn.onClick, OnClickAddStrategyIconBtn);
		EventDelegate.Remove(mAddWBIconBtn.onClick, OnClickAddWBIconBtn);
		EventDelegate.Remove(mWBItemBtn.onClick, OnClickWBItemBtn);
		EventDelegate.Remove(mDeleteWBBtn.onClick, OnClickDeleteWBBtn);
		EventDelegate.Remove(mUIStackExitBtn.onClick, OnClickUIStackExitBtn);
		EventDelegate.Remove(mUIStackBackBtn.onClick, OnClickUIStackBackBtn);
	}

	/// <summary>
	/// Registers ProcessBackAction with the input controller so a back press pops the window stack;
	/// it is called only when the first window is pushed.
	/// </summary>
	private void RegisterBackHandler() {
		if (inputCtrl != null) {
			inputCtrl.RegisterBackHandler(ProcessBackAction);
		}
	}

	private void UnregisterBackHandler() {
		if (inputCtrl != null) {
			inputCtrl.UnregisterBackHandler(ProcessBackAction);
		}
	}

	#region Components function: Troop items
	/// <summary>
	/// The number shown is childCount - 1, which leaves out the add button. It turns red once the
	/// row is full: with capacity 3 and 3 troops, childCount is 4 &gt; 3, so "3/3" is drawn in red.
	/// </summary>
	private void UpdateTroopsTitle() {
		string titleNumStr = mTroopsItemRoot.childCount <= totalTroopsCount ? 
			(mTroopsItemRoot.childCount - 1).ToString() : 
				string.Format(RED_FONT_COLOR_STR_FORMAT, (mTroopsItemRoot.childCount - 1).ToString());
		mTroopsTitleLbl.text = string.Format("[D38A09]TROOPS({0}/{1}):[-]", titleNumStr, totalTroopsCount.ToString());
	}

	/// <summary>
	/// Walks backwards so that detaching a child does not shift the indices still to be visited.
	/// The child is detached before Destroy because Destroy finishes only at the end of the frame,
	/// and the row's childCount has to drop at once.
	/// </summary>
	private void ClearTroopsItems() {
		Transform child = null;
		for (int i = mTroopsItemRoot.childCount - 1; i >= 0 ; i--) {
			child = mTroopsItemRoot.GetChild(i);
			if (child == mAddTroopIconTrans) {
				continue;
			}
			child.parent = null;
			Destroy(child.gameObject);
		}
		mAddTroopIconTrans.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Rebuilds the whole troop row from a list of type names. With two names and capacity 3, the
	/// items land at x = 0 and 105, and the add button moves to 210 and stays visible. A null list
	/// leaves only the add button, at x = 0.
	/// </summary>
	private void UpdateTroopsItems(int totalTroopsCount, System.Collections.ArrayList troopsList) {
		mAddTroopIconBtn.hover = mColor;
		this.totalTroopsCount = totalTroopsCount;
		ClearTroopsItems();
		if (troopsList == null) {
			mAddTroopIconTrans.localPosition = Vector3.zero;
			mAddTroopIconObj.SetActive(true);
		} else {
			GameObject itemObj = Resources.Load<GameObject>(SELECTED_TROOP_ITEM_PREF_PATH);
			GameObject newObj = null;
			Transform newTrans = null;
			SelectedTroopItemCtrl selectedItemCtrl = null;
			for (int i = 0; i < troopsList.Count; i++) {
				newObj = Object.Instantiate(itemObj) as GameObject;
				newTrans = newObj.transform;
				newTrans.parent = mTroopsItemRoot;
				newTrans.localPosition = new Vector3(i * ITEM_WIDTH, 0, 0);
				newTrans.localRotation = Quaternion.identity;
				newTrans.localScale = Vector3.one;
				selectedItemCtrl = newObj.GetComponent<SelectedTroopItemCtrl>();
				selectedItemCtrl.Reset(this, troopsList[i] as string, true, mColor);
			}
			mAddTroopIconTrans.localPosition = new Vector3(troopsList.Count * ITEM_WIDTH, 0, 0);
			// The add button is hidden once the list reaches capacity; an equal count makes the
			// row full.
			mAddTroopIconObj.SetActive(troopsList.Count < totalTroopsCount);
		}
		UpdateTroopsTitle();
	}
	#endregion

	#region Components function: Strategy items
	/// <summary>
	/// Same rule as the troop title: with capacity 2 and 2 strategies, childCount 3 &gt; 2 turns
	/// the count red.
	/// </summary>
	private void UpdateStrategyTitle() {
		string titleNumStr = mStrategyItemRoot.childCount <= totalStrategyCount ? 
			(mStrategyItemRoot.childCount - 1).ToString() : 
				string.Format(RED_FONT_COLOR_STR_FORMAT, (mStrategyItemRoot.childCount - 1).ToString());
		mStrategyTitleLbl.text = string.Format("[D38A09]FORMATIONS({0}/{1}):[-]", titleNumStr, totalStrategyCount.ToString());
	}

	/// <summary>
	/// Detaches before Destroy, for the same reason as ClearTroopsItems, so that childCount is
	/// correct right away.
	/// </summary>
	private void ClearStrategyItems() {
		Transform child = null;
		for (int i = mStrategyItemRoot.childCount - 1; i >= 0 ; i--) {
			child = mStrategyItemRoot.GetChild(i);
			if (child == mAddStrategyIconTrans) {
				continue;
			}
			child.parent = null;
			Destroy(child.gameObject);
		}
		mAddStrategyIconTrans.localPosition = Vector3.zero;
	}

	// Adjust the strategy items after change troop types
	private void AdjustStrategyItems() {
		MFList<string> troopTypeList = GetSelectedTroopName();
		MFList<string> availableStrategyList= StrategyInfos.Instance.GetStrategyNameListByTroopTypeList(troopTypeList);
		Transform child = null;
		SelectedStrategyItemCtrl strategyItemCtrl = null;
		for (int i = mStrategyItemRoot.childCount - 1; i >= 0; i--) {
			child = mStrategyItemRoot.GetChild(i);
			strategyItemCtrl = child.GetComponent<SelectedStrategyItemCtrl>();
			// Only the add button child lacks the component, so this skips it without comparing
			// transforms.
			if (strategyItemCtrl == null) {
				// The addObj does not have this component
				continue;
			}
			if (!availableStrategyList.Contains(strategyItemCtrl.SelectedStrategyTypeName)) {
				child.parent = null;
				Destroy(child.gameObject);
			}
		}
		int usedCount = 0;
		for (int i = 0; i < mStrategyItemRoot.childCount; i++) {
			child = mStrategyItemRoot.GetChild(i);
			if (child == mAddStrategyIconTrans) {
				continue;
			}
			child.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
			usedCount++;
		}
		mAddStrategyIconTrans.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
		// childCount <= capacity means there is at least one free slot, so the add button shows
		// again.
		mAddStrategyIconObj.SetActive(mStrategyItemRoot.childCount <= totalStrategyCount);
		
		UpdateStrategyTitle();
		mStrategyItemScrollView.ResetPosition();
	}
	
	/// <summary>
	/// Strategy version of UpdateTroopsItems with the same layout: items at i * 105 and the add
	/// button after the last one.
	/// </summary>
	private void UpdateStrategyItems(int totalStrategyCount, System.Collections.ArrayList strategyList) {
		mAddStrategyIconBtn.hover = mColor;
		this.totalStrategyCount = totalStrategyCount;
		ClearStrategyItems();
		if (strategyList == null) {
			mAddStrategyIconTrans.localPosition = Vector3.zero;
			mAddStrategyIconObj.SetActive(true);
		} else {
			GameObject itemObj = Resources.Load<GameObject>(SELECTED_STRATEGY_ITEM_PREF_PATH);
			GameObject newObj = null;
			Transform newTrans = null;
			SelectedStrategyItemCtrl selectedItemCtrl = null;
			for (int i = 0; i < strategyList.Count; i++) {
				newObj = Object.Instantiate(itemObj) as GameObject;
				newTrans = newObj.transform;
				newTrans.parent = mStrategyItemRoot;
				newTrans.localPosition = new Vector3(i * ITEM_WIDTH, 0, 0);
				newTrans.localRotation = Quaternion.identity;
				newTrans.localScale = Vector3.one;
				selectedItemCtrl = newObj.GetComponent<SelectedStrategyItemCtrl>();
				selectedItemCtrl.Reset(this, strategyList[i] as string, true, mColor);
			}
			mAddStrategyIconTrans.localPosition = new Vector3(strategyList.Count * ITEM_WIDTH, 0, 0);
			mAddStrategyIconObj.SetActive(strategyList.Count < totalStrategyCount);
		}
		UpdateStrategyTitle();
	}
	#endregion

	#region Components function: WarBase Objects
	/// <summary>
	/// Looks up the war base parts under WBRoot by name. The delete button sits inside WBObj, so it
	/// can only be seen while a war base is shown.
	/// </summary>
	private void InitWBItem(Transform wbRoot) {
		Transform child = null;
		for (int i = 0; i < wbRoot.childCount; i++) {
			child = wbRoot.GetChild(i);
			if (child.name == "WBObj") {
				mWBObj = child.gameObject;
				Transform wbChild = null;
				for (int j = 0; j < child.childCount; j++) {
					wbChild = child.GetChild(j);
					if (wbChild.name == "IconBg") {
						mWBItemBtn = wbChild.GetComponent<UIButton>();
						EventDelegate.Add(mWBItemBtn.onClick, OnClickWBItemBtn);
					} else if (wbChild.name == "Icon") {
						mWBIcon = wbChild.GetComponent<UISprite>();
					} else if (wbChild.name == "Locked") {
						mWBLockedObj = wbChild.gameObject;
					} else if (wbChild.name == "Delete") {
						mDeleteWBObj = wbChild.gameObject;
						mDeleteWBBtn = mDeleteWBObj.GetComponent<UIButton>();
						EventDelegate.Add(mDeleteWBBtn.onClick, OnClickDeleteWBBtn);
					} 
				}
			} else if (child.name == "AddWBIcon") {
				mAddWBIconObj = child.gameObject;
				mAddWBIconBtn = mAddWBIconObj.GetComponent<UIButton>();
				EventDelegate.Add(mAddWBIconBtn.onClick, OnClickAddWBIconBtn);
			}
		}
	}

	/// <summary>
	/// A non-empty name shows that war base marked as locked, with its delete button hidden. An
	/// empty or null name hides the war base and shows the add button instead.
	/// </summary>
	private void UpdateWBItem(string itemName) {
		mAddWBIconBtn.hover = mColor;
		if (!string.IsNullOrEmpty(itemName)) {
			mAddWBIconObj.SetActive(false);
			mDeleteWBObj.SetActive(false);
			mWBIcon.spriteName = itemName;
			mWBObj.SetActive(true);
			mWBLockedObj.SetActive(true);
		} else {
			mWBObj.SetActive(false);
			mWBLockedObj.SetActive(false);
			mDeleteWBObj.SetActive(true);
			mAddWBIconObj.SetActive(true);
		}
	}
	#endregion

	#region Components function: UIStack
	/// <summary>
	/// The stack's controls sit under the first child of the stack root. The back button and the
	/// whole stack start hidden until the first window is pushed.
	/// </summary>
	private void InitUIStack(Transform stackRoot) {
		mUIWndsStack = new MFList<UIBehaviour> ();
		mUIStackObj = stackRoot.gameObject;
		Transform stackChild = stackRoot.GetChild(0);
		Transform child = null;
		for (int i = 0; i < stackChild.childCount; i++) {
			child = stackChild.GetChild(i);
			if (child.name == "UIStackMask") {
				mUIStackMask = child.gameObject;
				UIEventListener.Get(mUIStackMask).onClick = OnClickUIStackMaskObj;
			} else if (child.name == "UIStackTitle") {
				mUIStackTitleLbl = child.GetComponent<UILabel>();
			} else if (child.name == "UIStackExitBtn") {
				mUIStackExitBtn = child.GetComponent<UIButton>();
				EventDelegate.Add(mUIStackExitBtn.onClick, OnClickUIStackExitBtn);
			} else if (child.name == "UIStackBackBtn") {
				mUIStackBackBtnObj = child.gameObject;
				mUIStackBackBtn = mUIStackBackBtnObj.GetComponent<UIButton>();
				EventDelegate.Add(mUIStackBackBtn.onClick, OnClickUIStackBackBtn);
				mUIStackBackBtnObj.SetActive(false);
			}
		}
		mUIStackObj.SetActive(false);
	}

	/// <summary>
	/// Hides every window from the top down and empties the stack in one step, used by the exit
	/// button and by a click on the mask.
	/// </summary>
	private void ClearUIStack() {
		for (int i = mUIWndsStack.size - 1; i >= 0; i--) {
			mUIWndsStack[i].Hide();
		}
		mUIWndsStack.Clear();

		mUIStackTitleLbl.text = string.Empty;
		mUIStackBackBtnObj.SetActive(false);
		mUIStackObj.SetActive(false);
	}

	// Process handle
	private bool ProcessBackAction() {
		if (mUIWndsStack != null && mUIWndsStack.size > 0) {
			PopUIFromStack();
			return true;
		} else
			return false;
	}
	#endregion
	#endregion

	#region UI call back functions
	/// <summary>
	/// Opens the troop picker with the troops already chosen, and the picker reports back through
	/// SelectTroop.
	/// </summary>
	private void OnClickAddTroopIconBtn() {
		UITroopsSelect wnd = UIManager.Instance.CreateWindow("UITroopsSelect") as UITroopsSelect;
		wnd.ResetData(this, GetSelectedTroopName(), mColor);
		PushAndShowUIInToStack(wnd);
	}

	private void OnClickAddStrategyIconBtn() {
		UIStrategySelect wnd = UIManager.Instance.CreateWindow("UIStrategySelect") as UIStrategySelect;
		// If ResetData returns false the window is never pushed; the player sees a warning
		// instead.
		if (!wnd.ResetData(this, GetSelectedTroopName(), mColor)) {
			UIManager.Instance.ShowWarning("Select your troops!");
		} else {
			PushAndShowUIInToStack(wnd);
		}
	}

	private void OnClickWBItemBtn() {
		UIWBDetails wnd = UIManager.Instance.CreateWindow("UIWBDetails") as UIWBDetails;
		// The details window is keyed by the sprite name of the current war base icon.
		wnd.ResetData(mWBIcon.spriteName);
		PushAndShowUIInToStack(wnd);
	}

	private void OnClickAddWBIconBtn() {
		UIWBSelect wnd = UIManager.Instance.CreateWindow("UIWBSelect") as UIWBSelect;
		wnd.ResetData(this, mColor);
		PushAndShowUIInToStack(wnd);
	}

	// WarBase
	private void OnClickDeleteWBBtn() {
		mWBObj.SetActive(false);
		mAddWBIconObj.SetActive(true);
	}

	// UIStack
	private void OnClickUIStackExitBtn() {
		ClearUIStack();
	}
	
	private void OnClickUIStackMaskObj(GameObject sender) {
		ClearUIStack();
	}
	
	private void OnClickUIStackBackBtn() {
		PopUIFromStack();
	}
	#endregion


	#region Functions for UIStack
	/// <summary>
	/// A first push shows the stack and registers the back handler. Later pushes hide the previous
	/// top and show the back button. The stack title always takes the title of the new top window.
	/// </summary>
	public void PushAndShowUIInToStack(UIBehaviour uiWnd) {
		if (mUIWndsStack.size > 0) {
			mUIWndsStack[mUIWndsStack.size - 1].Hide();
			if (!mUIStackBackBtnObj.activeSelf) {
				mUIStackBackBtnObj.SetActive(true);
			}
		} else {
			// Level1 window, show the stack
			mUIStackObj.SetActive(true);
			RegisterBackHandler();
		}
		mUIWndsStack.Add(uiWnd);
		mUIStackTitleLbl.text = uiWnd.WndTitle;
		uiWnd.Show();
	}
	
	/// <summary>
	/// Pops the top window and shows the one below. Going back to one window hides the back button;
	/// emptying the stack closes it and releases the back key.
	/// </summary>
	public void PopUIFromStack() {
		// Popping an empty stack does nothing.
		if (mUIWndsStack.size <= 0) {
			return;
		}
		UIBehaviour lastUI = mUIWndsStack[mUIWndsStack.size - 1];
		lastUI.Hide();
		mUIWndsStack.RemoveAt(mUIWndsStack.size - 1);
		
		if (mUIWndsStack.size > 0) {
			lastUI = mUIWndsStack[mUIWndsStack.size - 1];
			mUIStackTitleLbl.text = lastUI.WndTitle;
			lastUI.Show();
			// Back to one window, so there is nothing left to go back to and the back button is
			// hidden.
			if (mUIWndsStack.size <= 1 && mUIStackBackBtnObj.activeSelf) {
				mUIStackBackBtnObj.SetActive(false);
			}
		} else {
			UnregisterBackHandler();
			mUIStackObj.SetActive(false);
		}
	}
	#endregion


	#region interface for other objects
	/// <summary>
	/// Entry point used by callers to load a lineup. The color is stored first because each Update*
	/// call applies it. A null or empty title hides the title object. The strategy view is scrolled
	/// back to its start after the rows are rebuilt.
	/// </summary>
	public void ResetDatas(string title, Color color, int totalTroopsCount, System.Collections.ArrayList troopsList,
	                       string wbName, int totalStrategyCount, System.Collections.ArrayList strategyList) {
		mTitle.text = title;
		mTitleObj.SetActive(!string.IsNullOrEmpty(title));

		mColor = color;
		UpdateTroopsItems(totalTroopsCount, troopsList);
		UpdateStrategyItems(totalStrategyCount, strategyList);
		UpdateWBItem(wbName);

		mStrategyItemScrollView.ResetPosition();
	}

	#region Responses for add(delete) Troop/Strategy/WBitems
	// Responses for UITroopsSelect
	public void SelectTroop(string troopTypeName) {
		// Rejects an empty name, a row that is already full (items >= capacity, so childCount >
		// capacity), and a troop type that is already in the row.
		if (string.IsNullOrEmpty(troopTypeName) || mTroopsItemRoot.childCount > totalTroopsCount ||
		    GetSelectedTroopName().Contains(troopTypeName)) {
			return;
		}
		// The new item becomes the last child and takes the add button's current slot; the add
		// button then moves one slot to the right.
		GameObject itemObj = Object.Instantiate(Resources.Load<GameObject>(SELECTED_TROOP_ITEM_PREF_PATH)) as GameObject;
		Transform newTrans = itemObj.transform;
		newTrans.parent = mTroopsItemRoot;
		newTrans.localPosition = mAddTroopIconTrans.localPosition;
		newTrans.localRotation = Quaternion.identity;
		newTrans.localScale = Vector3.one;
		SelectedTroopItemCtrl selectedItemCtrl = itemObj.GetComponent<SelectedTroopItemCtrl>();
		selectedItemCtrl.Reset(this, troopTypeName, false, mColor);
		// Leaves out the add button. With capacity 3, the third troop gives usedCount 3, so the
		// add button moves to 315 and is hidden.
		int usedCount = mTroopsItemRoot.childCount - 1;
		mAddTroopIconTrans.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
		mAddTroopIconObj.SetActive(usedCount < totalTroopsCount);
		UpdateTroopsTitle();
	}

	/// <summary>
	/// Detached first so the re-layout loop below no longer sees the deleted item. The remaining
	/// items are packed from x = 0 in child order.
	/// </summary>
	public void DeleteTroopItem(GameObject itemObj) {
		itemObj.transform.parent = null;
		Destroy(itemObj);
		Transform child = null;
		int usedCount = 0;
		for (int i = 0; i < mTroopsItemRoot.childCount; i++) {
			child = mTroopsItemRoot.GetChild(i);
			if (child == mAddTroopIconTrans) {
				continue;
			}
			child.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
			usedCount++;
		}
		mAddTroopIconTrans.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
		// Once a slot is free (childCount <= capacity) a hidden add button is shown again.
		if (!mAddTroopIconObj.activeSelf && mTroopsItemRoot.childCount <= totalTroopsCount) {
			mAddTroopIconObj.SetActive(true);
		}
		UpdateTroopsTitle();

		// Should adjust the strategy list
		AdjustStrategyItems();
	}
	
	// Responses for UIStrategySelect
	public void SelectStrategy(string strategyTypeName) {
		// Rejects an empty name or a full row; a strategy name that is already in the row is not
		// checked here.
		if (string.IsNullOrEmpty(strategyTypeName) || mStrategyItemRoot.childCount > totalStrategyCount) {
			return;
		}
		GameObject itemObj = Object.Instantiate(Resources.Load<GameObject>(SELECTED_STRATEGY_ITEM_PREF_PATH)) as GameObject;
		Transform newTrans = itemObj.transform;
		newTrans.parent = mStrategyItemRoot;
		newTrans.localPosition = mAddStrategyIconTrans.localPosition;
		newTrans.localRotation = Quaternion.identity;
		newTrans.localScale = Vector3.one;
		SelectedStrategyItemCtrl selectedItemCtrl = itemObj.GetComponent<SelectedStrategyItemCtrl>();
		selectedItemCtrl.Reset(this, strategyTypeName, false, mColor);
		int usedCount = mStrategyItemRoot.childCount - 1;
		mAddStrategyIconTrans.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
		mAddStrategyIconObj.SetActive(usedCount < totalStrategyCount);
		UpdateStrategyTitle();
		
		// Scrolls to the end so the newly added item, which is placed last, is in view.
		mStrategyItemScrollView.ResetToEndPosition();
	}
	
	/// <summary>
	/// Strategy version of DeleteTroopItem: re-lays the remaining items and shows the add button
	/// again if there is room.
	/// </summary>
	public void DeleteStrategyItem(GameObject itemObj) {
		itemObj.transform.parent = null;
		Destroy(itemObj);
		Transform child = null;
		int usedCount = 0;
		for (int i = 0; i < mStrategyItemRoot.childCount; i++) {
			child = mStrategyItemRoot.GetChild(i);
			if (child == mAddStrategyIconTrans) {
				continue;
			}
			child.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
			usedCount++;
		}
		mAddStrategyIconTrans.localPosition = new Vector3(usedCount * ITEM_WIDTH, 0, 0);
		if (!mAddStrategyIconObj.activeSelf && mStrategyItemRoot.childCount <= totalStrategyCount) {
			mAddStrategyIconObj.SetActive(true);
		}
		UpdateStrategyTitle();
	}
	
	// Responses for UIWBSelect
	public void SelectWarBase(string warBaseTypeName) {
		// An empty or null name does nothing. Otherwise the war base is shown with the new sprite,
		// and the locked and delete objects keep their current state.
		if (string.IsNullOrEmpty(warBaseTypeName)) {
			return;
		}
		mWBIcon.spriteName = warBaseTypeName;
		mAddWBIconObj.SetActive(false);
		mWBObj.SetActive(true);
	}
	#endregion
	
	/// <summary>
	/// Builds a new list in child order each time; the add button is skipped because it has no
	/// SelectedTroopItemCtrl.
	/// </summary>
	public MFList<string> GetSelectedTroopName() {
		MFList<string> troopNameList = new MFList<string>();

		SelectedTroopItemCtrl itemCtrl = null;
		for (int i = 0; i < mTroopsItemRoot.childCount; i++) {
			itemCtrl = mTroopsItemRoot.GetChild(i).GetComponent<SelectedTroopItemCtrl>();
			if (itemCtrl != null) {
				troopNameList.Add(itemCtrl.SelectedTroopTypeName);
			}
		}
		return troopNameList;
	}

	/// <summary>
	/// Same approach as GetSelectedTroopName, for the strategy row.
	/// </summary>
	public MFList<string> GetSelectedStrategyName() {
		MFList<string> strategyNameList = new MFList<string>();
		SelectedStrategyItemCtrl itemCtrl = null;
		for (int i = 0; i < mStrategyItemRoot.childCount; i++) {
			itemCtrl = mStrategyItemRoot.GetChild(i).GetComponent<SelectedStrategyItemCtrl>();
			if (itemCtrl != null) {
				strategyNameList.Add(itemCtrl.SelectedStrategyTypeName);
			}
		}
		return strategyNameList;
	}

	public string GetSelectedWBName() {
		// The war base counts as selected only while WBObj is active, whatever sprite the icon
		// still holds.
		if (mWBObj.activeSelf) {
			return mWBIcon.spriteName;
		} else {
			return string.Empty;
		}
	}
	#endregion
}
