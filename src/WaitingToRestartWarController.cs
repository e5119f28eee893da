/*
 * A pass-through scene for restarting a war: OpenWaitingToRestartWarScene fades in and loads it,
 * and its Start immediately calls WarManager.GoToWarScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WaitingToRestartWarController : MonoBehaviour {
	public static string SCENE_NAME = "WaitingToRestartWar";
	
	
	private static WaitingToRestartWarController instance;
	
	public static WaitingToRestartWarController Instance {
		get {return instance;}
	}
	
	
	
	private void Awake() {
		instance = this;
	}
	
	private void Start() {
		WarManager.GoToWarScene();
	}
	
	private void OnDestroy() {
		instance = null;
	}
	
	private static void GoToWaitingToRestartWarScene() {
		UIManager.Instance.ClearAllUIWindows();
		SceneManager.LoadScene(SCENE_NAME);
	}
	
	public static void OpenWaitingToRestartWarScene() {
		// Ignored while this scene is alive.
		if (instance != null)
			return;
		
		LoadingController.Play(GoToWaitingToRestartWarScene);
	}
}
