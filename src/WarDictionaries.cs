/*
 * Declares the enums and small types the war code shares. They cover battle and war kinds,
 * state-machine events and states grouped by subsystem, troop, strategy, particle, material and
 * mesh kinds, an attackable-item contract and a potential-value struct. Almost every enum takes
 * implicit values from declaration order, starting at 0. So inserting or reordering members shifts
 * every later value, and any code that casts these to int or stores them depends on that order.
 * StrategyOrientation is the exception: its members carry explicit degree values.
 */
#region 枚举

public enum BattleType
{
    CAMPAIGN, // 闯关 根据area胜负, exp..系数来结算 创建战斗时填5个参数
    LH_VS_RH // 单挑 无area参数用0.5 pv积分排名 exp系数都为1 创建战斗时填12个参数
}

/// <summary>
/// NONE is 0, so an uninitialised E2AudioType field or array slot reads as no sound.
/// </summary>
public enum E2AudioType
{
    NONE,
    TAP, //点击音效
    ATTACK_COMMON, //攻击声音
    ATTACK_ARCHER, //箭声
    INJURED_COMMON, //受伤声音
    INJURED_WOOD, //击中木头声音 warbase
    STRATEGY_MASSING_COMMON,
    STRATEGY_MASSING_SUCCESS_COMMON,
    STRATEGY_MOVE_COMMON,
    STRATEGY_DISMISS_COMMON
}

/// <summary>
/// FOREST is 1 and RIVER is 3, while the dust kinds in WarParticleType are NORMAL_DUST 0,
/// FOREST_DUST 1 and RIVER_DUST 2. MOUNTAIN sits in between here, so a plain int cast does not map
/// an environment to its dust particle.
/// </summary>
public enum EnvironmentType
{
    NORMAL,
    FOREST,
    MOUNTAIN,    
    RIVER,
    WALL
}

/// <summary>
/// NONE is 0, so a default ErrorType value means no error.
/// </summary>
public enum ErrorType
{
    NONE,
    OVER_MAX_BATTLE_SPACE, //战场数量超最大
    INVALID_PLAYER, //无效玩家id
    NOT_ENOUGH_CMD_POINT,
}

/// <summary>
/// Events and states are separate enums with different numbering, even where names match.
/// UI_MSG_SHOW is 2 here but 4 in FSMState, because FSMState starts with NORMAL and has an extra
/// UI_WND_READY and UI_WND_DISPLAY.
/// </summary>
public enum FSMEvent
{
    #region UI Window

    UI_WND_SHOW,
    UI_WND_HIDE,

    #endregion

    #region UI Message

    UI_MSG_SHOW,
    UI_MSG_FADE_OUT,
    UI_MSG_HIDE,

    #endregion

    #region War Handle

    /// <summary>
    /// War flow events. WAR_REVIVE has no state of the same name, and FSMState adds WAR_PREPARE and
    /// WAR_LOAD_LEVEL, which have no matching event.
    /// </summary>
    WAR_LOAD,
    WAR_READY,
    WAR_SHOW_BEFORE_WAR_INFOS,
    WAR_START,
    WAR_PAUSE,
    WAR_RESUME,
    WAR_GOING_TO_END,
    WAR_REVIVE,
    WAR_END,
    WAR_WAIT_TO_START,

    #endregion

    #region Bullet

    BULLET_FIRE,
    BULLET_HIT,

    #endregion

    #region Strategy

    STRATEGY_MOVE, // 战术移动
    STRATEGY_TURN, // 战术转向
    STRATEGY_CHARGE, // 战术冲锋
    STRATEGY_DEFENCE, // 战术防御
    STRATEGY_DISMISS, // 战术解散

    #endregion

    #region Item Message

    ITEM_ACTIVE,
    ITEM_SELECTED,
    ITEM_UNSELECTED,
    ITEM_FAILED,

    // 输入命令的时候，直接使用状态机做了切换
    ITEM_RESET,

