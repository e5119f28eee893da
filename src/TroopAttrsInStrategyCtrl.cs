using UnityEngine;
using System.Collections;

/// <summary>
/// One troop entry in a formation's details: the troop's icon and name, how many of them the
/// formation takes, and the bonuses it gives them in formation and while charging. The entry keys
/// are "type" (a TroopType name), "count", "normal" and "charge" (texts).
/// </summary>
public class TroopAttrsInStrategyCtrl : MonoBehaviour
{
	private UISprite mIcon; // 兵种图标
	private UILabel mNameLbl; // 兵种名
	private UILabel mCountLbl; // 阵中兵数
	private UILabel mNormalAttrsLbl; // 阵中属性加成
	private UILabel mChargeAttrsLbl; // 冲锋时属性加成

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
			else if (child.name == "Name")
			{
				mNameLbl = child.GetComponent<UILabel>();
			}
			else if (child.name == "Count")
			{
				mCountLbl = child.GetComponent<UILabel>();
			}
			else if (child.name == "NormalAttrs")
			{
				mNormalAttrsLbl = child.GetComponent<UILabel>();
			}
			else if (child.name == "ChargeAttrs")
			{
				mChargeAttrsLbl = child.GetComponent<UILabel>();
			}
		}
	}

	public void Reset(Hashtable attrsInfos)
	{
		string troopTypeName = attrsInfos["type"] as string;
		mIcon.spriteName = troopTypeName;

		// The name comes from the troop infos; an unknown type shows its type name.
		Hashtable troopInfos = TroopInfos.Instance.GetTroopInfos(troopTypeName);
		mNameLbl.text = troopInfos == null ? troopTypeName : troopInfos["name"] as string;

		mCountLbl.text = attrsInfos["count"] as string;
		mNormalAttrsLbl.text = attrsInfos["normal"] as string;
		mChargeAttrsLbl.text = attrsInfos["charge"] as string;
	}
}
