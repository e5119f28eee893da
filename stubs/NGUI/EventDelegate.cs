// Stand-in for NGUI's EventDelegate: a callback kept in the event lists of buttons and toggles.
// Two entries are equal when their callbacks have the same target and method.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public void Execute()
	{
		if (mCallback != null) mCallback();
	}

	public override bool Equals(object obj)
	{
		if (obj is Callback) return ((Callback)obj).Equals(mCallback);
		if (obj is EventDelegate) return Equals(((EventDelegate)obj).mCallback);
		return false;
	}

	public override int GetHashCode()
	{
		return mCallback != null ? mCallback.GetHashCode() : 0;
	}

	/// <summary>
	/// Adds the callback unless the list already holds an equal one.
	/// </summary>
	static public EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate ed in list)
		{
			if (ed != null && ed.Equals(callback)) return ed;
		}
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	static public bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs every entry in order. A callback may remove entries from the list while it runs.
	/// </summary>
	static public void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
			}
			++i;
		}
	}
}
