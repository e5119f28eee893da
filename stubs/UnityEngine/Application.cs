// Stand-in for Unity's Application, Screen, PlayerPrefs (a JSON file in the data folder), Debug (standard
// output), Handheld, LayerMask, GUI (Label keeps the texts of the frame's OnGUI for the host's show) and the
// script attributes the game uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        // The host ends the program once this is set.
        internal static bool QuitRequested;

        internal static string DataPath = Path.Combine(Directory.GetCurrentDirectory(), "data");

        /// <summary>
        /// Always true here, and the language is always English; Unity gives false outside Play
        /// mode in the editor and reports the device's language.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static void Quit() { QuitRequested = true; }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, where Unity reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class PlayerPrefs
    {
        private const string FILE_NAME = "PlayerPrefs.json";
        private static Dictionary<string, object> sPrefs;

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (sPrefs == null) Load();
                return sPrefs;
            }
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            if (Prefs.TryGetValue(key, out value) && value is string) return (string)value;
            return defaultValue ?? "";
        }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static void DeleteKey(string key)
        {
            Prefs.Remove(key);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.DataPath);
            JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.WriteAllText(Path.Combine(Application.DataPath, FILE_NAME), JsonSerializer.Serialize(Prefs, options));
        }

        // Forgets what was read, so the next use reads the (new) data folder.
        internal static void Reload() { sPrefs = null; }

        /// <summary>
        /// Writes the file on every set and delete in this stub; Unity keeps changes in memory
        /// until Save or quit.
        /// </summary>
        private static void Set(string key, object value)
        {
            Prefs[key] = value;
            Save();
        }

        private static void Load()
        {
            sPrefs = new Dictionary<string, object>();
            string path = Path.Combine(Application.DataPath, FILE_NAME);
            if (!File.Exists(path)) return;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    int i;
                    if (p.Value.ValueKind == JsonValueKind.String) sPrefs[p.Name] = p.Value.GetString();
                    else if (p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out i)) sPrefs[p.Name] = i;
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(Text(message)); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }
        public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public enum FullScreenMovieControlMode { Full = 0 }

    public enum FullScreenMovieScalingMode { AspectFit = 1 }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Console.WriteLine("PlayFullScreenMovie " + path);
            return true;
        }
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> sLayers = new Dictionary<string, int> { { "Default", 0 }, { "UI", 5 } };
        private static int sNextLayer = 8;

        // Names other than the built-in ones get the next free user layer, the same one each time.
        public static int NameToLayer(string layerName)
        {
            // Unity instead returns -1 for a layer name that is not defined.
            lock (sLayers)
            {
                int layer;
                if (!sLayers.TryGetValue(layerName, out layer))
                {
                    layer = sNextLayer++;
                    sLayers.Add(layerName, layer);
                }
                return layer;
            }
        }
    }

    public static class GUI
    {
        // The labels of the last OnGUI pass; Engine.Frame empties it before each pass.
        internal static readonly List<string> Labels = new List<string>();

        /// <summary>
        /// Never reports a click in this stub; Unity returns true on the frame the button is
        /// clicked.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static void Label(Rect position, string text) { Labels.Add(text); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}
