/// <summary>
/// Holds the game's version string as an assignable static field.
/// </summary>
public class VersionInfos
{
    public static string GAME_VERSION_STR="0.1.0";
}
