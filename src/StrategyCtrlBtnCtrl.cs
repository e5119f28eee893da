using UnityEngine;

/// <summary>
/// Formation item button in the war HUD. A bar shows how far the formation has massed, a flash
/// marks the massing done, and while the formation is being controlled a control zone offers to
/// dismiss it.
/// </summary>
public class StrategyCtrlBtnCtrl : PlayerItemBtnCtrl
{
    private const float HIGHLIGHT_DURATION = 0.5f;

    // Massing bar: the share of the formation's troops gathered so far.
    protected UISlider      mMassingBar;
    protected GameObject    mMassingBarObj;

    protected UISprite      mHighlight;
    protected GameObject    mHighlightObj;

    // Ctrl zone
    protected GameObject    mCtrlZoneObj;
    protected UISprite      mCtrlZoneBg;
    protected UIButton      mDismissBtn;

    private void OnDestroy()
    {
        EventDelegate.Remove(mDismissBtn.onClick, OnClickDismissBtn);
    }

    protected override void InitObj(Transform child)
    {
        if (child.name == "MassingBar")
        {
            mMassingBarObj = child.gameObject;
            mMassingBar = child.GetComponent<UISlider>();
        }
        else if (child.name == "Highlight")
        {
            mHighlightObj = child.gameObject;
            mHighlight = child.GetComponent<UISprite>();
        }
        else if (child.name == "CtrlZone")
        {
            InitCtrlZone(child);
        }
        else
        {
            base.InitObj(child);
        }
    }

    private void InitCtrlZone(Transform ctrlZoneTrans)
    {
        mCtrlZoneObj = ctrlZoneTrans.gameObject;
        Transform child;
        for (int i = 0; i < ctrlZoneTrans.childCount; i++)
        {
            child = ctrlZoneTrans.GetChild(i);
            if (child.name == "Bg")
            {
                mCtrlZoneBg = child.GetComponent<UISprite>();
                mCtrlZoneBg.color = ColorManager.StrategyCtrlBtnBgColor;
            }
            else if (child.name == "DismissBtn")
            {
                mDismissBtn = child.GetComponent<UIButton>();
                EventDelegate.Add(mDismissBtn.onClick, OnClickDismissBtn);
            }
        }
    }

    public override void Reset(int itemId, string iconName, int cmdPoint)
    {
        base.Reset(itemId, iconName, cmdPoint);
        mMassingBarObj.SetActive(false);
        mHighlightObj.SetActive(false);
        mCtrlZoneObj.SetActive(false);
    }

    // A formation that is gone leaves no massing bar behind.
    public override void SetActive(bool active)
    {
        base.SetActive(active);
        if (!active)
        {
            mMassingBarObj.SetActive(false);
        }
    }

    /// <summary>
    /// The bar shows while fewer than targetCount troops have gathered; 3 of 12 fills a quarter
    /// of it.
    /// </summary>
    public void UpdateMask(int curCount, int targetCount)
    {
        if (targetCount <= 0 || curCount >= targetCount)
        {
            mMassingBarObj.SetActive(false);
            return;
        }

        mMassingBarObj.SetActive(true);
        mMassingBar.value = (float)curCount / targetCount;
    }

    // Massing is done: the bar goes and the button flashes once.
    public void Highlight()
    {
        mMassingBarObj.SetActive(false);

        mHighlightObj.SetActive(true);
        mHighlight.alpha = 1f;
        TweenAlpha.Begin(mHighlightObj, HIGHLIGHT_DURATION, 0f);
    }

    public void ShowCtrlZone(Strategy strategy)
    {
        mCtrlZoneObj.SetActive(true);
        UpdateCtrlZone(strategy);
    }

    public void HideCtrlZone()
    {
        mCtrlZoneObj.SetActive(false);
    }

    /// <summary>
    /// Dismiss is offered only while the formation has no order waiting to be carried out.
    /// </summary>
    public void UpdateCtrlZone(Strategy strategy)
    {
        if (strategy == null)
        {
            return;
        }
        mDismissBtn.isEnabled = !strategy.IsWaitingOrders && !strategy.IsEnd;
    }

    private void OnClickDismissBtn()
    {
        PlayerItemManager.Instance.OnCtrlPlayerItemByAction(mItemId, PlayerItemCtrlActionType.STRATEGY_DISMISS);
    }
}
