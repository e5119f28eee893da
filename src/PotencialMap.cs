/*
 * Keeps a grid of PotencialGrid cells, each holding point contributions that can be added or
 * removed by id. The full map has rows by cols cells, with a padding band around the "displayed"
 * interior. Single-cell updates only touch that interior. Sub maps are stamped centered on a
 * position with UpdateMap and removed by id over the same rectangle with RemoveSubMap. Static
 * helpers rotate a map by an integer 2 by 2 matrix. They compute the new bounding box and offsets,
 * so that rotated cells land at non-negative indices.
 */
using System;
using System.Collections;

public class PotencialMap
{
    //for calculating coord if it rotates
	private const int MAX_RANGE = 99999;

    //for calculating path to find the path with the PF (potencial field)
    //sometimes, we might need the path's pf value a little bit lower than 0, but not lower than the value
    public const int MIN_PF_POINT = -2000;

    /// <summary>
    /// Indexed map[row][col]; in the methods below x is the row and y the column.
    /// </summary>
    private MFList<MFList<PotencialGrid>> map;

    //full map's rows and cols
    private int rows;
    private int cols;
    //padding for full map to the displayed map
    private int paddingCols;
    private int paddingRows;

    //range of the displayed map
    private int minRow;
    private int minCol;
    private int maxRow;
    private int maxCol;

    private int displayedRows;
    private int displayedCols;

    public int MinRow
    {
        get { return minRow; }
    }

    public int MinCol
    {
        get { return minCol; }
    }

    public int DisplayedRows
    {
        get { return displayedRows; }
    }

    public int DisplayedCols
    {
        get { return displayedCols; }
    }

    public bool IsZero
    {
        get
        {
            return displayedCols <= 0 || displayedRows <= 0;
        }
    }

    private PotencialMap()
    {
    }

    /// <summary>
    /// Example: rows 10 with paddingRows 2 gives minRow 2, maxRow 7 and displayedRows 6. Padding
    /// that is too large makes a displayed size zero or negative, and IsZero reports it.
    /// </summary>
    public PotencialMap(int rows, int cols, int paddingRows, int paddingCols)
    {
        this.rows = rows;
        this.cols = cols;
        this.paddingCols = paddingCols;
        this.paddingRows = paddingRows;

        this.minRow = 0 + paddingRows;
        this.minCol = 0 + paddingCols;
        this.maxRow = rows - 1 - paddingRows;
        this.maxCol = cols - 1 - paddingCols;

        this.displayedRows = rows - 2 * paddingRows;
        this.displayedCols = cols - 2 * paddingCols;

        InitMap();
    }

    private void InitMap()
    {
        map = new MFList<MFList<PotencialGrid>>();
        for (int row = 0; row < rows; row++)
        {
            MFList<PotencialGrid> list = new MFList<PotencialGrid>();
            for (int col = 0; col < cols; col++)
            {
                list.Add(new PotencialGrid());
            }
            map.Add(list);
        }
    }

    /// <summary>
    /// Out-of-range cells count as 0, so a sub map read past its edge contributes nothing.
    /// </summary>
    private int GetPointByPos(int x, int y, bool isFullMap)
    {
        if (!ValidPos(x, y, isFullMap))
        {
            return 0;
        }

        PotencialGrid grid = map[x][y];

        return grid.GetCurPoint();
    }

    /// <summary>
    /// Writes only inside the displayed region; padding cells are silently ignored.
    /// </summary>
    public void UpdateMap(int id, int x, int y, int point)
    {
        if (!ValidPos(x, y, false))
        {
            return;
        }

        PotencialGrid grid = map[x][y];
        grid.AddItemById(id, point);
    }

    public bool ValidPos(int row, int col, bool isFullMap)
    {
        if (isFullMap)
        {
            return row >= 0 && col >= 0 && row < rows && col < cols;
        }

        return row >= minRow && col >= minCol && row <= maxRow && col <= maxCol;
    }

    /// <summary>
    /// No bounds check: row and col must be valid full-map indices.
    /// </summary>
    public PotencialItem GetCurItem(int row, int col)
    {
        return map[row][col].GetCurItem();
    }

