// Stand-in for NGUI's UIInput: keeps its text; typed characters go through onValidate.
using System;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	[NonSerialized] public OnValidate onValidate;

	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set { mValue = string.IsNullOrEmpty(value) ? "" : value; }
	}

	/// <summary>
	/// Replaces the text as if it were typed into the selected field: each character is offered to
	/// onValidate, and one it turns into 0 is dropped.
	/// </summary>
	internal void Type(string text)
	{
		if (!UICamera.IsHandlingEvents || !gameObject.activeInHierarchy) return;

		StringBuilder sb = new StringBuilder();
		if (text != null)
		{
			foreach (char typed in text)
			{
				char c = typed;
				if (onValidate != null) c = onValidate(sb.ToString(), sb.Length, c);
				if (c != 0) sb.Append(c);
			}
		}
		value = sb.ToString();
	}
}