    #region Item Cmd cache

    /// <summary>
    /// The nested region only folds lines in the editor. These members continue the same numbering
    /// as the item events around them.
    /// </summary>
    ITEM_CMD_PROCESS,
    ITEM_CMD_PROCESSED,

    #endregion

    ITEM_BOUGHT_USAGE_COUNT,

    #endregion

    #region Animations

    TROOP_ANIMS_RUN,
    TROOP_ANIMS_STOP_RUN,
    TROOP_ANIMS_ATTACK,
    TROOP_ANIMS_STOP_ATTACK,

    TROOP_ANIMS_RESET,

    #endregion
}

/// <summary>
/// NORMAL is 0, so a state field that is never assigned starts out as NORMAL.
/// </summary>
public enum FSMState
{
    #region UI Window

    NORMAL,
    UI_WND_READY,
    UI_WND_DISPLAY,
    UI_WND_HIDE,

    #endregion

    #region UI Message

    UI_MSG_SHOW,
    UI_MSG_FADE_OUT,
    UI_MSG_HIDE,

    #endregion

    #region War state

    WAR_PREPARE,
    WAR_LOAD_LEVEL,
    WAR_SHOWING_BEFORE_WAR_INFOS,
    WAR_READY,
    WAR_PLAY,
    WAR_PAUSE,
    WAR_GOING_TO_END,
    WAR_END,
    WAR_WAIT_TO_START,

    #endregion

    #region Bullet

    BULLET_READY,
    BULLET_FLYING,
    BULLET_END,

    #endregion

    #region Strategy

    STRATEGY_MASSING,
    STRATEGY_TURNING,
    STRATEGY_MOVING,
    STRATEGY_CHARGE,
    STRATEGY_DEFENCE,

    /// <summary>
    /// STRATEGY_END follows the active strategy states and is the last value in this group.
    /// </summary>
    STRATEGY_END,

    #endregion

    #region Item

    ITEM_INIT,
    ITEM_WAITING_CMD,
    ITEM_SELECTED,
    ITEM_CMD_READY,
    ITEM_CMD_PROCESSING,
    ITEM_BEING_CONTROLLED,
    ITEM_WAITING_CONTROLLED,
    ITEM_HOLD_ON,
    ITEM_FAILED,

    #endregion

    #region Animations

    TROOP_ANIMS_INIT,
    TROOP_ANIMS_RUN,
    TROOP_ANIMS_IDLE,
    TROOP_ANIMS_RUN_AND_ATTACK,
    TROOP_ANIMS_STAND_AND_ATTACK

    #endregion
}

/// <summary>
/// The contract for anything on the grid that can be targeted and hit. It has a matching pair of
/// methods taking a TroopAttribute, one to add and one to subtract base values. It maps an
/// attacker's grid position to a target position and receives a Bullet when struck.
/// </summary>
public interface IAttackableItem
{
    bool IsPlayer { get; }
    TroopType MTroopType { get; }
    TroopType RelateEnvTroopType { get; }
    int Score { get; }
    int EnemyResistance { get; } //敌人抗击属性，代表战斗力和此属性的能力比较，但%，自己防守力就和此属性比较%，自己攻击力就和对方抗击比较
    void AddBaseAttrValues(TroopAttribute attrAdd);
    void SubtractBaseAttrValues(TroopAttribute attrMinus);
    WarUtils.WarPos GetTheBestAttackTargetPos(WarUtils.WarPos sourcePos);
    void BeAttacked(Bullet bullet);
}

/// <summary>
/// As a struct, it is copied on assignment, so changing Id, AbsValue or Point on a copy leaves the
/// original unchanged.
/// </summary>
public struct PotencialItem
{
    public int Id;
    public int AbsValue;
    public int Point;
}

public enum ObjType
{
    OBJ_RENDERER,
    WB_OBJ,
    TROOP_OBJ
}

