/*
 * Runs the battle screen's overlay: InitWnd matches child objects by name and caches their widgets
 * and button handlers, and ClearWnd removes those handlers again. AdjustUI then chooses, from the
 * war type, which status display is used (day clock, wave counter or none) and stores the matching
 * update method in a delegate. UpdateWarInfos refreshes both cohort zones and then calls that
 * delegate, so AdjustUI must run before the first UpdateWarInfos. The pause window, the result
 * window, the pre-battle info panel and the side controls are shown and hidden through the public
 * methods, and item, troop and star-icon requests go to the RH zone when isPlayer or targetCamp is
 * true and to the LH zone otherwise.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;
using System;
using System.Collections.Generic;

/// <summary>
/// Every widget field is filled by the name-matching loops in InitWnd. If a child is renamed in the
/// prefab, its field stays null and the first member access on it throws.
/// </summary>
public class UIWar : UIBehaviour {
    // ===================================
    private delegate void UpdateWarStatusUIHandler();
    // ===================================
    //warning the clock
    private const int WARNING_DAYS = 30;

    //最大数量时的troop计数项的宽度
    private const int TROOPS_COUNT_ITEM_WIDTH = 188;

    /// <summary>
    /// Seconds taken by the result window's alpha tween in ShowWarResult, which rises from
    /// WAR_RESULT_WIDGET_INIT_ALPHA (0.2) to 1.0.
    /// </summary>
    private const float WAR_RESULT_WND_FADE_IN_DURATION = 0.38f;

    //war result终出现之初的透明度值
    private const float WAR_RESULT_WIDGET_INIT_ALPHA = 0.2f;
    // ============================================
    private Camera uiCam;
    // ===================
    private Color mColor;
    // ===================
    private WarManager warManager;
    private TroopsManager troopsManager;
    private ScoreManager scoreManager;
    // ===================
    private GameObject mWarStatusRoot;
    // ===================
    private UpdateWarStatusUIHandler updateWarStatusUIHandler;
    // ===================
    private GameObject mClockRoot;
    private UISlider mProgressBar;
    private GameObject mProgressBarObj;
    /// <summary>
    /// Looked up in AdjustWarStatusZone only for ASSAULT and DEFENSE wars. Until then it is null,
    /// which is why ResetWarStatusInfosColor checks it before use.
    /// </summary>
    private UILabel mClockInfosLbl;
    // ===================
    private long totalDays = 0L;
    /// <summary>
    /// Highest day number the clock handlers have already acted on, so the warning color flips once
    /// per new day and not once per update. Nothing in this class resets it, so its value carries
    /// across later AdjustUI calls.
    /// </summary>
    private long lastDays = 0L;
    // ===================
    private GameObject mWavesRoot;
    /// <summary>
    /// Set only in the DEFENCE_WAVES branch of AdjustWarStatusZone and null before that.
    /// </summary>
    private UILabel mWavesInfosLbl;
    // ===================
    private long nextSwitchColorTick = 0L;
    // ===================
    private Color nextSwitchColor;
    // ===================
    private static Vector3 PAUSE_BTN_LOCAL_POS_1 = new Vector3(-790.0f, -24.0f, 0.0f);
    /// <summary>
    /// POS_1 is used when the clock or wave counter is visible, and POS_2 when neither is. POS_2
    /// moves the pause button 390 units to the right, taking the space the status display would
    /// use.
    /// </summary>
    private static Vector3 PAUSE_BTN_LOCAL_POS_2 = new Vector3(-400.0f, -24.0f, 0.0f);

    // ================
    private CohortsItemsCtrl rhCohortsItemsCtrl;
    /// <summary>
    /// The RH zone gets the local player's color and the LH zone gets color index 1. Every isPlayer
    /// or targetCamp request in this class goes to RH when true and to LH when false.
    /// </summary>
    private CohortsItemsCtrl lhCohortsItemsCtrl;
    // ===================
    private UIButton mPauseBtn;
    private GameObject mPauseBtnObj;
    /// <summary>
    /// Pause window root, toggled only through ShowWarPauseWnd and HideWarPauseWnd, which skip the
    /// call when the window is already in the wanted state.
    /// </summary>
    private GameObject mWarPauseRoot;
    // ===================
    private UIButton mResumeBtn;
    private UIButton mQuitBtn;
    /// <summary>
    /// The pause window and the result window each have their own restart button. Both call
    /// OnClickRestartBtn, so both count toward the ad offer counter.
    /// </summary>
    private UIButton mRestartBtn_Pause;
    // ================
    private GameObject mWarResultRoot;
    /// <summary>
    /// Its alpha is set to 0.2 just before the result root is activated, so the fade-in tween
    /// starts from that value and not from whatever was left last time.
    /// </summary>
    private UIWidget mWarResultWidget;
    private UILabel mWarResultLabel;
    private UILabel mWarNameLbl;
    private UILabel mVersionLbl;
    /// <summary>
    /// Parent of the killed-troop items. Its children are destroyed and rebuilt on each
    /// ShowWarResult call, and the same holds for the casualties root below.
    /// </summary>
    private Transform mKilledItemsRoot;
    private Transform mCasualtiesItemsRoot;
    private UIButton mConfirmedResultBtn;
    private UIButton mRestartBtn_Result;
    private UIButton mReplayBtn;
    private UIButton mVideoBtn;
    private UIButton mSandboxBtn;
    /// <summary>
    /// Recolored by ToggleSandboxBtn to match the button's enabled state.
    /// </summary>
    private UILabel mSandboxBtnLbl;
    private UIButton mFeedbackBtn;
    // ==================
    private static string TROOPS_COUNT_PREF_PATH = "UI/Prefabs/TroopsCountItem";
    // ==================
    private GameObject mTroopsCountPrefab;
    // =================
    private GameObject mBeforeWarZoneObj;
    private UIWidget mBeforeWarWidget;
    private UILabel mBeforeWarInfosLbl;
    /// <summary>
    /// First child of BeforeWarZone. Its click listener is cleared in ClearWnd and at the start of
    /// every ShowBeforeWarInfos, and is set again only in the sponsor-prompt case.
    /// </summary>
    private GameObject mBeforeWarInfosLblObj;
    // =======================
    private static string BEFORE_WAR_INFOS_WAR_TARGET_FORMAT = "Goals:\n{0}";
    /// <summary>
    /// Leading blank lines separate the sponsor block from the goals block. Both blocks are then
    /// put into BEFORE_WAR_INFOS_FORMAT, whose bracket tags are NGUI label color markup closed by
    /// [-].
    /// </summary>
    private static string BEFORE_WAR_INFOS_SPONSOR_FORMAT = "\n\nSpecial Thanks:\n{0}";
    // =============================
    private static string BEFORE_WAR_INFOS_FORMAT = "[D38A09]{0}{1}[-]";
    // ==============================
    private static int RESTART_TOTALLY_COUNT = 0;

    // -------------------------------------------
    public bool IsShowingResult
    {
        get
        {
            // Reads the root's own active flag, so it stays true while the window is open even if
            // a parent object is inactive.
            return mWarResultRoot.activeSelf;
        }
    }
    // ========================== init, clear ===============================
    protected override void InitWnd()
    {
        base.InitWnd();

        // ==================
        warManager = WarManager.Instance;
        // Manager singletons are cached before the child loop, because the zone initializers read
        // warManager, for example its battle type.
        troopsManager = TroopsManager.Instance;
        scoreManager = ScoreManager.Instance;
        // ==================
        PlayerInfos myInfos = warManager.PlayerMgr.MyInfos;
        // The player's color is used for the RH cohort zone, button hover tints, the clock's
        // warning blink and the final-wave label.
        mColor = ColorManager.Instance.GetColor(myInfos.ColorIndex);
        // ======================
        uiCam = UIManager.Instance.UICam;
        // ======================
        Transform childTrans = null;
        // Only direct children are matched by name, and their order does not matter. A child with
        // any other name is ignored, and a missing child leaves its zone's fields null.
        for (int i = 0; i < mTransRef.childCount; i++)
        {
            childTrans = mTransRef.GetChild(i);
            if (childTrans.name == "RHCohorts")
            {
                InitRHCohortZone(childTrans);
            }
            else if (childTrans.name == "LHCohorts")
            {
                InitLHCohortZone(childTrans);
            }
            else if (childTrans.name == "WarStatusRoot")
            {
                InitWarStatusZone(childTrans);
            }
            else if (childTrans.name == "WarPauseRoot")
            {
                InitWarPauseWndDatas(childTrans);
            }
            else if (childTrans.name == "WarResultRoot")
            {
                InitWarResultWndDatas(childTrans);
            }
            else if (childTrans.name == "BeforeWarZone")
            {
                InitBeforeWarZone(childTrans);
            }
        }

    }

    /// <summary>
    /// Removes exactly the handlers added during InitWnd. Every button field is dereferenced here,
    /// so each button must have been found at init.
    /// </summary>
    protected override void ClearWnd()
    {
        base.ClearWnd();

        EventDelegate.Remove(mPauseBtn.onClick, OnClickPauseBtn);
        EventDelegate.Remove(mResumeBtn.onClick, OnClickResumeBtn);
        EventDelegate.Remove(mQuitBtn.onClick, OnClickQuitBtn);
        EventDelegate.Remove(mConfirmedResultBtn.onClick, OnClickConfirmedResultBtn);
        EventDelegate.Remove(mRestartBtn_Pause.onClick, OnClickRestartBtn);
        EventDelegate.Remove(mRestartBtn_Result.onClick, OnClickRestartBtn);
        EventDelegate.Remove(mReplayBtn.onClick, OnClickReplayBtn);
        EventDelegate.Remove(mVideoBtn.onClick, OnClickVideoBtn);
        EventDelegate.Remove(mFeedbackBtn.onClick, OnClickFeedbackBtn);
        EventDelegate.Remove(mSandboxBtn.onClick, OnClickSandboxBtn);
        //IndiegogoItem
        UIEventListener.Get(mBeforeWarInfosLblObj).onClick = null;
    }

    private void InitRHCohortZone(Transform rhCohortZone)
    {
        rhCohortsItemsCtrl = rhCohortZone.GetComponent<CohortsItemsCtrl>();
        // true marks the RH side, which uses the player's color.
        rhCohortsItemsCtrl.InitDatas(true, mColor);
        rhCohortsItemsCtrl.SetActive(true);
    }

    private void InitLHCohortZone(Transform lhCohortZone)
    {
        lhCohortsItemsCtrl = lhCohortZone.GetComponent<CohortsItemsCtrl>();
        lhCohortsItemsCtrl.InitDatas(false, ColorManager.Instance.GetColor(1));
        // Only CAMPAIGN and LH_VS_RH set the zone's visibility. Any other battle type leaves the
        // LH zone's active state untouched.
        if (warManager.BType == BattleType.CAMPAIGN)
        {
            lhCohortsItemsCtrl.SetActive(false);
        }
        else if (warManager.BType == BattleType.LH_VS_RH)
        {
            lhCohortsItemsCtrl.SetActive(true);
        }
    }

    private void InitWarStatusZone(Transform statusTrans)
    {
        mWarStatusRoot = statusTrans.gameObject;
        //---------
        Transform childTrans = null;
        // Only the roots are cached here. The clock and wave labels are fetched later in
        // AdjustWarStatusZone, once the war type is known.
        for (int i = 0; i < statusTrans.childCount; i++)
        {
            childTrans = statusTrans.GetChild(i);
            if (childTrans.name == "ClockRoot")
            {
                mClockRoot = childTrans.gameObject;
            }
            else if (childTrans.name == "WavesRoot")
            {
                mWavesRoot = childTrans.gameObject;
            }
            else if (childTrans.name == "ProgressBar")
            {
                mProgressBarObj = childTrans.gameObject;
                mProgressBar = mProgressBarObj.GetComponent<UISlider>();
            }
            else if (childTrans.name == "PauseBtn")
            {
                mPauseBtnObj = childTrans.gameObject;
                mPauseBtn = mPauseBtnObj.GetComponent<UIButton>();
                EventDelegate.Add(mPauseBtn.onClick, OnClickPauseBtn);
            }
        }
    }

    private void InitWarPauseWndDatas(Transform pauseWndRoot)
    {
        mWarPauseRoot = pauseWndRoot.gameObject;
        Transform childTrans = null;
        for (int i = 0; i < pauseWndRoot.childCount; i++)
        {
            childTrans = pauseWndRoot.GetChild(i);
            if (childTrans.name == "ResumeBtn")
            {
                mResumeBtn = childTrans.GetComponent<UIButton>();
                // The hover tint follows the player's color, as it does for the quit and confirm
                // buttons.
                mResumeBtn.hover = mColor;
                EventDelegate.Add(mResumeBtn.onClick, OnClickResumeBtn);
            }
            else if (childTrans.name == "QuitBtn")
            {
                mQuitBtn = childTrans.GetComponent<UIButton>();
                mQuitBtn.hover = mColor;
                EventDelegate.Add(mQuitBtn.onClick, OnClickQuitBtn);
            }
            else if (childTrans.name == "RestartBtn")
            {
                mRestartBtn_Pause = childTrans.GetComponent<UIButton>();
                EventDelegate.Add(mRestartBtn_Pause.onClick, OnClickRestartBtn);
            }
        }
    }
    // =====================
    private void InitWarResultWndDatas(Transform warResultRootTrans)
    {
        mWarResultRoot = FindChildObj("WarResultRoot");
        mWarResultWidget = mWarResultRoot.GetComponent<UIWidget>();

        // ==================
        Transform childTrans = null;
        Transform temTrans = null;
        // i and j are shared by all the nested loops. j is reset in each inner loop before use.
        int i = 0, j = 0;
        for (i = 0; i < warResultRootTrans.childCount; i++)
        {
            childTrans = warResultRootTrans.GetChild(i);
            if (childTrans.name == "WarResultLabel")
            {
                mWarResultLabel = childTrans.GetComponent<UILabel>();
            }
            else if (childTrans.name == "VersionLbl")
            {
                mVersionLbl = childTrans.GetComponent<UILabel>();
                // The version text is written once at init and is not refreshed when the result is
                // shown.
                mVersionLbl.text = string.Format("v {0}", VersionInfos.GAME_VERSION_STR);
            }
            else if (childTrans.name == "ConfirmedResultBtn")
            {
                mConfirmedResultBtn = childTrans.GetComponent<UIButton>();
                mConfirmedResultBtn.hover = mColor;
                EventDelegate.Add(mConfirmedResultBtn.onClick, OnClickConfirmedResultBtn);
            }
            else if (childTrans.name == "WarResultInfosRoot")
            {
                // Map name, killed zone and casualties zone sit one level deeper, under
                // WarResultInfosRoot.
                for (j = 0; j < childTrans.childCount; j++)
                {
                    temTrans = childTrans.GetChild(j);
                    if (temTrans.name == "MapName")
                    {
                        mWarNameLbl = temTrans.GetComponent<UILabel>();
                    }
                    else if (temTrans.name == "KilledZone")
                    {
                        mKilledItemsRoot = temTrans;
                    }
                    else if (temTrans.name == "CasualtiesZone")
                    {
                        mCasualtiesItemsRoot = temTrans;
                    }
                }
            }
            else if (childTrans.name == "RestartBtn")
            {
                mRestartBtn_Result = childTrans.GetComponent<UIButton>();
                EventDelegate.Add(mRestartBtn_Result.onClick, OnClickRestartBtn);
            }
            else if (childTrans.name == "ReplayBtn")
            {
                mReplayBtn = childTrans.GetComponent<UIButton>();
                EventDelegate.Add(mReplayBtn.onClick, OnClickReplayBtn);
            }
            else if (childTrans.name == "VideoBtn")
            {
                mVideoBtn = childTrans.GetComponent<UIButton>();
                EventDelegate.Add(mVideoBtn.onClick, OnClickVideoBtn);
                UILabel videoBtnLbl = null;
                UILabel videoBtnLbl2 = null;
                for (j = 0; j < childTrans.childCount; j++)
                {
                    temTrans = childTrans.GetChild(j);
                    if (temTrans.name == "VideoBtnLbl")
                    {
                        videoBtnLbl = temTrans.GetComponent<UILabel>();
                    }
                    else if (temTrans.name == "VideoBtnLbl2")
                    {
                        videoBtnLbl2 = temTrans.GetComponent<UILabel>();
                        // Battle types other than these two keep the label text from the prefab.
                        if (warManager.BType == BattleType.CAMPAIGN)
                        {
                            videoBtnLbl2.text = "on this battle";
                        }
                        else if (warManager.BType == BattleType.LH_VS_RH)
                        {
                            videoBtnLbl2.text = "on sandbox mode";
                        }
                    }
                }
            }
            else if (childTrans.name == "FeedbackBtn")
            {
                mFeedbackBtn = childTrans.GetComponent<UIButton>();
                EventDelegate.Add(mFeedbackBtn.onClick, OnClickFeedbackBtn);
            }
            else if (childTrans.name == "SandboxBtn")
            {
                mSandboxBtn = childTrans.GetComponent<UIButton>();
                EventDelegate.Add(mSandboxBtn.onClick, OnClickSandboxBtn);
                for (j = 0; j < childTrans.childCount; j++)
                {
                    temTrans = childTrans.GetChild(j);
                    if (temTrans.name == "SandboxBtnLbl")
                    {
                        mSandboxBtnLbl = temTrans.GetComponent<UILabel>();
                    }
                }
            }
        }
        // ====================
        mTroopsCountPrefab = Resources.Load<GameObject>(TROOPS_COUNT_PREF_PATH);
    }
    private void InitBeforeWarZone(Transform beforeWarZone)
    {
        mBeforeWarZoneObj = beforeWarZone.gameObject;
        // Unlike the other zones, the info label is found by index: the zone's first child must be
        // the label.
        mBeforeWarWidget = mBeforeWarZoneObj.GetComponent<UIWidget>();

        // ================
        mBeforeWarInfosLblObj = beforeWarZone.GetChild(0).gameObject;
        mBeforeWarInfosLbl = mBeforeWarInfosLblObj.GetComponent<UILabel>();
    }
    // ====================
    // ======================================================
    private void AdjustWarStatusZone()
    {
        // Chooses the status display from CurWarType. For example, ASSAULT with WarValue 120
        // starts with a full bar and "120 / 120 Days" and counts down, while DEFENSE starts with
        // an empty bar and "0 / 120 Days" and counts up.
        if (warManager.CurWarType == WarType.ASSAULT || warManager.CurWarType == WarType.DEFENSE)
        {
            mWavesRoot.SetActive(false);
            //----------------
            mClockInfosLbl = mClockRoot.transform.GetChild(0).GetComponent<UILabel>();
            // The war's WarValue is the day limit that both clock handlers subtract elapsed days
            // from.
            totalDays = warManager.WarValue;
            if (warManager.CurWarType == WarType.ASSAULT)
            {
                mProgressBar.value = 1.0f;
                mClockInfosLbl.text = string.Format("{0} / {1} Days", totalDays.ToString(), totalDays.ToString());
                // The handler chosen here is invoked on every UpdateWarInfos call until
                // AdjustWarStatusZone runs again.
                updateWarStatusUIHandler = new UpdateWarStatusUIHandler(UpdateWarStatusHandler_Assault);
            }
            else
            {
                mProgressBar.value = 0.0f;
                mClockInfosLbl.text = string.Format("0 / {0} Days", totalDays.ToString());
                updateWarStatusUIHandler = new UpdateWarStatusUIHandler(UpdateWarStatusHandler_Defence);
            }

            mClockRoot.SetActive(true);
            mProgressBarObj.SetActive(true);
            mPauseBtnObj.transform.localPosition = PAUSE_BTN_LOCAL_POS_1;
        }
        else if (warManager.CurWarType == WarType.DEFENCE_WAVES)
        {
            mClockRoot.SetActive(false);
            //==========================
            mWavesInfosLbl = mWavesRoot.transform.GetChild(0).GetComponent<UILabel>();
            mWavesInfosLbl.text = string.Format("{0} / {1}", troopsManager.CurAIOpponentWaves.ToString(), troopsManager.TotalAIOpponentWaves.ToString());
            updateWarStatusUIHandler = new UpdateWarStatusUIHandler(UpdateWarStatusHandler_Waves);
            mWavesRoot.SetActive(true);
            mProgressBarObj.SetActive(true);
            mPauseBtnObj.transform.localPosition = PAUSE_BTN_LOCAL_POS_1;
        }
        else
        {
            mClockRoot.SetActive(false);
            mWavesRoot.SetActive(false);
            mProgressBarObj.SetActive(false);
            // An empty handler is stored so UpdateWarInfos can always call the delegate without a
            // null check.
            updateWarStatusUIHandler = new UpdateWarStatusUIHandler(UpdateWarStatusHandler_DoNothing);
            mPauseBtnObj.transform.localPosition = PAUSE_BTN_LOCAL_POS_2;
        }
    }
    /// <summary>
    /// Clears any warning blink or final-wave color left on the labels. A label that has not been
    /// looked up yet is null and is skipped.
    /// </summary>
    private void ResetWarStatusInfosColor()
    {
        if (mClockInfosLbl != null)
        {
            mClockInfosLbl.color = ColorManager.WarTextColor_Status;
        }
        if (mWavesInfosLbl != null)
        {
            mWavesInfosLbl.color = ColorManager.WarTextColor_Status;
        }
    }

    private void SwitchClockInfosColor()
    {
        // The color follows day parity, so it alternates once per day. For example, lastDays 95 is
        // odd and gives the player color, and 96 gives the status color again.
        mClockInfosLbl.color = lastDays % 2L == 0L ?
                               ColorManager.WarTextColor_Status : mColor;
    }
    // ================================================================================

    // =======================================================================================
    private void UpdateTroopsCountItemInfos(Transform troopsCountItemTrans, TroopType troopType, int troopsDeathCount)
    {
        Transform childTrans = null;
        for (int i = 0; i < troopsCountItemTrans.childCount; i++)
        {
            childTrans = troopsCountItemTrans.GetChild(i);
            if (childTrans.name == "TroopsIcon")
            {
                UISprite sprite = childTrans.GetComponent<UISprite>();
                // The sprite name is the enum name, so the atlas needs a sprite named after each
                // troop type that can appear.
                sprite.spriteName = troopType.ToString();
            }
            else if (childTrans.name == "TroopsCountLabel")
            {
                UILabel countLabel = childTrans.GetComponent<UILabel>();
                countLabel.text = troopsDeathCount.ToString();
            }
        }
    }

    /// <summary>
    /// Clears the root, then adds one item per troop type that has a nonzero battle space and a
    /// nonzero death count, spaced 188 units apart. Because addedCount counts only added items,
    /// skipped types leave no gap. For example, if three of five types qualify, their items sit at
    /// x = 0, 188 and 376.
    /// </summary>
    private void SetDeathTroopsCountPanel(MFList<TroopType> troopTypeList, bool targetCamp, Transform rootTrans)
    {
        ClearChildren(rootTrans);
        TroopType troopType;
        int troopsDeathCount = 0;
        GameObject troopsCountItem = null;
        Transform tempTrans = null;
        int addedCount = 0;
        for (int i = 0; i < troopTypeList.size; i++)
        {
            troopType = troopTypeList[i];
            // Types with zero battle space are skipped before their death count is queried.
            if (troopsManager.GetBattleSpaceByTroopType(troopType) == 0) continue;
            troopsDeathCount = scoreManager.GetDeathTroopsCount(targetCamp, troopType);
            if (troopsDeathCount == 0) continue;
            // =======================
            troopsCountItem = Instantiate(mTroopsCountPrefab) as GameObject;
            tempTrans = troopsCountItem.transform;
            UpdateTroopsCountItemInfos(tempTrans, troopType, troopsDeathCount);
            // ================================
            tempTrans.parent = rootTrans;
            tempTrans.localPosition = new Vector3(addedCount * TROOPS_COUNT_ITEM_WIDTH, 0.0f, 0.0f);
            tempTrans.localRotation = Quaternion.identity;
            tempTrans.localScale = Vector3.one;
            // ================================
            addedCount++;
        }
    }

    /// <summary>
    /// isPlayer flips how the result reads. PLAYER_WIN is a victory only when isPlayer is true, and
    /// OPPONENT_WIN only when it is false. A victory always enables the sandbox button. After a
    /// draw or defeat the button is enabled in LH_VS_RH, or in CAMPAIGN when the player's current
    /// battle is past this one. For example, current battle 5 with war index 3 enables it, while
    /// war index 5 does not.
    /// </summary>
    private void UpdateWarResultLabel(WarResultType warResultType, bool isPlayer)
    {
        if (warResultType == WarResultType.DRAW)
        {
            mWarResultLabel.text = "DRAW";
            ToggleSandboxBtn(warManager.BType == BattleType.LH_VS_RH ||
                    (warManager.BType == BattleType.CAMPAIGN &&
                     GameUser.GetPlayerCurBattle() > warManager.CurWarIndex));
        }
        else if ((warResultType == WarResultType.PLAYER_WIN && isPlayer) ||
            (warResultType == WarResultType.OPPONENT_WIN && !isPlayer))
        {
            mWarResultLabel.text = "VICTORY";
            // ===
            ToggleSandboxBtn(true);
        }
        else
        {
            mWarResultLabel.text = "DEFEATED";
            ToggleSandboxBtn(warManager.BType == BattleType.LH_VS_RH ||
                    (warManager.BType == BattleType.CAMPAIGN &&
                     GameUser.GetPlayerCurBattle() > warManager.CurWarIndex));
        }
    }


    /// <summary>
    /// Pause-window quit and result confirmation both end the war through this single call.
    /// </summary>
    private void QuitWar()
    {
        warManager.WarEnd();
    }

    // ==============================
    private void GoToVideoUrl()
    {
        // A battle video opens only for CAMPAIGN battles whose scene has an entry in the table. For
        // any other scene nothing happens.
        if (warManager.BType == BattleType.CAMPAIGN &&
                UrlInfos.BATTLE_REFS_VIDEO_URL_DICT.ContainsKey(warManager.SceneName))
        {
            Application.OpenURL(UrlInfos.
                                BATTLE_REFS_VIDEO_URL_DICT[warManager.SceneName]);
        }
        else if (warManager.BType == BattleType.LH_VS_RH)
        {
            Application.OpenURL(UrlInfos.SANDBOX_PLAYLIST);
        }
    }
    // ===============================
    private void GoToFeedbackUrl()
    {
        Application.OpenURL(UrlInfos.FEEDBACK_URL);
    }
    // ===================
    private void ToggleSandboxBtn(bool isEnabled)
    {
        // The label color is set separately from isEnabled, so the two are changed together here.
        if (isEnabled)
        {
            mSandboxBtn.isEnabled = true;
            mSandboxBtnLbl.color = ColorManager.WBColor;
        }
        else
        {
            mSandboxBtn.isEnabled = false;
            mSandboxBtnLbl.color = ColorManager.DISABLE_BTN_COLOR;
        }
    }
    // ==============
    private void GoToIndiegogo()
    {
        Analytics.CustomEvent("GoToIndiegogoFromWar");
        Application.OpenURL(UrlInfos.INDIEGOGO_URL);
    }
    // --------------------
    private void AdsResultHandler(ShowResult result)
    {
        // The ShowResult value is not checked, so the battle restarts however the ad ended.
        warManager.Restart();
    }
    /// <summary>
    /// If ads are not initialized, this call starts initialization and returns false, so the first
    /// check in that state never offers an ad. Later checks require the rewarded placement to be
    /// ready and no ad to be showing.
    /// </summary>
    private bool IsAdsReady()
    {
        if (!Advertisement.isInitialized)
        {
            Advertisement.Initialize("YOUR_ADS_GAME_ID", false);
            return false;
        }
        else
        {
            if (!Advertisement.IsReady("rewardedVideo") || 
                    Advertisement.isShowing)
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// The restart for this path happens only in AdsResultHandler, once the ad reports its result.
    /// </summary>
    private void ShowAds()
    {
        Analytics.CustomEvent("ShowAds");
        ShowOptions options = new ShowOptions();
        options.resultCallback = AdsResultHandler;
        Advertisement.Show("rewardedVideo", options);
    }

    /// <summary>
    /// The war is paused before the pause window opens. OnClickResumeBtn does the reverse order.
    /// </summary>
    private void OnClickPauseBtn()
    {
        Analytics.CustomEvent("ClickPauseBtn");
        // =================
        warManager.Pause();
        ShowWarPauseWnd();
    }

    private void OnClickResumeBtn()
    {
        HideWarPauseWnd();
        warManager.Resume();
    }

    private void OnClickQuitBtn()
    {
        // The map name is sent with the quit event. Scenes the WarSceneManager treats as player
        // scenes are reported as "CustomMap" rather than by their own name.
        string mapName = warManager.SceneName;
        string eventId = "QuitWarFromPause";
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("mapName", 
                WarSceneManager.Instance.IsPlayerScene(mapName) ? "CustomMap" : mapName);
        Analytics.CustomEvent(eventId, parameters);

        // ---------------
        HideWarPauseWnd();
        QuitWar();
    }
    private void OnClickConfirmedResultBtn()
    {
        QuitWar();
    }

    /// <summary>
    /// The counter is static, so it is shared by all instances and nothing in this class resets it.
    /// An ad is offered only on the 4th, 6th, 8th, 10th and 12th restart clicks, and only if
    /// IsAdsReady returns true. Every other click, including the 13th and later, restarts at once.
    /// </summary>
    private void OnClickRestartBtn()
    {
        Analytics.CustomEvent("ClickRestartBtn");
        RESTART_TOTALLY_COUNT++;
        if (RESTART_TOTALLY_COUNT > 3 &&
            RESTART_TOTALLY_COUNT < 13 &&
            (RESTART_TOTALLY_COUNT % 2 == 0) &&
            IsAdsReady())
        {
            Analytics.CustomEvent("ConfirmAds");
            // The accept action is ShowAds, whose callback does the restart. Here the restart does
            // not happen until the ad reports back.
            UIManager.Instance.ShowConfirmationWnd(
                "Watch a video Ads, and restart this battle directly.",
                "Watch Ads",
                "Not Now",
                ShowAds,
                null);
        }
        else
        {
            warManager.Restart();
        }
    }

    private void OnClickReplayBtn()
    {
        warManager.Replay();
    }

    private void OnClickVideoBtn()
    {
        Analytics.CustomEvent("ClickVideoBtn");
        GoToVideoUrl();
    }

    private void OnClickSandboxBtn()
    {
        warManager.DirectToSandbox();
    }
    private void OnClickFeedbackBtn()
    {
        Analytics.CustomEvent("ClickFeedbackBtn");
        GoToFeedbackUrl();
    }
    /// <summary>
    /// The sender is not used. The link opens only if the player accepts the confirmation.
    /// </summary>
    private void OnClickIndiegogoItem(GameObject sender)
    {
        Analytics.CustomEvent("ClickIndiegogoBtnInWar");
        UIManager.Instance.ShowConfirmationWnd(
                "Back CAVALRY CHARGE on indiegogo.com. Your name will be listed on the map.",
                "Indiegogo",
                "Not Now",
                GoToIndiegogo,
                null); 
    }
    // =========================
    private void UpdateWarStatusHandler_DoNothing() { }
    /// <summary>
    /// The bar shows the progress remaining. Days are the tick count integer-divided by 8. For
    /// example, tick 760 gives day 95, and with totalDays 120 that leaves 25 days, which is within
    /// WARNING_DAYS, so the label starts alternating colors.
    /// </summary>
    private void UpdateWarStatusHandler_Assault()
    {
        mProgressBar.value = 1.0f - warManager.CurWarJudge.WarProgress;
        long curDays = TickManager.Instance.CurTick / 8L;
        long leftDays = totalDays - curDays;
        // Past the limit, the bar still updates but the label keeps its last text and the color
        // stops changing.
        if (leftDays < 0L) return;
        mClockInfosLbl.text = string.Format("{0} Days", leftDays.ToString());
        // The color switch runs only when a new day is reached, not on every update within the
        // same day.
        if (curDays > lastDays)
        {
            lastDays = curDays;
            if (leftDays <= WARNING_DAYS)
            {
                SwitchClockInfosColor();
            }
        }
    }

    /// <summary>
    /// Same day arithmetic as the assault handler, but the bar shows progress made and the label
    /// shows elapsed days out of the total.
    /// </summary>
    private void UpdateWarStatusHandler_Defence()
    {
        mProgressBar.value = warManager.CurWarJudge.WarProgress;
        long curDays = TickManager.Instance.CurTick / 8L;
        long leftDays = totalDays - curDays;
        if (leftDays < 0L) return;
        mClockInfosLbl.text = string.Format("{0} / {1} Days",
                                            curDays.ToString(), totalDays.ToString());
        if (curDays > lastDays)
        {
            lastDays = curDays;
            if (leftDays <= WARNING_DAYS)
            {
                SwitchClockInfosColor();
            }
        }
    }

    private void UpdateWarStatusHandler_Waves()
    {
        mProgressBar.value = warManager.CurWarJudge.WarProgress;
        mWavesInfosLbl.text = string.Format("Wave {0} / {1}",
            troopsManager.CurAIOpponentWaves.ToString(), troopsManager.TotalAIOpponentWaves.ToString());
        // The label turns the player's color on the final wave and keeps it until
        // ResetWarStatusInfosColor runs.
        if (troopsManager.CurAIOpponentWaves == troopsManager.TotalAIOpponentWaves)
        {
            mWavesInfosLbl.color = mColor;
        }
    }

    /// <summary>
    /// The status handler must be chosen before the colors are reset, because the reset reads
    /// labels that AdjustWarStatusZone looks up.
    /// </summary>
    public void AdjustUI()
    {
        rhCohortsItemsCtrl.AdjustUI();
        lhCohortsItemsCtrl.AdjustUI();
        AdjustWarStatusZone();
        ResetWarStatusInfosColor();
    }

    public void HideWarInfosZone()
    {
        rhCohortsItemsCtrl.HideWarInfosZone();
        lhCohortsItemsCtrl.HideWarInfosZone();
    }

    public void ShowWarInfosZone()
    {
        rhCohortsItemsCtrl.ShowWarInfosZone();
        lhCohortsItemsCtrl.ShowWarInfosZone();
    }

    public void HideWarStatusZone()
    {
        if (mWarStatusRoot.activeSelf)
        {
            mWarStatusRoot.SetActive(false);
        }
    }

    public void ShowWarStatusZone()
    {
        if (!mWarStatusRoot.activeSelf)
        {
            mWarStatusRoot.SetActive(true);
        }
    }

    /// <summary>
    /// This and the two methods below fetch a control from the chosen side's zone and reset it with
    /// the given data before returning it.
    /// </summary>
    public PlayerItemBtnCtrl GetItemBtnByItemId(int itemId, string itemIcon, int cmdPoint, bool isPlayer)
    {
        PlayerItemBtnCtrl playerItemBtnCtrl = isPlayer ?
                rhCohortsItemsCtrl.GetPlayerItemBtnCtrl() : lhCohortsItemsCtrl.GetPlayerItemBtnCtrl();
        playerItemBtnCtrl.Reset(itemId, itemIcon, cmdPoint);
        return playerItemBtnCtrl;
    }

    public PlayerItemBtnCtrl GetWBItemBtnByItemId(int itemId, string itemIcon, int cmdPoint, bool isPlayer)
    {
        PlayerItemBtnCtrl playerItemBtnCtrl = isPlayer ?
                rhCohortsItemsCtrl.GetWBItemBtnCtrl() : lhCohortsItemsCtrl.GetWBItemBtnCtrl();
        playerItemBtnCtrl.Reset(itemId, itemIcon, cmdPoint);
        return playerItemBtnCtrl;
    }

    public TroopCtrlBtnCtrl GetTroopBtnByItemId(int itemId, string itemIcon, int cmdPoint, int units, bool isPlayer)
    {
        TroopCtrlBtnCtrl troopCtrlBtnCtrl = isPlayer
                ? rhCohortsItemsCtrl.GetTroopBtnCtrl() : lhCohortsItemsCtrl.GetTroopBtnCtrl();
        troopCtrlBtnCtrl.Reset(itemId, itemIcon, cmdPoint, units);
        return troopCtrlBtnCtrl;
    }

    /// <summary>
    /// Throws if called before AdjustUI, because the status delegate is null until then.
    /// </summary>
    public void UpdateWarInfos()
    {
        UpdateWarInfos_WithoutWarProgress();
        updateWarStatusUIHandler();
    }

    /// <summary>
    /// Refreshes only the two cohort zones and leaves the clock, waves and progress bar unchanged.
    /// </summary>
    public void UpdateWarInfos_WithoutWarProgress()
    {
        rhCohortsItemsCtrl.UpdateWarInfos();
        lhCohortsItemsCtrl.UpdateWarInfos();
    }

    /// <summary>
    /// Returns at once if the panel is already showing, so its text and fade are not restarted.
    /// </summary>
    public void ShowBeforeWarInfos(string warTarget, string sponsorName)
    {
        if (mBeforeWarZoneObj.activeSelf) return;


        // For example, goal "Hold" with sponsor "A" produces the text
        // "[D38A09]Goals:\nHold\n\nSpecial Thanks:\nA[-]".
        string warTargetInfos = string.Format(BEFORE_WAR_INFOS_WAR_TARGET_FORMAT, warTarget);
        string sponsorInfos = string.Empty;

        // ============
        UIEventListener.Get(mBeforeWarInfosLblObj).onClick = null;

        // The click listener was cleared just above, so the panel is clickable only in the
        // sponsor-prompt case.
        if (string.IsNullOrEmpty(sponsorName))
        {
            // With no sponsor, the prompt is shown only for CAMPAIGN battles. In other modes the
            // sponsor section stays empty.
            if (warManager.BType == BattleType.CAMPAIGN)
            {
                sponsorInfos = "[535353]\n\nSpecial Thanks:[-]\nHow to sign your name here?";
                UIEventListener.Get(mBeforeWarInfosLblObj).onClick = OnClickIndiegogoItem;
            }
        }
        else
        {
            sponsorInfos = string.Format(BEFORE_WAR_INFOS_SPONSOR_FORMAT, sponsorName);
        }

        // ====
        mBeforeWarInfosLbl.text = string.Format(BEFORE_WAR_INFOS_FORMAT, warTargetInfos, sponsorInfos);

        // ====================
        mBeforeWarZoneObj.SetActive(true);
        // The TweenAlpha component must be on the zone object. Resetting it first makes each
        // showing fade in from its start value.
        TweenAlpha tweenAlpha = mBeforeWarZoneObj.GetComponent<TweenAlpha>();
        tweenAlpha.ResetToBeginning();
        tweenAlpha.PlayForward();

    }

    public void HideBeforeWarInfos()
    {
        if (!mBeforeWarZoneObj.activeSelf) return;
        // ==============
        mBeforeWarZoneObj.SetActive(false);
    }

    // ==========================
    public void ShowWarPauseWnd()
    {
        if (mWarPauseRoot.activeSelf) return;

        mWarPauseRoot.SetActive(true);
    }

    public void HideWarPauseWnd()
    {
        if (!mWarPauseRoot.activeSelf) return;

        mWarPauseRoot.SetActive(false);
    }

    // ================
    public void ShowWarResult(WarResultType warResultType)
    {
        // The fade-in plays only when the window opens. A repeat call while it is visible rebuilds
        // the contents without fading again.
        if (!mWarResultRoot.activeSelf)
        {
            mWarResultWidget.alpha = WAR_RESULT_WIDGET_INIT_ALPHA;
            mWarResultRoot.SetActive(true);
            // ========================
            TweenAlpha.Begin(mWarResultRoot, WAR_RESULT_WND_FADE_IN_DURATION, 1.0f);
        }
        // ==================
        string warName = warManager.SceneName.StartsWith(WarSceneManager.PLAYER_SCENE_NAME_PREFIX) ? 
            warManager.SceneName.Substring(WarSceneManager.PLAYER_SCENE_NAME_PREFIX.Length) :
            warManager.SceneName;
        // Scene names that start with PLAYER_SCENE_NAME_PREFIX are shown without that prefix.
        mWarNameLbl.text = warName;

        // =============== create troops count info =================
        bool isPlayer = warManager.PlayerMgr.MyInfos.IsPlayer;
        // The killed panel always shows the other side's deaths and the casualties panel shows the
        // local side's deaths. When isPlayer is false, the troop lists and camps are swapped.
        if (isPlayer)
        {
            SetDeathTroopsCountPanel(troopsManager.OpponentTroopTypeList, false, mKilledItemsRoot);
            SetDeathTroopsCountPanel(troopsManager.PlayerTroopTypeList, true, mCasualtiesItemsRoot);
        }
        else
        {
            SetDeathTroopsCountPanel(troopsManager.PlayerTroopTypeList, true, mKilledItemsRoot);
            SetDeathTroopsCountPanel(troopsManager.OpponentTroopTypeList, false, mCasualtiesItemsRoot);
        }
        // ====================
        UpdateWarResultLabel(warResultType, isPlayer);
    }

    public void HideWarResult()
    {
        if (mWarResultRoot.activeSelf)
        {
            mWarResultRoot.SetActive(false);
        }
    }


    /// <summary>
    /// The pause button is always shown, but the cohort controls stay hidden during a replay.
    /// HideCtrls hides everything regardless of replay state.
    /// </summary>
    public void ShowCtrls()
    {
        if (!mPauseBtnObj.activeSelf) mPauseBtnObj.SetActive(true);
        if (!warManager.IsReplaying)
        {
            rhCohortsItemsCtrl.ShowCtrls();
            lhCohortsItemsCtrl.ShowCtrls();
        }
    }

    public void HideCtrls()
    {
        if (mPauseBtnObj.activeSelf) mPauseBtnObj.SetActive(false);
        rhCohortsItemsCtrl.HideCtrls();
        lhCohortsItemsCtrl.HideCtrls();
    }

    /// <summary>
    /// true returns the RH zone's star icon position and false returns the LH zone's.
    /// </summary>
    public Vector3 GetStarIconPos(bool targetCamp)
    {
        return targetCamp ? rhCohortsItemsCtrl.StarIconPos : lhCohortsItemsCtrl.StarIconPos;
    }
}