    //update sub map to this map, and the sub map MUST have the correct rows and cols, 0 row means nothing
    public void UpdateMap(int id, int x, int y, PotencialMap subMap, bool isFullMap)
    {
        // Centers the sub map's displayed size on (x, y). Example: a 3 by 5 sub map at (10, 10)
        // covers rows 9 to 11 and columns 8 to 12, and target cells outside the chosen range are
        // skipped. Sub cells are read by full-map index from (0, 0), which matches the displayed
        // cells only when the sub map has zero padding.
        if (subMap == null || subMap.displayedCols <= 0 || subMap.displayedRows <= 0)
        {
            return;
        }

        int subMapDisplayedRows = subMap.DisplayedRows;
        int subMapDisplayedCols = subMap.DisplayedCols;

        int my_row = x - subMapDisplayedRows / 2;
        int my_col = y - subMapDisplayedCols / 2;

        int valid_point;
        PotencialGrid my_grid;

        for (int i = 0; i < subMapDisplayedRows; i++)
        {
            int my_actual_row = my_row + i;
            for (int j = 0; j < subMapDisplayedCols; j++)
            {
                int my_actual_col = my_col + j;

                if (!ValidPos(my_actual_row, my_actual_col, isFullMap))
                {
                    continue;
                }

                my_grid = map[my_actual_row][my_actual_col];
                valid_point = subMap.GetPointByPos(i, j, true);
                my_grid.AddItemById(id, valid_point);
            }
        }
    }

    //Remove sub map from full map, in PotencialMapController's action memory, we know the previous size
    public void RemoveSubMap(int id, int x, int y, int width, int height, bool isFullMap)
    {
        // Uses the same centering as the sub map UpdateMap, so width and height equal to the sub
        // map's displayed cols and rows clear exactly the cells it stamped. Example: width 5 and
        // height 3 at (10, 10) clear rows 9 to 11 and columns 8 to 12.
        if (width <= 0 || height <= 0)
        {
            return;
        }

        int start_row = x - height / 2;
        int start_col = y - width / 2;

        int end_row = start_row + height - 1;
        int end_col = start_col + width - 1;

        for (int row = start_row; row <= end_row; row++)
        {
            for (int col = start_col; col <= end_col; col++)
            {
                if (!ValidPos(row, col, isFullMap))
                {
                    continue;
                }

                PotencialGrid my_grid = map[row][col];
                my_grid.RemoveItemById(id);
            }
        }
    }

    /// <summary>
    /// Applies the matrix to (x, y); callers pass the column as x and the row as y, and receive the
    /// new column and row.
    /// </summary>
    private static void CalPosCoordAfterRotate(int x, int y, ref int new_x, ref int new_y, int r00, int r01, int r10, int r11)
    {
        new_x = x * r00 + y * r01;
        new_y = x * r10 + y * r11;
    }

    /// <summary>
    /// Expects "data" to hold at least rows arrays of cols integer points each. With zero padding,
    /// every cell is inside the displayed region, so all of them are written.
    /// </summary>
    public static PotencialMap CreateMapByHashtable(int id, Hashtable options)
    {
        int rows = System.Convert.ToInt32(options["rows"]);
        int cols = System.Convert.ToInt32(options["cols"]);
        //the potencial map has zero padding (displayedRow == rows amd displayedCol == cols)
        PotencialMap potencialMap = new PotencialMap(rows, cols, 0, 0);

        ArrayList data = options["data"] as ArrayList;
        int valid_point;
        for (int row = 0; row < rows; row++)
        {
            ArrayList current_row_data = data[row] as ArrayList;
            for (int col = 0; col < cols; col++)
            {
                valid_point = System.Convert.ToInt32(current_row_data[col]);
                potencialMap.UpdateMap(id, row, col, valid_point);
            }
        }

        return potencialMap;
    }