/// <summary>
/// The only member, so every value of this type is STRATEGY_DISMISS (0).
/// </summary>
public enum PlayerItemCtrlActionType
{
    STRATEGY_DISMISS
}

public enum PlayerItemType
{
    USE_TROOP, //派出战士
    USE_STRATEGY, //战略
    WARBASE //基地
}

public enum StrategyActionType
{
    DISMISS, //解散战术
    MOVE //移动/转向战术
}

//绘制战术icon时需要旋转的角度
public enum StrategyOrientation
{
    /// <summary>
    /// Values are degrees, so casting a member to float gives an angle in the form
    /// GetQuaternionByEulerAngles takes. UP is 0, LEFT is 90, DOWN is 180.
    /// </summary>
    UP = 0,
    LEFT = 90,
    DOWN = 180,
    /// <summary>
    /// -90 is used instead of 270. Both give the same Z rotation, and this keeps every value within
    /// -90 to 180.
    /// </summary>
    RIGHT = -90
}

public enum WarParticleActionType
{
    NONE,
    SHAKE,
    ROTATE,
    JUMP,
    SCALE
}

/// <summary>
/// SUCCESS is 0, so a default-initialised BehaviourStatus reads as success, not as failed or
/// running.
/// </summary>
public enum BehaviourStatus
{
    SUCCESS,
    RUNNING,
    FAILED
}

public enum BulletType
{
    NORMAL_SINGLE_NO_MAT_BULLET,
    NORMAL_SINGLE_ARROW_MAT_BULLET,
    NORMAL_SINGLE_ARROW_MAT_BULLET_WB
}

/// <summary>
/// Because NONE takes 0, the numbers at the start of the member comments equal the ordinals. For
/// example, WEDGE_CLOSE_PIKEMAN is 18, SMALL_SQUARE_CAVALRY is 19 and the mixed formation is 33.
/// </summary>
public enum StrategyType
{
    NONE,
    ONE_LINE_CLOSE_SWORDSMAN, //1.剑刃轮带攻略 单横 步兵单横致密 1*4
    ONE_LINE_V_CLOSE_SWORDSMAN, //2.雁形剑刃轮攻略 单横 步兵单横型致密/特种雁翼 1*4
    THREE_LINES_CLOSE_SWORDSMAN, //3.轮带攻略 三横 步兵三横型致密 3*4
    THREE_LINES_V_CLOSE_SWORDSMAN, //4.雁形轮带攻略 三横 步兵三横型致密/特种雁翼 3*4
    SQUARE_CLOSE_SWORDSMAN, //5.枪楯跳荡方阵 中型致密方阵 4*4
    LADDER_THREE_LINES_V_CLOSE_SWORDSMAN, //6.先登剑刃折冲 步兵三横V型梯形 3*4
    SMALL_SQUARE_CLOSE_ARCHER, //7.比沙突兹衔枚靡旌 轻型困方 3*3
    THREE_LINES_CLOSE_ARCHER, //8.步兵战车补助攻略 单一 步兵前三、弩兵中四、车兵后三 10*4
    THREE_LINES_V_CLOSE_ARCHER, //9.步兵战车掎角攻略 三横 步兵前三、弩兵中四、车兵后三V型 10*4
    ONE_LINE_CLOSE_PAVISER, //10.重步轮带攻略 单横 轻步兵前后6、盾兵中间6 1*3
    ONE_LINE_V_CLOSE_PAVISER, //11.重步雁形轮带攻略 单横 轻步兵前后6、盾兵中间V型 1*3
    THREE_LINES_CLOSE_PAVISER, //12.突骑寒锋破敌梯阵 三横 重步前后三、盾兵中间三 3*3
    THREE_LINES_V_CLOSE_PAVISER, //13.步兵甲盾掎角攻略 三横 重步前后三、盾兵中间V型 3*3
    SMALL_WEDGE_PIKEMAN, //14.柄曲延袤轻型鱼丽 稀楔型鱼丽 3*4
    THREE_LINES_CLOSE_PIKEMAN, //15.突进后乘猛兽费厄 三横 前后载兵中横枪兵 3*4
    THREE_LINES_V_CLOSE_PIKEMAN, //16.枪兵掎角攻略 三横 前后载兵中横枪兵三角型 3*4
    SQUARE_CLOSE_PIKEMAN, //17.枪楯长空辟易鹤翼 中型致密方阵 4*4
    WEDGE_CLOSE_PIKEMAN, //18.特种鱼丽折冲 特种鱼丽 5*5

