/*
 * A slot showing one chosen item. Reset asks PlayerItemManager for the item's type and icon, then
 * shows either the troop icon or the strategy icon, tinted with the item color. It also sets the
 * circle to black and stores the color. SetSelected colors the circle, and a click asks the
 * UIPlayerSelections window to show this slot's details.
 */
using UnityEngine;

public class PlayerSelectionCtrl : MonoBehaviour 
{
    private Transform   mTrans;
    private GameObject  mObj;
    private UISprite    mTroopIcon;
    private GameObject  mTroopIconObj;
    private UISprite    mStrategyIcon;
    private GameObject  mStrategyIconObj;
    private UISprite    mCircle;

    private string      mItemTypeId;
    private string      mDisplayedId;
    private Color       mColor;

    public string ItemTypeId
    {
        get 
        {
            return mItemTypeId;
        }
    }

    private void Awake()
    {
        InitObjs();
    }

    private void InitObjs()
    {
        mObj = gameObject;
        mTrans = transform;
        for (int i = 0; i < mTrans.childCount; i++)
        {
            Transform child = mTrans.GetChild(i);
            if ( child.name == "TroopIcon" )
            {
                mTroopIconObj = child.gameObject;
                mTroopIcon = mTroopIconObj.GetComponent<UISprite>();
            }
            else if ( child.name == "StrategyIcon" )
            {
                mStrategyIconObj = child.gameObject;
                mStrategyIcon = mStrategyIconObj.GetComponent<UISprite>();
            }
            else if ( child.name == "Circle" )
            {
                mCircle = child.GetComponent<UISprite>();
            }
        }
    }

    private void OnClick()
    {
        UIPlayerSelections uiPS = UIManager.Instance.GetWindow("UIPlayerSelections") as UIPlayerSelections;
        // Looks the details up by the displayed id, not by the item type id.
        uiPS.ShowItemInfosByDisplayedId(mDisplayedId);
    }

    public void SetActive(bool active)
    {
        mObj.SetActive(active);
    }

    public void SetSelected(bool selected)
    {
        // mColor is the color stored by the latest Reset.
        mCircle.color = selected ? mColor : Color.black;
    }

    public void Reset(string itemTypeId, string displayedId, Color itemColor)
    {
        mDisplayedId = displayedId;
        mItemTypeId = itemTypeId;

        PlayerItemManager itemManager = PlayerItemManager.Instance;
        PlayerItemType itemType = itemManager.GetActiveItemTypeByTypeId(itemTypeId);
        // For any other item type, both icon objects are left in their previous state.
        if (itemType == PlayerItemType.USE_TROOP)
        {
            mTroopIcon.spriteName = itemManager.GetActiveItemIconNameByTypeId(mItemTypeId);
            mTroopIcon.color = itemColor;
            mTroopIconObj.SetActive(true);
            mStrategyIconObj.SetActive(false);
        }
        else if (itemType == PlayerItemType.USE_STRATEGY)
        {
            mStrategyIcon.spriteName = itemManager.GetActiveItemIconNameByTypeId(mItemTypeId);
            mStrategyIcon.color = itemColor;
            mTroopIconObj.SetActive(false);
            mStrategyIconObj.SetActive(true);
        }

        mCircle.color = Color.black;
        // Stored after the circle is set to black, so it only takes effect on a later
        // SetSelected(true).
        mColor = itemColor;
    }
}
