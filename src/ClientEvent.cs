/// <summary>
/// Lists client lifecycle events, from server startup through each post-tick step.
/// </summary>
public enum ClientEvent
{
	CE_SERVER_INITIALIZED,
	CE_PLAYER_CONNECTED,
	CE_PLAYER_DISCONNECTED,
	CE_CONNECT_TO_SERVER,
	CE_POST_TICK
}
