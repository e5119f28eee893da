/*
 * Runs the main menu. Start fades out any loading screen, registers Back to show a quit
 * confirmation and shows the UIMenu window. OpenMenuScene fades in and then loads the scene,
 * unless a menu is already alive.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour {

	public static string SCENE_NAME = "Menu";


	// input controller
	private InputController inputCtrl;

	private static MenuController instance;
	
	public static MenuController Instance {
		get {return instance;}
	}


	private void Awake() {
		instance = this;
	}

	private void OnDestroy() {
		if (inputCtrl != null)
			inputCtrl.UnregisterBackHandler(ProcessBack);
		
		instance = null;
	}

	// Use this for initialization
	private void Start() {
		// revert loading
		if (LoadingController.IsActiving())
			LoadingController.Revert(null);

		inputCtrl = InputController.Instance;
		inputCtrl.RegisterBackHandler(ProcessBack);

		UIManager.Instance.CreateAndShowWindow("UIMenu");
	}


	// ************************************* input handlers ***************************************
	private bool ProcessBack() {
		UIManager.Instance.ShowQuitConfirmation();
		
		return true;
	}

	public void GoToWarSelectScene() {
		WarSceneSelectController.OpenWarSceneSelectScene();
	}

	public void GoToMapCollectionScene() {
		// A null target makes the browser open on the first unlocked map, or on the default map if
		// none is unlocked.
		MapCollectionController.OpenMapCollectionScene(null);
	}


	// ************************************* open menu scene ***************************************
	private static void GoToMenuScene() {
		UIManager.Instance.ClearAllUIWindows();
		SceneManager.LoadScene(SCENE_NAME);
	}
	
	public static void OpenMenuScene() {
		if (instance != null)
			return;

		LoadingController.Play(GoToMenuScene);
	}
}
