/*
 * Fills a strategy detail window from StrategyInfos. ResetData looks up a strategy by its type
 * name and writes its name into the window title, along with its icon and tint, cost, description
 * and a scrollable list of troop attribute entries. The list is rebuilt on each call, one prefab
 * instance per entry, stacked 243 units apart.
 */
using UnityEngine;

public class UIStrategyDetails : UIBehaviour
{
	private static string TROOP_ATTRS_IN_STRATEGY_PREF_PATH = "UI/Prefabs/TroopAttrsInStrategy"; // 战法详情中的部队属性条目的预设资源的路径

	private const int TROOP_ATTRS_ITEM_HEIGHT = 243; // 战法详情中的部队属性条目的高度

	private UISprite mIcon;
	private Transform mTroopAttrsRoot;
	private UIScrollView mTroopAttrsView;
	private UILabel mCostLbl;
	private UILabel mDescLbl;


	protected override void InitWnd()
	{
		base.InitWnd();

		// 遍历所有对象
		Transform targetTrans = null;
		for (int i = 0; i < mTransRef.childCount; ++i)
		{
			targetTrans = mTransRef.GetChild(i);
			if (targetTrans.name == "Icon")
			{
				mIcon = targetTrans.GetComponent<UISprite>();
			}
			else if (targetTrans.name == "Cost")
			{
				mCostLbl = targetTrans.GetComponent<UILabel>();
			}
			else if (targetTrans.name == "TroopAttrsRoot")
			{
				mTroopAttrsRoot = targetTrans;
				mTroopAttrsView = targetTrans.GetComponent<UIScrollView>();
			}
			else if (targetTrans.name == "DescLbl")
			{
				mDescLbl = targetTrans.GetComponent<UILabel>();
			}
		}
	}

	protected override void ClearWnd()
	{
		base.ClearWnd();
	}


	protected override void ResetWnd()
	{
		base.ResetWnd();
	}

	protected override void HideWnd()
	{
		base.HideWnd();
	}

	protected override void OnDisplay_End()
	{
		// The scroll view is rewound each time the window finishes displaying, and again when
		// ResetData fills it, so the list opens at its first entry.
		mTroopAttrsView.ResetPosition();

		base.OnDisplay_End();
	}

	// 重置部队属性条目区
	private void UpdateTroopAttrs(System.Collections.ArrayList infosList)
	{
		// Old entries are cleared first, so a shorter list leaves nothing behind from the previous
		// strategy.
		ClearChildren(mTroopAttrsRoot);

		GameObject troopAttrsPref = Resources.Load<GameObject>(TROOP_ATTRS_IN_STRATEGY_PREF_PATH);
		for (int i = 0; i < infosList.Count; ++i)
		{
			GameObject troopAttrsItemObj = Instantiate(troopAttrsPref) as GameObject;
			Transform troopAttrsItemTrans = troopAttrsItemObj.transform;
			troopAttrsItemTrans.parent = mTroopAttrsRoot;
			// Entry i sits at y = -i * 243; for example, the third entry (i = 2) is at -486.
			troopAttrsItemTrans.localPosition = new Vector3(0f, -i * TROOP_ATTRS_ITEM_HEIGHT, 0f);
			troopAttrsItemTrans.localRotation = Quaternion.identity;
			troopAttrsItemTrans.localScale = Vector3.one;

			TroopAttrsInStrategyCtrl troopAttrsCtrl = troopAttrsItemObj.GetComponent<TroopAttrsInStrategyCtrl>();
			// Each list element is cast to a Hashtable and handed whole to the entry's control.
			troopAttrsCtrl.Reset(infosList[i] as System.Collections.Hashtable);
		}
	}

	// 根据战法名，重置显示数据
	public void ResetData(string strategyTypeName, Color color)
	{
		System.Collections.Hashtable infosHt = StrategyInfos.Instance.GetStrategyInfos(strategyTypeName);
		// For an unknown strategy name the method returns early, and the window keeps whatever it
		// showed before.
		if (infosHt == null)
		{
			return;
		}

		// The title takes the strategy's name entry; the raw type name is used only as the icon's
		// sprite name.
		mWndTitle = infosHt["name"] as string;

		mIcon.spriteName = strategyTypeName;
		mIcon.color = color;

		mCostLbl.text = infosHt["cost"] as string;

		UpdateTroopAttrs(infosHt["troopAttrs"] as System.Collections.ArrayList);
		mTroopAttrsView.ResetPosition();

		mDescLbl.text = infosHt["desc"] as string;
	}
}
