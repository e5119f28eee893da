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
    private MFList<string> selectedNameList;
    private UIScrollView mTroopRootScrollView;
    private UITroopsSelect.TroopSelectBtn[] selectBtns;
    private bool needResetScroll;
    private CohortsCtrl cohortsCtrl;

    protected override void InitWnd()
    {
        base.InitWnd();
        this.mWndTitle = "CHOOSE TROOP";
        Transform transform = this.mTransRef.GetChild(0);
        this.mTroopRootScrollView = transform.GetComponent<UIScrollView>();
        // The buttons are made once for the window's lifetime, so the troop list is expected to
        // keep the same size and order; UpdateBtns indexes selectBtns by its own loop.
        this.InitBtns(transform);
    }

    protected override void ClearWnd()
    {
        base.ClearWnd();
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
        GameObject original = Resources.Load<GameObject>(TROOP_SELECT_BTN_PREFAB_PATH);
        MFList<TroopInfos.PlayerTroop> playerTroopInfosList = TroopInfos.Instance.PlayerTroopInfosList;
        this.selectBtns = new UITroopsSelect.TroopSelectBtn[playerTroopInfosList.size];
        for (int i = 0; i < playerTroopInfosList.size; i++)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
            gameObject.name = i.ToString();
            Transform transform = gameObject.transform;
            transform.parent = troopsRoot;
            transform.localPosition = new Vector3((float)(i % 4) * 209f, (float)(-(float)(i / 4)) * 210f, 0f);
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            TroopInfos.PlayerTroop playerTroop = playerTroopInfosList[i];
            UITroopsSelect.TroopSelectBtn troopSelectBtn = new UITroopsSelect.TroopSelectBtn();
            troopSelectBtn.TroopTypeName = playerTroop.MType.ToString();
            Transform transform2 = null;
            for (int j = 0; j < transform.childCount; j++)
            {
                transform2 = transform.GetChild(j);
                if (transform2.name == "Bg")
                {
                    troopSelectBtn.TroopBtn = transform2.GetComponent<UIButton>();
                    EventDelegate.Add(troopSelectBtn.TroopBtn.onClick, new EventDelegate.Callback(this.OnClickTroopBtn));
                }
                else
                {
                    if (transform2.name == "Infos")
                    {
                        troopSelectBtn.BtnInfosBtn = transform2.GetComponent<UIButton>();
                        EventDelegate.Add(troopSelectBtn.BtnInfosBtn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
                    }
                    else
                    {
                        if (transform2.name == "Icon")
                        {
                            troopSelectBtn.BtnIcon = transform2.GetComponent<UISprite>();
                            troopSelectBtn.BtnIcon.spriteName = troopSelectBtn.TroopTypeName;
                        }
                        else
                        {
                            if (transform2.name == "Tips")
                            {
                                troopSelectBtn.BtnTips = transform2.GetComponent<UILabel>();
                            }
                        }
                    }
                }
            }
            this.selectBtns[i] = troopSelectBtn;
        }
    }

    private void UpdateBtns()
    {
        MFList<TroopInfos.PlayerTroop> playerTroopInfosList = TroopInfos.Instance.PlayerTroopInfosList;
        int playerCurBattle = GameUser.GetPlayerCurBattle();
        for (int i = 0; i < playerTroopInfosList.size; i++)
        {
            selectBtns[i].TroopBtn.hover = mColor;
            // Troops already chosen are checked before the unlock rule, so they stay disabled even
            // once unlocked.
            if (this.selectedNameList.Contains(this.selectBtns[i].TroopTypeName))
            {
                selectBtns[i].TroopBtn.isEnabled = false;
                selectBtns[i].BtnIcon.color = Color.black;
                selectBtns[i].BtnTips.text = "Already loaded with this troop!";
                continue;
            }
            // Unlocked when UnlockedWar is at most the current battle count; otherwise the tip
            // shows UnlockedWar + 1 as the battle number.
            if (playerTroopInfosList[i].UnlockedWar <= playerCurBattle)
            {
                selectBtns[i].TroopBtn.isEnabled = true;
                selectBtns[i].BtnIcon.color = this.mColor;
                selectBtns[i].BtnTips.text = string.Empty;
                continue;
            }
            selectBtns[i].TroopBtn.isEnabled = false;
            selectBtns[i].BtnIcon.color = Color.black;
            selectBtns[i].BtnTips.text = string.Format("Unlocked after battle {0}", (playerTroopInfosList[i].UnlockedWar + 1).ToString());
        }
    }

    private int GetClickedTroopBtnIndex(GameObject sender)
    {
        Transform parent = sender.transform.parent;
        if (parent == null)
        {
            return -1;
        }
        // The button's root object is named by its index, so the name is parsed back into the
        // selectBtns slot; a non-numeric name throws.
        int num = Convert.ToInt32(parent.name);
        if (num >= this.selectBtns.Length || num < 0)
        {
            return -1;
        }
        return num;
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
        // Runs on every close; if no troop was picked, SelectTroop gets an empty string.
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
        this.cohortsCtrl.PopUIFromStack();
    }

    private void OnClickInfosBtn()
    {
        int clickedTroopBtnIndex = this.GetClickedTroopBtnIndex(UICamera.currentTouch.current);
        if (clickedTroopBtnIndex < 0)
        {
            return;
        }
        UITroopDetails uITroopDetails = UIManager.Instance.CreateWindow("UITroopDetails") as UITroopDetails;
        uITroopDetails.ResetData(this.selectBtns[clickedTroopBtnIndex].TroopTypeName, this.mColor);
        this.cohortsCtrl.PushAndShowUIInToStack(uITroopDetails);
    }

    public void ResetData(CohortsCtrl cohortsCtrl, MFList<string> selectedNameList, Color color)
    {
        this.cohortsCtrl = cohortsCtrl;
        // The list is kept by reference and read only inside UpdateBtns on this call.
        this.selectedNameList = selectedNameList;
        this.selectedName = string.Empty;
        this.mColor = color;
        this.UpdateBtns();
        // Scroll resets only on the next show after new data.
        this.needResetScroll = true;
    }

    private struct TroopSelectBtn
    {
        public string TroopTypeName;
        public UIButton TroopBtn;
        public UISprite BtnIcon;
        public UIButton BtnInfosBtn;
        public UILabel BtnTips;
    }
}
