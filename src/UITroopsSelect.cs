/*
 * Lets the player pick a troop type from a grid of buttons, one per entry of the player troop
 * list. The buttons are built once in InitWnd. Each ResetData restyles them for the current battle
 * and for the names already chosen, then flags the scroll view to return to its origin on the next
 * display. A background click stores the troop name and pops this window from the CohortsCtrl
 * stack; when display ends, the name, or an empty string if none was chosen, goes to SelectTroop.
 * The info child opens a troop details window tinted with the same colour.
 */
using System;
using UnityEngine;
/// <summary>
/// User Interface for selecting a troop.
/// </summary>
public class UITroopsSelect : UIBehaviour
{
    private const float BTN_WIDTH = 209f;
    private const float BTN_HEIGHT = 210f;
    private const int BTN_COLS = 4;
    private static string TROOP_SELECT_BTN_PREFAB_PATH = "UI/Prefabs/SelectTroopBtn";
    private UnityEngine.Color mColor;
    private string selectedName;
    /// <summary>
    /// Names that may not be picked again; any button whose type is in this list is disabled.
    /// </summary>
    private MFList<string> selectedNameList;
    private UIScrollView mTroopRootScrollView;
    /// <summary>
    /// Built once by InitBtns and kept for the window's life; element i matches entry i of the
    /// player troop list and the instance named i.
    /// </summary>
    private TroopSelectBtn[] selectBtns;
    private bool needResetScroll;
    private CohortsCtrl cohortsCtrl;

    protected override void InitWnd()
    {
        base.InitWnd();
        this.mWndTitle = "CHOOSE TROOP";
        Transform troopsRoot = this.mTransRef.GetChild(0);
        this.mTroopRootScrollView = troopsRoot.GetComponent<UIScrollView>();
        // Buttons are created here rather than in ResetData, so their count is fixed at the troop
        // list size seen at init.
        this.InitBtns(troopsRoot);
    }

