/*
 * Runs the item-selection step before a war. On Start it clears all UI windows and creates the
 * selection window. It subscribes to player connect and disconnect events, reloads the player's
 * item data for the current war scene and fills the window with the active and default item type
 * ids. The window calls TryToAddOneItem and TryToMinusOneItem to enforce limits on troop and
 * strategy items. Confirming stores the local player's selection, then either sends it to the
 * server or sets up AI items, and opens the war scene.
 */
using System;
using System.Collections;
using UnityEngine.SceneManagement;

public class ItemSelectController : UnityEngine.MonoBehaviour
{
    private WarInfos warInfos;
	private UIItemSelect uiItemSelectWnd;
	private PlayerItemManager playerItemManager;

	//to control total items count
	private int totalTroopItemsCount;
	/// <summary>
	/// Running totals kept only by TryToAddOneItem and TryToMinusOneItem; both start at 0 in Awake.
	/// </summary>
	private int totalStrategyItemsCount;

	public static ItemSelectController Instance;

	private void Awake()
	{
		warInfos = WarInfos.Instance;
		playerItemManager = PlayerItemManager.Instance;

		totalTroopItemsCount = 0;
		totalStrategyItemsCount = 0;

		Instance = this;
	}

	private void Start()
	{
		//clear all
		UIManager.Instance.ClearAllUIWindows();
		uiItemSelectWnd = UIManager.Instance.CreateWindow("UIItemSelect") as UIItemSelect;

		RegisterEvent();

		// Reloads the data for the current war scene before InitAndShowUIWnd reads its item id
		// lists.
		playerItemManager.ReloadAllDatas(warInfos.WarSceneName);

		InitAndShowUIWnd();
	}

	private void OnDestroy()
	{
		UnregisterEvent();
		Instance = null;
	}	

	private void RegisterEvent()
	{
		ClientEventManager.Instance.Register(ClientEvent.CE_PLAYER_CONNECTED, OnPlayerConnectedToServer);
		ClientEventManager.Instance.Register(ClientEvent.CE_PLAYER_DISCONNECTED, OnPlayerDisconnectedToServer);
	}

	private void UnregisterEvent()
	{
		ClientEventManager.Instance.Unregister(ClientEvent.CE_PLAYER_CONNECTED, OnPlayerConnectedToServer);
		ClientEventManager.Instance.Unregister(ClientEvent.CE_PLAYER_DISCONNECTED, OnPlayerDisconnectedToServer);
	}

	private void InitAndShowUIWnd()
	{
		//data init
		uiItemSelectWnd.InitPlayerItems(playerItemManager.ActivePlayerItemTypeIdList, playerItemManager.DefaultPlayerItemTypeIdList);

		//show UI
		uiItemSelectWnd.Show();
	}

	private void GoToWar()
	{
		WarManager.OpenWarScene();
	}

	private void OnPlayerConnectedToServer(object arg)
	{
		CE_NetworkPlayerArg player = arg as CE_NetworkPlayerArg;
		if (player == null)
		{
			return;
		}
	}

	private void OnPlayerDisconnectedToServer(object arg)
	{
		CE_NetworkPlayerArg player = arg as CE_NetworkPlayerArg;
		if (player == null)
		{
			return;
		}
	}

	/// <summary>
	/// Reads the items back from the local player's infos, so it must run after
	/// UpdatePlayerSelectedItems has stored them; they are copied into an ArrayList for the network
	/// message.
	/// </summary>
	private void NotifyMySelections()
	{
		ArrayList items = new ArrayList();
		MFList<string> myItems = warInfos.PlayerMgr.MyInfos.Items;
		for (int i = 0; i < myItems.size; i++)
		{
			items.Add(myItems[i]);
		}
		NetController.Instance.SendMsgToServer(NetMessage.NOTIFY_SELECTED_ITEM, items);
	}

	/// <summary>
	/// An empty selection is ignored and the scene stays open.
	/// </summary>
	public void TryToConfirmSelections(MFList<string> selectedItems)
	{
		if (selectedItems.size <= 0)
		{
			return;
		}

		warInfos.PlayerMgr.UpdatePlayerSelectedItems(PlayerManager.MyId, selectedItems);

		if (warInfos.NetEnabled)
		{
			NotifyMySelections();
		}
		else
		{
			warInfos.PlayerMgr.SetupAIItems();
		}

		GoToWar();
	}

	/// <summary>
	/// Troop items allow one of each type (any curCount above 0 rejects) and a total up to
	/// MaxTroopItemsCount. Strategy items are limited only by MaxStrategyItemsCount. Other types
	/// are accepted without counting. Enum.Parse throws if "type" is not a PlayerItemType name.
	/// </summary>
	public bool TryToAddOneItem(string itemTypeId, int curCount)
	{
		Hashtable infos = playerItemManager.GetActiveItemInfosByTypeId(itemTypeId);
		PlayerItemType itemType = (PlayerItemType)System.Enum.Parse(typeof(PlayerItemType), infos["type"] as string);

		if (itemType == PlayerItemType.USE_TROOP)
		{
			if (curCount > 0 || totalTroopItemsCount >= playerItemManager.MaxTroopItemsCount)
			{
				return false;
			}
			totalTroopItemsCount++;
		}
		else if (itemType == PlayerItemType.USE_STRATEGY)
		{
			if (totalStrategyItemsCount >= playerItemManager.MaxStrategyItemsCount)
			{
				return false;
			}
			totalStrategyItemsCount++;
		}

		return true;
	}

	/// <summary>
	/// Mirror of TryToAddOneItem: it refuses to go below zero, and other item types return true
	/// without counting.
	/// </summary>
	public bool TryToMinusOneItem(string itemTypeId)
	{
		Hashtable infos = playerItemManager.GetActiveItemInfosByTypeId(itemTypeId);
		PlayerItemType itemType = (PlayerItemType)System.Enum.Parse(typeof(PlayerItemType), infos["type"] as string);

		if (itemType == PlayerItemType.USE_TROOP)
		{
			if (totalTroopItemsCount <= 0)
			{
				return false;
			}
			totalTroopItemsCount--;
		}
		else if (itemType == PlayerItemType.USE_STRATEGY)
		{
			if (totalStrategyItemsCount <= 0)
			{
				return false;
			}
			totalStrategyItemsCount--;
		}

		return true;
	}

	public void TryToShowItemInfos(string itemTypeId)
	{
		uiItemSelectWnd.ShowItemInfos(itemTypeId);
	}
}
