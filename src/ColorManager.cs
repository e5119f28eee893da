/*
 * Lazily created singleton that hands out player colors in rotation and resolves color ids to
 * colors. Negative sentinel ids map to fixed colors, ids from COLOR_ADDITIONAL_FACTOR upward map
 * to a brightened player color, and any other id is looked up as a player id through the war
 * manager's player list. Map background colors form a separate indexed list.
 */
using UnityEngine;

public class ColorManager {
	private const int COLOR_COUNT = 8;
	public const int COLOR_ID_WB = -1;
	public const int COLOR_ID_BLACK = -2;
	/// <summary>
	/// Ids at or above this carry a player id as the remainder, e.g. 103 resolves player 3 and
	/// brightens that player's color.
	/// </summary>
	public const int COLOR_ADDITIONAL_FACTOR = 100; 

	public static Color StrategyCtrlBtnBgColor = new Color32(211, 138, 9, 153);
	public static Color WBColor = new Color32(211, 138, 9, 255);
	public static Color DISABLE_BTN_COLOR = new Color32(83, 83, 83, 255);
	public static Color WarTextColor_Status = new Color32(245, 176, 62, 255);
	public static Color LiveBarColor_Full = new Color32(160, 190, 58, 255);
	public static Color LiveBarColor_Danger = new Color32(187, 56, 65, 255);
	public static Color COLOR_FACTOR_L_1 = new Color32(102, 102, 102, 255);

	private MFList<Color> playerColors;
	private MFList<Color> mapColors;
	private int playerColorIndex;

	private static ColorManager instance;

	private ColorManager() {
		playerColors = new MFList<Color>();
		playerColors.Add(new Color32(139, 0, 0, 255));
		playerColors.Add(new Color32(0, 0, 139, 255));
		playerColorIndex = 0;

		mapColors = new MFList<Color>();
		mapColors.Add(new Color32(211, 211, 211, 255));
		mapColors.Add(new Color32(193, 175, 101, 255));
		mapColors.Add(new Color32(255, 151, 151, 255));
		mapColors.Add(new Color32(102, 255, 204, 255));
	}

	public static ColorManager Instance {
		get {
			if (instance == null) {
				instance = new ColorManager();
			}
			
			return instance;
		}
	}

	public Color GetColor(int playerColorIndex) {
		return playerColors[playerColorIndex];
	}

	public int GetColorIndex() {
		int index = playerColorIndex;
		playerColorIndex ++;
		// Wraps to the start, so with the two player colors successive calls return 0, 1, 0, 1.
		playerColorIndex = playerColorIndex >= playerColors.size ? 0 : playerColorIndex;
		return index;
	}

	public Color GetColorByColorId(int colorId) {
		if (colorId == COLOR_ID_WB) {
			return WBColor;
		}
		if (colorId == COLOR_ID_BLACK) {
			return Color.black;
		}
		if (colorId >= COLOR_ADDITIONAL_FACTOR) {
			Color color = GetColor(WarManager.Instance.PlayerMgr.GetPlayerInfosByPlayerId (colorId % COLOR_ADDITIONAL_FACTOR).ColorIndex);
			// Unity colors add per component, so each channel of the player color gains 102/255,
			// e.g. red 139 becomes 241.
			return color + COLOR_FACTOR_L_1;
		}
		return GetColor(WarManager.Instance.PlayerMgr.GetPlayerInfosByPlayerId(colorId).ColorIndex);
	}

	public Color GetMapColorByIndex(int mapColorIndex) {
		// Only indexes at or past the end fall back to the first map color; negative indexes are
		// not remapped.
		if (mapColorIndex >= mapColors.size) {
			mapColorIndex = 0;
		}
		return mapColors[mapColorIndex];
	}
}
