// Stand-in for NGUI's UISlider: keeps its value, clamped to 0..1 as NGUI does; draws nothing.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}
