// Stand-in for UnityEngine.Resources: not the engine; only what the game calls.
// The assets are the ones the host adds with Host.AddResource.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        internal static void Add(string path, Object asset) => assets.Add((Clean(path), asset));
        internal static void Clear() => assets.Clear();
        static string Clean(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        // Every live asset of type T at the path or anywhere under it ("" means all).
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string p = Clean(path);
            var found = new List<T>();
            foreach (var (at, asset) in assets)
                if (asset is T t && Object.Alive(asset) && (p == "" || at == p || at.StartsWith(p + "/"))) found.Add(t);
            return found.ToArray();
        }
    }
}
