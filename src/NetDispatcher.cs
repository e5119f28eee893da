/*
 * Routes incoming network messages to callbacks by integer message id through one lazily created
 * shared instance. Handlers are kept in a list per id. Dispatch reads "msgId" from the table and
 * passes the table's "msg" entry to each handler for that id, and Reset drops every registration.
 */
using System;
using System.Collections.Generic;
using System.Collections;

public class NetDispatcher
{
	public delegate void NetMessageHandler(System.Object msgObj);
	private Dictionary<int, List<NetMessageHandler>> mDispatchDict;
	private static NetDispatcher instance;
	private NetDispatcher ()
	{
		Reset();
	}
	
	public static NetDispatcher GetInstance(){
		if (instance == null) {
			instance = new NetDispatcher();
		}
		return instance;
	}
	
	public void Dispatch(Hashtable msgTable)
	{
		int msgId = Convert.ToInt32(msgTable["msgId"]);
		if (mDispatchDict.ContainsKey(msgId))
		{
			List<NetMessageHandler> handlers = mDispatchDict[msgId];
			// Walks backward, so handlers run in reverse registration order, and a handler that
			// unregisters itself during the call does not shift the handlers still to be visited.
			for (int i = handlers.Count - 1; i >= 0; i--)
			{
				NetMessageHandler handler = handlers[i];
				handler(msgTable["msg"]);
			}
		}
	}
	
	public void RegistHandler(int msgId, NetMessageHandler handler)
	{
		if (mDispatchDict != null)
		{
			if (mDispatchDict.ContainsKey(msgId))
			{
				if (!mDispatchDict[msgId].Contains(handler))
				{
					mDispatchDict[msgId].Add(handler);
				}
			}
			else
			{
				List<NetMessageHandler> handlers = new List<NetMessageHandler>();
				handlers.Add(handler);
				mDispatchDict.Add(msgId, handlers);
			}		
		}		
	}
	
	public void UnregistHandler(int msgId, NetMessageHandler handler)
	{
		if (mDispatchDict.ContainsKey(msgId))
		{
			mDispatchDict[msgId].Remove(handler);
		}
	}
	
	public void Reset()
	{
		mDispatchDict = new Dictionary<int, List<NetMessageHandler>>();
	}
}
