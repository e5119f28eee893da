/*
 * An item button with an icon, a background, a selection ring and a star count. Awake caches the
 * audio controller and finds children by name through the overridable InitObj, so subclasses can
 * pick up extra children. Reset returns the button to black, inactive, unselected and disabled.
 * SetActive, SetSelected and SetCtrlEnable change visuals only when their flag actually changes. A
 * press plays a tap sound, and a click reports the item id to PlayerItemManager.
 */
using UnityEngine;

public class PlayerItemBtnCtrl : MonoBehaviour 
{
    /// <summary>
    /// Names of ring sprites. These two fields are not used.
    /// </summary>
    private static string SELECTED_ICON_NAME    = "ItemRing_Selected";
    private static string UNSELECTED_ICON_NAME  = "ItemRing_Unselected";

    protected int           mItemId;
    protected Transform     mTrans;
    protected UISprite      mBackground;
    protected UISprite      mIcon;
    protected GameObject    mSelectedIcon;

    protected GameObject    mStarIcon;
    protected UILabel       mStarLbl;

    protected Color         mColor;
    protected bool          mActiveSelf;
    protected bool          mSelected;
    protected bool          mCtrlEnabled;

    protected E2AudioController e2AudioCtrl;

    /// <summary>
    /// Starts at -1, so the first UpdateCommandPoint with any other value is applied. A first call
    /// with -1 returns early.
    /// </summary>
    protected int           mLastCMDPoint = -1;


    protected virtual void Awake()
    {
        e2AudioCtrl = E2AudioController.Instance;
        InitObjs();
    }

    private void InitObjs()
    {
        mTrans = transform;
        for (int i = 0; i < mTrans.childCount; i++ )
        {
            InitObj(mTrans.GetChild(i));
        }
    }

    protected virtual void InitObj(Transform child)
    {
        if (child.name == "Background")
        {
            mBackground = child.GetComponent<UISprite>();
        }
        else if (child.name == "Icon")
        {
            mIcon = child.GetComponent<UISprite>();
        }
        else if (child.name == "Selected")
        {
            mSelectedIcon = child.gameObject;
        }
        else if (child.name == "StarIcon")
        {
            mStarIcon = child.gameObject;
        }
        else if (child.name == "Star")
        {
            mStarLbl = child.GetComponent<UILabel>();
        }
    }

    protected void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            e2AudioCtrl.Play_EffectSound(E2AudioType.TAP);
        }
    }

    protected void OnClick()
    {
        PlayerItemManager.Instance.OnSelectedPlayerItem(mItemId);
    }

    public void ResetColor(Color color)
    {
        mColor = color;
    }

    public virtual void Reset(int itemId, string iconName, int cmdPoint)
    {
        // Re-enables the collider so the button takes clicks again after a reuse.
        mTrans.GetComponent<BoxCollider>().enabled = true;
        mItemId = itemId;
        mIcon.spriteName = iconName;
        mIcon.color = Color.black;
        mSelectedIcon.SetActive(false);
        mBackground.color = Color.black;
        mActiveSelf = false;
        mSelected = false;
        // Clears the flags to match the black visuals, so a following SetActive(false) or
        // SetCtrlEnable(false) is a no-op.
        mCtrlEnabled = false;

        UpdateCommandPoint(cmdPoint);
    }

    public virtual void SetActive(bool active)
    {
        if (mActiveSelf != active)
        {
            mActiveSelf = active;
            // Uses mColor at the moment the flag flips. A later ResetColor does not retint the
            // icon until the next flip.
            mIcon.color = mActiveSelf ? mColor : Color.black;
        }
    }

    public void SetSelected(bool selected)
    {
        if (mSelected != selected)
        {
            mSelected = selected;
            mSelectedIcon.SetActive(selected);
        }
    }

    public void SetCtrlEnable(bool enabled)
    {
        if (mCtrlEnabled != enabled)
        {
            mBackground.color = enabled ? ColorManager.WBColor : Color.black;
            mCtrlEnabled = enabled;
        }
    }

    /// <summary>
    /// For example, going from 0 to 3 sets the text to "3" and shows the icon and label. Going on
    /// to 5 only changes the text, and going to 0 hides both.
    /// </summary>
    public void UpdateCommandPoint(int cmdPoint)
    {
        if (cmdPoint == mLastCMDPoint)
        {
            return;
        }

        if (cmdPoint <= 0)
        {
            mStarIcon.SetActive(false);
            mStarLbl.gameObject.SetActive(false);
        }
        else
        {
            mStarLbl.text = cmdPoint.ToString();
            if (mLastCMDPoint <= 0)
            {
                mStarIcon.SetActive(true);
                mStarLbl.gameObject.SetActive(true);
            }
        }

        mLastCMDPoint = cmdPoint;
    }
}
