/*
 * Holds one player's setup: role flags, war base type, unlocked item names and colour index. It
 * converts this to and from a Hashtable, and SerializeToHashtable writes exactly the keys that the
 * Hashtable constructor reads.
 */
using System;
using System.Collections;

public class PlayerInfos
{
    public int PlayerId;
    public bool IsPlayer;
    public bool IsAI;
    public bool IsControlled;
    public TroopType WBType;
    public MFList<string> Items;//已解锁的物品
    public int ColorIndex;//颜色编号

    public PlayerInfos(int playerId)
    {
        // The id constructor builds a neutral default player, and only the colour index comes from
        // ColorManager.
        this.PlayerId = playerId;
        IsPlayer = false;
        IsAI = false;
        IsControlled = false;
        WBType = TroopType.WB_ARMS;
        Items = new MFList<string>();
        ColorIndex = ColorManager.Instance.GetColorIndex();
    }

    public PlayerInfos(Hashtable options)
    {
        PlayerId = System.Convert.ToInt32(options["playerId"]);
        IsPlayer = System.Convert.ToInt32(options["isPlayer"]) == 1;//布尔型
        IsAI = System.Convert.ToInt32(options["isAI"]) == 1;//布尔型
        // IsControlled is neither read from the table nor written by SerializeToHashtable, so a
        // round trip resets it to false.
        IsControlled = false;
        WBType = (TroopType)(Enum.Parse(typeof(TroopType), options["warBaseType"] as string));
        Items = new MFList<string>();
        ArrayList itemArr = options["items"] as ArrayList;
        // "items" must be an ArrayList, or the Count access throws. Non-string entries are added
        // as null through the cast.
        for (int i = 0; i < itemArr.Count; i++)
        {
            Items.Add(itemArr[i] as string);
        }
        ColorIndex = System.Convert.ToInt32(options["color"]);
    }

    public Hashtable SerializeToHashtable()
    {
        Hashtable options_ = new Hashtable();
        options_.Add("playerId", PlayerId);
        options_.Add("isPlayer", IsPlayer ? 1 : 0);
        options_.Add("isAI", IsAI ? 1 : 0);
        options_.Add("warBaseType", WBType.ToString());
        options_.Add("items", Items.ToArrayList());
        options_.Add("color", ColorIndex);
        return options_;
    }

    //将playerInfos复制给另一风playerInfos(不复制playerId)
    public void CopyExceptPlayerIdFrom(PlayerInfos playerInfos)
    {
        // Every field except PlayerId is taken from the source, including IsControlled, which the
        // Hashtable path drops.
        IsPlayer = playerInfos.IsPlayer;
        IsAI = playerInfos.IsAI;
        IsControlled = playerInfos.IsControlled;
        WBType = playerInfos.WBType;
        Items = playerInfos.Items;
        ColorIndex = playerInfos.ColorIndex;
    }
}
