/*
 * Startup component that sets the language, resets tutorials, starts background music, then opens
 * scene selection when no battle is recorded, otherwise the menu.
 */
using UnityEngine;

public class GameLoader : MonoBehaviour {
	void Awake() {
		LocalizationLoader.SetLanguage ();
	}

	void Start() {
		TutorialsManager.Instance.Reset ();
		E2AudioController.Instance.StartToPlayBgMusic ();
		GoToFirstScene ();
	}

	void GoToFirstScene() {
		if(GameUser.GetPlayerCurBattle() == 0){
			WarSceneSelectController.OpenWarSceneSelectScene ();
			return;
		}

		MenuController.OpenMenuScene();

	}
}
