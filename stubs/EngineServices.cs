// Stand-in for the engine's services: keyboard and mouse input (set by the start for one frame),
// PlayerPrefs kept in <DataPath>/PlayerPrefs.json, Resources read from <DataPath>/Resources,
// JsonUtility over public fields, and Application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Return,
        Escape,
        Space,
        Minus,
        Equals,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftControl,
        RightControl,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();

        /// <summary>Pixels from the bottom-left of the screen; the start sets it.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

        /// <summary>Key names as the engine writes them: "space", "escape", "equals", "minus", "a".."z", "0".."9".</summary>
        public static bool GetKeyDown(string name)
        {
            KeyCode key;
            if (name.Length == 1 && char.IsDigit(name[0])) return GetKeyDown(KeyCode.Alpha0 + (name[0] - '0'));
            // Any other name must match a KeyCode member name, ignoring case, so "return" works
            // here but a Unity key name with a space, such as "left ctrl", throws.
            if (!Enum.TryParse(name, true, out key)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            return GetKeyDown(key);
        }

        public static bool GetMouseButtonDown(int button) => buttons.Contains(button);

        /// <summary>Stand-in only: the keys are held and down during the next frame only.</summary>
        public static void PressKeys(params KeyCode[] pressed) => keys.UnionWith(pressed);

        /// <summary>Stand-in only: the button is down and held during the next frame only.</summary>
        public static void PressMouseButton(int button) => buttons.Add(button);

        internal static void EndFrame()
        {
            keys.Clear();
            buttons.Clear();
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> prefs;

        static string FilePath => Path.Combine(EngineLoop.DataPath, "PlayerPrefs.json");

        static Dictionary<string, int> Prefs => prefs ?? (prefs = File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath))
            : new Dictionary<string, int>());

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            // Each SetInt writes the whole file at once, whereas Unity keeps changes in memory
            // until Save is called or the application quits.
            Prefs[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(EngineLoop.DataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => (byte[])data.Clone();
    }

    public static class Resources
    {
        /// <summary>Only text assets: the first file in Resources whose name without extension matches.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(EngineLoop.DataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) } as T;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Only public fields are written and read here, whereas Unity's JsonUtility also
        /// serializes private fields marked SerializeField.
        /// </summary>
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        for (int i = info.Properties.Count - 1; i >= 0; i--)
                        {
                            if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
                        }
                    },
                },
            },
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static string dataPath => EngineLoop.DataPath;

        public static string streamingAssetsPath =>
            Directory.CreateDirectory(Path.Combine(EngineLoop.DataPath, "StreamingAssets")).FullName;

        public static void Quit() => EngineLoop.QuitRequested = true;
        /// <summary>
        /// This only logs the URL, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
