/*
 * Runs a local sandbox scene in which one device sets up both the right-hand and left-hand armies
 * on one map. OpenSandbox stores the map name and an optional return callback in static fields,
 * then starts the loading fade, whose callback loads this scene. Awake builds the two local
 * players, and Start reads the stored map, draws its background, shows the UI and fades the
 * loading screen out. TryToPlay fills both players' items and WBType, writes the setup into the
 * shared WarInfos and opens the war scene offline. Leaving calls the stored callback once, or
 * opens the menu if there is none.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class LHvsRHController : MonoBehaviour {

	public static string SCENE_NAME = "LHvsRH";



	/// <summary>
	/// Receives curMapName when the player leaves; MapCollectionController passes
	/// OpenMapCollectionScene here so the browser reopens on the same map.
	/// </summary>
	public delegate void BackToSourceSceneHandler(string targetMapName);
	private static BackToSourceSceneHandler BACK_TO_SOURCE_SCENE_HANDLER = null;

	/// <summary>
	/// Static because OpenSandbox writes it before the scene exists and Start reads it afterwards;
	/// Start clears it, so a later load without OpenSandbox falls back to the default map.
	/// </summary>
	private static string DIRECT_TO_MAP_NAME = string.Empty;



	private string curMapName;
	private PlayerManager mPlayerMgr;
	private PlayerInfos mOpponentInfos;
	// misc
	private WarScene curWarScene;
	private WarSceneManager warSceneManager;
	// managers
	private InputController inputCtrl;

	public string CurMapName { get {return curMapName;} }
	
	
	private static LHvsRHController instance;
	
	public static LHvsRHController Instance {
		get {return instance;}
	}



	private void Awake() {
		// OpenSandbox checks this field, so the scene cannot be opened again while it is alive.
		instance = this;

		CreateLocalPlayerInfos();

		warSceneManager = WarSceneManager.Instance;
	}

	private void Start() {
		curMapName = DIRECT_TO_MAP_NAME;
		InitMapDatas();

		UIManager.Instance.CreateAndShowWindow("UILHvsRH");

		DIRECT_TO_MAP_NAME = string.Empty;

		// register inputHandlers
		inputCtrl = InputController.Instance;
		inputCtrl.RegisterBackHandler(ProcessBack);

		if (LoadingController.IsActiving())
			LoadingController.Revert(null);
	}

	private void OnDestroy() {
		if (curWarScene != null) {
			curWarScene.Clear();
			curWarScene = null;
		}

		if (inputCtrl != null)
			inputCtrl.UnregisterBackHandler(ProcessBack);

		instance = null;
	}



	/// <summary>
	/// Both players come from a fresh PlayerManager with the same creation flags; the first id
	/// becomes MyId with colour index 0, and the second player, the opponent, gets colour index 1.
	/// </summary>
	private void CreateLocalPlayerInfos() {
		mPlayerMgr = new PlayerManager();

		// create my playerInfos
		int myId = PlayerManager.NextPlayerId;
		PlayerManager.MyId = myId;
		mPlayerMgr.CreateNewPlayer(myId, false, true);
		mPlayerMgr.MyInfos.ColorIndex = 0;

		// create opponent playerInfos
		int opponentId = PlayerManager.NextPlayerId;
		mOpponentInfos = mPlayerMgr.CreateNewPlayer(opponentId, false, true);
		mOpponentInfos.ColorIndex = 1;
	}

	private void InitMapDatas() {
		// An empty stored name, as when the scene is loaded without OpenSandbox, falls back to
		// DEFAULT_SCENE_NAME.
		if (string.IsNullOrEmpty(curMapName)) {
			curMapName = WarSceneManager.DEFAULT_SCENE_NAME;
		}
		Hashtable sceneInfos = warSceneManager.GetSceneInfos(curMapName);

		Hashtable bgDatas = sceneInfos["background"] as Hashtable;
		curWarScene = new WarScene(bgDatas);
		curWarScene.InitWarScene(false, true, true);
		curWarScene.ResetWarCamera(Camera.main);
	}

	/// <summary>
	/// Builds item keys as lowercased names with a prefix, troops first and then strategies; for
	/// example, troops [Archer] and strategies [Fire] give [troop_archer, strategy_fire]. Two empty
	/// lists give an empty list.
	/// </summary>
	private MFList<string> GetItemList(MFList<string> selectedTroopNameList, MFList<string> selectedStrategyNameList) {
		MFList<string> playerItems = new MFList<string>();
		// add selectedTroopList to playerItems
		for (int i=0; i<selectedTroopNameList.size; i++) {					
			playerItems.Add(string.Format("troop_{0}", selectedTroopNameList[i].ToLower()));
		}
		// add selectedStrategyList to playerItems
		for (int i=0; i<selectedStrategyNameList.size; i++) {
			playerItems.Add(string.Format("strategy_{0}", selectedStrategyNameList[i].ToLower()));
		}
		return playerItems;
	}

	// ************************************* input handlers ***************************************
	private bool ProcessBack() {
		BackFromLHvsRH();
		return true;
	}
	// ************************************* local SP handler ***************************************
	public void TryToPlay(MFList<string> rhTroopNameList, string rhWBName, MFList<string> rhStrategyNameList, MFList<string> lhTroopNameList, string lhWBName, MFList<string> lhStrategyNameList) {

		mPlayerMgr.MyInfos.Items = GetItemList(rhTroopNameList, rhStrategyNameList);
		// Enum.Parse throws an ArgumentException if the name matches no TroopType member.
		mPlayerMgr.MyInfos.WBType = (TroopType)System.Enum.Parse(typeof(TroopType), rhWBName);

		mOpponentInfos.Items = GetItemList(lhTroopNameList, lhStrategyNameList);
		mOpponentInfos.WBType = (TroopType)System.Enum.Parse(typeof(TroopType), lhWBName);

		// update warInfos
		WarInfos warInfos = WarInfos.Instance;
		// The shared WarInfos is released first and then filled with this offline LH_VS_RH setup,
		// with SourceSceneName pointing back to this scene.
		warInfos.Release();
		warInfos.WarSceneName = curMapName;
		warInfos.PlayerMgr = mPlayerMgr;

		warInfos.NetEnabled = false;
		warInfos.CurWarClient = new WarClient_Offline();
		warInfos.CurWarIndex = -1;

		warInfos.BType = BattleType.LH_VS_RH;
		warInfos.SourceSceneName = SCENE_NAME;
		
		// start war
		MyRandom.UpdateRandomSeeds(MyRandom.CreateRandomSeeds());
		WarManager.OpenWarScene();
	}

	public void BackFromLHvsRH() {
		// With no stored handler, Back goes to the menu; otherwise the handler runs once and is
		// cleared.
		if (BACK_TO_SOURCE_SCENE_HANDLER == null) {
			MenuController.OpenMenuScene();
			return;
		}

		BACK_TO_SOURCE_SCENE_HANDLER(curMapName);
		BACK_TO_SOURCE_SCENE_HANDLER = null;
	}

	// ************************************* open scene ***************************************
	private static void LoadLHvsRHScene() {
		UIManager.Instance.ClearAllUIWindows();
		SceneManager.LoadScene(SCENE_NAME);
	}

	public static void OpenSandbox(string mapName, BackToSourceSceneHandler backToSourceSceneHandler) {
		// Does nothing if this scene is already alive, the name is empty or the map is unknown.
		if (instance != null || string.IsNullOrEmpty(mapName) || !WarSceneManager.Instance.ContainMap(mapName))
			return;
		
		DIRECT_TO_MAP_NAME = mapName;

		// A null handler leaves any handler stored by an earlier call in place.
		if (backToSourceSceneHandler != null)
			BACK_TO_SOURCE_SCENE_HANDLER = backToSourceSceneHandler;
		
		// If a fade is already running, Play keeps its existing callback, so this call does not
		// load the scene.
		LoadingController.Play(LoadLHvsRHScene);
	}
}
