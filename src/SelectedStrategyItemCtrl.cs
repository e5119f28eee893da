/*
 * A slot for one chosen strategy. Awake finds the IconBg and Delete buttons by child name and
 * subscribes to their clicks, and OnDestroy unsubscribes them. Reset binds the owning CohortsCtrl,
 * the strategy type name (which is also the icon sprite name), the color and the lock state.
 * Clicking the icon background opens a details window through CohortsCtrl, and clicking delete
 * asks CohortsCtrl to remove this GameObject. Both handlers use cohortsCtrl, so Reset must run
 * before any click.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectedStrategyItemCtrl : MonoBehaviour 
{
    private UISprite mIcon;
    private UIButton mIconBgBtn;
    private GameObject mLockedObj;
    private GameObject mDeleteObj;
    private UIButton    mDeleteBtn;

    private CohortsCtrl cohortsCtrl;
    private string mStrategyTypeName;
    private Color mColor;

    public string SelectedStrategyTypeName
    {
        get { return mStrategyTypeName; }
    }

    private void Awake()
    {
        Transform myTrans = transform;
        Transform child;
        for (int i = 0; i < myTrans.childCount; i++)
        {
            child = myTrans.GetChild(i);
            if (child.name == "Icon")
            {
                mIcon = child.GetComponent<UISprite>();
            }
            else if (child.name == "IconBg")
            {
                mIconBgBtn = child.GetComponent<UIButton>();
                EventDelegate.Add(mIconBgBtn.onClick, OnClickIconBgBtn);
            }
            else if (child.name == "Locked")
            {
                mLockedObj = child.gameObject;
            }
            else if (child.name == "Delete")
            {
                mDeleteObj = child.gameObject;
                mDeleteBtn = mDeleteObj.GetComponent<UIButton>();
                EventDelegate.Add(mDeleteBtn.onClick, OnClickDeleteBtn);
            }
        }
    }

    private void OnDestroy()
    {
        EventDelegate.Remove(mIconBgBtn.onClick, OnClickIconBgBtn);
        EventDelegate.Remove(mDeleteBtn.onClick, OnClickDeleteBtn);
    }

    public void OnClickIconBgBtn()
    {
        UIStrategyDetails detailsWnd = UIManager.Instance.CreateWindow("UIStrategyDetails") as UIStrategyDetails;
        // Passes this slot's stored type name and color to the details window.
        detailsWnd.ResetData(mStrategyTypeName, mColor);

        cohortsCtrl.PushAndShowUIInToStack(detailsWnd);
    }

    private void OnClickDeleteBtn()
    {
        // Passes this slot's whole GameObject to CohortsCtrl for removal.
        cohortsCtrl.DeleteStrategyItem(gameObject);
    }

    public void Reset(CohortsCtrl cohortsCtrl, string strategyTypeName, bool isLocked, Color color)
    {
        this.cohortsCtrl = cohortsCtrl;
        mStrategyTypeName = strategyTypeName;
        mColor = color;
        // Sets the background button's hover color to the item color.
        mIconBgBtn.hover = color;
        mIcon.spriteName = mStrategyTypeName;
        mIcon.color = color;
        // Showing either the lock or the delete control, never both, means a locked strategy
        // offers no delete button.
        mLockedObj.SetActive(isLocked);
        mDeleteObj.SetActive(!isLocked);
    }
}
