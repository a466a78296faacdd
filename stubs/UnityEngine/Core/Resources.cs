// Stand-in for the Unity engine (UnityEngine.Resources): text files are read from Application.dataPath/Resources; a prefab
// (a GameObject or a component) loads as a blank placeholder asset, and LoadAll lists the prefabs loaded so far under a folder;
// other assets (sprites, controllers...) do not exist: null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                foreach (string ext in textExtensions)
                {
                    string file = Path.Combine(Application.dataPath, "Resources", path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
                if (systemTypeInstance == typeof(TextAsset)) return null;
            }
            bool component = typeof(Component).IsAssignableFrom(systemTypeInstance) && !typeof(Transform).IsAssignableFrom(systemTypeInstance);
            if (systemTypeInstance != typeof(GameObject) && systemTypeInstance != typeof(Object) && !component) return null;
            if (!prefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
            {
                prefab = GameObject.CreatePrefab(Path.GetFileName(path));
                prefabs[path] = prefab;
            }
            if (!component) return prefab;
            return prefab.GetComponent(systemTypeInstance) ?? prefab.AddComponent(systemTypeInstance);
        }
        // The prefabs of that folder (and its subfolders) that carry a T; text assets are not listed.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.TrimEnd('/') + "/";
            var found = new List<T>();
            foreach (KeyValuePair<string, GameObject> prefab in prefabs)
            {
                if (!prefab.Key.StartsWith(folder, StringComparison.Ordinal) || prefab.Value == null) continue;
                T asset = typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object) ? prefab.Value as T : prefab.Value.GetComponent(typeof(T)) as T;
                if (asset != null) found.Add(asset);
            }
            return found.ToArray();
        }
    }
}
