using System;
using UnityEngine;
/// <summary>
/// User Interface for selecting a warbase.
/// </summary>
public class UIWBSelect : UIBehaviour
{
    private const float BTN_WIDTH = 209f;
    private const float BTN_HEIGHT = 210f;
    private const int BTN_COLS = 4;
    private static string WB_SELECT_BTN_PREFAB_PATH = "UI/Prefabs/SelectWBBtn";
    private string selectedName;
    private UnityEngine.Color mColor;
    private UIWBSelect.WBSelectBtn[] selectBtns;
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

    private void InitBtns(Transform troopsRoot)
    {
        GameObject original = Resources.Load<GameObject>(WB_SELECT_BTN_PREFAB_PATH);
        MFList<WarBaseInfos.PlayerWarBase> pWBInfosList = WarBaseInfos.Instance.PlayerWBInfosList;
        this.selectBtns = new UIWBSelect.WBSelectBtn[pWBInfosList.size];
        for (int i = 0; i < pWBInfosList.size; i++)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
            gameObject.name = i.ToString();
            Transform transform = gameObject.transform;
            transform.parent = troopsRoot;
            // Column i % 4, row i / 4, each 209 by 210 units; i = 6 lands at (418, -210).
            transform.localPosition = new Vector3((float)(i % 4) * 209f, (float)(-(float)(i / 4)) * 210f, 0f);
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            WarBaseInfos.PlayerWarBase playerWarBase = pWBInfosList[i];
            UIWBSelect.WBSelectBtn wBSelectBtn = new UIWBSelect.WBSelectBtn();
            wBSelectBtn.WBTypeName = playerWarBase.MType.ToString();
            Transform transform2 = null;
            for (int j = 0; j < transform.childCount; j++)
            {
                transform2 = transform.GetChild(j);
                if (transform2.name == "Bg")
                {
                    wBSelectBtn.WBBtn = transform2.GetComponent<UIButton>();
                    EventDelegate.Add(wBSelectBtn.WBBtn.onClick, new EventDelegate.Callback(this.OnClickWBBtn));
                }
                else
                {
                    if (transform2.name == "Infos")
                    {
                        wBSelectBtn.InfosBtn = transform2.GetComponent<UIButton>();
                        EventDelegate.Add(wBSelectBtn.InfosBtn.onClick, new EventDelegate.Callback(this.OnClickInfosBtn));
                    }
                    else
                    {
                        if (transform2.name == "Icon")
                        {
                            wBSelectBtn.BtnIcon = transform2.GetComponent<UISprite>();
                            wBSelectBtn.BtnIcon.spriteName = wBSelectBtn.WBTypeName;
                        }
                        else
                        {
                            if (transform2.name == "Tips")
                            {
                                wBSelectBtn.BtnTips = transform2.GetComponent<UILabel>();
                            }
                        }
                    }
                }
            }
            this.selectBtns[i] = wBSelectBtn;
        }
    }

    private void UpdateBtns()
    {
        MFList<WarBaseInfos.PlayerWarBase> pWBInfosList = WarBaseInfos.Instance.PlayerWBInfosList;
        int playerCurBattle = GameUser.GetPlayerCurBattle();
        for (int i = 0; i < pWBInfosList.size; i++)
        {
            selectBtns[i].WBBtn.hover = mColor;
            // Unlocked icons take ColorManager.WBColor rather than mColor, which only sets the
            // hover tint.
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
                // The tip's battle number is UnlockedWar + 1.
                selectBtns[i].BtnTips.text = string.Format("Unlocked after battle {0}", (pWBInfosList[i].UnlockedWar + 1).ToString());
            }
        }
    }

    private int GetClickedWBBtnIndex(GameObject sender)
    {
        Transform parent = sender.transform.parent;
        if (parent == null)
        {
            return -1;
        }
        // The button's root is named by its index, so the name maps back to the selectBtns slot; a
        // non-numeric name throws.
        int num = Convert.ToInt32(parent.name);
        if (num >= this.selectBtns.Length || num < 0)
        {
            return -1;
        }
        return num;
    }

    /// <summary>
    /// This window has no scroll reset, unlike the other two pickers.
    /// </summary>
    protected override void OnDisplay_End()
    {
        // Always called on close; with no pick the name is empty.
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
        this.cohortsCtrl.PopUIFromStack();
    }

    private void OnClickInfosBtn()
    {
        int clickedWBBtnIndex = this.GetClickedWBBtnIndex(UICamera.currentTouch.current);
        if (clickedWBBtnIndex < 0)
        {
            return;
        }
        UIWBDetails uIWBDetails = UIManager.Instance.CreateWindow("UIWBDetails") as UIWBDetails;
        uIWBDetails.ResetData(this.selectBtns[clickedWBBtnIndex].WBTypeName);
        this.cohortsCtrl.PushAndShowUIInToStack(uIWBDetails);
    }

    public void ResetData(CohortsCtrl cohortsCtrl, UnityEngine.Color color)
    {
        this.cohortsCtrl = cohortsCtrl;
        this.mColor = color;
        this.selectedName = string.Empty;
        // The button count is fixed at InitWnd, so the warbase list is expected to keep that
        // length.
        this.UpdateBtns();
    }

    private struct WBSelectBtn
    {
        public string WBTypeName;
        public UIButton WBBtn;
        public UISprite BtnIcon;
        public UIButton InfosBtn;
        public UILabel BtnTips;
    }
}
