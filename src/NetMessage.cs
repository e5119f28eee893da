/// <summary>
/// Holds the integer message ids passed as msgId to NetController's send methods; CONFIRM_PLAYER_ID
/// is the one NetController itself sends, carrying the assigned player id.
/// </summary>
public class NetMessage
{
    public static int BROADCAST_PLAYER_INFOS     = 1000;
    public static int CONFIRM_PLAYER_ID          = 1900;
    public static int BROADCAST_WAR_LOAD         = 2000;
    public static int BROADCAST_WAR_START        = 2001;
    public static int BROADCAST_TICK_INFOS       = 2002;
    public static int BROADCAST_START_SELECT_ITEM = 2003;
    public static int BROADCAST_SELECTED_ITEM = 2004;
    public static int NOTIFY_WAR_READY  = 3000;
    public static int NOTIFY_TICK_INFOS = 30001;
    public static int NOTIFY_SELECTED_ITEM = 30002;
}