    SMALL_SQUARE_CAVALRY, //19.汉轻车骑箍马阙 稀方 骑兵3*3
    THREE_LINES_CAVALRY, //20.骑伍雁行箍马雁形 三横 骑兵3*3
    THREE_LINES_V_CAVALRY, //21.骑兵车储补助奥斯曼 三横骑兵V型 骑兵3*3
    WEDGE_CAVALRY, //22.军势方盛轻兵冲车 稀楔型冲车 3*3
    BIG_SQUARE_CAVALRY, //23.骑兵方阵攻略 大型方阵 6*6
    THREE_LINES_CAVALRY_ARCHER, //24.野战箭阵攻略 三横/骑射前三、骑兵后三 1*4
    THREE_LINES_V_CAVALRY_ARCHER, //25.车骑楼橹甲阵 三横 骑战6单横、骑射4单横 1*4
    THREE_LINES_CLOSE_CAVALRY_ARCHER, //26.十万长城之策 三横 骑射前三、骑兵后三 1*4
    THREE_LINES_V_CLOSE_CAVALRY_ARCHER, //27.长城车营胜势 三横V型 骑战6单横、骑射4单横 1*4

    SMALL_WEDGE_KNIGHT, //28.车骑上挑甲阵攻略 稀楔型 6*6
    THREE_LINES_CLOSE_KNIGHT, //29.骑兵车儿重船地趁 三横 6单横 6*4
    THREE_LINES_V_CLOSE_KNIGHT, //30.骑兵车营短兵补助 三横V型 6单横 6*4
    SQUARE_CLOSE_KNIGHT, //31.骑重步陆障车要枪 中型方阵 细长9*5
    WEDGE_CLOSE_KNIGHT, //32.轻草步车方阵重甲冲车 稀楔型 快速移动 6单横 中横1排 15 * 8

    MIX_BA_GUA_01_CAVALRY_SWORDSMAN_PIKEMAN, //33.骑步枪复合阵 中型方阵+2中型楔形，复合阵
}

/// <summary>
/// DEFAULT is 0 and the field troop kinds run from SWORDSMAN 1 to KNIGHT 7.
/// </summary>
public enum TroopType
{
    DEFAULT,

    SWORDSMAN,
    ARCHER,
    PAVISER,
    PIKEMAN,
    CAVALRY,
    CAVALRY_ARCHER,
    KNIGHT,

    /// <summary>
    /// The WB_ kinds take 8 to 11, obstacles 12 to 14 and BUILDING_ARCHER_TOWER 15. Any test on
    /// these ranges would move if members were inserted earlier.
    /// </summary>
    WB_ARMS,
    WB_ARCHER,
    WB_CAVALRY,
    WB_TOWER_1,

    OBSTACLE_JUMA,
    OBSTACLE_WALL_FLOOR,
    OBSTACLE_DOOR,
    
    BUILDING_ARCHER_TOWER
}

public enum WarType
{
    NORMAL,
    ASSAULT, //攻城战
    DEFENSE, //守城战
    DEFENCE_WAVES //防卫战（烽火台、瞭望塔、星座等）
}

/// <summary>
/// NONE (0) is the default and is kept apart from DRAW (3).
/// </summary>
public enum WarResultType
{
    NONE,
    PLAYER_WIN,
    OPPONENT_WIN,
    DRAW
}

