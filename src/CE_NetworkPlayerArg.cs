/*
 * Holds a network player together with its integer player id.
 */
using UnityEngine;

public class CE_NetworkPlayerArg {
	public NetworkPlayer Player;
	public int PlayerId;
	
	public CE_NetworkPlayerArg(NetworkPlayer player, int playerId) {
		this.Player = player;
		this.PlayerId = playerId;
	}
}
