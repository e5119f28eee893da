// Stand-in for NGUI's UIScrollView: it scrolls by moving its own transform, as NGUI does; there is
// no clipping panel, so the view starts where the scroll view stood when first scrolled.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	bool mHasStartPos = false;
	Vector3 mStartPos;

	Vector3 startPos
	{
		get
		{
			if (!mHasStartPos)
			{
				mStartPos = transform.localPosition;
				mHasStartPos = true;
			}
			return mStartPos;
		}
	}

	/// <summary>
	/// Shows the start of the content again.
	/// </summary>
	public void ResetPosition()
	{
		transform.localPosition = startPos;
	}

	/// <summary>
	/// Scrolls so the active child farthest from the start sits where the start of the content was.
	/// </summary>
	public void ResetToEndPosition()
	{
		Transform myTrans = transform;
		Vector3 end = Vector3.zero;
		for (int i = 0; i < myTrans.childCount; i++)
		{
			Transform child = myTrans.GetChild(i);
			if (child.gameObject.activeSelf && child.localPosition.sqrMagnitude > end.sqrMagnitude) end = child.localPosition;
		}
		myTrans.localPosition = startPos - myTrans.localRotation * Vector3.Scale(myTrans.localScale, end);
	}
}
