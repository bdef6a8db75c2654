// Stand-in for the Unity engine: Resources (text assets from the game's Resources folder), TextAsset, ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) => m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        internal TextAsset(byte[] bytes) => m_Bytes = bytes;

        public string text => Encoding.UTF8.GetString(m_Bytes);
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only constructs the object; Unity's CreateInstance also calls Awake and OnEnable, which
        /// never run here.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    /// <summary>Loads "&lt;path&gt;.json/.txt/.bytes/.csv" under Engine.Settings.ResourcesPath as a TextAsset; any other asset is missing (null).</summary>
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".csv" };
        static readonly Dictionary<string, TextAsset> s_Loaded = new Dictionary<string, TextAsset>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Types a TextAsset can't be assigned to give null here, unlike Unity, which also
            // loads prefabs, sprites and other assets.
            if (string.IsNullOrEmpty(path) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            lock (s_Loaded)
            {
                if (s_Loaded.TryGetValue(path, out var cached) && cached != null) return cached;
                foreach (var extension in s_TextExtensions)
                {
                    var file = Path.Combine(Engine.Settings.ResourcesPath, path + extension);
                    if (!File.Exists(file)) continue;
                    var asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                    s_Loaded[path] = asset;
                    return asset;
                }
            }
            return null;
        }

        internal static void Forget() { lock (s_Loaded) s_Loaded.Clear(); }
    }
}
