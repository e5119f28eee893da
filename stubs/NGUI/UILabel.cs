// Stand-in for NGUI's UILabel: keeps its text (null becomes "", as in NGUI) and effect colour; draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] Color mEffectColor = Color.black;

	public string text
	{
		get { return mText; }
		set { mText = string.IsNullOrEmpty(value) ? "" : value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}
}
