/*
 * Presents a grid of war base buttons, one per entry of the player war base list, and returns the
 * picked type to a CohortsCtrl. InitWnd builds the buttons once under the window's first child.
 * ResetData stores the controller and hover colour, clears the previous choice and re-evaluates
 * which buttons are unlocked for the current battle. A background click stores the type name and
 * pops the window; when display ends, SelectWarBase receives it, or an empty string if nothing was
 * picked. The info child opens a war base details window on the same stack.
 */
using System;
using UnityEngine;
/// <summary>
/// User Interface for selecting a warbase.
/// </summary>
public class UIWBSelect : UIBehaviour
{
    /// <summary>
    /// Grid cell size and column count; button i goes to column i % BTN_COLS and row i / BTN_COLS.
    /// </summary>
    private const float BTN_WIDTH = 209f;
    private const float BTN_HEIGHT = 210f;
    private const int BTN_COLS = 4;
    private static string WB_SELECT_BTN_PREFAB_PATH = "UI/Prefabs/SelectWBBtn";
    private string selectedName;
    private UnityEngine.Color mColor;
    /// <summary>
    /// Built once and kept for the window's life; element i matches entry i of the player war base
    /// list and the instance named i.
    /// </summary>
    private WBSelectBtn[] selectBtns;
    private CohortsCtrl cohortsCtrl;

    protected override void InitWnd()
    {
        base.InitWnd();
        this.mWndTitle = "CHOSE COMMANDER";
        this.InitBtns(this.mTransRef.GetChild(0));
    }