public enum WarParticleType
{
    NORMAL_DUST,
    FOREST_DUST,
    RIVER_DUST,
    STAR_TIPS_PARTICLE,
    BEACON_FIRE_TOP_PARTICLE_U3D,
    BEACON_FIRE_BOTTOM_PARTICLE_U3D,
    WARBASE_PARTICLE_HIGHLIGHT_U3D,
    WARBASE_PARTICLE_DEAD_BOOM_U3D,

    //战术相关特效
    STRATEGY_PARTICLE_ELECTRICITY_U3D,
    STRATEGY_PARTICLE_ASSEMBLING_U3D,
    STRATEGY_PARTICLE_ASSEMBLING_SUCCESS_U3D,
    STRATEGY_PARTICLE_MOVE,
    STRATEGY_PARTICLE_CHARGE,
    STRATEGY_PARTICLE_GO,
    STRATEGY_PARTICLE_DISMISS_U3D,
    STRATEGY_PARTICLE_SELECTED,
    TARGET_CONFIRMED_PARTICLE_U3D,

    //小喽啰特效
    TROOPS_PARTICLE_DEAD,
    TROOPS_PARTICLE_BATTLE_BIZ,
    TROOPS_PARTICLE_BATTLE_AAAH,
    TROOPS_PARTICLE_BATTLE_BIU,
    TROOPS_PARTICLE_BATTLE_HELP,
    TROOPS_PARTICLE_BATTLE_RETREAT,
    TROOPS_PARTICLE_BATTLE_WHOA,
    TROOPS_PARTICLE_SEND_INTO_WAR,
    TROOPS_PARTICLE_LEAVE_STRATEGY,
    TROOPS_PARTICLE_HURTED,

    PARTICLE_BAO_H,
    PARTICLE_BAO_E_LZ,
    PARTICLE_PENQIANG_H,
    PARTICLE_PENQIANG_E,
    TROOPS_RETREAT_E_CZ,
    TROOPS_RETREAT_E_JK
}
#endregion

/// <summary>
/// Declared after the region closes, which only affects editor folding. The per-troop triplets list
/// PIKEMAN before PAVISER, while TroopType has PAVISER before PIKEMAN, so no fixed offset converts
/// a TroopType into its material kind.
/// </summary>
public enum WarMatType
{
    NONE,
    TROOP_NORMAL_BG_MAT,
    TROOP_HIGHLIGHT_BG_MAT,
    ARCHER_TOWER_BG_MAT,

    /// <summary>
    /// Each troop kind gets three materials in the order NORMAL, ATTACK, CHARGE. SWORDSMAN_NORMAL
    /// is 4, after NONE and the three background materials.
    /// </summary>
    TROOP_SWORDSMAN_NORMAL_MAT,
    TROOP_SWORDSMAN_ATTACK_MAT,
    TROOP_SWORDSMAN_CHARGE_MAT,

    TROOP_ARCHER_NORMAL_MAT,
    TROOP_ARCHER_ATTACK_MAT,
    TROOP_ARCHER_CHARGE_MAT,

    TROOP_PIKEMAN_NORMAL_MAT,
    TROOP_PIKEMAN_ATTACK_MAT,
    TROOP_PIKEMAN_CHARGE_MAT,

    TROOP_PAVISER_NORMAL_MAT,
    TROOP_PAVISER_ATTACK_MAT,
    TROOP_PAVISER_CHARGE_MAT,

    TROOP_CAVALRY_NORMAL_MAT,
    TROOP_CAVALRY_ATTACK_MAT,
    TROOP_CAVALRY_CHARGE_MAT,

    TROOP_CAVALRY_ARCHER_NORMAL_MAT,
    TROOP_CAVALRY_ARCHER_ATTACK_MAT,
    TROOP_CAVALRY_ARCHER_CHARGE_MAT,

    TROOP_KNIGHT_NORMAL_MAT,
    TROOP_KNIGHT_ATTACK_MAT,
    TROOP_KNIGHT_CHARGE_MAT,

