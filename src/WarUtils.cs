/*
 * Shared helpers and constants for the war grid. WarPos holds a row and column, and a set of Z
 * heights orders the visual layers from 8 up to 60. Integer sine and cosine signs give the eight
 * 45-degree grid steps. Rotation helpers turn a transform toward a grid direction and pick the
 * mesh variant to match.
 */
using UnityEngine;

public class WarUtils
{
    public struct WarPos
    {
        public int Row;
        public int Col;

        public WarPos(int row, int col)
        {
            Row = row;
            Col = col;
        }

        /// <summary>
        /// Col becomes x and Row becomes y, so row 2, col 3 gives (3, 2).
        /// </summary>
        public Vector2 ConvertToVector2()
        {
            return new Vector2(Col, Row);
        }
    }

    public const int TICKS_PER_WAR_DAY = 8;
    public const int ATTACK_RANGE_PF_DIFF = 20;

    public const int MAX_STRIKE_NUM = 1000;
    public const int MIN_STRIKE_NUM = 1;

    //最上层的itemObj w bar等 世界高度
    public const float TOPPEST_WORLD_POS_Z = 8f;

    /// <summary>
    /// The Z constants form one ascending ladder from 8 to 60. Give a new layer a value between its
    /// intended neighbours so the existing relative order holds.
    /// </summary>
    public const float WARBASE_DEAD_BOOM_PARTICLES_POS_Z = 12f;
    public const float LIVEBAR_WARBASE_WORLD_POS_Z = 13f;

    //热战粒子特效显示的高度
    public const float PARTICLE_WORLD_POS_Z = 20f;

    //部队受伤粒子 显示的highlight的高度
    public const float TROOPS_HURTED_PARTICLES_POS_Z = 20.1f;

    //墙的高度
    public const float WALL_WORLD_POS_Z = 21f;

    //子弹飞行的高度
    public const float BULLET_WORLD_POS_Z = 39f;

    //战术特效粒子层的高度 必须比战术本身的视觉高度高 比部队高 
    public const float STRATEGY_PARTICLES_WORLD_POS_Z = 40.8f;

    public const float WAR_BASE_WORLD_POS_Z = 41.5f; //矩阵图上的方块高度

    //战术选择上方粒子特效的高度 arrow jump粒子 必须比战术高度高
    public const float STRATEGY_SELECTED_PARTICLES_WORLD_POS_Z = 42f;

    //战争兵的高度
    public const float TROOP_WORLD_POS_Z = 48f;

    //部队释放粒子特效的高度
    public const float RELEASE_TROOP_EFFECT_WORLD_POS_Z = 48.1f;

    //路障特效高度
    public const float WARBASE_HIGHLIGHT_EFFECT_WORLD_POS_Z = 52f;

    public const float WARSCENE_ENV_DUST_WORLD_POS_Z = 52.2f;

    //部队死亡粒子 显示的highlight的高度
    public const float TROOPS_DEAD_PARTICLES_POS_Z = 52.3f;

    //不会移动的部队 或者 移动但可以正常显示的部队 display数据
    public const float NOT_MOVE_TROOP_WORLD_POS_Z = 54.4f;

    //战术背景的粒子的高度
    public const float STRATEGY_BG_PARTICLE_POS_Z = 55f;

    //战术图标的高度
    public const float STRATEGY_WORLD_POS_Z = 55.5f;

    //部队进入战场活动粒子特效的高度
    public const float TROOP_ENTER_WAR_PARTICLE_WORLD_POS_Z = 57f;

    public const float WARSCENE_ENV_MAT_POS_Z = 57.4f;

    //毛玻璃层的高度
    public const float WARSCENE_BASE_POS_Z = 60f;

    public const int MAX_ATTACKABLE_PF_POINT = 500;
    /// <summary>
    /// 500 - 200 + 1 = 301, so the attackable range 301 to 500 inclusive holds exactly 200 values.
    /// </summary>
    public const int MIN_ATTACKABLE_PF_POINT = MAX_ATTACKABLE_PF_POINT - 200 + 1;

    public const int MAX_RETREAT_UPDATE_TIMES = 8;

    public static PotencialMap ZeroMap = new PotencialMap(0, 0, 0, 0);

    /// <summary>
    /// Integer division truncates before the +1. Tick 7 gives 4, tick 8 gives 5 and tick 0 gives 1,
    /// so a non-negative tick never yields 0.
    /// </summary>
    public static long CalHalfTick(long tick)
    {
        return tick / 2 + 1;
    }

    #region 数学常数

    /// <summary>
    /// These hold only the sign of each value. The 45-degree entries are 1 or -1, not about 0.707,
    /// so each pair is a whole grid step; for example, 45 degrees gives the diagonal (1, 1).
    /// </summary>
    public const int MATH_CONST_COS_0 = 1;
    public const int MATH_CONST_SIN_0 = 0;
    public const int MATH_CONST_COS_45 = 1;
    public const int MATH_CONST_SIN_45 = 1;
    public const int MATH_CONST_COS_90 = 0;
    public const int MATH_CONST_SIN_90 = 1;
    public const int MATH_CONST_COS_135 = -1;
    public const int MATH_CONST_SIN_135 = 1;
    public const int MATH_CONST_COS_180 = -1;
    public const int MATH_CONST_SIN_180 = 0;
    public const int MATH_CONST_COS_225 = -1;
    public const int MATH_CONST_SIN_225 = -1;
    public const int MATH_CONST_COS_270 = 0;
    public const int MATH_CONST_SIN_270 = -1;
    public const int MATH_CONST_COS_315 = 1;
    public const int MATH_CONST_SIN_315 = -1;

    #endregion

    public static Quaternion GetQuaternionByEulerAngles(float eulerAngles)
    {
        // Multiplying degrees by PI/360 gives half the angle in radians, and (0, 0, sin, cos) is
        // then a rotation of that many degrees about Z. For 90, both components are about 0.707.
        float angle = eulerAngles * Mathf.PI / 360.0f;
        return new Quaternion(0, 0, Mathf.Sin(angle), Mathf.Cos(angle));
    }

    /// <summary>
    /// The reference direction that means no rotation, expressed in ConvertToVector2's (Col, Row)
    /// form, so it points to row -1.
    /// </summary>
    private static Vector2 ZERO_DIRECTION = new Vector2(0, -1);
    public static void SetObjDirection(WarUtils.WarPos dir, Transform trans, MeshFilter meshFilter, WarMeshType meshType)
    {
        Vector2 rotateDirection = dir.ConvertToVector2();
        // Vector2.Angle is unsigned, from 0 to 180, so the sign comes from Col. Col 1, row 0 gives
        // 90, which becomes rotation -90 with flag false. Col -1 gives +90 with flag true. Col 0,
        // row 1 gives 180 with flag true.
        float rotateAngle = Vector2.Angle(ZERO_DIRECTION, rotateDirection);

        if (dir.Col > 0)
        {
            trans.rotation = GetQuaternionByEulerAngles(-rotateAngle);
            meshFilter.sharedMesh = MeshManager.Instance.GetMeshByType(meshType, false);
        }
        else
        {
            trans.rotation = GetQuaternionByEulerAngles(rotateAngle);
            meshFilter.sharedMesh = MeshManager.Instance.GetMeshByType(meshType, true);
        }
    }
}
