using UnityEngine;

/// <summary>
/// Troop item button in the war HUD: the item button plus the number of units one order sends,
/// shown in the "Units" label.
/// </summary>
public class TroopCtrlBtnCtrl : PlayerItemBtnCtrl
{
    protected UILabel       mUnitsLbl;

    protected override void InitObj(Transform child)
    {
        if (child.name == "Units")
        {
            mUnitsLbl = child.GetComponent<UILabel>();
        }
        else
        {
            base.InitObj(child);
        }
    }

    public void Reset(int itemId, string iconName, int cmdPoint, int units)
    {
        base.Reset(itemId, iconName, cmdPoint);
        mUnitsLbl.text = units.ToString();
    }
}
