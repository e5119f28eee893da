using System;
using System.Collections.Generic;
/// <summary>
/// Potencial grid.
/// </summary>
public class PotencialGrid
{
    /// <summary>
    /// Each read builds a new item, so the dictionary entry and curItem are separate objects with
    /// the same values.
    /// </summary>
    public static PotencialItem DEFAULT_PF_ITEM
    {
        get {
            PotencialItem item = new PotencialItem();
            item.Id = WarIdManager.DEFAULT_PF_ITEM_ID;
            item.AbsValue = 0;
            // The sentinel has strength 0 under id 0, so it is only current when no stored item
            // has a nonzero strength.
            item.Point = PotencialMap.MIN_PF_POINT;
            return item;
        }
    }

    private Dictionary<int, PotencialItem> itemsDict;
    private PotencialItem curItem;
    private bool isDirty;

    public PotencialGrid() {
        this.itemsDict = new Dictionary<int, PotencialItem>();
		this.itemsDict.Add(DEFAULT_PF_ITEM.Id, DEFAULT_PF_ITEM);
		this.curItem = DEFAULT_PF_ITEM;
        this.isDirty = false;
    }

    /// <summary>
    /// Updates the current most potencial item.
    /// </summary>
    private void UpdateCurIndex()
    {
        // Ties keep the first item met, and dictionary order is not guaranteed, so equal strengths
        // may resolve either way.
        this.curItem = DEFAULT_PF_ITEM;
        foreach (var item in this.itemsDict.Values)
        {
            if (item.AbsValue > this.curItem.AbsValue)
            {
                this.curItem = item;
            }
        }
        this.isDirty = false;
    }

    /// <summary>
    /// Adds the item by identifier.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="point">Point.</param>
    public void AddItemById(int id, int point)
    {
        // Items are ranked by absolute value, so point -7 outranks point 5.
        int absValue = Math.Abs(point);
        //Add Item
        PotencialItem item = new PotencialItem();
        item.Id = id;
        item.Point = point;
        item.AbsValue = absValue;

        // Dictionary.Add throws on a duplicate id, including 0, which the sentinel already holds.
        this.itemsDict.Add(id, item);
        //Update Cur Item
        if (!this.isDirty)
        {
            if (this.curItem.AbsValue < absValue)
            {
                this.curItem = item;
            }
        }
    }

    /// <summary>
    /// Removes the item by identifier.
    /// </summary>
    /// <param name="id">Identifier.</param>
    public void RemoveItemById(int id)
    {
        this.itemsDict.Remove(id);
        // The removed item may have been the current one, so a full rescan is deferred to the next
        // read.
        this.isDirty = true;
	}

    /// <summary>
    /// Gets the cur item.
    /// </summary>
    /// <returns>The cur item.</returns>
    public PotencialItem GetCurItem()
    {
        if (this.isDirty) {
            this.UpdateCurIndex ();
        }
        return this.curItem;
    }

    /// <summary>
    /// Gets the current point.
    /// </summary>
    /// <returns>The current point.</returns>
    public int GetCurPoint()
    {
        if (this.isDirty) {
            this.UpdateCurIndex ();
        }
        return this.curItem.Point;
    }

    #region Copy
    /// <summary>
    /// Copy potencialGrid from target.
    /// </summary>
    /// <param name="targetGrid">Target grid.</param>
    public static PotencialGrid CopyFrom(PotencialGrid targetGrid) {
        // The copy shares the item objects with the source but has its own dictionary.
        PotencialGrid grid = new PotencialGrid ();
        grid.itemsDict.Clear ();
        foreach (var item in targetGrid.itemsDict.Values) {
            grid.itemsDict.Add(item.Id,item);
        }
        grid.curItem = targetGrid.curItem;
        grid.isDirty = targetGrid.isDirty;
        return grid;
    }
    #endregion
}