    /// <summary>
    /// Rotates the four corners and takes their bounding box. Example: 3 rows, 5 cols with r00=0,
    /// r01=-1, r10=1, r11=0 give rotated rows 0..4 and cols -2..0, so 5 rows, 3 cols and colOffset 2.
    /// </summary>
    public static void ReCalRowsAndColsAfterRotate(ref int rows, ref int cols, ref int rowOffset, ref int colOffset, int r00, int r01, int r10, int r11)
    {
        int min_cal_map_cols = MAX_RANGE;
        int min_cal_map_rows = MAX_RANGE;
        int max_cal_map_cols = -MAX_RANGE;
        int max_cal_map_rows = -MAX_RANGE;

        int cur_col = 0;
        int cur_row = 0;

        // The matrix is linear, so the extremes of the rotated rectangle lie at its four corners;
        // only those are transformed.
        CalPosCoordAfterRotate(0, 0, ref cur_col, ref cur_row, r00, r01, r10, r11);
        min_cal_map_cols = cur_col < min_cal_map_cols ? cur_col : min_cal_map_cols;
        min_cal_map_rows = cur_row < min_cal_map_rows ? cur_row : min_cal_map_rows;
        max_cal_map_cols = cur_col > max_cal_map_cols ? cur_col : max_cal_map_cols;
        max_cal_map_rows = cur_row > max_cal_map_rows ? cur_row : max_cal_map_rows;

        CalPosCoordAfterRotate(0, rows - 1, ref cur_col, ref cur_row, r00, r01, r10, r11);
        min_cal_map_cols = cur_col < min_cal_map_cols ? cur_col : min_cal_map_cols;
        min_cal_map_rows = cur_row < min_cal_map_rows ? cur_row : min_cal_map_rows;
        max_cal_map_cols = cur_col > max_cal_map_cols ? cur_col : max_cal_map_cols;
        max_cal_map_rows = cur_row > max_cal_map_rows ? cur_row : max_cal_map_rows;

        CalPosCoordAfterRotate(cols - 1, 0, ref cur_col, ref cur_row, r00, r01, r10, r11);
        min_cal_map_cols = cur_col < min_cal_map_cols ? cur_col : min_cal_map_cols;
        min_cal_map_rows = cur_row < min_cal_map_rows ? cur_row : min_cal_map_rows;
        max_cal_map_cols = cur_col > max_cal_map_cols ? cur_col : max_cal_map_cols;
        max_cal_map_rows = cur_row > max_cal_map_rows ? cur_row : max_cal_map_rows;

        CalPosCoordAfterRotate(cols - 1, rows - 1, ref cur_col, ref cur_row, r00, r01, r10, r11);
        min_cal_map_cols = cur_col < min_cal_map_cols ? cur_col : min_cal_map_cols;
        min_cal_map_rows = cur_row < min_cal_map_rows ? cur_row : min_cal_map_rows;
        max_cal_map_cols = cur_col > max_cal_map_cols ? cur_col : max_cal_map_cols;
        max_cal_map_rows = cur_row > max_cal_map_rows ? cur_row : max_cal_map_rows;

        rows = max_cal_map_rows - min_cal_map_rows + 1;
        cols = max_cal_map_cols - min_cal_map_cols + 1;

        // Offsets shift the smallest rotated row and column to index 0.
        rowOffset = -min_cal_map_rows;
        colOffset = -min_cal_map_cols;
    }

    /// <summary>
    /// Same matrix on (col, row) as ReCalRowsAndColsAfterRotate, plus its offsets. Example, using
    /// that summary's matrix with colOffset 2: row 2, col 4 maps to Col = -2 + 2 = 0 and Row = 4.
    /// </summary>
    public static WarUtils.WarPos RotatePos(WarUtils.WarPos pos, int rowOffset, int colOffset, int r00, int r01, int r10, int r11)
    {
        return new WarUtils.WarPos()
        {
            Col = pos.Col * r00 + pos.Row * r01 + colOffset,
            Row = pos.Col * r10 + pos.Row * r11 + rowOffset
        };
    }

    /// <summary>
    /// The new map has the rotated bounding size but keeps the source's padding values as they are.
    /// Each source cell replaces the fresh grid at its rotated index with a PotencialGrid.CopyFrom
    /// copy.
    /// </summary>
    public static PotencialMap CopyAndRotateMap(PotencialMap targetMap, int r00, int r01, int r10, int r11)
    {
        int rows = targetMap.rows;
        int cols = targetMap.cols;

        int rowOffset = 0;
        int colOffset = 0;

        ReCalRowsAndColsAfterRotate(ref rows, ref cols, ref rowOffset, ref colOffset, r00, r01, r10, r11);
        PotencialMap newMap = new PotencialMap(rows, cols, targetMap.paddingRows, targetMap.paddingCols);

        WarUtils.WarPos newPos;
        for (int row = 0; row < targetMap.rows; row++)
        {
            for (int col = 0; col < targetMap.cols; col++)
            {
                newPos = RotatePos(new WarUtils.WarPos(row, col), rowOffset, colOffset, r00, r01, r10, r11);
                newMap.map[newPos.Row][newPos.Col] = PotencialGrid.CopyFrom(targetMap.map[row][col]);
            }
        }

        return newMap;
    }

    public delegate int CalPotencialFunc(int distance);
}
