// Stand-in for the Unity engine's Resources and AssetBundle: definitions and data read from the game's
// Resources folder (copied beside the build), blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; internal set; } = "";
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        /// The folder that holds the game's Resources (a copy of src/Resources beside the build).
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            Object asset = LoadFile(root, path, type, false);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        /// Loads a file below a folder: a .prefab definition as a GameObject asset, a text or JSON file as a
        /// TextAsset, art as a blank placeholder; with placeholders, a missing file gives a blank of the type.
        internal static Object LoadFile(string folder, string path, Type type, bool placeholders)
        {
            string key = folder + "|" + path + "|" + type.Name;
            if (loaded.TryGetValue(key, out Object cached) && cached != null) return cached;
            string full = Path.Combine(folder, path);
            string file = File.Exists(full) ? full : new[] { ".prefab", ".txt", ".json", ".bytes", ".png", ".jpg", ".wav", ".ogg", ".mat" }
                .Select(ext => full + ext).FirstOrDefault(File.Exists);
            Object asset = null;
            if (file != null)
            {
                string ext = Path.GetExtension(file);
                if (ext == ".prefab" && !typeof(TextAsset).IsAssignableFrom(type))
                {
                    GameObject go = Serialization.BuildDefinition(File.ReadAllText(file));
                    go.name = Path.GetFileNameWithoutExtension(file);
                    asset = typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
                }
                else if (ext == ".png" || ext == ".jpg") asset = new Texture2D(4, 4);
                else if (ext == ".wav" || ext == ".ogg") asset = new AudioClip(1f);
                else if (ext == ".mat") asset = new Material((Shader)null);
                else asset = new TextAsset(File.ReadAllText(file));
            }
            else if (placeholders) asset = Placeholder(type, path);
            if (asset != null)
            {
                if (asset.name == "") asset.name = Path.GetFileNameWithoutExtension(path);
                loaded[key] = asset;
            }
            return asset;
        }

        /// Blank art: a texture, a silent clip with a length (4 s, as long as a jingle), a plain material, an empty object.
        internal static Object Placeholder(Type type, string path)
        {
            Object asset = null;
            if (typeof(Texture).IsAssignableFrom(type)) asset = new Texture2D(4, 4);
            else if (type == typeof(AudioClip)) asset = new AudioClip(4f);
            else if (type == typeof(Material)) asset = new Material((Shader)null);
            else if (type == typeof(GameObject) || type == typeof(Object)) asset = Scene.BuildAsset(() => new GameObject(Path.GetFileNameWithoutExtension(path)));
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Scene.FindAll(type, true).Concat(loaded.Values.Where(type.IsInstanceOfType)).ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    /// An asset bundle is a folder below Resources; what it lacks loads as a blank placeholder (art).
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> open = new List<AssetBundle>();
        string folder;

        public static AssetBundle LoadFromFile(string path)
        {
            string bundleName = Path.GetFileNameWithoutExtension(path);
            if (open.Any(b => b.name == bundleName)) { Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
            var bundle = new AssetBundle { name = bundleName, folder = Resources.root };
            open.Add(bundle);
            return bundle;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (destroyed) throw new InvalidOperationException("The AssetBundle has been unloaded.");
            Object asset = Resources.LoadFile(folder, name, type, true);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle b in open.ToArray()) b.Unload(unloadAllObjects);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            open.Remove(this);
            destroyed = true;
        }
    }
}
