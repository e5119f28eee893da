/*
 * Drives the lobby, where players gather for a networked war or start a single war against an AI.
 * Awake creates a PlayerManager, and creates a NetController object if none exists. Start clears
 * the loading fade and the UI, then subscribes to client connection events and net messages;
 * OnDestroy removes these subscriptions. Connection events add or remove players and broadcast the
 * full player list, and non-server peers replace their list from those broadcasts. Starting a war
 * fills the shared WarInfos. A networked server also spawns a persistent WarServer and broadcasts
 * the scene name, player list and random seeds, so clients enter item selection with the same
 * state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class LobbyController : MonoBehaviour {

	
	/// <summary>
	/// Public static field, set in Awake and cleared in OnDestroy.
	/// </summary>
	public static LobbyController Instance;
	public static string SCENE_NAME = "Lobby";
	
	/// <summary>
	/// Clients overwrite this from the start message, so every peer loads the server's scene.
	/// </summary>
	public string WarSceneName = "FirstWarScene";

	/* ---------- managers ---------- */

	private PlayerManager mPlayerManager;



	private void Awake() {
		mPlayerManager = new PlayerManager();

		Instance = this;	// instance
		
		// create NetController
		if (NetController.Instance == null) {
			GameObject netCtrlObj = new GameObject();
			netCtrlObj.name = "NetController";
			netCtrlObj.AddComponent<NetController>();
		}
	}

	private void Start() {
		// revert loading
		if (LoadingController.IsActiving())
			LoadingController.Revert(null);

		// Clears every window before UILobby is shown.
		UIManager.Instance.ClearAllUIWindows();
		UIManager.Instance.CreateAndShowWindow("UILobby");
		
		RegisterEvent();
		RegisterMsg();
	}

	private void OnDestroy() {
		UnregisterMsg();
		UnregisterEvent();
		
		Instance = null;	// instance
	}


	private void RegisterEvent() {
		ClientEventManager.Instance.Register(ClientEvent.CE_PLAYER_CONNECTED, OnPlayerConnectedToServer);
		ClientEventManager.Instance.Register(ClientEvent.CE_PLAYER_DISCONNECTED, OnPlayerDisconnectedToServer);
		ClientEventManager.Instance.Register(ClientEvent.CE_SERVER_INITIALIZED, OnServerStart);
	}
	private void UnregisterEvent() {
		// Removes the same three handlers that RegisterEvent added.
		ClientEventManager.Instance.Unregister(ClientEvent.CE_SERVER_INITIALIZED, OnServerStart);
		ClientEventManager.Instance.Unregister(ClientEvent.CE_PLAYER_CONNECTED, OnPlayerConnectedToServer);
		ClientEventManager.Instance.Unregister(ClientEvent.CE_PLAYER_DISCONNECTED, OnPlayerDisconnectedToServer);
	}

	private void RegisterMsg() {
		NetDispatcher.GetInstance().RegistHandler(NetMessage.BROADCAST_PLAYER_INFOS, BroadcastPlayerInfosMsgHandler);
		NetDispatcher.GetInstance().RegistHandler(NetMessage.CONFIRM_PLAYER_ID, ConfirmPlayerIdMsgHandler);
		NetDispatcher.GetInstance().RegistHandler(NetMessage.BROADCAST_START_SELECT_ITEM, BroadcastStartSelectItemMsgHandler);
	}
	private void UnregisterMsg() {
		NetDispatcher.GetInstance().UnregistHandler(NetMessage.BROADCAST_START_SELECT_ITEM, BroadcastStartSelectItemMsgHandler);
		NetDispatcher.GetInstance().UnregistHandler(NetMessage.CONFIRM_PLAYER_ID, ConfirmPlayerIdMsgHandler);
		NetDispatcher.GetInstance().UnregistHandler(NetMessage.BROADCAST_PLAYER_INFOS, BroadcastPlayerInfosMsgHandler);
	}

	// ********************************** client event handler **********************************
	private void OnServerStart(object arg) {
		// Any argument that is not a CE_NetworkPlayerArg is ignored.
		CE_NetworkPlayerArg ceArg = arg as CE_NetworkPlayerArg;
		if (ceArg == null)
			return;

		CreatePlayer(ceArg.PlayerId);
	}

	private void OnPlayerConnectedToServer(object arg) {
		CE_NetworkPlayerArg ceArg = arg as CE_NetworkPlayerArg;
		if (ceArg == null)
			return;

		CreatePlayer(ceArg.PlayerId);
	}

	private void OnPlayerDisconnectedToServer(object arg) {
		CE_NetworkPlayerArg ceArg = arg as CE_NetworkPlayerArg;
		if (ceArg == null)
			return;
		
		RemovePlayer(ceArg.PlayerId);
	}

	// ********************************** broadcast net message **********************************
	private void BroadcastPlayerInfosListMsg() {
		// Each broadcast carries the whole current list, not just the change.
		ArrayList playerInfosList = mPlayerManager.SerializeCurPlayerInfosToArrayList();
		NetController.Instance.BroadcastMsg(NetMessage.BROADCAST_PLAYER_INFOS, playerInfosList);
	}

	private void BroadcastStartSelectItemMsg(MFList<int> randomSeeds) {
		Hashtable msg = new Hashtable();
		// The keys "sceneName", "playerInfosList" and "randomSeeds" must match those read in
		// BroadcastStartSelectItemMsgHandler.
		msg.Add("sceneName", WarSceneName);

		ArrayList playerInfosList = mPlayerManager.SerializeCurPlayerInfosToArrayList();
		msg.Add("playerInfosList", playerInfosList);

		ArrayList randomSeedsList = new ArrayList();
		// Seeds are copied in order into an ArrayList, and the handler converts them back with
		// Convert.ToInt32.
		for (int i=0; i<randomSeeds.size; i++) {
			randomSeedsList.Add(randomSeeds[i]);
		}
		msg.Add("randomSeeds", randomSeedsList);

		NetController.Instance.BroadcastMsg(NetMessage.BROADCAST_START_SELECT_ITEM, msg);
	}

	// ********************************** net message handler **********************************
	private void BroadcastPlayerInfosMsgHandler(object msgObj) {
		// The server skips this message, so its own list is not replaced.
		if (NetController.Instance.IsServer)
			return;

		ArrayList playerInfosList = msgObj as ArrayList;
		mPlayerManager.ResetPlayerInfos(playerInfosList);
	}

	private void ConfirmPlayerIdMsgHandler(object msgObj) {
		Hashtable msg = msgObj as Hashtable;
		// Convert.ToInt32 accepts the boxed playerId whatever its numeric type.
		PlayerManager.MyId = System.Convert.ToInt32(msg["playerId"]);
	}

	private void BroadcastStartSelectItemMsgHandler(object msgObj) {
		if (NetController.Instance.IsServer)	// only client can process this msg
			return;

		Hashtable msg = msgObj as Hashtable;
		// The client adopts the server's scene name, players and seeds before moving on. Because
		// it is not the server, GoToItemSelectScene neither starts a WarServer nor broadcasts
		// again.
		WarSceneName = msg["sceneName"] as string;

		ArrayList playerInfosList = msg["playerInfosList"] as ArrayList;
		mPlayerManager.ResetPlayerInfos(playerInfosList);

		ArrayList randomSeedsList = msg["randomSeeds"] as ArrayList;
		MFList<int> randomSeeds = new MFList<int>();
		for (int i=0; i<randomSeedsList.Count; i++) {
			randomSeeds.Add(System.Convert.ToInt32(randomSeedsList[i]));
		}
		MyRandom.UpdateRandomSeeds(randomSeeds);

		GoToItemSelectScene(true);
	}

	// ********************************** create or remove PlayerInfos **********************************
	private void CreatePlayer(int playerId) {
		// Every addition triggers a full player-list broadcast; RemovePlayer does the same.
		mPlayerManager.CreateNewPlayer(playerId, false, false);
		BroadcastPlayerInfosListMsg();
	}
	
	private void RemovePlayer(int playerId) {
		mPlayerManager.DestroyPlayer(playerId);
		BroadcastPlayerInfosListMsg();
	}

	private void CreateAIInfos() {
		int aiId = PlayerManager.NextPlayerId;
		mPlayerManager.CreateNewPlayer(aiId, true, false);
	}

	private void CreateLocalPlayerInfosForSingleWarMode() {
		// The manager is reset first, so the single war has exactly the local player, as MyId, and
		// one AI.
		mPlayerManager.ResetPlayerInfos();

		// create my playerInfos
		int myId = PlayerManager.NextPlayerId;
		PlayerManager.MyId = myId;
		mPlayerManager.CreateNewPlayer(myId, false, true);

		// create ai playerInfos
		CreateAIInfos();
	}

	private void StartWarServer() {
		GameObject warServerObj = new GameObject("WarServer");
		warServerObj.AddComponent<WarServer>();
		// DontDestroyOnLoad keeps the WarServer alive through the item-select and war scene loads.
		GameObject.DontDestroyOnLoad(warServerObj);
	}

	// ********************************** go to warScene or itemSelectScene **********************************
	
	private void UpdateWarInfos(bool netEnabled) {
		WarInfos warInfos = WarInfos.Instance;
		warInfos.WarSceneName = WarSceneName;
		warInfos.SourceSceneName = SCENE_NAME;
		warInfos.NetEnabled = netEnabled;
		// An online game is a duel with both sides' controls; a single war is played as a campaign battle.
		warInfos.BType = netEnabled ? BattleType.LH_VS_RH : BattleType.CAMPAIGN;
		warInfos.PlayerMgr = mPlayerManager;

		// warClient
		if (netEnabled) {
			warInfos.CurWarClient = new WarClient_Online();
		} else {
			warInfos.CurWarClient = new WarClient_Offline();
		}
	}

	private void GoToItemSelectScene(bool netEnabled) {
		UpdateWarInfos(netEnabled);

		// Only a networked server starts the WarServer, creates seeds, applies them locally and
		// broadcasts them. Clients have already applied the received seeds, and offline play sets
		// its seeds in TryToStartSingleWar.
		if (netEnabled && NetController.Instance.IsServer) {	// server sync
			StartWarServer();

			MFList<int> randomSeeds = MyRandom.CreateRandomSeeds();
			MyRandom.UpdateRandomSeeds(randomSeeds);
			
			BroadcastStartSelectItemMsg(randomSeeds);
		}
		
		LoadItemSelectScene();
	}
	
	private void LoadItemSelectScene() {
		// Loads the scene directly, with no loading fade.
		SceneManager.LoadScene("ItemSelect");
	}

	// ********************************** entrance for UI **********************************

	public void TryToStartMultiWar(bool needAI) {
		// Calls from a non-server peer are ignored; needAI adds one AI before the war starts.
		if (!NetController.Instance.IsServer)
			return;
		
		if (needAI)
			CreateAIInfos();
		
		GoToItemSelectScene(true);
	}
	
	public void TryToStartSingleWar() {
		CreateLocalPlayerInfosForSingleWarMode();
		
		// Seeds are applied here because the offline path of GoToItemSelectScene does not create
		// them.
		MyRandom.UpdateRandomSeeds(MyRandom.CreateRandomSeeds());
		GoToItemSelectScene(false);
	}
}
