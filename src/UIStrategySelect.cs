/*
 * Builds a grid of strategy buttons for the strategies that match a set of troop type names, and
 * reports the picked one back to a CohortsCtrl. ResetData fetches the matching list, stores the
 * controller and colour, and rebuilds every button from the prefab; the next display start then
 * scrolls the view back to its origin. Clicking a button's background records its type name and
 * pops this window off the controller's stack. When display ends, that name, or an empty string if
 * none was picked, is passed to SelectStrategy. Clicking a button's info child instead opens a
 * strategy details window on the same stack.
 */
using System;
using UnityEngine;

public class UIStrategySelect : UIBehaviour
{
    /// <summary>
    /// Grid cell size in local units and the number of columns; UpdateBtns places button i at
    /// column i % BTN_COLS and row i / BTN_COLS.
    /// </summary>
    private const float BTN_WIDTH = 209f;
    private const float BTN_HEIGHT = 210f;
    private const int BTN_COLS = 4;
    private static string STRATEGY_SELECT_BTN_PREFAB_PATH = "UI/Prefabs/SelectStrategyBtn";
    private UnityEngine.Color mColor;
    private string selectedName;
    /// <summary>
    /// Strategies shown, in button order; index i here, selectBtns[i] and the instance named i all
    /// refer to the same strategy.
    /// </summary>
    private MFList<StrategyInfos.PlayerStrategy> playerStrategyList;
    private Transform mStrategyBtnRoot;
    private UIScrollView mScrollView;
    /// <summary>
    /// Kept parallel to playerStrategyList and recreated by each UpdateBtns call;
    /// GetClickedStrategyBtnIndex checks indices against its length.
    /// </summary>
    private StrategySelectBtn[] selectBtns;
    private GameObject strategyBtnPrefab;
    /// <summary>
    /// Buttons that had click handlers added, kept so ClearBtnsEvents can detach them before the
    /// buttons are rebuilt or the window is cleared.
    /// </summary>
    private MFList<UIButton> mStrategyBtnsList;
    private MFList<UIButton> mInfosBtnsList;
    /// <summary>
    /// Set by ResetData so the scroll reset happens once, on the first display after new data.
    /// </summary>
    private bool needResetScroll;
    private CohortsCtrl cohortsCtrl;

    protected override void InitWnd()
    {
        base.InitWnd();
        this.mWndTitle = "CHOOSE FORMATION";
        this.mStrategyBtnsList = new MFList<UIButton>();
        this.mInfosBtnsList = new MFList<UIButton>();
        // The window's first child must hold the scroll view and is the parent of every generated
        // button.
        this.mStrategyBtnRoot = this.mTransRef.GetChild(0);
        this.mScrollView = this.mStrategyBtnRoot.GetComponent<UIScrollView>();
        this.strategyBtnPrefab = Resources.Load<GameObject>(STRATEGY_SELECT_BTN_PREFAB_PATH);
    }

    protected override void ClearWnd()
    {
        base.ClearWnd();
        // Detaches the handlers while the button lists are still populated.
        this.ClearBtnsEvents();
        this.strategyBtnPrefab = null;
    }

    protected override void ResetWnd()
    {
        base.ResetWnd();
    }

    protected override void HideWnd()
    {
        base.HideWnd();
    }

    protected override void OnDisplay_Start()
    {
        base.OnDisplay_Start();
        if (this.needResetScroll)
        {
            this.mScrollView.ResetPosition();
            this.needResetScroll = false;
        }
    }

    protected override void OnDisplay_End()
    {
        // Reports the result even when no button was clicked, in which case selectedName is still
        // the empty string set by ResetData.
        this.cohortsCtrl.SelectStrategy(this.selectedName);
        base.OnDisplay_End();
    }

    private void OnClickStrategyBtn()
    {
        // The touched object is a child of a generated button, and that button's name carries its
        // index.
        int clickedStrategyBtnIndex = this.GetClickedStrategyBtnIndex(UICamera.currentTouch.current);
        if (clickedStrategyBtnIndex < 0)
        {
            return;
        }
        this.selectedName = this.selectBtns[clickedStrategyBtnIndex].StrategyTypeName;
        // Only the name is stored here; the controller receives it later through OnDisplay_End.
        this.cohortsCtrl.PopUIFromStack();
    }

    private void OnClickInfosBtn()
    {
        int clickedStrategyBtnIndex = this.GetClickedStrategyBtnIndex(UICamera.currentTouch.current);
        if (clickedStrategyBtnIndex < 0)
        {
            return;
        }
        UIStrategyDetails detailsWnd = UIManager.Instance.CreateWindow("UIStrategyDetails") as UIStrategyDetails;
        // The details window gets the same tint as this window.
        detailsWnd.ResetData(this.selectBtns[clickedStrategyBtnIndex].StrategyTypeName, this.mColor);
        this.cohortsCtrl.PushAndShowUIInToStack(detailsWnd);
    }

