/*
 * Shows a summary row for every player and, for one chosen player, a grid of that player's items
 * with a name and description panel. UpdatePlayerSelections resizes a pool of war-info rows to the
 * PlayerManager's player count and refreshes each row; the first time players exist, it picks
 * PlayerManager.MyId as the displayed player. ResetPlayerSelectionsZone then fills a reusable pool
 * of selection controls from that player's items, keys each control by a displayed id and selects
 * the first item. mDisplayingPlayerId and mDisplayingItemDisplayedId hold the current choices,
 * with -1 and an empty string meaning nothing is shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIPlayerSelections : UIBehaviour
{
	private static string PLAYER_WAR_INFOS_PREF_PATH = "UI/Prefabs/PlayerWarInfos";
	private static string PLAYER_SELECTION_PREF_PATH = "UI/Prefabs/PlayerSelection";

	private const int PLAYER_WAR_INFOS_HEIGHT = 86; // 玩家战斗信息物体的自身高度

	private const int PLAYER_SELECTION_WIDTH = 100; // 玩家选择物体的自身宽度
	private const int PLAYER_SELECTION_HEIGHT = 100; // 玩家选择物体的自身高度
	private const int MAX_PLAYER_SELECTION_COUNT_PER_ROW = 5; // 每一行最多能显示玩家选择物体的数量

	/// <summary>
	/// -1 means no player is shown. ClearPlayerSelectionsZone resets the field to it, and
	/// UpdatePlayerWarInfos treats it as the cue to pick a default player.
	/// </summary>
	private int mDisplayingPlayerId = -1; // 正在显示的玩家的id

	private Transform mPlayerListRoot; // 玩家列表的根节点
	private Transform mPlayerSelectionsRoot; // 物品列表根节点
	private UILabel mItemName;
	private UILabel mItemDesc;
	private GameObject mPlayerSelectionPrefab; // 用于生成玩家选择区物体所需的预设

	private MFList<PlayerWarInfosCtrl> mPlayerWarInfosCtrlsList; // 玩家战斗信息控制器集合
	private MFList<PlayerSelectionCtrl> mPlayerSelectionCtrlsList; // 玩家选择控制器集合
	/// <summary>
	/// Maps displayed ids to the active controls. It is rebuilt on every reset, so only ids from
	/// the current player's items are valid keys.
	/// </summary>
	private Dictionary<string, PlayerSelectionCtrl> mPlayerSelectionCtrlsDict; // 玩家选择控制器字典
	private string mDisplayingItemDisplayedId = string.Empty; // 正在显示的物品的显示id


	protected override void InitWnd()
	{
		base.InitWnd();

		Transform targetTrans = null;

		mPlayerListRoot = FindChildTrans("PlayerListRoot");
		mPlayerWarInfosCtrlsList = new MFList<PlayerWarInfosCtrl>();

		mPlayerSelectionsRoot = FindChildTrans("PlayerSelectionsRoot");
		mPlayerSelectionCtrlsList = new MFList<PlayerSelectionCtrl>();
		mPlayerSelectionCtrlsDict = new Dictionary<string, PlayerSelectionCtrl>();

		targetTrans = FindChildTrans("ItemName");
		mItemName = targetTrans.GetComponent<UILabel>();
		targetTrans = FindChildTrans("ItemDesc");
		mItemDesc = targetTrans.GetComponent<UILabel>();

		// Loaded once at setup and reused by CreatePlayerSelectionObj; ClearWnd drops the
		// reference.
		mPlayerSelectionPrefab = Resources.Load(PLAYER_SELECTION_PREF_PATH) as GameObject;
	}

	protected override void ClearWnd()
	{
		mPlayerSelectionPrefab = null;

		base.ClearWnd();
	}

	// 生成玩家战斗信息物体
	private PlayerWarInfosCtrl CreatePlayerWarInfos(GameObject prefab, int index)
	{
		GameObject obj = GameObject.Instantiate(prefab);
		Transform objTrans = obj.transform;
		objTrans.parent = mPlayerListRoot;
		// Rows stack downward 86 units apart; for example, index 3 sits at y = -258.
		objTrans.localPosition = new Vector3(0f, -index * PLAYER_WAR_INFOS_HEIGHT, 0f);
		objTrans.localScale = Vector3.one;
		objTrans.localRotation = Quaternion.identity;

		PlayerWarInfosCtrl playerWarInfosCtrl = obj.GetComponent<PlayerWarInfosCtrl>();

		return playerWarInfosCtrl;
	}

	// 重置玩家战斗信息
	private void UpdatePlayerWarInfos()
	{
		PlayerManager playerMgr = WarInfos.Instance.PlayerMgr;
		PlayerWarInfosCtrl playerWarInfosCtrl = null;

		// 刷新玩家战斗信息物体
		if (mPlayerWarInfosCtrlsList.size < playerMgr.PlayerCount)
		{
			GameObject playerWarInfosPref = Resources.Load(PLAYER_WAR_INFOS_PREF_PATH) as GameObject;
			// Only the missing rows are created, starting at the current pool size, so existing
			// rows keep their positions.
			for (int i = mPlayerWarInfosCtrlsList.size; i < playerMgr.PlayerCount; ++i)
			{
				playerWarInfosCtrl = CreatePlayerWarInfos(playerWarInfosPref, i);

				mPlayerWarInfosCtrlsList.Add(playerWarInfosCtrl);
			}
		}
		else if (mPlayerWarInfosCtrlsList.size > playerMgr.PlayerCount)
		{
			// Removing from the end keeps the indexes of the rows still waiting to be removed
			// valid.
			for (int i = mPlayerWarInfosCtrlsList.size - 1; i >= playerMgr.PlayerCount; --i)
			{
				playerWarInfosCtrl = mPlayerWarInfosCtrlsList[i];
				mPlayerWarInfosCtrlsList.RemoveAt(i);
				Destroy(playerWarInfosCtrl.gameObject);
			}
		}

		// 重置玩家战斗信息物体
		for (int i = 0; i < mPlayerWarInfosCtrlsList.size; ++i)
		{
			playerWarInfosCtrl = mPlayerWarInfosCtrlsList[i];
			// Row i is filled from the player at index i, so the rows follow PlayerManager's index
			// order.
			playerWarInfosCtrl.Reset(playerMgr.GetPlayerInfosByIndex(i));
		}

		// 根据已有的玩家信息，调整界面上物品的展示
		if (mDisplayingPlayerId == -1 && playerMgr.PlayerCount > 0)
		{
			// A player who is already chosen is kept; the default applies only when nothing is
			// displayed yet.
			mDisplayingPlayerId = PlayerManager.MyId;
			ResetPlayerSelectionsZone();
		}
	}

	// 清空物品介绍区
	private void ClearItemInfosZone()
	{
		mDisplayingItemDisplayedId = string.Empty;

		mItemName.text = string.Empty;
		mItemDesc.text = string.Empty;
	}

	// 重置物品介绍区
	private void ResetItemInfosZone()
	{
		if (string.IsNullOrEmpty(mDisplayingItemDisplayedId))
		{
			ClearItemInfosZone();
			return;
		}

		// The displayed id must be a key in the current dictionary. Its control supplies the item
		// type id, whose name and desc entries fill the labels.
		Hashtable infos = PlayerItemManager.Instance.GetActiveItemInfosByTypeId(mPlayerSelectionCtrlsDict[mDisplayingItemDisplayedId].ItemTypeId);
		mItemName.text = infos["name"] as string;
		mItemDesc.text = infos["desc"] as string;
	}

	// 生成玩家选择区物体
	private PlayerSelectionCtrl CreatePlayerSelectionObj(int index)
	{
		GameObject obj = GameObject.Instantiate(mPlayerSelectionPrefab);
		Transform objTrans = obj.transform;
		// Items fill rows of five from left to right; for example, index 7 gives column 2 and row
		// 1, which places it at (200, -100).
		int column = index % MAX_PLAYER_SELECTION_COUNT_PER_ROW;
		int row = index / MAX_PLAYER_SELECTION_COUNT_PER_ROW;
		objTrans.parent = mPlayerSelectionsRoot;
		objTrans.localPosition = new Vector3(column * PLAYER_SELECTION_WIDTH, -row * PLAYER_SELECTION_HEIGHT, 0f);
		objTrans.localScale = Vector3.one;
		objTrans.localRotation = Quaternion.identity;

		PlayerSelectionCtrl playerSelection = obj.GetComponent<PlayerSelectionCtrl>();

		return playerSelection;
	}

	// 清除玩家选择区
	private void ClearPlayerSelectionsZone()
	{
		mDisplayingPlayerId = -1;

		// Controls are deactivated rather than destroyed, so later resets can reuse them.
		for (int i = 0; i < mPlayerSelectionCtrlsList.size; ++i)
		{
			mPlayerSelectionCtrlsList[i].SetActive(false);
		}
		mPlayerSelectionCtrlsDict.Clear();

		ClearItemInfosZone();
	}

	// 获得玩家选择控制器的显示id
	private string GetDisplayedId(string itemTypeId, int index)
	{
		// Adding the slot index keeps ids distinct when a player holds the same item type twice;
		// for example, type A at slots 0 and 2 gives A_0 and A_2.
		return string.Format("{0}_{1}", itemTypeId, index.ToString());
	}

	// 重置玩家选择区
	private void ResetPlayerSelectionsZone()
	{
		if (mDisplayingPlayerId == -1)
		{
			ClearPlayerSelectionsZone();
			return;
		}

		// Cleared before refilling, so ids from a previous player can no longer be looked up.
		mPlayerSelectionCtrlsDict.Clear();

		PlayerInfos playerInfos = WarInfos.Instance.PlayerMgr.GetPlayerInfosByPlayerId(mDisplayingPlayerId);
		MFList<string> items = playerInfos.Items;

		if (items.size < mPlayerSelectionCtrlsList.size)
		{
			int unactivedCount = items.size > 0 ? (items.size - 1) : 0;
			for (int i = unactivedCount; i < mPlayerSelectionCtrlsList.size; ++i)
			{
				mPlayerSelectionCtrlsList[i].SetActive(false);
			}
		}
		else if (items.size > mPlayerSelectionCtrlsList.size)
		{
			// Only the shortfall is created, and each new control takes its grid position from its
			// index.
			for (int i = mPlayerSelectionCtrlsList.size; i < items.size; ++i)
			{
				mPlayerSelectionCtrlsList.Add(CreatePlayerSelectionObj(i));
			}
		}

		// All of one player's selections share the colour at that player's colour index.
		Color selectionColor = ColorManager.Instance.GetColor(playerInfos.ColorIndex);

		// The loop resets and activates every control it fills, for the first items.size entries
		// of the pool.
		for (int i = 0; i < items.size; ++i)
		{
			PlayerSelectionCtrl selectionCtrl = mPlayerSelectionCtrlsList[i];
			string displayedId = GetDisplayedId(items[i], i);

			selectionCtrl.Reset(items[i], displayedId, selectionColor);
			selectionCtrl.SetActive(true);

			// Dictionary.Add throws on a duplicate key; the index suffix from GetDisplayedId keeps
			// keys unique for one player.
			mPlayerSelectionCtrlsDict.Add(displayedId, selectionCtrl);
		}

		if (items.size > 0)
		{
			// The first item is selected by default. With an empty item list, ResetItemInfosZone
			// instead leaves the labels blank.
			mDisplayingItemDisplayedId = GetDisplayedId(items[0], 0);
			mPlayerSelectionCtrlsDict[mDisplayingItemDisplayedId].SetSelected(true);
		}
		else
		{
			mDisplayingItemDisplayedId = string.Empty;
		}

		ResetItemInfosZone();
	}


	// 更新当前所有玩家选择
	public void UpdatePlayerSelections()
	{
		UpdatePlayerWarInfos();
	}

	// 显示指定玩家id的玩家信息
	public void ShowPlayerInfosByPlayerId(int playerId)
	{
		// Asking again for the player already shown is ignored, which keeps the current item
		// selection.
		if (playerId == mDisplayingPlayerId)
		{
			return;
		}

		mDisplayingPlayerId = playerId;
		ResetPlayerSelectionsZone();
	}

	// 显示指定显示id的物品
	public void ShowItemInfosByDisplayedId(string displayedId)
	{
		if (displayedId == mDisplayingItemDisplayedId)
		{
			return;
		}

		// The previous id may be empty, or left over from before a reset, so it is deselected only
		// if it is still a key.
		if (mPlayerSelectionCtrlsDict.ContainsKey(mDisplayingItemDisplayedId))
		{
			mPlayerSelectionCtrlsDict[mDisplayingItemDisplayedId].SetSelected(false);
		}
		// The new id must come from the current player's controls, or this indexer throws.
		mPlayerSelectionCtrlsDict[displayedId].SetSelected(true);
		mDisplayingItemDisplayedId = displayedId;
		ResetItemInfosZone();
	}
}
