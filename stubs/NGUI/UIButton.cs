// Stand-in for NGUI's UIButton: runs its onClick list when clicked while enabled, and keeps its
// colours and normal sprite; tints nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] Color mDefaultColor = Color.white;
	[SerializeField] string mNormalSprite = "";

	public Color defaultColor
	{
		get { return mDefaultColor; }
		set { mDefaultColor = value; }
	}

	/// <summary>
	/// Also shows the new sprite on the button's own UISprite, as the normal state does.
	/// </summary>
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null && !string.IsNullOrEmpty(value)) sprite.spriteName = value;
		}
	}

	/// <summary>
	/// As in NGUI, the state lives in the button's collider when it has one, else in the component.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			BoxCollider col = GetComponent<BoxCollider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			BoxCollider col = GetComponent<BoxCollider>();
			if (col != null) col.enabled = value;
			else enabled = value;
		}
	}

	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}
