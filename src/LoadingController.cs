/*
 * Shows a full-screen fade between scenes and turns off input handling while the fade is up. Play
 * creates the prefab only when no overlay exists and keeps it across scene loads. Update raises
 * the alpha of both materials over ANIM_DURATION seconds and then runs PlayCallback, which loads
 * the next scene for the shown callers. That scene's Start calls Revert, which fades the alpha
 * back to zero, runs RevertCallback, turns input handling back on and destroys the object. The
 * static instance is the single live overlay.
 */
using UnityEngine;

public class LoadingController : MonoBehaviour {
	
	public delegate void LoadingCallback();
	
	private const float ANIM_DURATION = 0.38f;

	private static string LOADING_PREFAB_PATH = "Prefabs/Loading";
	
	public static LoadingCallback PlayCallback;
	public static LoadingCallback RevertCallback;

	private static LoadingController instance;
	
	private bool isReverting;
	private bool isPlaying;

	private Transform bgTrans;
	private Material fgMat, bgMat;
	private float acceleration;
	private float elapsedTime;
	private int ShaderPropertyAlphaID;



	/// <summary>
	/// While an overlay exists, the call returns it without replacing PlayCallback.
	/// </summary>
	public static LoadingController Play(LoadingCallback callback) {
		if (instance != null)
			return instance;

		PlayCallback = callback;
		GameObject loadingObj = Instantiate(Resources.Load(LOADING_PREFAB_PATH)) as GameObject;
		DontDestroyOnLoad(loadingObj);
		instance = loadingObj.AddComponent<LoadingController>();	
		// lock other input events
		InputController.IsHandlingEvents = false;
		UICamera.IsHandlingEvents = false;
		return instance;
	}

	public static void Revert(LoadingCallback callback) {
		if (instance == null)
			return;

		RevertCallback = callback;
		instance.End();
	}

	public static bool IsActiving() {
		return instance != null;
	}


	private void Awake() {
		Transform myTrans = transform;
		
		Transform childTrans = null;
		for (int i=0; i<myTrans.childCount; i++) {
			childTrans = myTrans.GetChild(i);
			if (childTrans.name == "Loading") {
				// sharedMaterial is the shared asset material, so these alpha writes affect every
				// renderer that uses it.
				fgMat = childTrans.GetComponent<MeshRenderer>().sharedMaterial;
			} else if (childTrans.name == "Loading_Bg") {
				bgTrans = childTrans;
				bgMat = bgTrans.GetComponent<MeshRenderer>().sharedMaterial;
			}
		}

		// The background scale is the aspect ratio times 4; for example, 1920x1080 gives about
		// 1.78 * 4 ≈ 7.11.
		float bgScale = (float)Screen.width / (float)Screen.height * 4f;
		bgTrans.localScale = new Vector3(bgScale, bgScale, bgScale);
		
		// set animation variables
		acceleration = 1 / (ANIM_DURATION * ANIM_DURATION);
		ShaderPropertyAlphaID = Shader.PropertyToID("_Alpha");
		elapsedTime = 0;
		isReverting = false;
		isPlaying = true;
	}

	private void Update() {
		if (!isPlaying)
			return;

		elapsedTime += Time.deltaTime;
		float alpha = acceleration * elapsedTime * elapsedTime;
		if (alpha > 1)
			alpha = 1;

		if (isReverting) {
			// revert
			alpha = 1 - alpha;
			bgMat.SetFloat(ShaderPropertyAlphaID, alpha);
			fgMat.SetFloat(ShaderPropertyAlphaID, alpha);

			if (elapsedTime >= ANIM_DURATION) {
				bgMat.SetFloat(ShaderPropertyAlphaID, 0);
				fgMat.SetFloat(ShaderPropertyAlphaID, 0);

				if (RevertCallback != null) {
					RevertCallback();
					RevertCallback = null;
				}

				InputController.IsHandlingEvents = true;
				UICamera.IsHandlingEvents = true;

				isPlaying = false;
				isReverting = false;
				// Clearing instance before Destroy lets the next Play create a new overlay.
				instance = null;

				Destroy(gameObject);
			}
		} else {	// display
			bgMat.SetFloat(ShaderPropertyAlphaID, alpha);
			fgMat.SetFloat(ShaderPropertyAlphaID, alpha);

			if (elapsedTime >= ANIM_DURATION) {
				bgMat.SetFloat(ShaderPropertyAlphaID, 1);
				fgMat.SetFloat(ShaderPropertyAlphaID, 1);

				if (PlayCallback != null) {
					PlayCallback();
					PlayCallback = null;
				}

				isPlaying = false;
			}
		}
	}
	/// <summary>
	/// Restarts the timer from alpha 1 in fade-out mode. A second call during a fade-out is
	/// ignored. A call during the fade-in cuts straight to the fade-out, and PlayCallback does not
	/// run.
	/// </summary>
	private void End() {
		if (isPlaying && isReverting)
			return;
		
		bgMat.SetFloat(ShaderPropertyAlphaID, 1);
		fgMat.SetFloat(ShaderPropertyAlphaID, 1);
		elapsedTime = 0;
		isReverting = true;
		isPlaying = true;
	}
}
