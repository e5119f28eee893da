// Stand-in for NGUI's UISprite: keeps the sprite name; draws nothing.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName = "";

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = string.IsNullOrEmpty(value) ? "" : value; }
	}
}
