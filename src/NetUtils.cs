/*
 * Names the three routes SendMsg maps to RPC targets.
 */
using UnityEngine;

public class NetUtils
{
    public enum MsgType
    {
        TO_SERVER,
        TO_OTHER,
        TO_PLAYER,
    }
}
