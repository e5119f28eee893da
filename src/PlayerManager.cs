/*
 * Keeps two layers of player state: PlayerInfos records, held both by id and in insertion order
 * with a running AI count, and per-war WarPlayer objects built from those records.
 * ResetWarPlayersAndLoadAIDatas creates the war collections, so lookups, PrepareAI and per-tick AI
 * processing need it to run first; ClearWarPlayers sets them back to null. AI data comes from a
 * JSON resource named after the current scene: its items section registers troop and strategy
 * types for each AI player, and its behaviours section is handed to each AI war player in
 * PrepareAI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerManager {
	
	/// <summary>
	/// Any record added with this id becomes MyInfos and is marked controlled.
	/// </summary>
	public static int MyId;

	/// <summary>
	/// Holds the same records as mPlayerInfosList; the list keeps insertion order for indexing and
	/// serialization.
	/// </summary>
	private Dictionary<int, PlayerInfos> mPlayerIdDict = new Dictionary<int, PlayerInfos>();
	private MFList<PlayerInfos> mPlayerInfosList = new MFList<PlayerInfos>();
	/// <summary>
	/// Kept in step on every add, update and remove, including when an update flips a record's IsAI
	/// flag.
	/// </summary>
	private int mAICount;
	
	public PlayerInfos MyInfos = null;

	private MFList<WarPlayer> mWarPlayerList;
	private Dictionary<int, WarPlayer> mWarPlayerDict;
	private MFList<WarPlayer> mOpponentWarPlayerList;
	private MFList<WarPlayer> mPlayerWarPlayerList;
	private MFList<WarPlayer_AI> mAIWarPlayerList;

	/// <summary>
	/// Set only while building AI war players; null when no scene resource was found.
	/// </summary>
	private Hashtable mAIDatas;

	public WarPlayer MySelf;

	private static int mNextPlayerId = 1;
	/// <summary>
	/// Returns the current value and then increments it, so successive reads give 1, 2, 3; the
	/// counter is static and is never reset here.
	/// </summary>
	public static int NextPlayerId {
		get {
			int nextPlayerId = mNextPlayerId;
			mNextPlayerId ++;
			return nextPlayerId;
		}
	}

	private static string AI_DATA_PATH = "DB/AI/";
	
	public int PlayerCount {
		get {return mPlayerInfosList.size;}
	}

	public int AICount {
		get {return mAICount;}
	}

	public int OpponentWarPlayerCount {
		get {return mOpponentWarPlayerList == null ? 0 : mOpponentWarPlayerList.size;}
	}

	public int PlayerWarPlayerCount {
		get {return mPlayerWarPlayerList == null ? 0 : mPlayerWarPlayerList.size;}
	}

	/// <summary>
	/// A known id is updated in place, keeping the stored object, so references already held in the
	/// list or in MyInfos stay valid. For example, updating a non-AI record with an AI one adds 1
	/// to mAICount, and the reverse subtracts 1. A new id goes into both collections; null is
	/// ignored.
	/// </summary>
	private void AddOrUpdatePlayerInfos(PlayerInfos playerInfos) {
		if (playerInfos == null) {
			return;
		}
		
		if (mPlayerIdDict.ContainsKey(playerInfos.PlayerId)) {
			PlayerInfos existingPlayerInfos = mPlayerIdDict[playerInfos.PlayerId];

			if (existingPlayerInfos.IsAI != playerInfos.IsAI) {
				mAICount += (playerInfos.IsAI ? 1 : -1);
			}

			existingPlayerInfos.CopyExceptPlayerIdFrom(playerInfos);
		}
		else {
			mPlayerIdDict.Add(playerInfos.PlayerId, playerInfos);
			mPlayerInfosList.Add(playerInfos);

			if (playerInfos.IsAI) {
				mAICount ++;
			}
		}
		
		if (playerInfos.PlayerId == MyId) {
			// Points at the stored record, which for an update is the existing object and not the
			// argument.
			MyInfos = mPlayerIdDict[playerInfos.PlayerId];
			MyInfos.IsControlled = true;
		}
	}

	public void ResetPlayerInfos() {
		mPlayerIdDict.Clear();
		mPlayerInfosList.Clear();
		mAICount = 0;
		MyInfos = null;
	}

	/// <summary>
	/// Rebuilds all records from hashtables in the form SerializeCurPlayerInfosToArrayList
	/// produces.
	/// </summary>
	public void ResetPlayerInfos(ArrayList playerInfoList) {
		ResetPlayerInfos();
		
		for (int i = 0; i < playerInfoList.Count; i ++) {
			AddOrUpdatePlayerInfos(new PlayerInfos(playerInfoList[i] as Hashtable));
		}
	}
	
	/// <summary>
	/// Ignores null and unknown ids; otherwise keeps the AI count and MyInfos in step with the
	/// removal.
	/// </summary>
	public void RemovePlayerInfos(PlayerInfos playerInfos) {
		if (playerInfos == null || !mPlayerIdDict.ContainsKey(playerInfos.PlayerId)) {
			return;
		}
		
		mPlayerIdDict.Remove(playerInfos.PlayerId);
		mPlayerInfosList.Remove(playerInfos);

		if (playerInfos.IsAI) {
			mAICount --;
		}

		if (playerInfos.PlayerId == MyId) {
			MyInfos = null;
		}
	}
	
	public PlayerInfos CreateNewPlayer(int playerId, bool isAI, bool isControlled) {
		PlayerInfos playerInfos = new PlayerInfos(playerId);
		playerInfos.IsAI = isAI;
		// Parsed as (!isAI && isControlled) || playerId == MyId, so an AI record is controlled
		// only when its id is MyId.
		playerInfos.IsControlled = !isAI && isControlled || playerId == MyId;
		// Sides alternate by how many records exist when this runs: with 0 existing this is true,
		// with 1 false, with 2 true.
		playerInfos.IsPlayer = mPlayerInfosList.size % 2 == 0;
		
		AddOrUpdatePlayerInfos(playerInfos);
		
		return playerInfos;
	}
	
	public void DestroyPlayer(int playerId) {
		if (mPlayerIdDict.ContainsKey(playerId)) {
			PlayerInfos playerInfos = mPlayerIdDict[playerId];
			
			RemovePlayerInfos(playerInfos);
		}
	}

	public PlayerInfos GetPlayerInfosByPlayerId(int playerId) {
		PlayerInfos playerInfos = null;
		
		if (mPlayerIdDict.ContainsKey(playerId)) {
			playerInfos = mPlayerIdDict[playerId];
		}
		
		return playerInfos;
	}

	public PlayerInfos GetPlayerInfosByIndex(int index) {
		return mPlayerInfosList[index];
	}

	public MFList<int> GetAllPlayerIdsList() {
		MFList<int> keysList = new MFList<int>();
		for (int i=0; i<mPlayerInfosList.size; i++) {
			keysList.Add(mPlayerInfosList[i].PlayerId);
		}
		return keysList;
	}

	public void SetupAIItems() {
		for (int i=0; i<mPlayerInfosList.size; i++) {
			PlayerInfos playerInfos = mPlayerInfosList[i];

			if (playerInfos.IsAI) {
				// Each AI record gets items chosen for its own side.
				playerInfos.Items = PlayerItemManager.Instance.CreateAIPlayersItems(playerInfos.IsPlayer);
			}
		}
	}

	public ArrayList SerializeCurPlayerInfosToArrayList() {
		ArrayList playerInfoList = new ArrayList();
		for (int i=0; i<mPlayerInfosList.size; i++) {
			playerInfoList.Add(mPlayerInfosList[i].SerializeToHashtable());
		}
		return playerInfoList;
	}

	/// <summary>
	/// Unknown ids are ignored; the given list is stored as is.
	/// </summary>
	public void UpdatePlayerSelectedItems(int playerId, MFList<string> selectedItems) {
		if (mPlayerIdDict.ContainsKey(playerId)) {
			mPlayerIdDict[playerId].Items = selectedItems;
		}
	}








	private void AddWarPlayer(WarPlayer warPlayer) {
		mWarPlayerList.Add(warPlayer);
		// Dictionary.Add throws if a war player with this id is already registered.
		mWarPlayerDict.Add(warPlayer.MyInfos.PlayerId, warPlayer);

		if (warPlayer.IsPlayer) {
			// Every war player goes into exactly one side list, plus the AI list when it is a
			// WarPlayer_AI.
			mPlayerWarPlayerList.Add(warPlayer);
		}
		else {
			mOpponentWarPlayerList.Add(warPlayer);
		}

		WarPlayer_AI warPlayerAI = warPlayer as WarPlayer_AI;
		if (warPlayerAI != null) {
			mAIWarPlayerList.Add(warPlayerAI);
		}
	}

	/// <summary>
	/// Undoes each registration made by AddWarPlayer.
	/// </summary>
	private void RemoveWarPlayer(WarPlayer warPlayer) {
		mWarPlayerList.Remove(warPlayer);
		mWarPlayerDict.Remove(warPlayer.MyInfos.PlayerId);

		if (warPlayer.IsPlayer) {
			mPlayerWarPlayerList.Remove(warPlayer);
		}
		else {
			mOpponentWarPlayerList.Remove(warPlayer);
		}

		WarPlayer_AI warPlayerAI = warPlayer as WarPlayer_AI;
		if (warPlayerAI != null) {
			mAIWarPlayerList.Remove(warPlayerAI);
		}
	}

	private Hashtable TryToGetAIDatas() {
		TextAsset ta = Resources.Load<TextAsset>(AI_DATA_PATH + WarManager.Instance.SceneName);
		if (ta == null) {
			return null;
		}
		else {
			// Returns null when the decoded JSON is not an object.
			return MiniJSON.JsonDecode(ta.text) as Hashtable;
		}
	}

	/// <summary>
	/// Builds a fresh war player for every current record, replacing any previous war collections.
	/// </summary>
	public void ResetWarPlayersAndLoadAIDatas() {
		mWarPlayerList = new MFList<WarPlayer>();
		mWarPlayerDict = new Dictionary<int, WarPlayer>();
		mOpponentWarPlayerList = new MFList<WarPlayer>();
		mPlayerWarPlayerList = new MFList<WarPlayer>();
		mAIWarPlayerList = new MFList<WarPlayer_AI>();

		WarPlayer warPlayer = null;

		for (int i = 0; i < mPlayerInfosList.size; i ++) {
			PlayerInfos playerInfos = mPlayerInfosList[i];

			if (playerInfos.IsAI) {
				warPlayer = new WarPlayer_AI(playerInfos);

				// Reloaded for each AI player, and each one registers the listed troop and
				// strategy types under its own id and side.
				mAIDatas = TryToGetAIDatas();
				if (mAIDatas != null) {
					Hashtable itemsSet = mAIDatas["items"] as Hashtable;
					ArrayList troopsArray = itemsSet["troops"] as ArrayList;
					ArrayList strategysArray = itemsSet["strategy"] as ArrayList;
					for (int tIndex = 0; tIndex < troopsArray.Count; tIndex ++) {
						// Enum.Parse throws on a name that is not a member of the enum.
						TroopsManager.Instance.RegisterTroopType(
							(TroopType)System.Enum.Parse(typeof(TroopType), troopsArray[tIndex] as string),
							playerInfos.IsPlayer, playerInfos.PlayerId
						);
					}
					for (int sIndex = 0; sIndex < strategysArray.Count; sIndex ++) {
						StrategyManager.Instance.RegisterStrategyType(
							(StrategyType)System.Enum.Parse(typeof(StrategyType), strategysArray[sIndex] as string),
							playerInfos.PlayerId
						);
					}
				}
			}
			else {
				warPlayer = new WarPlayer(playerInfos);
			}
			// Reference comparison; it matches because MyInfos is the stored record from the list.
			if (playerInfos == MyInfos) {
				MySelf = warPlayer;
			}
			AddWarPlayer(warPlayer);
		}
	}

	public void ClearWarPlayers() {
		// Walks backwards so each removal does not shift entries still to be visited.
		for (int i = mWarPlayerList.size - 1; i >= 0; i --) {
			WarPlayer warPlayer = mWarPlayerList[i];
			
			RemoveWarPlayer(warPlayer);
		}

		MySelf = null;
		// After this the count properties return 0, but lookups and AI calls need
		// ResetWarPlayersAndLoadAIDatas again.
		mWarPlayerList = null;
		mWarPlayerDict = null;
		mPlayerWarPlayerList = null;
		mOpponentWarPlayerList = null;
		mAIWarPlayerList = null;
		mAIDatas = null;
	}

	/// <summary>
	/// Collects distinct WBType values for one side in first-seen order; for example, side records
	/// with WBType A, B, A give the list A, B.
	/// </summary>
	public MFList<TroopType> GetWarBaseTypeListForCurWar(bool isPlayer) {
		MFList<TroopType> baseTypeList = new MFList<TroopType>();

		PlayerInfos playerInfo = null;
		for (int i = 0; i < mPlayerInfosList.size; i ++) {
			playerInfo = mPlayerInfosList[i];

			TroopType wbType = playerInfo.WBType;
			if (playerInfo.IsPlayer == isPlayer && !baseTypeList.Contains(wbType)) {
				baseTypeList.Add(wbType);
			}
		}

		return baseTypeList;
	}

	public void PrepareAI() {
		// Returning early here skips reading mAIDatas when no AI players exist or the scene has no
		// AI data; such AI players then take no actions.
		if (mAIWarPlayerList.size == 0 || mAIDatas == null) {
			return;
		}

		// All AI war players share the same behaviours section.
		Hashtable behavioursSet = mAIDatas["behaviours"] as Hashtable;
		for (int i = 0; i < mAIWarPlayerList.size; i ++) {
			mAIWarPlayerList[i].PrepareAI(behavioursSet);
		}
	}

	public WarPlayer GetWarPlayerByPlayerId(int playerId) {
		if (!mWarPlayerDict.ContainsKey(playerId)) {
			return null;
		}

		return mWarPlayerDict[playerId];
	}

	public WarPlayer GetPlayerWarPlayer(int index) {
		// An index past the end gives null instead of an element.
		return index >= mPlayerWarPlayerList.size ? null : mPlayerWarPlayerList[index];
	}

	public WarPlayer GetOpponentWarPlayer(int index) {
		return index >= mOpponentWarPlayerList.size ? null : mOpponentWarPlayerList[index];
	}

	public void ProcessAIActionsPerTick(long tick) {
		// Without AI data PrepareAI built no behaviour trees, so no AI updates run.
		if (mAIDatas == null) {
			return;
		}
		for (int i = 0; i < mAIWarPlayerList.size; i ++) {
			mAIWarPlayerList[i].ProcessAIActionsPerTick(tick);
		}
	}

	/// <summary>
	/// Removes only the war player; its PlayerInfos record and MySelf are left as they are.
	/// </summary>
	public void RemoveWarPlayerByPlayerId(int playerId) {
		if (!mWarPlayerDict.ContainsKey(playerId)) {
			return;
		}

		RemoveWarPlayer(mWarPlayerDict[playerId]);
	}
}
