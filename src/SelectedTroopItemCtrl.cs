using UnityEngine;

/// <summary>
/// An entry in the selected-troop list. The icon opens a details window, and the delete button
/// removes the entry through CohortsCtrl. Reset must run before any click, because cohortsCtrl is
/// null until it does.
/// </summary>
public class SelectedTroopItemCtrl : MonoBehaviour 
{
    private UISprite mIcon;
    private UIButton mIconBgBtn;
    private GameObject mLockedObj;
    private GameObject mDeleteObj;
    private UIButton    mDeleteBtn;

    private CohortsCtrl cohortsCtrl;
    private string mTroopTypeName;
    private Color mColor;

    public string SelectedTroopTypeName
    {
        get { return mTroopTypeName; }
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
        UITroopDetails detailsWnd = UIManager.Instance.CreateWindow("UITroopDetails") as UITroopDetails;
        detailsWnd.ResetData(mTroopTypeName, mColor);

        cohortsCtrl.PushAndShowUIInToStack(detailsWnd);
    }

    private void OnClickDeleteBtn()
    {
        // CohortsCtrl also drops the formations that no longer fit the remaining troops.
        cohortsCtrl.DeleteTroopItem(gameObject);
    }

    public void Reset(CohortsCtrl cohortsCtrl, string troopTypeName, bool isLocked, Color color)
    {
        this.cohortsCtrl = cohortsCtrl;
        mTroopTypeName = troopTypeName;
        mColor = color;
        mIconBgBtn.hover = color;
        mIcon.spriteName = mTroopTypeName;
        mIcon.color = color;
        mLockedObj.SetActive(isLocked);
        // A locked entry shows the lock in place of the delete button, so it cannot be removed.
        mDeleteObj.SetActive(!isLocked);
    }
}
