/*
 * Holds the external links the game opens: a playlist per battle, keyed by battle name, plus
 * feedback, crowdfunding, social page and sandbox playlist addresses. All are public static
 * fields, so any code can read or reassign them at runtime.
 */
using System.Collections.Generic;

public class UrlInfos
{
    public static Dictionary<string,string> BATTLE_REFS_VIDEO_URL_DICT = new Dictionary<string, string>()
    {
        {"Battle 1","https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_BATTLE_1"},
        {"Battle 2","https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_BATTLE_2"},
        {"Battle 3","https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_BATTLE_3"},
        {"Battle 4","https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_BATTLE_4"},
        {"Battle 5","https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_BATTLE_5"},
        {"Battle 6","https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_BATTLE_6"},
        {"Battle 7","https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_BATTLE_7"},
    };

    public static string FEEDBACK_URL="http://feedback.game.example";
    public static string INDIEGOGO_URL="http://indiegogo.game.example";
    public static string FACEBOOK_PAGE_URL="https://www.facebook.com/examplegamepage";
    public static string SANDBOX_PLAYLIST="https://www.youtube.com/playlist?list=EXAMPLE_PLAYLIST_SANDBOX";
}