    private void ClearBtnsEvents()
    {
        UIButton btn = null;
        if (this.mStrategyBtnsList != null)
        {
            for (int i = 0; i < this.mStrategyBtnsList.size; i++)
            {
                btn = this.mStrategyBtnsList[i];
                if (btn != null)
                {
                    // A new delegate for the same instance method is built so that it matches the
                    // one added in UpdateBtns.
                    EventDelegate.Remove(btn.onClick, new EventDelegate.Callback(this.OnClickStrategyBtn));
                }
            }
            this.mStrategyBtnsList.Clear();
        }
        if (this.mInfosBtnsList != null)
        {
            for (int j = 0; j < this.mInfosBtnsList.size; j++)
            {
                btn = this.mInfosBtnsList[j];
                if (btn != null)
                {
                    EventDelegate.Remove(btn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
                }
            }
            this.mInfosBtnsList.Clear();
        }
    }

    private void ClearBtns()
    {
        this.ClearBtnsEvents();
        // Handlers are detached first, so neither list still refers to a button after the root's
        // children are cleared.
        this.ClearChildren(this.mStrategyBtnRoot);
    }

    /// <summary>
    /// Rebuilds the whole grid from playerStrategyList; each instance is named by its index, which
    /// is how the click handlers map back to a strategy.
    /// </summary>
    private void UpdateBtns()
    {
        this.ClearBtns();
        // Sized to the list, so entries stay aligned with button indices.
        this.selectBtns = new StrategySelectBtn[this.playerStrategyList.size];
        int playerCurBattle = GameUser.GetPlayerCurBattle();
        StrategyInfos.PlayerStrategy playerStrategy = null;
        for (int i = 0; i < this.playerStrategyList.size; i++)
        {
            playerStrategy = this.playerStrategyList[i];
            GameObject btnObj = UnityEngine.Object.Instantiate<GameObject>(this.strategyBtnPrefab);
            btnObj.name = i.ToString();
            Transform btnTrans = btnObj.transform;
            btnTrans.parent = this.mStrategyBtnRoot;
            // Example: i = 5 gives column 1 and row 1, so x = 209 and y = -210; rows grow
            // downward.
            btnTrans.localPosition = new Vector3((i % BTN_COLS) * BTN_WIDTH, -(i / BTN_COLS) * BTN_HEIGHT, 0f);
            btnTrans.localRotation = Quaternion.identity;
            btnTrans.localScale = Vector3.one;
            StrategySelectBtn strategySelectBtn = new StrategySelectBtn();
            strategySelectBtn.StrategyTypeName = playerStrategy.MType.ToString();
            // A strategy is locked while the player's current battle is below its UnlockedWar
            // value.
            bool isLocked = playerCurBattle < playerStrategy.UnlockedWar;
            Transform child = null;
            for (int j = 0; j < btnTrans.childCount; j++)
            {
                child = btnTrans.GetChild(j);
                // Children are matched by name; any other child is left untouched.
                if (child.name == "Bg")
                {
                    UIButton bgBtn = child.GetComponent<UIButton>();
                    bgBtn.hover = this.mColor;
                    EventDelegate.Add(bgBtn.onClick, new EventDelegate.Callback(this.OnClickStrategyBtn));
                    this.mStrategyBtnsList.Add(bgBtn);
                    // Locked strategies still get a click handler, but the disabled button keeps
                    // them from being chosen; the info button stays enabled either way.
                    bgBtn.isEnabled = !isLocked;
                }
                else
                {
                    if (child.name == "Infos")
                    {
                        UIButton infosBtn = child.GetComponent<UIButton>();
                        EventDelegate.Add(infosBtn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
                        this.mInfosBtnsList.Add(infosBtn);
                    }
                    else
                    {
                        if (child.name == "Icon")
                        {
                            UISprite icon = child.GetComponent<UISprite>();
                            icon.spriteName = strategySelectBtn.StrategyTypeName;
                            // Locked icons are drawn black, the others in the window colour.
                            icon.color = ((!isLocked) ? this.mColor : Color.black);
                        }
                        else
                        {
                            if (child.name == "Tips")
                            {
                                UILabel tipsLbl = child.GetComponent<UILabel>();
                                if (isLocked)
                                {
                                    // Example: UnlockedWar 3 produces "Unlocked after battle 4".
                                    tipsLbl.text = string.Format("Unlocked after battle {0}", (playerStrategy.UnlockedWar + 1).ToString());
                                }
                                else
                                {
                                    tipsLbl.text = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            this.selectBtns[i] = strategySelectBtn;
        }
    }

    /// <summary>
    /// Returns the index of the button that owns the clicked child, or -1 if the child has no
    /// parent or the index is outside selectBtns.
    /// </summary>
    private int GetClickedStrategyBtnIndex(GameObject sender)
    {
        Transform parent = sender.transform.parent;
        if (parent == null)
        {
            return -1;
        }
        // Expects the decimal name set in UpdateBtns; a non-numeric name makes Convert.ToInt32
        // throw.
        int btnIndex = Convert.ToInt32(parent.name);
        if (btnIndex >= this.selectBtns.Length || btnIndex < 0)
        {
            return -1;
        }
        return btnIndex;
    }

    /// <summary>
    /// Returns false and leaves all current state untouched when no strategy matches the troop
    /// types; otherwise it stores the inputs, clears any previous choice, rebuilds the buttons and
    /// flags a scroll reset.
    /// </summary>
    public bool ResetData(CohortsCtrl cohortsCtrl, MFList<string> troopTypeNameList, Color color)
    {
        MFList<StrategyInfos.PlayerStrategy> playerStrategyListByTroopTypeList = StrategyInfos.Instance.GetPlayerStrategyListByTroopTypeList(troopTypeNameList);
        if (playerStrategyListByTroopTypeList.size == 0)
        {
            return false;
        }
        this.playerStrategyList = playerStrategyListByTroopTypeList;
        this.cohortsCtrl = cohortsCtrl;
        this.selectedName = string.Empty;
        this.mColor = color;
        this.UpdateBtns();
        this.needResetScroll = true;
        return true;
    }

    /// <summary>
    /// Holds the type name for one button, read by both click handlers through the button's index.
    /// </summary>
    private struct StrategySelectBtn
    {
        public string StrategyTypeName;
    }
}
