using UnityEngine;

/// <summary>
/// System message area, on the object named SysMsgsRoot under the UI root. Each new message moves
/// the shown ones up by one line; a hidden item is reused before a new one is made.
/// </summary>
public class SysMsgRoot : MonoBehaviour
{
    private static string MSG_ITEM_PREF_PATH = "UI/Prefabs/SysMsgItem"; // 系统提示条目的预设资源的路径

    private Transform mTrans;
    private GameObject mMsgItemPref;
    private MFList<MsgItemCtrl> mMsgItemList;

    private void Awake()
    {
        mTrans = transform;
        mMsgItemList = new MFList<MsgItemCtrl>();
    }

    private void Update()
    {
        for (int i = 0; i < mMsgItemList.size; i++)
        {
            mMsgItemList[i].Update();
        }
    }

    public void ShowMsg(string msg, Color color)
    {
        MsgItemCtrl hiddenItem = null;
        MsgItemCtrl item = null;
        for (int i = 0; i < mMsgItemList.size; i++)
        {
            item = mMsgItemList[i];
            if (item.IsHide)
            {
                if (hiddenItem == null)
                {
                    hiddenItem = item;
                }
            }
            else
            {
                item.MoveUp();
            }
        }

        if (hiddenItem != null)
        {
            hiddenItem.Reset(msg, color);
            return;
        }

        if (mMsgItemPref == null)
        {
            mMsgItemPref = Resources.Load(MSG_ITEM_PREF_PATH) as GameObject;
        }
        GameObject msgObj = Instantiate(mMsgItemPref);
        mMsgItemList.Add(new MsgItemCtrl(msgObj, mTrans, msg, color));
    }
}
