/*
 * Runs the map browser. It lists unlocked maps, draws the chosen one as a live background and
 * renders a 256x256 preview through ScreenshotCam into a texture that the UI shows. Start must run
 * InitMapNameList before InitMapDatas, because the chosen map is checked against that list. The UI
 * window must exist before InitScreenshotTex hands it the texture. DrawMap switches maps by
 * updating the existing WarScene instead of rebuilding it. Sandbox and editing open other scenes
 * with OpenMapCollectionScene as the return callback, which stores the map name in a static field
 * so the reloaded scene reopens on that map.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class MapCollectionController : MonoBehaviour {

	public static string SCENE_NAME = "MapCollection";

	public Camera ScreenshotCam;
	private MFList<string> mapNameList;		// all available map names (one map name for one battle scene)
	private string curMapName;		// current map name
	private UIMapCollection uiMapCollection;
	// misc
	private WarSceneManager warSceneManager;
	private WarScene curWarScene;
	// managers
	private InputController inputCtrl;

	/// <summary>
	/// Set before the scene loads and consumed once by InitMapDatas.
	/// </summary>
	private static string TARGET_MAP_NAME = string.Empty;

	public string CurMapName { get {return curMapName;} }
	
	
	private static MapCollectionController instance;
	
	public static MapCollectionController Instance {
		get {return instance;}
	}



	private void Awake() {
		instance = this;

		warSceneManager = WarSceneManager.Instance;
	}

	private void Start() {
		InitMapNameList();
		InitMapDatas();

		uiMapCollection = UIManager.Instance.CreateAndShowWindow("UIMapCollection") as UIMapCollection;

		InitScreenshotTex();

		// register inputHandlers
		RegisterInputHandlers();

		// revert loading
		if (LoadingController.IsActiving())
			LoadingController.Revert(null);
	}

	private void OnDestroy() {
		if (curWarScene != null) {
			curWarScene.Clear();
			curWarScene = null;
		}

		if (ScreenshotCam != null && ScreenshotCam.targetTexture != null)
			ScreenshotCam.targetTexture.Release();

		UnregisterInputHandlers();

		instance = null;
	}



	private void InitMapNameList() {
		mapNameList = warSceneManager.GetAllUnlockedSceneNameList();
	}

	private void InitMapDatas() {
		// open target map
		if (!string.IsNullOrEmpty(TARGET_MAP_NAME)) {
			curMapName = TARGET_MAP_NAME;
			TARGET_MAP_NAME = string.Empty;
		}

		// set default map name, to avoid that curMapName has a value which is not in mapNameList
		if (string.IsNullOrEmpty(curMapName) || !mapNameList.Contains(curMapName)) {
			if (mapNameList.size == 0) {
				curMapName = WarSceneManager.DEFAULT_SCENE_NAME;
			} else {
				curMapName = mapNameList[0];
			}
		}
		
		Hashtable sceneInfos = warSceneManager.GetSceneInfos(curMapName);

		Hashtable bgDatas = sceneInfos["background"] as Hashtable;
		curWarScene = new WarScene(bgDatas);
		curWarScene.InitWarScene(false, true, true);
		curWarScene.ResetWarCamera(Camera.main);

		// The preview camera copies the main camera's background colour, so the thumbnail matches
		// the live view.
		ScreenshotCam.backgroundColor = Camera.main.backgroundColor;
	}

	private void InitScreenshotTex() {
		// The texture has a 24-bit depth buffer and is released in OnDestroy through
		// ScreenshotCam.targetTexture.
		RenderTexture renderTex = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
		renderTex.Create();
		ScreenshotCam.targetTexture = renderTex;
		uiMapCollection.SetScreenshotTex(renderTex);
	}

	private void RegisterInputHandlers() {
		// register inputHandlers
		inputCtrl = InputController.Instance;
		inputCtrl.RegisterBackHandler(ProcessBack);
	}

	private void UnregisterInputHandlers() {
		if (inputCtrl != null)
			inputCtrl.UnregisterBackHandler(ProcessBack);
	}

	private void ResetCurMapDatas() {
		Hashtable sceneInfos = warSceneManager.GetSceneInfos(curMapName);
		
		// bg
		Hashtable bgDatas = sceneInfos["background"] as Hashtable;
		// A missing mapAddTex key gives an empty string, and a missing bannedCol key gives -1.
		curWarScene.GenerateOrUpdateMapAdditionalTex(bgDatas.ContainsKey("mapAddTex") ? bgDatas["mapAddTex"] as string : string.Empty);
		curWarScene.GenerateOrUpdateMapBorder(bgDatas.ContainsKey("bannedCol") ? System.Convert.ToInt32(bgDatas["bannedCol"]) : -1);
		curWarScene.GenerateOrUpdateMapMat(bgDatas["environmentItems"] as ArrayList, true);	// with bg
		curWarScene.MapColorIndex = System.Convert.ToInt32(bgDatas["bgColor"]);
		// The background colour is copied again after MapColorIndex changes, as InitMapDatas does
		// after building the scene.
		ScreenshotCam.backgroundColor = Camera.main.backgroundColor;
	}
	
	// ************************************* input handlers ***************************************
	private bool ProcessBack() {
		// The first Back closes the open map-info zone, and only a later Back returns to the menu.
		if (uiMapCollection.IsDisplayingMapInfosZone()) {
			uiMapCollection.HideMapInfosZone();
			return true;
		}

		BackToMenu();
		
		return true;
	}

	// ************************************* public functions ***************************************
	public MFList<string> GetMapNameList() {
		return mapNameList;
	}

	public void DrawMap(string mapName) {
		// Choosing the map already shown does no work.
		if (curMapName == mapName)
			return;

		curMapName = mapName;

		ResetCurMapDatas();
	}

	public void BackToMenu() {
		MenuController.OpenMenuScene();
	}

	public void TryToSandbox() {
		// The sandbox returns here through OpenMapCollectionScene with its current map name.
		LHvsRHController.OpenSandbox(curMapName, OpenMapCollectionScene);
	}

	public void TryToEditMapScene() {
		// Maps for which IsPlayerScene is false are ignored.
		if (!warSceneManager.IsPlayerScene(curMapName))
			return;
		
		EditMapController.OpenEditMapScene(curMapName, OpenMapCollectionScene);
	}

	public void TryToCreateMap(string newMapName) {
		// The new name is passed on without any check here.
		EditMapController.OpenEditMapScene(newMapName, OpenMapCollectionScene);
	}
	
	// ************************************* open scene ***************************************
	public static void GoToMapCollectionScene() {
		UIManager.Instance.ClearAllUIWindows();
		SceneManager.LoadScene(SCENE_NAME);
	}

	public static void OpenMapCollectionScene(string targetMapName) {
		// Ignored while this scene is alive.
		if (instance != null)
			return;
		
		TARGET_MAP_NAME = targetMapName;
		LoadingController.Play(GoToMapCollectionScene);
	}
}
