// Stand-in for UnityEngine, BepInEx and SlugBase.
using System;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
    public class MonoBehaviour { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public static class Random
    {
        static readonly System.Random random = new();
        /// <summary>
        /// Values here run from 0 up to but not including 1, unlike Unity, where 1 itself can come
        /// up.
        /// </summary>
        public static float value => (float)random.NextDouble();
    }
}

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
        ManualLogSource logger;
        protected ManualLogSource Logger => logger ??= new(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }

    public class ManualLogSource(string sourceName)
    {
        public void LogMessage(object data) => Log("Message", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }

    public class BepInPlugin(string guid, string name, string version) : Attribute { public string Name => name; }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string guid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags { HardDependency, SoftDependency }
    }
}

namespace SlugBase.Features { public static class FeatureTypes { } }
