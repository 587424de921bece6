// Small working replacement for BeauUtil (the maker's utility library): singletons and the resource-prefab attribute.
using System;
using UnityEngine;

namespace BeauUtil
{
    /// <summary>
    /// MonoBehaviour with one instance, created on first use.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>, new()
    {
        static private T s_Instance;

        static public T I { get { return s_Instance ??= new T(); } }

        static public bool Exists { get { return s_Instance != null; } }

        protected virtual void OnApplicationQuit() { }
    }

    /// <summary>
    /// Resource path of the prefab a singleton is loaded from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ResourcePrefabAttribute : Attribute
    {
        public readonly string Path;

        public ResourcePrefabAttribute(string inPath)
        {
            Path = inPath;
        }
    }
}
