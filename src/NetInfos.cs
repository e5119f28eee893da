/*
 * Keeps, per network peer, the timestamp of its last accepted message, plus public fields
 * describing the latest message; NetController's MsgHandler reads the timestamps to drop stale
 * messages and writes the fields before dispatch.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetInfos
{
    private Dictionary<NetworkPlayer, double> NetPlayerTimeStamp;

    public double LastMsgTimestamp;
    public NetworkPlayer LastMsgSender;
    public int LastMsgSenderId;
    public double LastMsgDeltaTime;
    public double LastMsgTransitionTime;

    public NetInfos ()
    {
        this.NetPlayerTimeStamp = new Dictionary<NetworkPlayer, double> ();
    }

    /// <summary>
    /// Clears stored timestamps but leaves LastMsgSender and LastMsgSenderId unchanged.
    /// </summary>
    public void Reset ()
    {
        this.NetPlayerTimeStamp.Clear ();
        this.LastMsgDeltaTime = 0;
        this.LastMsgTimestamp = 0;
        this.LastMsgTransitionTime = 0;
    }

    public void AddNetworkPlayer (NetworkPlayer player)
    {
        // Re-adding a known player resets its stored timestamp to 0.
        if (this.NetPlayerTimeStamp.ContainsKey (player)) {
            this.NetPlayerTimeStamp.Remove (player);
        }
        this.NetPlayerTimeStamp.Add (player, 0);
    }

    public void RemoveNetworkPlayer (NetworkPlayer player)
    {
        if (this.NetPlayerTimeStamp.ContainsKey (player)) {
            this.NetPlayerTimeStamp.Remove (player);
        }
    }

    public double GetNetPlayerLastTimestamp (NetworkPlayer player)
    {
        if (this.NetPlayerTimeStamp.ContainsKey (player)) {
            return this.NetPlayerTimeStamp [player];
        }

        return 0;
    }

    public void UpdateNetPlayerTimestamp(NetworkPlayer player,double timestamp)
    {
        // Unknown players are ignored, so their timestamp keeps reading 0.
        if (this.NetPlayerTimeStamp.ContainsKey (player)) {
            this.NetPlayerTimeStamp[player] = timestamp;
        }
    }

}
