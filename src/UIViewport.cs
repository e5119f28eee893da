using UnityEngine;

/// <summary>
/// Fits the camera's viewport rect and orthographic size to the screen area spanned by two transforms as seen by a source camera.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft; 
	public Transform bottomRight;
	public float fullSize = 1.0f;

	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null)
		{
			sourceCamera = Camera.main;
		}
	}

	void LateUpdate()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 topLeftScreenPos = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 bottomRightScreenPos = sourceCamera.WorldToScreenPoint(bottomRight.position);
			// Screen coordinates are divided by screen size to get the 0..1 rect Camera.rect uses.
			// Screen y grows upward, so bottomRight gives the rect's y. Example: (200,600) and
			// (600,200) on 800x800 give (0.25, 0.25, 0.5, 0.5).
			Rect r = new Rect(topLeftScreenPos.x / Screen.width,
											bottomRightScreenPos.y / Screen.height,
											(bottomRightScreenPos.x - topLeftScreenPos.x) / Screen.width,
											(topLeftScreenPos.y - bottomRightScreenPos.y) / Screen.height);
			// The orthographic size scales with the height share, so fullSize 1 at height 0.5
			// gives 0.5.
			float newSize = fullSize * r.height;

			if (r != mCam.rect) mCam.rect = r;
			if (mCam.orthographicSize != newSize) mCam.orthographicSize = newSize;
		}
	}
}
