// Stand-in for Unity's JsonUtility, PlayerPrefs, Application, SceneManager and the Android Java
// bridge: saving goes to a JSON file, scenes are built by registered builders (Engine.RegisterScene),
// and with no Java machine here a static call is printed with its arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        internal static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    /// <summary>Kept in a JSON file (PlayerPrefs.json in the working folder unless Open names another),
    /// written on every change so that it survives a restart of the program.</summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, string> values;

        public static void Open(string file)
        {
            path = file;
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null) Open("PlayerPrefs.json");
                return values;
            }
        }

        public static string GetString(string key) => Values.TryGetValue(key, out var v) ? v : "";
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(values, JsonUtility.options));
        }
        public static void DeleteAll()
        {
            Values.Clear();
            File.WriteAllText(path, "{}");
        }
    }

    public static class Application
    {
        public static bool quitRequested { get; internal set; }
        public static void Quit() => quitRequested = true;
    }

    public class AndroidJavaObject
    {
        protected readonly string className;
        public AndroidJavaObject(string className, params object[] args) => this.className = className;
        public override string ToString() => className;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public FieldType GetStatic<FieldType>(string fieldName)
            => (FieldType)(object)new AndroidJavaObject(className + "." + fieldName);

        public void CallStatic(string methodName, params object[] args)
            => Console.WriteLine($"[java] {className}.{methodName}({string.Join(", ", args.Select(a => a is string ? $"\"{a}\"" : a))})");
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    /// <summary>A load takes place at the start of the next frame: every object but the kept ones ends,
    /// then the builder of that index runs.</summary>
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };
    }
}