    protected override void ClearWnd()
    {
        base.ClearWnd();
        // Expects every entry to hold both buttons, which InitBtns takes from the Bg and Infos
        // children of each instance.
        for (int i = 0; i < this.selectBtns.Length; i++)
        {
            EventDelegate.Remove(this.selectBtns[i].WBBtn.onClick, new EventDelegate.Callback(this.OnClickWBBtn));
            EventDelegate.Remove(this.selectBtns[i].InfosBtn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
        }
    }

    protected override void ResetWnd()
    {
        base.ResetWnd();
    }

    protected override void HideWnd()
    {
        base.HideWnd();
    }

    private void InitBtns(Transform wbBtnsRoot)
    {
        GameObject btnPrefab = Resources.Load<GameObject>(WB_SELECT_BTN_PREFAB_PATH);
        MFList<WarBaseInfos.PlayerWarBase> pWBInfosList = WarBaseInfos.Instance.PlayerWBInfosList;
        this.selectBtns = new WBSelectBtn[pWBInfosList.size];
        for (int i = 0; i < pWBInfosList.size; i++)
        {
            GameObject btnObj = UnityEngine.Object.Instantiate<GameObject>(btnPrefab);
            // The index name is read back by GetClickedWBBtnIndex to find which war base was
            // clicked.
            btnObj.name = i.ToString();
            Transform btnTrans = btnObj.transform;
            btnTrans.parent = wbBtnsRoot;
            // Example: i = 3 gives column 3, row 0, so x = 627 and y = 0; i = 4 starts the second
            // row at x = 0, y = -210.
            btnTrans.localPosition = new Vector3((i % BTN_COLS) * BTN_WIDTH, -(i / BTN_COLS) * BTN_HEIGHT, 0f);
            btnTrans.localRotation = Quaternion.identity;
            btnTrans.localScale = Vector3.one;
            WarBaseInfos.PlayerWarBase playerWarBase = pWBInfosList[i];
            WBSelectBtn wbSelectBtn = new WBSelectBtn();
            wbSelectBtn.WBTypeName = playerWarBase.MType.ToString();
            Transform child = null;
            for (int j = 0; j < btnTrans.childCount; j++)
            {
                child = btnTrans.GetChild(j);
                if (child.name == "Bg")
                {
                    wbSelectBtn.WBBtn = child.GetComponent<UIButton>();
                    EventDelegate.Add(wbSelectBtn.WBBtn.onClick, new EventDelegate.Callback(this.OnClickWBBtn));
                }
                else
                {
                    if (child.name == "Infos")
                    {
                        wbSelectBtn.InfosBtn = child.GetComponent<UIButton>();
                        EventDelegate.Add(wbSelectBtn.InfosBtn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
                    }
                    else
                    {
                        if (child.name == "Icon")
                        {
                            wbSelectBtn.BtnIcon = child.GetComponent<UISprite>();
                            // The type name is also the icon's sprite name and the value reported
                            // to the controller.
                            wbSelectBtn.BtnIcon.spriteName = wbSelectBtn.WBTypeName;
                        }
                        else
                        {
                            if (child.name == "Tips")
                            {
                                wbSelectBtn.BtnTips = child.GetComponent<UILabel>();
                            }
                        }
                    }
                }
            }
            this.selectBtns[i] = wbSelectBtn;
        }
    }

    /// <summary>
    /// Loops over the current war base list but indexes selectBtns, so the list must be no longer
    /// than it was when InitBtns ran.
    /// </summary>
    private void UpdateBtns()
    {
        MFList<WarBaseInfos.PlayerWarBase> pWBInfosList = WarBaseInfos.Instance.PlayerWBInfosList;
        int playerCurBattle = GameUser.GetPlayerCurBattle();
        for (int i = 0; i < pWBInfosList.size; i++)
        {
            // The window colour is used only for hover here; unlocked icons take
            // ColorManager.WBColor instead.
            selectBtns[i].WBBtn.hover = mColor;
            // Unlocked when UnlockedWar is at most the current battle; for example, UnlockedWar 0
            // is enabled from battle 0.
            if (pWBInfosList[i].UnlockedWar <= playerCurBattle)
            {
                selectBtns[i].WBBtn.isEnabled = true;
                selectBtns[i].BtnIcon.color = ColorManager.WBColor;
                selectBtns[i].BtnTips.text = string.Empty;
            }
            else
            {
                selectBtns[i].WBBtn.isEnabled = false;
                selectBtns[i].BtnIcon.color = Color.black;
                // Example: UnlockedWar 2 shows "Unlocked after battle 3".
                selectBtns[i].BtnTips.text = string.Format("Unlocked after battle {0}", (pWBInfosList[i].UnlockedWar + 1).ToString());
            }
        }
    }

    /// <summary>
    /// Maps a clicked child to its button index through the parent's name; returns -1 with no
    /// parent or an out-of-range index, and a non-numeric name makes Convert.ToInt32 throw.
    /// </summary>
    private int GetClickedWBBtnIndex(GameObject sender)
    {
        Transform parent = sender.transform.parent;
        if (parent == null)
        {
            return -1;
        }
        int btnIndex = Convert.ToInt32(parent.name);
        if (btnIndex >= this.selectBtns.Length || btnIndex < 0)
        {
            return -1;
        }
        return btnIndex;
    }

    protected override void OnDisplay_End()
    {
        // Reports even when nothing was picked, passing the empty string that ResetData set.
        this.cohortsCtrl.SelectWarBase(this.selectedName);
        base.OnDisplay_End();
    }

    private void OnClickWBBtn()
    {
        int clickedWBBtnIndex = this.GetClickedWBBtnIndex(UICamera.currentTouch.current);
        if (clickedWBBtnIndex < 0)
        {
            return;
        }
        this.selectedName = this.selectBtns[clickedWBBtnIndex].WBTypeName;
        // Only the name is stored; the controller receives it through OnDisplay_End.
        this.cohortsCtrl.PopUIFromStack();
    }

    private void OnClickInfosBtn()
    {
        int clickedWBBtnIndex = this.GetClickedWBBtnIndex(UICamera.currentTouch.current);
        if (clickedWBBtnIndex < 0)
        {
            return;
        }
        UIWBDetails detailsWnd = UIManager.Instance.CreateWindow("UIWBDetails") as UIWBDetails;
        // No colour is passed, so the details icon keeps whatever colour it already has.
        detailsWnd.ResetData(this.selectBtns[clickedWBBtnIndex].WBTypeName);
        this.cohortsCtrl.PushAndShowUIInToStack(detailsWnd);
    }

    /// <summary>
    /// Sets the cohortsCtrl used by both click handlers and OnDisplay_End; unlike the troop and
    /// strategy windows, it does not request a scroll reset.
    /// </summary>
    public void ResetData(CohortsCtrl cohortsCtrl, UnityEngine.Color color)
    {
        this.cohortsCtrl = cohortsCtrl;
        this.mColor = color;
        this.selectedName = string.Empty;
        this.UpdateBtns();
    }

    /// <summary>
    /// Widget references for one war base button, filled by InitBtns and restyled by UpdateBtns.
    /// </summary>
    private struct WBSelectBtn
    {
        public string WBTypeName;
        public UIButton WBBtn;
        public UISprite BtnIcon;
        public UIButton InfosBtn;
        public UILabel BtnTips;
    }
}
