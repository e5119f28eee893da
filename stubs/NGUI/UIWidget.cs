// Stand-in for NGUI's UIWidget: keeps the colour and alpha that are set; draws nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	[SerializeField] protected Color mColor = Color.white;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}
}
