// Stand-in for the Unity engine (UnityEngine, its Scripting and Rendering parts, URP's asset): only the members the
// platform module calls. Unity does not run here; the host program plays its part.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of scripts. Remembers its live instances, so that Application.Quit can message each.
    /// </summary>
    public class MonoBehaviour
    {
        static internal readonly List<MonoBehaviour> s_Live = new List<MonoBehaviour>();

        public MonoBehaviour()
        {
            s_Live.Add(this);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    static public class Debug
    {
        static public void Log(object inMessage)
        {
            Console.WriteLine(inMessage);
        }
    }

    static public class Application
    {
        static public int targetFrameRate = -1;

        /// <summary>
        /// Sends OnApplicationQuit, by name, to each live MonoBehaviour.
        /// </summary>
        static public void Quit()
        {
            // Unlike Unity, whose Quit ends the player, this stub only calls OnApplicationQuit at
            // once and returns.
            foreach (MonoBehaviour behaviour in MonoBehaviour.s_Live.ToArray())
            {
                behaviour.GetType().GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
        }
    }

    public struct Resolution
    {
        public int refreshRate;
    }

    static public class Screen
    {
        /// <summary>
        /// A 60 Hz screen.
        /// </summary>
        static public Resolution currentResolution { get { return new Resolution { refreshRate = 60 }; } }
    }

    static public class QualitySettings
    {
        static public int vSyncCount = 1;
    }

    static public class Mathf
    {
        static public int RoundToInt(float inValue)
        {
            return (int) Math.Round(inValue);
        }
    }
}

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset { }

    static public class GraphicsSettings
    {
        static public RenderPipelineAsset renderPipelineAsset = new Universal.UniversalRenderPipelineAsset();
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public int msaaSampleCount = 1;
    }
}
