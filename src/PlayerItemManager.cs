/*
 * Builds the in-battle item objects for each non-AI player, indexes them by a computed id, and
 * forwards frame, tick, UI, selection and server updates to them. It is a lazily created
 * singleton. Item type definitions are loaded from Resources once, in the constructor. The
 * per-scene counts and type id lists are loaded only when ReloadAllDatas is called. Reset rebuilds
 * every collection from the current players, and Clear destroys the items and nulls the
 * collections, so the dictionary-based methods return early until the next Reset. At most one item
 * is tracked as selected, with -1 meaning none, and notifications are queued until
 * GetItemNotificationsByTick drains them.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Player item manager.
/// </summary>
public class PlayerItemManager : WarItem {
    /// <summary>
    /// Item ids are playerId * 100 + itemIndex, so ids stay distinct between players while each
    /// player uses indexes 0 to 99; player 3, index 2 gives 302.
    /// </summary>
    private const int BASE_ITEM_ID_REF_PLAYER_ID_FACTOR = 100;
    private MFList<PlayerItem> mPlayerItemList;
    private Dictionary<int, PlayerItem> mPlayerItemDict;
    /// <summary>
    /// Keyed by player id rather than item id, so SetWarBase can find a player's war-base item from
    /// the WarBase alone.
    /// </summary>
    private Dictionary<int, PlayerItem_WarBase> mWBPlayerItemDict;	//warbase item dict
    /// <summary>
    /// Filled by NotifyItemInfos and emptied each time GetItemNotificationsByTick runs.
    /// </summary>
    private MFList<Hashtable> mNotificationList;
    /// <summary>
    /// Filled from the scene file's "active" array; LoadSceneRefPlayerItemInfos replaces it with a
    /// new list on each load.
    /// </summary>
    private MFList<string> activePlayerItemTypeIdList;
    /// <summary>
    /// Filled from the scene file's "default" array and copied by CreateAIPlayersItems.
    /// </summary>
    private MFList<string> defaultPlayerItemTypeIdList;
    private int maxStrategyItemsCount;
    private int maxTroopItemsCount;
    /// <summary>
    /// 战斗中已可以配置的道具列表信息.
    /// </summary>
    private Hashtable playerItemTypeInfos;
    /// <summary>
    /// -1 means nothing is selected; Reset sets it, and ResetItem restores it when the selected
    /// item accepts being unselected.
    /// </summary>
    private int curSelectedItemId;  //当前已选中道具ID
    /// <summary>
    /// Only Instance calls this constructor, so the item type table is read once for the lifetime
    /// of the singleton.
    /// </summary>
    private PlayerItemManager() {
        LoadPlayerItemInfos();
    }
    
    private static PlayerItemManager instance;
    
    private static string PLAYER_ITEM_INFOS_PATH = "DB/PlayerItem/PlayerItems";
    private static string SCENE_REF_PLAYER_ITEM_INFOS_PATH = "DB/PlayerItem/SceneRefInfos/";
    private static string MASS_CMD_ITEM_TYPE_ID = "mass_cmd";
    public int CurSelectedItemId {
        get {
            return curSelectedItemId;
        }
    }
    
    public MFList<string> ActivePlayerItemTypeIdList {
        get {
            return activePlayerItemTypeIdList;
        }   
    }
    public MFList<string> DefaultPlayerItemTypeIdList {
        get {
            return defaultPlayerItemTypeIdList;
        }   
    }   
    public int MaxTroopItemsCount {
        get {
            return maxTroopItemsCount;
        }
    }
    public int MaxStrategyItemsCount {
        get {
            return maxStrategyItemsCount;
        }
    }
    /// <summary>
    /// The first access creates the manager and so also triggers the Resources load of the item
    /// type JSON.
    /// </summary>
    public static PlayerItemManager Instance {
        get {
            if (instance == null) {
                instance = new PlayerItemManager();
            }
            return instance;
        }
    }
    /// <summary>
    /// Loads the scene related player item infos.
    /// </summary>
    /// <param name='warSceneName'>
    /// War scene name.
    /// </param>
    private void LoadSceneRefPlayerItemInfos(string warSceneName) {
        // The path is the scene-info folder plus the scene name; if no such resource exists,
        // jsonText is null and the next line throws.
        TextAsset jsonText = Resources.Load(SCENE_REF_PLAYER_ITEM_INFOS_PATH + warSceneName) as TextAsset;
        Hashtable playerItemTypes = MiniJSON.JsonDecode(jsonText.text) as Hashtable;
        // Convert.ToInt32 accepts whatever numeric type the JSON decoder produced for these
        // counts.
        maxTroopItemsCount = System.Convert.ToInt32(playerItemTypes["troopItemsCount"]);
        maxStrategyItemsCount = System.Convert.ToInt32(playerItemTypes["strategyItemsCount"]);
        // A new list is built on each load, so a list a caller already holds keeps the previous
        // scene's ids.
        activePlayerItemTypeIdList = new MFList<string>();
        ArrayList activePlayerItemTypes = playerItemTypes["active"] as ArrayList;
        for (int i=0;i<activePlayerItemTypes.Count;i++) {
            activePlayerItemTypeIdList.Add(activePlayerItemTypes[i] as string);
        }
        defaultPlayerItemTypeIdList = new MFList<string>();
        ArrayList defaultPlayerItemTypes = playerItemTypes["default"] as ArrayList;
        for (int i=0;i<defaultPlayerItemTypes.Count;i++) {
            defaultPlayerItemTypeIdList.Add(defaultPlayerItemTypes[i] as string);
        }
    }
    /// <summary>
    /// Loads the player items.
    /// </summary>
    private void LoadPlayerItemInfos() {
        TextAsset jsonText = Resources.Load(PLAYER_ITEM_INFOS_PATH) as TextAsset;
        // The table is keyed by item type id, and each value is a Hashtable that the other methods
        // read for "type" and "icon".
        playerItemTypeInfos = MiniJSON.JsonDecode(jsonText.text) as Hashtable;
    }
    private void CreatePlayerItem(int playerId,string typeId,int itemIndex) {
        int itemId = CalItemId(playerId, itemIndex);
        PlayerItem item = null;
        Hashtable playerItemTypeInfo = playerItemTypeInfos[typeId] as Hashtable;
        // Throws if typeId has no entry (null table) or if the "type" string is not a
        // PlayerItemType name.
        PlayerItemType type = (PlayerItemType)System.Enum.Parse(typeof(PlayerItemType), playerItemTypeInfo["type"] as string);
        // USE_TROOP and USE_STRATEGY get their own subclasses, and every other type gets the plain
        // PlayerItem.
        if (type == PlayerItemType.USE_TROOP) {
            item = new PlayerItem_Troop(itemId, typeId, playerId, type, playerItemTypeInfo);
        } else if (type == PlayerItemType.USE_STRATEGY) {
            item = new PlayerItem_Strategy(itemId, typeId, playerId, type, playerItemTypeInfo);
        } else {
            item = new PlayerItem(itemId, typeId, playerId, type, playerItemTypeInfo);
        }
        mPlayerItemList.Add(item);
        // Dictionary.Add throws if the id already exists, so two items with the same player and
        // index cannot coexist.
        mPlayerItemDict.Add(itemId, item);
    }
    /// <summary>
    /// 创建仅属于warbase的item，且该item需要从warbaseitems列表中加入
    /// </summary>
    /// <param name="myId">My identifier.</param>
    /// <param name="itemIndex">Item index.</param>
    private void CreateWarBasePlayerItem(int myId, int itemIndex) {
        int itemId = CalItemId(myId, itemIndex);
        // A war-base item has no type id or info table; it takes only its id, owner and the
        // WARBASE type.
        PlayerItem_WarBase item = new PlayerItem_WarBase(itemId, myId, PlayerItemType.WARBASE);
        mPlayerItemList.Add(item);
        mPlayerItemDict.Add(itemId, item);
        mWBPlayerItemDict.Add(myId, item);
    }
    private void CreatePlayerItemForAllPlayers() {
        PlayerManager playerMgr = WarManager.Instance.PlayerMgr;
        int count = playerMgr.PlayerCount;
        for (int i = 0; i < count; i++) {
            PlayerInfos player = playerMgr.GetPlayerInfosByIndex(i);
            if (player.IsAI) {
                continue;
            }
            // Index 0 is reserved for the war-base item, and typed items start at 1 because the
            // index is incremented before use: a controlled player 2 with two items gets 200, 201
            // and 202, while an uncontrolled one gets just 201 and 202.
            int itemIndex = 0;
            if (player.IsControlled) {
                CreateWarBasePlayerItem(player.PlayerId, itemIndex);
            }
            MFList<string> itemTypes = player.Items;
            for (int j = 0; j < itemTypes.size; j++) {
                itemIndex++;
                string itemTypeId = itemTypes[j];
                CreatePlayerItem(player.PlayerId, itemTypeId, itemIndex);
            }
        }
    }

    private void DestroyAllPlayerItems() {
        // Walking from the end means the element removed is always the last one, so positions not
        // yet visited do not move.
        for (int i = mPlayerItemList.size - 1; i >= 0; i--) {
            PlayerItem item = mPlayerItemList[i];
            // Each item is destroyed before it leaves the dictionary and the list.
            item.Destroy();
            mPlayerItemDict.Remove(item.ItemId);
            mPlayerItemList.FastRemoveAt(i);
        }
    }
    /// <summary>
    /// Only the scene file is reloaded; the item type table from the constructor is kept.
    /// </summary>
    public void ReloadAllDatas(string warSceneName) {
        LoadSceneRefPlayerItemInfos(warSceneName);
    }

    /// <summary>
    /// 创建系统默认AI玩家item
    /// </summary>
    /// <returns>The AI players items.</returns>
    public MFList<string> CreateAIPlayersItems(bool isPlayer) {
        // Returns a new list with copies of the default ids, so the caller can change it without
        // touching the stored defaults; ReloadAllDatas must run first or the stored list is null.
        MFList<string> itemTypes = new MFList<string>();
        for (int i = 0; i < defaultPlayerItemTypeIdList.size; i++) {
            itemTypes.Add(defaultPlayerItemTypeIdList[i]);
        }
        return itemTypes;
    }
    /// <summary>
    /// Gets the active item icon name by type identifier.
    /// </summary>
    /// <returns>The active item icon name by type identifier.</returns>
    /// <param name="itemTypeId">Item type identifier.</param>
    public string GetActiveItemIconNameByTypeId(string itemTypeId) {
        // An unknown itemTypeId gives a null table and the next line throws.
        Hashtable itemInfo = playerItemTypeInfos[itemTypeId] as Hashtable;
        return itemInfo["icon"] as string;
    }
    /// <summary>
    /// Gets the type of the active item by type identifier.
    /// </summary>
    /// <returns>The active item type by type identifier.</returns>
    /// <param name="itemTypeId">Item type identifier.</param>
    public PlayerItemType GetActiveItemTypeByTypeId(string itemTypeId) {
        Hashtable itemInfo = playerItemTypeInfos[itemTypeId] as Hashtable;
        return (PlayerItemType)System.Enum.Parse(typeof(PlayerItemType), itemInfo["type"] as string);
    }
    /// <summary>
    /// Gets the active item infos by type identifier.
    /// </summary>
    /// <returns>The active item infos by type identifier.</returns>
    /// <param name="itemTypeId">Item type identifier.</param>
    public Hashtable GetActiveItemInfosByTypeId(string itemTypeId) {
        // Returns the stored table itself, so changes made by the caller are seen by items created
        // later from the same type.
        return playerItemTypeInfos[itemTypeId] as Hashtable;
    }
    public void OnWarReady() {
        for (int i = 0; i < mPlayerItemList.size; i++) {
            mPlayerItemList[i].OnWarReady();
        }
    }
    /// <summary>
    /// Updates the player items status (for every tick).
    /// </summary>
    public void UpdatePlayerItems_OnTick(long tick) {
        for (int i = 0; i < mPlayerItemList.size; i++) {
            mPlayerItemList[i].Update_PerTick(tick);
        }
    }
    
    public void UpdatePlayerItemsUI_PerTick() {
        for (int i = 0; i < mPlayerItemList.size; i++) {
            mPlayerItemList[i].UpdateUI_PerTick();
        }
    }
    
    /// <summary>
    /// The new item's OnSelected runs first and may refuse by returning false; only on acceptance
    /// is the previous item unselected and the selection moved.
    /// </summary>
    public void OnSelectedPlayerItem(int itemId) {
        if (mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return;
        }
        // Reselecting the current item does nothing, so its OnSelected is not called twice.
        if (itemId == curSelectedItemId) {
            return;
        }
        if (mPlayerItemDict[itemId].OnSelected()) {
            if (curSelectedItemId != -1) {
                mPlayerItemDict[curSelectedItemId].OnUnselected();
            }
            curSelectedItemId = itemId;
        }
    }
    
    public void UpdateItemCommandPointCost(int itemId, int cmdPointCost) {
        if (mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return;
        }
        mPlayerItemDict[itemId].UpdateCommandPoint(cmdPointCost);
    }
    
    public void ResetItem(int itemId) {
        if (mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return;
        }
        PlayerItem item = mPlayerItemDict[itemId];
        if (itemId == curSelectedItemId) {  //选中的道具为当前道具，取消选中
            // If the item refuses to be unselected, the selection id stays, but the item is still
            // reset below.
            if (item.OnUnselected()) {
                curSelectedItemId = -1;
            }
        }
        item.Reset();
    }
    
    public void OnCtrlPlayerItemByAction(int itemId, PlayerItemCtrlActionType actionType) {
        // Control actions reach only the selected item; any other id is ignored.
        if (itemId != curSelectedItemId ||
            mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return;
        }
        mPlayerItemDict[itemId].OnCtrlByAction(actionType);
    }
    
    public void UpdateItemUIMask(int itemId, int curCount, int targetCount) {
        if (mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return;
        }
        mPlayerItemDict[itemId].UpdateUIMask(curCount, targetCount);
    }

    public void HighlightItemUI(int itemId) {
        if (mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return;
        }
        mPlayerItemDict[itemId].HighlightUI();
    }
    
    public void NotifyItemCMDStatusChanged(int itemId) {
        // As with control actions, only the selected item hears about command status changes.
        if (itemId != curSelectedItemId || mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return;
        }
        mPlayerItemDict[itemId].NotifyCMDStatusChanged();
    }    
    
    public void NotifyItemInfos(Hashtable itemInfos) {
        mNotificationList.Add(itemInfos);
    }   
    /// <summary>
    /// Gets the item notifications by tick.
    /// </summary>
    /// <returns>The item notifications by tick.</returns>
    public ArrayList GetItemNotificationsByTick() {
        // Copies the entries into a new list before clearing the queue, so each notification is
        // returned once and later NotifyItemInfos calls do not alter the result.
        ArrayList notifications = new ArrayList();
        for (int i = 0; i < mNotificationList.size; i++) {
            notifications.Add(mNotificationList[i]);
        }
        mNotificationList.Clear();
        return notifications;
    }
    
    public void ProcessItems(ArrayList items) {
        // A null batch is ignored, and entries whose itemId matches no item are skipped; unlike
        // the other lookups, this method does not guard against a null dictionary.
        if (items == null) {
            return;
        }
        for (int i = 0; i < items.Count; i++) {
            Hashtable item = items[i] as Hashtable;
            int itemId = System.Convert.ToInt32(item["itemId"]);
            if (!mPlayerItemDict.ContainsKey(itemId)) {
                continue;
            }
            mPlayerItemDict[itemId].Process(item);
        }
    }
    
    public int CalItemId(int playerId, int itemIndex) {
        return playerId * BASE_ITEM_ID_REF_PLAYER_ID_FACTOR + itemIndex;
    }
    
    public PlayerItem GetPlayerItemById(int itemId) {
        if (mPlayerItemDict == null || !mPlayerItemDict.ContainsKey(itemId)) {
            return null;
        }
        return mPlayerItemDict[itemId];
    }
    /// <summary>
    /// 赋值warBase对象
    /// </summary>
    /// <param name='warBase'>
    /// War base.
    /// </param>
    public void SetWarBase(WarBase warBase) {
        // Players without a war-base item, meaning AI players and players who are not controlled,
        // are ignored.
        if (!mWBPlayerItemDict.ContainsKey(warBase.PlayerId)) {
            return;
        }
        mWBPlayerItemDict[warBase.PlayerId].SetHandledWarBase(warBase);
    }
    public override void Reset() {
        // The collections must exist before CreatePlayerItemForAllPlayers adds to them, and the
        // player manager must already hold this war's players.
        base.Reset();
        mPlayerItemList = new MFList<PlayerItem>();
        mPlayerItemDict = new Dictionary<int, PlayerItem>();
        mNotificationList = new MFList<Hashtable>();
        curSelectedItemId = -1;
        mWBPlayerItemDict = new Dictionary<int, PlayerItem_WarBase>();
        CreatePlayerItemForAllPlayers();
    }
    
    public override void Clear() {
        mNotificationList.Clear();
        // Items are destroyed through the main list; the war-base dictionary holds the same
        // objects and is then only cleared.
        DestroyAllPlayerItems();
        mWBPlayerItemDict.Clear();
        mPlayerItemList = null;
        mPlayerItemDict = null;
        mNotificationList = null;
        mWBPlayerItemDict = null;
        base.Clear();
    }
    
    public override void WarUpdate_Update() {
        base.WarUpdate_Update();
        // Per-frame updates run separately from the tick-based update in UpdatePlayerItems_OnTick.
        for (int i = 0; i < mPlayerItemList.size; i++) {
            mPlayerItemList[i].Update_PerFrame();
        }
    }
}