    OBSTACLE_JUMA_MAT,
    OBSTACLE_WALL_FLOOR_MAT,
    OBSTACLE_DOOR_MAT,

    BULLET_FLY_SINGLE_GRID_ARROW,

    STRATEGY_ONE_LINE_CLOSE,
    STRATEGY_ONE_LINE_V_CLOSE,
    STRATEGY_SMALL_SQUARE_CLOSE,
    STRATEGY_SMALL_WEDGE,
    STRATEGY_THREE_LINES_CLOSE,
    STRATEGY_THREE_LINES_V_CLOSE,
    STRATEGY_SQUARE_CLOSE,
    STRATEGY_WEDGE_CLOSE,
    STRATEGY_LADDER_THREE_LINES_V_CLOSE,
    STRATEGY_SMALL_SQUARE,
    STRATEGY_THREE_LINES,
    STRATEGY_THREE_LINES_V,
    STRATEGY_WEDGE,
    STRATEGY_BIG_SQUARE,
    STRATEGY_BA_GUA_01,

    WB_ARMS_RUN_MAT,
    WB_ARMS_ATTACK_MAT,
    WB_ARMS_CRITICAL_STRIKE_ATTACK_MAT,

    WB_CAVALRY_IDLE_MAT,
    WB_CAVALRY_RUN_MAT, //normal bg mat 1
    WB_CAVALRY_ATTACK_MAT,
    WB_CAVALRY_CRITICAL_STRIKE_ATTACK_MAT, //dark bg mat

    WB_ARCHERS_NORMAL_MAT,
    WB_ARCHERS_ATTACK_MAT,
    WB_ARCHERS_CRITICAL_STRIKE_ATTACK_MAT,

    WB_TOWER_1_NORMAL_MAT,

    WB_BG_MAT,

    STAR_TIPS_PARTICLE_MAT,

    NORMAL_DUST_MAT,
    FOREST_DUST_MAT,
    RIVER_DUST_MAT,

    STRATEGY_PARTICLE_ASSEMBLING_MAT,
    STRATEGY_PARTICLE_MOVE_MAT,
    STRATEGY_PARTICLE_CHARGE_MAT,
    STRATEGY_PARTICLE_GO_MAT,
    STRATEGY_PARTICLE_SELECTED_MAT,
    TROOPS_PARTICLE_DEAD_MAT,
    TROOPS_PARTICLE_BATTLE_BIZ_MAT,
    TROOPS_PARTICLE_BATTLE_AAAH_MAT,
    TROOPS_PARTICLE_BATTLE_BIU_MAT,
    TROOPS_PARTICLE_BATTLE_HELP_MAT,
    TROOPS_PARTICLE_BATTLE_RETREAT_MAT,
    TROOPS_PARTICLE_BATTLE_WHOA_MAT,
    TROOPS_PARTICLE_SEND_INTO_WAR_MAT,
    TROOPS_PARTICLE_LEAVE_STRATEGY_MAT,
    TROOPS_PARTICLE_HURTED_MAT,

    //血条
    LIVEBAR_TROOP_LEVEL_0,
    LIVEBAR_TROOP_LEVEL_1,
    LIVEBAR_TROOP_LEVEL_2,
    LIVEBAR_TROOP_LEVEL_3
}

/// <summary>
/// SetObjDirection passes one of these to MeshManager.Instance.GetMeshByType, together with a flag
/// chosen from the sign of the direction's column.
/// </summary>
public enum WarMeshType
{
    PLANE_MESH_ONE_ONE,
    PLANE_MESH_ONE_ONE_ROTATE,
    PLANE_STRATEGY_SELECTED_ROTATE,
    PLANE_LIVE_BAR_TROOP,
    PLANE_LIVE_BAR_WAR_BASE,
    PLANE_DUST_MAT,
    PLANE_STRATEGY_TIPS_PARTICLES,

    PLANE_BULLET_ARROW
}
