/*
 * Drives the battle-selection window. InitWnd finds the tools zone and battle details zone among
 * the window's children by name, caches their widgets and wires click handlers, which ClearWnd
 * removes again. ShowBattleDetails fills the details zone from a Hashtable of battle infos, sets
 * up the cohorts control, buttons and sponsor line, then swaps the details zone in for the tools
 * zone. The back action, mask click and exit button all return from details to tools. Play and
 * sandbox requests go to WarSceneSelectController with the stored warIndex.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections;

public class UIWarSceneSelect : UIBehaviour {
	
	/// <summary>
	/// The play button is centred when it stands alone and shifted right when the sandbox button is
	/// shown beside it (see UpdateBtns).
	/// </summary>
	private static Vector3 PLAY_BTN_POS_CENTER = new Vector3(0, -277, 0);
	private static Vector3 PLAY_BTN_POS_RIGHT = new Vector3(138, -277, 0);
	/// <summary>
	/// Receives the 1-based battle number, so warIndex 0 shows as "Battle 1".
	/// </summary>
	private static string SCENE_NAME_FORMAT = "Battle {0}";
	private static string WAR_IMG_PATH = "UI/Textures/WarSceneImgs/";
	private static string COHORTS_ITEM_PATH = "UI/Prefabs/CohortsItem";
	private static string SPONSOR_STR_FORMAT = "Special Thanks: {0}";
	
	private GameObject mToolsZone;
	private UIButton mBackToMenuBtn;
	
	/// <summary>
	/// Index of the battle shown in the details zone; set by ShowBattleDetails and read by the
	/// button layout, play and sandbox handlers.
	/// </summary>
	private int warIndex;
	
	private GameObject mBattleDetailsZone;
	private UILabel mNameLbl;
	private UILabel mDescLbl;
	private UITexture mImg;
	private Transform mCohortsItemZone;
	private CohortsCtrl mCohortsCtrl;
	private GameObject mSponsorObj;
	private UILabel mSponsorLbl;
	private GameObject mIndiegogoItemObj;
	private UIButton mPlayBtn;
	private Transform mPlayBtnTrans;
	private UIButton mExitBtn;
	private UIButton mSandboxBtn;
	private GameObject mSandboxBtnObj;
	
	private Color mColor;
	
	private GameObject mMask;
	
	private InputController inputCtrl;
	
	protected override void InitWnd () {
		base.InitWnd();
		
		inputCtrl = InputController.Instance;
		
		Transform tempTransform = null;
		// Children are matched by exact name; both zones must exist, since the calls after the
		// loop dereference them.
		for(int i=0;i<mTransRef.childCount;i++) {
			tempTransform = mTransRef.GetChild(i);
			
			if(tempTransform.name == "ToolsZone") {
				InitToolsZone(tempTransform);
			} else if(tempTransform.name == "BattleDetailsZone") {
				InitBattleDetailsZone(tempTransform);
			}
		}
		
		// Leaves the window in the tools view, with the details zone inactive and the tools zone
		// active.
		HideBattleDetailsZone();
		ShowToolsZone();
	}
	
	protected override void ClearWnd () {
		base.ClearWnd();
		
		UnregisterBackHandler();
		
		EventDelegate.Remove(mBackToMenuBtn.onClick, OnClickBackToMenuBtn);
		
		UIEventListener.Get(mMask).onClick = null;
		
		UIEventListener.Get(mIndiegogoItemObj).onClick = null;
		
		EventDelegate.Remove(mPlayBtn.onClick, OnClickPlayBtn);
		EventDelegate.Remove(mSandboxBtn.onClick, OnClickSandboxBtn);
		EventDelegate.Remove(mExitBtn.onClick, OnClickExitBtn);
	}
	
	protected override void ResetWnd () {
		base.ResetWnd();
	}
	
	protected override void HideWnd () {
		base.HideWnd();
	}
	
	protected override void OnDisplay_Start() {
		base.OnDisplay_Start();
		RegisterBackHandler();
	}
	
	protected override void OnDisplay_End() {
		UnregisterBackHandler();
		base.OnDisplay_End();
	}
	
	private void RegisterBackHandler() {
		// When InputController.Instance was null at InitWnd, back presses are simply not routed to
		// this window.
		if(inputCtrl != null) {
			inputCtrl.RegisterBackHandler(ProcessBackAction);
		}
	}
	
	private void UnregisterBackHandler() {
		if(inputCtrl != null) {
			inputCtrl.UnregisterBackHandler(ProcessBackAction);
		}
	}
	
	private void InitToolsZone(Transform toolsZoneTrans) {
		mToolsZone = toolsZoneTrans.gameObject;
		Transform tempTransform = null;
		for(int j=0;j<toolsZoneTrans.childCount;j++) {
			tempTransform = toolsZoneTrans.GetChild(j);
			
			if(tempTransform.name == "BackToMenuBtn") {
				mBackToMenuBtn = tempTransform.GetComponent<UIButton>();
				EventDelegate.Add(mBackToMenuBtn.onClick, OnClickBackToMenuBtn);
			}
		}
	}
	
	/// <summary>
	/// Each recognised child is cached, and clickable ones get their handler; other children are
	/// ignored. Reaching CohortsItemZone also instantiates the cohorts prefab under it.
	/// </summary>
	private void InitBattleDetailsZone(Transform detailZoneTrans) {
		mBattleDetailsZone = detailZoneTrans.gameObject;
		Transform tempTransform = null;
		for(int j=0;j<detailZoneTrans.childCount;j++) {
			tempTransform = detailZoneTrans.GetChild(j);
			
			if(tempTransform.name == "Mask") {
				mMask = tempTransform.gameObject;
				UIEventListener.Get(mMask).onClick = OnClickMaskObj;
			} else if(tempTransform.name == "Img") {
				mImg = tempTransform.GetComponent<UITexture>();
			} else if(tempTransform.name == "Name") {
				mNameLbl = tempTransform.GetComponent<UILabel>();
			} else if(tempTransform.name == "Desc") {
				mDescLbl = tempTransform.GetComponent<UILabel>();
			} else if(tempTransform.name == "CohortsItemZone") {
				mCohortsItemZone = tempTransform;
				InitCohortsItem();
			} else if(tempTransform.name == "Sponsor") {
				mSponsorObj = tempTransform.gameObject;
				mSponsorLbl = mSponsorObj.GetComponent<UILabel>();
			} else if(tempTransform.name == "IndiegogoItem") {
				mIndiegogoItemObj = tempTransform.gameObject;
				UIEventListener.Get(mIndiegogoItemObj).onClick = OnClickIndiegogoItem;
			} else if(tempTransform.name == "PlayBtn") {
				mPlayBtnTrans = tempTransform;
				mPlayBtn = mPlayBtnTrans.GetComponent<UIButton>();
				EventDelegate.Add(mPlayBtn.onClick, OnClickPlayBtn);
			} else if(tempTransform.name == "SandboxBtn") {
				mSandboxBtnObj = tempTransform.gameObject;
				mSandboxBtn = mSandboxBtnObj.GetComponent<UIButton>();
				EventDelegate.Add(mSandboxBtn.onClick, OnClickSandboxBtn);
			} else if(tempTransform.name == "ExitBtn") {
				mExitBtn = tempTransform.GetComponent<UIButton>();
				EventDelegate.Add(mExitBtn.onClick, OnClickExitBtn);
			}
		}
	}
	
	private void ShowToolsZone() {
		if(!mToolsZone.activeSelf) {
			mToolsZone.SetActive(true);
		}
	}
	
	/// <summary>
	/// Guarded on the details zone only, so a second call while details is showing changes nothing.
	/// </summary>
	private void ShowBattleDetailsZone() {
		if(!mBattleDetailsZone.activeSelf) {
			mBattleDetailsZone.SetActive(true);
			mToolsZone.SetActive(false);
		}
	}
	
	private void HideBattleDetailsZone() {
		if(mBattleDetailsZone.activeSelf) {
			mToolsZone.SetActive(true);
			mBattleDetailsZone.SetActive(false);
		}
	}
	
	/// <summary>
	/// Parents the prefab instance under the zone and resets its local transform so it sits at the
	/// zone's origin with unit scale; its CohortsCtrl supplies the troop, commander and strategy
	/// selections.
	/// </summary>
	private void InitCohortsItem() {
		GameObject cohortsItemObj = Instantiate(Resources.Load<GameObject>(COHORTS_ITEM_PATH)) as GameObject;

		Transform cohortsItemTrans = cohortsItemObj.transform;
		cohortsItemTrans.parent = mCohortsItemZone;

		cohortsItemTrans.localPosition = Vector3.zero;
		cohortsItemTrans.localRotation = Quaternion.identity;
		cohortsItemTrans.localScale = Vector3.one;
		
		mCohortsCtrl = cohortsItemObj.GetComponent<CohortsCtrl>();
	}
	
	private void UpdateBtns() {
		// Sandbox is offered only for battles before the player's current one: with current battle
		// 3, indices 0 to 2 show sandbox and move play right, while index 3 shows play alone and
		// centred.
		if(warIndex < GameUser.GetPlayerCurBattle()) {
			mSandboxBtnObj.SetActive(true);
			mPlayBtnTrans.localPosition = PLAY_BTN_POS_RIGHT;
		} else {
			mSandboxBtnObj.SetActive(false);
			mPlayBtnTrans.localPosition = PLAY_BTN_POS_CENTER;
		}
	}
	
	private void UpdateSponsorZone(string sponsor) {
		// Null or empty hides the line; otherwise the sponsor name is inserted into
		// SPONSOR_STR_FORMAT.
		if(string.IsNullOrEmpty(sponsor)) {
			mSponsorObj.SetActive(false);
		} else {
			mSponsorLbl.text = string.Format(SPONSOR_STR_FORMAT, sponsor);
			mSponsorObj.SetActive(true);
		}
	}
	
	/// <summary>
	/// Always returns true; from the details view it only closes details, and only from the tools
	/// view does it ask to go back to the menu.
	/// </summary>
	private bool ProcessBackAction() {
		if(mBattleDetailsZone.activeSelf) {
			HideBattleDetailsZone();
		} else {
			TryToBackMenu();
		}
		
		return true;
	}
	
	private void TryToBackMenu() {
		WarSceneSelectController.Instance.TryToBackToMenu();
	}
	
	private void GoToIndiegogo() {
		Analytics.CustomEvent("GoToIndiegogoFromSelectScene");
		Application.OpenURL(UrlInfos.INDIEGOGO_URL);
	}
	
	private void OnClickPlayBtn() {
		// Troops are checked before the commander, and each failure shows a warning and stops
		// before TryToPlay; the strategy name is passed without a check.
		MFList<string> selectedTroops = mCohortsCtrl.GetSelectedTroopName();
		if(selectedTroops.size == 0) {
			UIManager.Instance.ShowWarning("Select your troops!");
			return;
		}

		string selectedWBName = mCohortsCtrl.GetSelectedWBName();
		if(string.IsNullOrEmpty(selectedWBName)) {
			UIManager.Instance.ShowWarning("Select your commander!");
			return;
		}
		
		WarSceneSelectController.Instance.TryToPlay(warIndex, selectedTroops, selectedWBName, mCohortsCtrl.GetSelectedStrategyName());
	}
	
	private void OnClickSandboxBtn() {
		Analytics.CustomEvent("SelectSceneToSandbox");
		WarSceneSelectController.Instance.TryToSandbox(warIndex);
	}
	
	private void OnClickIndiegogoItem(GameObject sender) {
		Analytics.CustomEvent("ClickIndiegogoBtnInSelectScene");
		// The confirm button runs GoToIndiegogo, which logs an analytics event and opens the
		// external URL; the null callback means declining does nothing.
		UIManager.Instance.ShowConfirmationWnd("Back CAVALRY CHARGE on indiegogo.com. Your name will be listed on the Battle Info Page.", 
			"Indiegogo", 
			"Not Now", GoToIndiegogo, null);
	}
	
	private void OnClickMaskObj(GameObject sender) {
		HideBattleDetailsZone();
	}
	
	private void OnClickExitBtn() {
		HideBattleDetailsZone();
	}
	
	private void OnClickBackToMenuBtn() {
		Analytics.CustomEvent("ClickBackToMenuFromSelectScene");
		TryToBackMenu();
	}
	
	/// <summary>
	/// Reads keys img, desc, troopsCount, troops, wb, strategyCount, strategy and sponsor; a
	/// missing string or ArrayList entry becomes null through "as", and Convert.ToInt32 turns a
	/// missing count into 0.
	/// </summary>
	public void ShowBattleDetails(int warIndex, Hashtable infos, Color color) {
		// Must be stored before UpdateBtns, which compares it with the player's current battle.
		this.warIndex = warIndex;

		mColor = color;
		
		Texture newTex = Resources.Load<Texture>(WAR_IMG_PATH + (infos["img"] as string));
		mImg.mainTexture = newTex;
		mNameLbl.text = string.Format(SCENE_NAME_FORMAT, (warIndex + 1).ToString());
		mDescLbl.text = infos["desc"] as string;
		
		mCohortsCtrl.ResetDatas(null,
			mColor,
			Convert.ToInt32(infos["troopsCount"]), 
			infos["troops"] as ArrayList, 
			infos["wb"] as string, 
			Convert.ToInt32(infos["strategyCount"]),
			infos["strategy"] as ArrayList);
		
		UpdateBtns();
		
		UpdateSponsorZone(infos["sponsor"] as string);
		
		// Done last, once every widget is filled; this also hides the tools zone.
		ShowBattleDetailsZone();
	}
	
}