    protected override void ClearWnd()
    {
        base.ClearWnd();
        // Expects every entry to hold both buttons, which InitBtns takes from the Bg and Infos
        // children of each instance.
        for (int i = 0; i < this.selectBtns.Length; i++)
        {
            EventDelegate.Remove(this.selectBtns[i].TroopBtn.onClick, new EventDelegate.Callback(this.OnClickTroopBtn));
            EventDelegate.Remove(this.selectBtns[i].BtnInfosBtn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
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

    private void InitBtns(Transform troopsRoot)
    {
        GameObject btnPrefab = Resources.Load<GameObject>(TROOP_SELECT_BTN_PREFAB_PATH);
        MFList<TroopInfos.PlayerTroop> playerTroopInfosList = TroopInfos.Instance.PlayerTroopInfosList;
        this.selectBtns = new TroopSelectBtn[playerTroopInfosList.size];
        for (int i = 0; i < playerTroopInfosList.size; i++)
        {
            GameObject btnObj = UnityEngine.Object.Instantiate<GameObject>(btnPrefab);
            // The index name is read back by GetClickedTroopBtnIndex to find which troop was
            // clicked.
            btnObj.name = i.ToString();
            Transform btnTrans = btnObj.transform;
            btnTrans.parent = troopsRoot;
            // Example: entry 6 lands at column 2, row 1, so x = 418 and y = -210.
            btnTrans.localPosition = new Vector3((i % BTN_COLS) * BTN_WIDTH, -(i / BTN_COLS) * BTN_HEIGHT, 0f);
            btnTrans.localRotation = Quaternion.identity;
            btnTrans.localScale = Vector3.one;
            TroopInfos.PlayerTroop playerTroop = playerTroopInfosList[i];
            TroopSelectBtn troopSelectBtn = new TroopSelectBtn();
            // The type name doubles as the icon's sprite name and as the value reported to the
            // controller.
            troopSelectBtn.TroopTypeName = playerTroop.MType.ToString();
            Transform child = null;
            for (int j = 0; j < btnTrans.childCount; j++)
            {
                child = btnTrans.GetChild(j);
                if (child.name == "Bg")
                {
                    troopSelectBtn.TroopBtn = child.GetComponent<UIButton>();
                    EventDelegate.Add(troopSelectBtn.TroopBtn.onClick, new EventDelegate.Callback(this.OnClickTroopBtn));
                }
                else
                {
                    if (child.name == "Infos")
                    {
                        troopSelectBtn.BtnInfosBtn = child.GetComponent<UIButton>();
                        EventDelegate.Add(troopSelectBtn.BtnInfosBtn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
                    }
                    else
                    {
                        if (child.name == "Icon")
                        {
                            troopSelectBtn.BtnIcon = child.GetComponent<UISprite>();
                            troopSelectBtn.BtnIcon.spriteName = troopSelectBtn.TroopTypeName;
                        }
                        else
                        {
                            if (child.name == "Tips")
                            {
                                // Tips label is only stored here; UpdateBtns writes its text on
                                // each reset.
                                troopSelectBtn.BtnTips = child.GetComponent<UILabel>();
                            }
                        }
                    }
                }
            }
            this.selectBtns[i] = troopSelectBtn;
        }
    }

    /// <summary>
    /// Loops over the current troop list but indexes selectBtns, so the list must be no longer than
    /// it was when InitBtns ran.
    /// </summary>
    private void UpdateBtns()
    {
        MFList<TroopInfos.PlayerTroop> playerTroopInfosList = TroopInfos.Instance.PlayerTroopInfosList;
        int playerCurBattle = GameUser.GetPlayerCurBattle();
        for (int i = 0; i < playerTroopInfosList.size; i++)
        {
            // Hover colour is set on every reset because ResetData can pass a different colour
            // each time.
            selectBtns[i].TroopBtn.hover = mColor;
            // The already-chosen check comes first, so a chosen troop shows the loaded message
            // whether or not it is unlocked.
            if (this.selectedNameList.Contains(this.selectBtns[i].TroopTypeName))
            {
                selectBtns[i].TroopBtn.isEnabled = false;
                selectBtns[i].BtnIcon.color = Color.black;
                selectBtns[i].BtnTips.text = "Already loaded with this troop!";
                continue;
            }
            // Unlocked when UnlockedWar is at most the current battle; for example, UnlockedWar 2
            // is enabled from battle 2.
            if (playerTroopInfosList[i].UnlockedWar <= playerCurBattle)
            {
                selectBtns[i].TroopBtn.isEnabled = true;
                selectBtns[i].BtnIcon.color = this.mColor;
                selectBtns[i].BtnTips.text = string.Empty;
                continue;
            }
            selectBtns[i].TroopBtn.isEnabled = false;
            selectBtns[i].BtnIcon.color = Color.black;
            // Example: UnlockedWar 4 with current battle 1 shows "Unlocked after battle 5".
            selectBtns[i].BtnTips.text = string.Format("Unlocked after battle {0}", (playerTroopInfosList[i].UnlockedWar + 1).ToString());
        }
    }

    /// <summary>
    /// Maps a clicked child to its button index through the parent's name; returns -1 with no
    /// parent or an out-of-range index, and a non-numeric name makes Convert.ToInt32 throw.
    /// </summary>
    private int GetClickedTroopBtnIndex(GameObject sender)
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

    protected override void OnDisplay_Start()
    {
        base.OnDisplay_Start();
        if (this.needResetScroll)
        {
            this.mTroopRootScrollView.ResetPosition();
            this.needResetScroll = false;
        }
    }

    protected override void OnDisplay_End()
    {
        // Reports even when nothing was picked, passing the empty string that ResetData set.
        this.cohortsCtrl.SelectTroop(this.selectedName);
        base.OnDisplay_End();
    }

    private void OnClickTroopBtn()
    {
        int clickedTroopBtnIndex = this.GetClickedTroopBtnIndex(UICamera.currentTouch.current);
        if (clickedTroopBtnIndex < 0)
        {
            return;
        }
        this.selectedName = this.selectBtns[clickedTroopBtnIndex].TroopTypeName;
        // Only the name is stored; the controller receives it through OnDisplay_End.
        this.cohortsCtrl.PopUIFromStack();
    }

    private void OnClickInfosBtn()
    {
        int clickedTroopBtnIndex = this.GetClickedTroopBtnIndex(UICamera.currentTouch.current);
        if (clickedTroopBtnIndex < 0)
        {
            return;
        }
        UITroopDetails detailsWnd = UIManager.Instance.CreateWindow("UITroopDetails") as UITroopDetails;
        detailsWnd.ResetData(this.selectBtns[clickedTroopBtnIndex].TroopTypeName, this.mColor);
        this.cohortsCtrl.PushAndShowUIInToStack(detailsWnd);
    }

    /// <summary>
    /// OnDisplay_End and both click handlers use cohortsCtrl, which only this method sets;
    /// selectedNameList is read right away by UpdateBtns.
    /// </summary>
    public void ResetData(CohortsCtrl cohortsCtrl, MFList<string> selectedNameList, Color color)
    {
        this.cohortsCtrl = cohortsCtrl;
        this.selectedNameList = selectedNameList;
        this.selectedName = string.Empty;
        this.mColor = color;
        this.UpdateBtns();
        this.needResetScroll = true;
    }

    /// <summary>
    /// Widget references for one troop button, filled by InitBtns and restyled by UpdateBtns.
    /// </summary>
    private struct TroopSelectBtn
    {
        public string TroopTypeName;
        public UIButton TroopBtn;
        public UISprite BtnIcon;
        public UIButton BtnInfosBtn;
        public UILabel BtnTips;
    }
}
