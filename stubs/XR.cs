// Stand-in for Unity's XR packages (UnityEngine.XR, XR Plug-in Management, the OpenVR XR plug-in) and the headset's
// display. A headset is connected while Valve.VR.OpenVR.System is set; the host sets it and raises InputDevices' events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public struct InputDevice { }

    static public class InputDevices
    {
        /// <summary>
        /// Raised by the host when a device comes.
        /// </summary>
        static public Action<InputDevice> deviceConnected;

        /// <summary>
        /// Raised by the host when a device goes.
        /// </summary>
        static public Action<InputDevice> deviceDisconnected;
    }

    /// <summary>
    /// The headset's display, at 90 Hz while running.
    /// </summary>
    public class XRDisplaySubsystem
    {
        private const float k_RefreshRate = 90;

        public bool running { get; private set; }

        public void Start()
        {
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        public bool TryGetDisplayRefreshRate(out float outRefreshRate)
        {
            outRefreshRate = running ? k_RefreshRate : 0;
            return running;
        }
    }
}

namespace UnityEngine.XR.Management
{
    public class XRGeneralSettings
    {
        static public XRGeneralSettings Instance { get; } = new XRGeneralSettings();

        public XRManagerSettings Manager { get; } = new XRManagerSettings();
    }

    public class XRManagerSettings
    {
        public XRLoader activeLoader { get; private set; }
        public List<XRLoader> loaders { get; } = new List<XRLoader>();

        /// <summary>
        /// The first of the loaders that initializes becomes active.
        /// </summary>
        public void InitializeLoaderSync()
        {
            // Unity's InitializeLoaderSync returns early when a loader is already active. This
            // stub lacks that check and always searches again.
            activeLoader = loaders.Find((loader) => loader.Initialize());
        }

        public IEnumerator InitializeLoader()
        {
            InitializeLoaderSync();
            yield break;
        }

        public void StartSubsystems()
        {
            activeLoader?.Start();
        }

        public void StopSubsystems()
        {
            activeLoader?.Stop();
        }

        public void DeinitializeLoader()
        {
            activeLoader?.Deinitialize();
            activeLoader = null;
        }
    }

    public abstract class XRLoader
    {
        public string name { get { return GetType().Name; } }

        public abstract bool Initialize();
        public abstract void Start();
        public abstract void Stop();
        public abstract void Deinitialize();
        public abstract T GetLoadedSubsystem<T>() where T : class;
    }
}

namespace Unity.XR.OpenVR
{
    /// <summary>
    /// Initializes, and has a display, only while a headset is connected.
    /// </summary>
    public class OpenVRLoader : UnityEngine.XR.Management.XRLoader
    {
        private UnityEngine.XR.XRDisplaySubsystem m_Display;

        public override bool Initialize()
        {
            m_Display = Valve.VR.OpenVR.System != null ? new UnityEngine.XR.XRDisplaySubsystem() : null;
            return m_Display != null;
        }

        public override void Start()
        {
            m_Display?.Start();
        }

        public override void Stop()
        {
            m_Display?.Stop();
        }

        public override void Deinitialize()
        {
            m_Display = null;
        }

        public override T GetLoadedSubsystem<T>()
        {
            return Valve.VR.OpenVR.System != null ? m_Display as T : null;
        }
    }
}
