/*
 * A row showing a player's id and ready status. A click opens that player's infos in
 * UIPlayerSelections, but only once the player is ready.
 */
using UnityEngine;

public class PlayerWarInfosCtrl : MonoBehaviour 
{
    private int         mPlayerId;
    private Transform   mTrans;
    private UILabel     mPlayerNameLabel;
    private UILabel     mPlayerStatusLabel;
    private bool        mIsPlayerReady;

    private void Awake()
    {
        InitObjs();
    }

    private void InitObjs()
    {
        mTrans = transform;
        for (int i = 0; i < mTrans.childCount; i++)
        {
            Transform child = mTrans.GetChild(i);
            if (child.name == "Name")
            {
                mPlayerNameLabel = child.GetComponent<UILabel>();
            }
            else if (child.name == "Status")
            {
                mPlayerStatusLabel = child.GetComponent<UILabel>();
            }
        }
    }

    private void OnClick()
    {
        // Clicks on a row that is still selecting are ignored.
        if (!mIsPlayerReady) { return; }
        UIPlayerSelections uiPS = UIManager.Instance.GetWindow("UIPlayerSelections") as UIPlayerSelections;
        uiPS.ShowPlayerInfosByPlayerId(mPlayerId);
    }

    public void Reset(PlayerInfos playerInfos)
    {
        mPlayerId = playerInfos.PlayerId;
        // The name label shows the numeric player id.
        mPlayerNameLabel.text = playerInfos.PlayerId.ToString();
        // A player counts as ready once they have at least one item.
        mIsPlayerReady = playerInfos.Items.size > 0;
        mPlayerStatusLabel.text = mIsPlayerReady ? "Ready" : "Selecting";
    }
}
