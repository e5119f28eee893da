using UnityEngine;

/// <summary>
/// One item type in the item picker: its icon, the chosen count and the + and - buttons. The
/// counts are checked against the limits by ItemSelectController; a click on the item shows its
/// infos.
/// </summary>
public class SelectionItemCtrl : MonoBehaviour
{
    private UISprite    mIcon;
    private UILabel     mNumLbl;
    private UIButton    mAddBtn;
    private UIButton    mMinusBtn;

    private string      mItemTypeId;
    private int         mNum;

    public string ItemTypeId
    {
        get { return mItemTypeId; }
    }

    public int Num
    {
        get { return mNum; }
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
            else if (child.name == "Num")
            {
                mNumLbl = child.GetComponent<UILabel>();
            }
            else if (child.name == "AddBtn")
            {
                mAddBtn = child.GetComponent<UIButton>();
                EventDelegate.Add(mAddBtn.onClick, OnClickAddBtn);
            }
            else if (child.name == "MinusBtn")
            {
                mMinusBtn = child.GetComponent<UIButton>();
                EventDelegate.Add(mMinusBtn.onClick, OnClickMinusBtn);
            }
        }
    }

    private void OnDestroy()
    {
        EventDelegate.Remove(mAddBtn.onClick, OnClickAddBtn);
        EventDelegate.Remove(mMinusBtn.onClick, OnClickMinusBtn);
    }

    private void OnClick()
    {
        ItemSelectController.Instance.TryToShowItemInfos(mItemTypeId);
    }

    private void OnClickAddBtn()
    {
        if (ItemSelectController.Instance.TryToAddOneItem(mItemTypeId, mNum))
        {
            mNum++;
            UpdateNum();
        }
    }

    private void OnClickMinusBtn()
    {
        // The controller's totals are only lowered for an item that has been taken.
        if (mNum <= 0)
        {
            return;
        }
        if (ItemSelectController.Instance.TryToMinusOneItem(mItemTypeId))
        {
            mNum--;
            UpdateNum();
        }
    }

    private void UpdateNum()
    {
        mNumLbl.text = mNum.ToString();
    }

    /// <summary>
    /// A default item is taken once through the controller, so its totals count it.
    /// </summary>
    public void Init(string itemTypeId, bool isDefaultOn, Color color)
    {
        mItemTypeId = itemTypeId;
        mNum = 0;

        mIcon.spriteName = PlayerItemManager.Instance.GetActiveItemIconNameByTypeId(itemTypeId);
        mIcon.color = color;

        if (isDefaultOn && ItemSelectController.Instance.TryToAddOneItem(mItemTypeId, mNum))
        {
            mNum++;
        }
        UpdateNum();
    }
}
