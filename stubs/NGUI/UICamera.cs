// Stand-in for NGUI's UICamera: it hits nothing on its own; Click does for one object what the
// camera does for a press and release on it. IsHandlingEvents is this game's own addition.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public GameObject current;
	}

	/// <summary>
	/// The touch being handled; null outside an event, as in NGUI.
	/// </summary>
	static public MouseOrTouch currentTouch = null;

	/// <summary>
	/// The object under the touch; only set while a click is handled, since widgets have no area here.
	/// </summary>
	static public GameObject hoveredObject = null;

	/// <summary>
	/// While false, no UI event is handled.
	/// </summary>
	static public bool IsHandlingEvents = true;

	/// <summary>
	/// Presses and releases the touch on go: OnPress(true), OnPress(false), then OnClick go to its
	/// components. A disabled button or collider takes no touch, as it would not be hit.
	/// </summary>
	internal static void Click(GameObject go)
	{
		if (!IsHandlingEvents || go == null || !go.activeInHierarchy) return;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		BoxCollider col = go.GetComponent<BoxCollider>();
		if (col != null && !col.enabled) return;

		MouseOrTouch touch = new MouseOrTouch();
		touch.current = go;
		currentTouch = touch;
		hoveredObject = go;
		try
		{
			Notify(go, "OnPress", true);
			Notify(go, "OnPress", false);
			Notify(go, "OnClick", null);
		}
		finally
		{
			currentTouch = null;
			hoveredObject = null;
		}
	}

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
