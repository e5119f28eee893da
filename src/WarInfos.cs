/*
 * Holds the settings of the current war in one shared instance: scene names, war index, network
 * flag, player manager, client, battle type, per-key tick data and the replay flag. Release
 * returns most of them to empty values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WarInfos
{
    public string WarSceneName;
    /// <summary>
    /// -1 is both the starting value and the value Release restores.
    /// </summary>
    public int CurWarIndex = -1;
    public bool NetEnabled = false;
    public PlayerManager PlayerMgr = null;
    public WarClient CurWarClient = null;
    public BattleType BType;
    public string SourceSceneName;
    public Dictionary<long, Hashtable> TickInfosDict;
    public bool IsReplaying;

    private static WarInfos instance;
    private WarInfos() { }
    public static WarInfos Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new WarInfos();
            }

            return instance;
        }
    }

    /// <summary>
    /// NetEnabled and BType keep their values; every other field is reset, and TickInfosDict is
    /// emptied before being dropped.
    /// </summary>
    public void Release()
    {
        PlayerMgr = null;
        CurWarClient = null;
        CurWarIndex = -1;
        WarSceneName = string.Empty;
        SourceSceneName = string.Empty;

        if (TickInfosDict != null)
        {
            TickInfosDict.Clear();
            TickInfosDict = null;
        }

        IsReplaying = false;
    }
}
