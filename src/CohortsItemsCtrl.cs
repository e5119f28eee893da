/*
 * Runs one side's battle HUD panel. It finds three child zones by name: strategy buttons, troop
 * buttons and war infos. It hands out the button controllers under the first two one at a time and
 * keeps the star and troop count labels current. InitDatas(bool, Color) must run first, because it
 * sets the side and the color that zone setup tints with. Callers then claim buttons, AdjustUI
 * hides the unclaimed ones and binds troop count slots to troop types, and UpdateWarInfos
 * refreshes the numbers. The adjust, update, show and hide calls return early while isActive is
 * false, and only SetActive changes that flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class CohortsItemsCtrl : MonoBehaviour 
{
    /// <summary>
    /// One troop count slot in the war infos zone. InitTroopCountInfos fills the UI references and
    /// SetupTroopCountInfos fills MType. Because it is a struct, an entry read from the list is a
    /// copy, so changes must be written back as a whole value.
    /// </summary>
    private struct TroopCountInfos
    {
        public TroopType    MType;
        public UISprite     Icon;
        public UILabel      CountLabel;
        public GameObject   RootObj;
    }

    /// <summary>
    /// Side color. It is set by InitDatas(bool, Color) before zone setup reads it for tints.
    /// </summary>
    private Color       mColor;
    /// <summary>
    /// Chooses between player and opponent data in TroopsManager and ScoreManager.
    /// </summary>
    private bool        isPlayer;
    /// <summary>
    /// Gates AdjustUI, UpdateWarInfos and the show and hide calls.
    /// </summary>
    private bool        isActive;
    private TroopsManager troopsManager;
    private ScoreManager scoreManager;

    // WarStarInfos Zone
    private Transform   mWarInfosRoot;
    private GameObject  mWarInfosRootObj;
    private Transform   mWarStarIcon;
    private UILabel     mStarLbl;
    private UILabel     mTroopCountLbl;
    private UILabel     mMaxTroopCountLbl;
    private UISprite    mTroopCountIcon;
    /// <summary>
    /// Holds one entry per child of TroopCountInfosRoot after init. SetupTroopCountInfos trims it
    /// to the troop types that have nonzero battle space.
    /// </summary>
    private MFList<TroopCountInfos>     mTroopCountInfosList;

    // StrategyBtns Zone
    private Transform   mStrategyBtnsRoot;
    private GameObject  mStrategyBtnsRootObj;
    /// <summary>
    /// Index of the next strategy button child to hand out. It starts at 1 because child 0 is the
    /// one GetWBItemBtnCtrl returns.
    /// </summary>
    private int         mCurStrategyItemBtnIndex;

    // TroopBtns Zone
    private int         mCurTroopBtnIndex;
    private Dictionary<int, PlayerItemBtnCtrl> mPlayerItemBtnCtrlDict;
    private Transform   mTroopBtnsRoot;
    private GameObject  mTroopBtnsRootObj;

    public Vector3 StarIconPos
    {
        // mWarStarIcon is only set when WarInfosRoot has a child named StarIcon.
        get { return mWarStarIcon.position; }
    }

    private void Awake()
    {
        troopsManager = TroopsManager.Instance;
        scoreManager = ScoreManager.Instance;
    }

    /// <summary>
    /// Scans direct children only and matches exact names; children with any other name are
    /// ignored. The war infos zone is built as soon as it is found, and it reads mColor then.
    /// </summary>
    private void InitDatas()
    {
        Transform child;
        Transform myTransform = this.transform;
        for (int i = 0; i < myTransform.childCount; i++)
        {
            child = myTransform.GetChild(i);
            if (child.name == "StrategyBtnsRoot")
            {
                mStrategyBtnsRoot = child;
                mStrategyBtnsRootObj = mStrategyBtnsRoot.gameObject;
            }
            else if (child.name == "TroopBtnsRoot")
            {
                mTroopBtnsRoot = child;
                mTroopBtnsRootObj = mTroopBtnsRoot.gameObject;
            }
            else if (child.name == "WarInfosRoot")
            {
                mWarInfosRoot = child;
                InitWarInfosZone();
            }
        }

        // Resets the strategy cursor, so a second init hands out buttons again from child 1. The
        // troop cursor is not reset here.
        mCurStrategyItemBtnIndex = 1;
    }

    /// <summary>
    /// Activates the slot, tints its icon with the side color and zeroes its count. It appends to
    /// the list that InitWarInfosZone creates just before looping over the slots.
    /// </summary>
    private void InitTroopCountInfos(Transform itemTrans)
    {
        TroopCountInfos countInfos = new TroopCountInfos();
        countInfos.RootObj = itemTrans.gameObject;
        countInfos.RootObj.SetActive(true);
        Transform child;
        for (int i = 0; i < itemTrans.childCount; i++)
        {
            child = itemTrans.GetChild(i);
            if (child.name == "Icon")
            {
                countInfos.Icon = child.GetComponent<UISprite>();
                countInfos.Icon.color = mColor;
            }
            else if (child.name == "Count")
            {
                countInfos.CountLabel = child.GetComponent<UILabel>();
                countInfos.CountLabel.text = "0";
            }
        }

        mTroopCountInfosList.Add(countInfos);
    }

    private void InitWarInfosZone()
    {
        mWarInfosRootObj = mWarInfosRoot.gameObject;
        Transform child;
        for (int i = 0; i < mWarInfosRoot.childCount; i++)
        {
            child = mWarInfosRoot.GetChild(i);
            if (child.name == "StarIcon")
            {
                mWarStarIcon = child;
            }
            else if (child.name == "Star")
            {
                mStarLbl = child.GetComponent<UILabel>();
                mStarLbl.text = "0";
            }
            else if (child.name == "TroopCount")
            {
                mTroopCountLbl = child.GetComponent<UILabel>();
                mTroopCountLbl.text = "0";
            }
            else if (child.name == "TroopCountMax")
            {
                mMaxTroopCountLbl = child.GetComponent<UILabel>();
                mMaxTroopCountLbl.text = "0";
                mMaxTroopCountLbl.effectColor = mColor;
                // Lightens each channel by 0.6, capped at 1, and keeps alpha. For example, (0.2,
                // 0.5, 0.9, 1) becomes (0.8, 1.0, 1.0, 1).
                mMaxTroopCountLbl.color = new Color(Mathf.Min(mColor.r + 0.6f, 1.0f), 
                                    Mathf.Min(mColor.g + 0.6f, 1.0f),
                                    Mathf.Min(mColor.b + 0.6f, 1.0f), mColor.a);
            }
            else if (child.name == "TroopCountIcon")
            {
                mTroopCountIcon = child.GetComponent<UISprite>();
                mTroopCountIcon.color = mColor;
            }
            else if (child.name == "TroopCountInfosRoot")
            {
                // Creates a fresh list, so slots from any earlier init are dropped from tracking.
                mTroopCountInfosList = new MFList<TroopCountInfos>();
                for (int j = 0; j < child.childCount; j++)
                {
                    InitTroopCountInfos(child.GetChild(j));
                }
            }
        }
    }

    /// <summary>
    /// Packs the usable troop types into the slots from the front. For example, with types [A, B,
    /// C] where B has zero battle space and four slots, slot 0 shows A and slot 1 shows C. Slots 2
    /// and 3 are then hidden and removed.
    /// </summary>
    private void SetupTroopCountInfos()
    {
        MFList<TroopType> troopTypeList = isPlayer ? troopsManager.PlayerTroopTypeList : troopsManager.OpponentTroopTypeList;
        TroopType trpType;
        int countInfosIndex = 0;
        for (int i = 0; i < troopTypeList.size; i++)
        {
            trpType = troopTypeList[i];
            if (troopsManager.GetBattleSpaceByTroopType(trpType) == 0)
            {
                continue;
            }

            TroopCountInfos countInfos = new TroopCountInfos();
            countInfos.MType = trpType;
            countInfos.Icon = mTroopCountInfosList[countInfosIndex].Icon;
            countInfos.CountLabel = mTroopCountInfosList[countInfosIndex].CountLabel;
            countInfos.RootObj = mTroopCountInfosList[countInfosIndex].RootObj;

            // The sprite name is the troop type's enum name.
            countInfos.Icon.spriteName = trpType.ToString();

            mTroopCountInfosList[countInfosIndex] = countInfos;
            countInfosIndex++;
        }

        // Walks backwards so that RemoveAt does not shift entries the loop has yet to visit.
        for (int i = mTroopCountInfosList.size - 1; i >= countInfosIndex; i--)
        {
            mTroopCountInfosList[i].RootObj.SetActive(false);
            mTroopCountInfosList.RemoveAt(i);
        }
        // Shows the per-side cap after a slash, for example "/ 40".
        mMaxTroopCountLbl.text = string.Format("/ {0}", troopsManager.MaxBattleSpacePerSide.ToString());
    }

    private void UpdateTroopCountInfos()
    {
        // The total shows the side's used battle space, not a unit count.
        mTroopCountLbl.text = (isPlayer ? troopsManager.PlayerTotalSpace : troopsManager.OpponentTotalSpace).ToString();

        for (int i = 0; i < mTroopCountInfosList.size; i++)
        {
            // Uses the MType bound in SetupTroopCountInfos, so AdjustUI must have run before any
            // update.
            mTroopCountInfosList[i].CountLabel.text = troopsManager.GetActiveTroopsCountByTroopType(
                                                        mTroopCountInfosList[i].MType, isPlayer).ToString();
        }
    }

    private void UpdateStarInfos()
    {
        mStarLbl.text = scoreManager.GetCommandPoint(isPlayer).ToString();
    }

    private void SetupWarInfos()
    {
        UpdateStarInfos();
        SetupTroopCountInfos();
    }

    public void SetActive(bool active)
    {
        isActive = active;
        this.gameObject.SetActive(active);
    }

    /// <summary>
    /// Stores the side and the color before scanning, because the zone setup reads both.
    /// </summary>
    public void InitDatas(bool isPlayer, Color color)
    {
        this.isPlayer = isPlayer;
        mColor = color;
        InitDatas();
    }

    /// <summary>
    /// Each call returns the next strategy button and advances the cursor: the first call gets
    /// child 1, the second gets child 2. ResetColor only stores the color for later tinting.
    /// </summary>
    public PlayerItemBtnCtrl GetPlayerItemBtnCtrl()
    {
        Transform itemBtnTrans = mStrategyBtnsRoot.GetChild(mCurStrategyItemBtnIndex);
        mCurStrategyItemBtnIndex++;
        PlayerItemBtnCtrl itemBtnCtrl = itemBtnTrans.GetComponent<PlayerItemBtnCtrl>();
        itemBtnCtrl.ResetColor(mColor);
        return itemBtnCtrl;
    }

    public PlayerItemBtnCtrl GetWBItemBtnCtrl()
    {
        // Always returns child 0. It does not move the cursor and does not pass a color.
        return mStrategyBtnsRoot.GetChild(0).GetComponent<PlayerItemBtnCtrl>();
    }

    public TroopCtrlBtnCtrl GetTroopBtnCtrl()
    {
        // The troop cursor starts at 0, so the first call returns the first troop button.
        Transform itemBtnTrans = mTroopBtnsRoot.GetChild(mCurTroopBtnIndex);
        mCurTroopBtnIndex++;
        TroopCtrlBtnCtrl itemBtnCtrl = itemBtnTrans.GetComponent<TroopCtrlBtnCtrl>();
        itemBtnCtrl.ResetColor(mColor);
        return itemBtnCtrl;
    }

    /// <summary>
    /// Call after all buttons are claimed. Children at or after each cursor are hidden; for
    /// example, with five strategy children and two claimed the cursor is 3, so children 3 and 4
    /// are hidden.
    /// </summary>
    public void AdjustUI()
    {
        if (!isActive)
        {
            return;
        }

        SetupWarInfos();

        if (mCurStrategyItemBtnIndex < mStrategyBtnsRoot.childCount)
        {
            for (int i = mCurStrategyItemBtnIndex; i < mStrategyBtnsRoot.childCount; i++)
            {
                mStrategyBtnsRoot.GetChild(i).gameObject.SetActive(false);
            }
        }

        if (mCurTroopBtnIndex < mTroopBtnsRoot.childCount)
        {
            for (int i = mCurTroopBtnIndex; i < mTroopBtnsRoot.childCount; i++)
            {
                mTroopBtnsRoot.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
    
	/// <summary>
	/// Toggles the zone only when its state differs from the one requested.
	/// </summary>
	public void HideWarInfosZone()
    {
        if ( !isActive ) {
            return;
        }
        if ( mWarInfosRootObj.activeSelf ) {
            mWarInfosRootObj.SetActive(false);
        }
    }

    public void ShowWarInfosZone()
    {
        if ( !isActive ) {
            return;
        }
        if ( !mWarInfosRootObj.activeSelf ) {
            mWarInfosRootObj.SetActive(true);
        }
    }

    /// <summary>
    /// Refreshes only the numbers; sprites and slot bindings come from AdjustUI.
    /// </summary>
    public void UpdateWarInfos()
    {
        if ( !isActive ) {
            return;
        }
        UpdateStarInfos();
        UpdateTroopCountInfos();
    }

	/// <summary>
	/// Shows both button roots together. HideCtrls below hides both the same way.
	/// </summary>
	public void ShowCtrls()
    {
        if ( !isActive ) {
            return;
        }

        if ( !mStrategyBtnsRootObj.activeSelf ) {
            mStrategyBtnsRootObj.SetActive(true);
        }

        if ( !mTroopBtnsRootObj.activeSelf ) {
            mTroopBtnsRootObj.SetActive(true);
        }
    }

    public void HideCtrls()
    {
        if ( !isActive ) {
            return;
        }

        if ( mStrategyBtnsRootObj.activeSelf ) {
            mStrategyBtnsRootObj.SetActive(false);
        }

        if ( mTroopBtnsRootObj.activeSelf ) {
            mTroopBtnsRootObj.SetActive(false);
        }
    }
}
