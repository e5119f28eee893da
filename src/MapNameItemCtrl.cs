/*
 * A list row for one map name. Awake finds the label and background by child name, and ResetDatas
 * binds a name and a selection callback. A click passes this row to that callback, and
 * SelectedByPlayer recolors the row to show whether it is selected.
 */
using UnityEngine;

public class MapNameItemCtrl : MonoBehaviour 
{
    public delegate void OnSelectHandler(MapNameItemCtrl itemCtrl);

    private UILabel mMapNameLbl;

    private UIButton mItemBtn;

    private UISprite mItemBg;
    
    private string mCurMapName;

    private OnSelectHandler onSelectHandler;

    public string CurMapName
    {
        get {
            return mCurMapName;
        }
    }

    private void Awake()
    {
        Transform myTransform = transform;
        mItemBtn = gameObject.GetComponent<UIButton>();
        Transform child;
        for (int i = 0; i < myTransform.childCount; i++)
        {
            child = myTransform.GetChild(i);
            if ( child.name == "MapName" )
            {
                mMapNameLbl = child.GetComponent<UILabel>();
            }
            else if ( child.name == "ItemBg" )
            {
                mItemBg = child.GetComponent<UISprite>();
            }
        }
    }

    /// <summary>
    /// Does nothing until ResetDatas has supplied a handler.
    /// </summary>
    private void OnClick()
    {
        if (onSelectHandler == null)
        {
            return;
        }
        onSelectHandler(this);
    }

    public void ResetDatas(string name, OnSelectHandler onSelectHandler)
    {
        this.onSelectHandler = onSelectHandler;
        mCurMapName = name;
        // Strips the player scene prefix for display only, while CurMapName keeps the full name.
        // For example, the prefix followed by "Forest" shows as "Forest".
        string showName = name.StartsWith(WarSceneManager.PLAYER_SCENE_NAME_PREFIX) ? name.Substring(WarSceneManager.PLAYER_SCENE_NAME_PREFIX.Length) : name;
        mMapNameLbl.text = showName;
    }

    public void SelectedByPlayer(bool isSelected)
    {
        if (isSelected)
        {
            // Sets both the sprite and the button's default color, so the button goes back to this
            // color after hover or press.
            mItemBg.color = ColorManager.WBColor;
            mItemBtn.defaultColor = ColorManager.WBColor;
        }
        else
        {
            mItemBg.color = ColorManager.DISABLE_BTN_COLOR;
            mItemBtn.defaultColor = ColorManager.DISABLE_BTN_COLOR;
        }
    }
}
