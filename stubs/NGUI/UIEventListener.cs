// Stand-in for NGUI's UIEventListener: passes the click its object receives to onClick.
using System;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	[NonSerialized] public VoidDelegate onClick;

	void OnClick()
	{
		if (onClick != null) onClick(gameObject);
	}

	static public UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
