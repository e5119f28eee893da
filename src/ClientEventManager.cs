using System.Collections.Generic;

/// <summary>
/// Hands client events to the handlers registered for them. A handler may register or unregister
/// handlers while an event fires: the firing goes through a copy of the list.
/// </summary>
public class ClientEventManager
{
	public delegate void ClientEventHandler(object arg);

	private static ClientEventManager mInstance;
	private Dictionary<ClientEvent, List<ClientEventHandler>> mHandlers = new Dictionary<ClientEvent, List<ClientEventHandler>>();

	public static ClientEventManager Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new ClientEventManager();
			}
			return mInstance;
		}
	}

	public void Register(ClientEvent clientEvent, ClientEventHandler handler)
	{
		List<ClientEventHandler> handlers;
		if (!mHandlers.TryGetValue(clientEvent, out handlers))
		{
			handlers = new List<ClientEventHandler>();
			mHandlers.Add(clientEvent, handlers);
		}
		handlers.Add(handler);
	}

	// Delegates are equal when they share target and method, so a new delegate of the same method removes it.
	public void Unregister(ClientEvent clientEvent, ClientEventHandler handler)
	{
		List<ClientEventHandler> handlers;
		if (mHandlers.TryGetValue(clientEvent, out handlers))
		{
			handlers.Remove(handler);
		}
	}

	public void FireEvent(ClientEvent clientEvent, object arg)
	{
		List<ClientEventHandler> handlers;
		if (mHandlers.TryGetValue(clientEvent, out handlers))
		{
			foreach (ClientEventHandler handler in handlers.ToArray())
			{
				handler(arg);
			}
		}
	}
}
