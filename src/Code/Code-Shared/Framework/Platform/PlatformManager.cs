/*
 * Decides whether the application runs in desktop (Commercial) or VR mode, starts and stops the XR
 * loader and SteamVR to match, and retunes MSAA, the target frame rate and the routine frame
 * budget for the chosen mode. PreInitialize must come first: it hooks settings and XR device
 * events and picks the launch mode synchronously from the command line, without broadcasting.
 * Initialize then starts the UI audio bus update and applies frame settings. Later switches go
 * through SetMode, which runs SetModeImpl as the single routine in m_ModeRoutine; while that
 * routine exists, further SetMode calls and settings-driven frame updates are skipped. If VR fails
 * to start, the mode falls back to Commercial unless the change was forced.
 */
using System;
using System.Collections;
using Beaudio;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR;
using UnityEngine.XR.Management;
using Valve.VR;
using Debug = UnityEngine.Debug;

namespace Robo.PlatformInternal
{
    [ResourcePrefab("Singletons/PlatformManager")]
    internal class PlatformManager : Singleton<PlatformManager>
    {
        #region Inspector

        /// <summary>
        /// GetXRLoader returns this loader, so it is the one handed to the XR manager whenever no
        /// loader is active.
        /// </summary>
        [SerializeField] private XRLoader m_OpenVRLoader = null;
        [SerializeField] private XRLoader m_OculusLoader = null;

        #endregion // Inspector

        private PlatformMode m_Mode = PlatformMode.None;
        /// <summary>
        /// Reset to FailureState before each VR start and checked afterwards; any other value means
        /// SteamVR came up or the start was forced.
        /// </summary>
        private VRPlatform m_VRPlatform = VRPlatform.FailureState;
        /// <summary>
        /// Cached result of XRUtil.IsPresent, which reports whether the active loader has a display
        /// subsystem; refreshed on device connect and disconnect and after every XR start.
        /// </summary>
        private bool m_VRAvailable;

        /// <summary>
        /// Holds the running SetModeImpl; its existence serves as the "mode change in progress"
        /// flag for SetMode and the frame-rate callbacks.
        /// </summary>
        private Routine m_ModeRoutine;
        /// <summary>
        /// Replaced rather than stacked, so only the latest mode's spatial setting reaches the
        /// audio engine.
        /// </summary>
        private Routine m_UIBusRoutine;

        #region Accessors

        public PlatformMode mode { get { return m_Mode; } }
        public VRPlatform vrPlatform { get { return m_VRPlatform; } }
        public bool vrAvailable { get { return m_VRAvailable; } }

        #endregion // Accessors

        /// <summary>
        /// Pre-initialization.
        /// </summary>
        public void PreInitialize()
        {
            GameSettings.properties.vSyncCount.OnValueChanged += OnVSyncCountChanged;
            GameSettings.properties.frameRateTarget.OnValueChanged += OnFrameLimitChanged;

            InputDevices.deviceConnected += (d) => UpdateVRAvailibility();
            InputDevices.deviceDisconnected += OnXRDeviceDisconnected;

            // Runs synchronously so the mode is known before Initialize; inForce is false, so
            // launching with the VR argument but without a working headset ends in Commercial
            // mode.
            PlatformMode launchMode = GetLaunchMode();
            SetModeSync(launchMode, false);
        }

        /// <summary>
        /// Initialization.
        /// </summary>
        public void Initialize()
        {
            m_UIBusRoutine.Replace(this, UpdateUIBusRoutine());

            // If a SetMode call has already started a routine, that routine applies frame settings
            // itself once it knows the final mode.
            if (!m_ModeRoutine.Exists())
            {
                UpdateTargetFrameRate(m_Mode);
            }
        }

        #region Mode

        public void SetMode(PlatformMode inMode, bool inForce)
        {
            if (inMode == PlatformMode.None)
                throw new ArgumentException("Invalid platform.");
            // Requests are dropped, not queued: calling SetMode(VR) twice in quick succession
            // leaves only the first change running.
            if (m_ModeRoutine.Exists() || m_Mode == inMode)
            {
                Debug.Log("[PlatformManager] Could not set platform mode. Either mode is currently changing or already in requested mode.");
                return;
            }

            m_ModeRoutine.Replace(this, SetModeImpl(inMode, inForce));
        }

        public IEnumerator Wait()
        {
            return m_ModeRoutine.Wait();
        }

        #endregion // Mode

        private static readonly string k_VRLaunchArg = "-vr";
        /// <summary>
        /// Bus id passed to the audio engine when toggling spatial audio for UI sounds.
        /// </summary>
        private const int k_UIBusId = -2097302895;

        private static PlatformMode GetLaunchMode()
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (var arg in args)
            {
                // Only an exact match counts; the first entry is normally the executable path and
                // never matches.
                if (arg == k_VRLaunchArg)
                {
                    return PlatformMode.VR;
                }
            }

            return PlatformMode.Commercial;
        }

        private void SetModeSync(PlatformMode inMode, bool inForce)
        {
            PlatformMode newMode = inMode;

            if (newMode == PlatformMode.VR)
            {
                m_VRPlatform = VRPlatform.FailureState;
                StartXRSubsystemsSync(inForce);

                // VR could not start and was not forced, so the manager stays on the desktop path.
                if (m_VRPlatform == VRPlatform.FailureState)
                {
                    newMode = PlatformMode.Commercial;
                }
            }

            m_Mode = newMode;
        }

        private IEnumerator SetModeImpl(PlatformMode inMode, bool inForce)
        {
            // change intent
            Messenger.Root.Broadcast(Platform.Message.ModeWillChange, inMode);

            // disable old mode
            if (m_Mode == PlatformMode.VR)
            {
                // Old XR state is torn down before the new mode is set up, so a VR-to-VR restart
                // is impossible here because SetMode rejects same-mode requests.
                StopXRSubsystems();
            }

            PlatformMode newMode = inMode;

            // Settings for the requested mode are applied before the XR start; if VR then falls
            // back, the check below reapplies Commercial settings.
            UpdateTargetFrameRate(newMode);

            // enable new mode
            if (newMode == PlatformMode.VR)
            {
                m_VRPlatform = VRPlatform.FailureState;
                // Waits for the asynchronous loader initialization before checking whether a
                // display came up.
                yield return StartXRSubsystems(inForce);

                if (m_VRPlatform == VRPlatform.FailureState)
                {
                    newMode = PlatformMode.Commercial;
                }
            }

            if (newMode != inMode)
            {
                UpdateTargetFrameRate(newMode);
            }

            m_Mode = newMode;

            // Rerun after m_Mode is set, because the routine reads m_Mode only once audio has
            // finished loading.
            m_UIBusRoutine.Replace(this, UpdateUIBusRoutine());

            // done
            Messenger.Root.Broadcast(Platform.Message.ModeChanged, newMode);
        }

        private IEnumerator UpdateUIBusRoutine()
        {
            yield return AudioEngine.WaitToFinishLoading(false);
            // Spatial is 1 in VR and 0 in any other mode.
            AudioEngine.Settings.SetSpatial(k_UIBusId, m_Mode == PlatformMode.VR ? 1 : 0);
        }

        private void StartXRSubsystemsSync(bool inForce)
        {
            var xrManager = XRGeneralSettings.Instance.Manager;

            if (xrManager.activeLoader == null)
            {
                XRLoader loader = GetXRLoader();
                if (loader != null)
                {
                    // The loader list is reduced to this single loader so that initialization
                    // tries only it.
                    xrManager.loaders.Clear();
                    xrManager.loaders.Add(loader);
                    xrManager.InitializeLoaderSync();
                }
            }
            // Still called when no loader was found; m_VRPlatform then stays FailureState, or
            // becomes Forced.
            StartXRPlatform(xrManager, inForce);
        }

        private IEnumerator StartXRSubsystems(bool inForce)
        {
            var xrManager = XRGeneralSettings.Instance.Manager;

            if (xrManager.activeLoader == null)
            {
                XRLoader loader = GetXRLoader();
                if (loader != null)
                {
                    xrManager.loaders.Clear();
                    xrManager.loaders.Add(loader);
                    yield return xrManager.InitializeLoader();
                }
            }
            StartXRPlatform(xrManager, inForce);
        }

        private void StartXRPlatform(XRManagerSettings inXRManager, bool inForce)
        {
            if (inXRManager.activeLoader != null)
            {
                inXRManager.StartSubsystems();
                Debug.Log("[PlatformManager] XR loader initialized " + inXRManager.activeLoader.name + ".");
            }

            // The null-conditional chain makes a missing loader or display subsystem count as not
            // running.
            if (inXRManager.activeLoader?.GetLoadedSubsystem<XRDisplaySubsystem>()?.running == true)
            {
                if (inXRManager.activeLoader is Unity.XR.OpenVR.OpenVRLoader)
                {
                    // steamvr setup
                    if (!SteamVR.active && OpenVR.System != null)
                    {
                        SteamVR.enabled = true;
                    }

                    if (OpenVR.System != null && SteamVR.initializedState == SteamVR.InitializedStates.InitializeSuccess)
                    {
                        m_VRPlatform = VRPlatform.SteamVR;
                    }
                    else
                    {
                        SteamVR.enabled = false;
                        m_VRPlatform = VRPlatform.FailureState;
                    }
                }
                else
                {
                    // unrecognized loader
                    m_VRPlatform = VRPlatform.FailureState;
                }

            }

            // On failure the loader is deinitialized, so no partly started XR remains; this also
            // happens when the start is forced.
            if (m_VRPlatform == VRPlatform.FailureState && inXRManager.activeLoader != null)
            {
                inXRManager.DeinitializeLoader();
            }

            if (m_VRPlatform == VRPlatform.FailureState && inForce)
            {
                // Forced keeps the mode as VR even though no XR loader is running; the debug
                // commands pass inForce true.
                m_VRPlatform = VRPlatform.Forced;
            }

            // Runs after any deinitialization, so availability reflects the final XR state.
            UpdateVRAvailibility();
        }

        private void StopXRSubsystems()
        {
            var xrManager = XRGeneralSettings.Instance.Manager;

            if (xrManager.activeLoader != null)
            {
                if (xrManager.activeLoader is Unity.XR.OpenVR.OpenVRLoader)
                {
                    // SteamVR input is shut down before the XR subsystems stop.
                    SteamVR_Input.Shutdown();
                    SteamVR.enabled = false;
                }

                xrManager.StopSubsystems();
                xrManager.DeinitializeLoader();
            }
        }

        #region XR Helpers

        private void OnXRDeviceDisconnected(InputDevice inDevice)
        {
            UpdateVRAvailibility();

            // Losing the display while in VR returns to Commercial through the normal SetMode
            // path, which ignores the request if a change is already running.
            if (m_Mode == PlatformMode.VR && !m_VRAvailable)
            {
                SetMode(PlatformMode.Commercial, false);
            }
        }

        private void UpdateVRAvailibility()
        {
            // This checks for a loaded display subsystem on the active loader, not for a
            // particular physical device.
            bool newValue = XRUtil.IsPresent();

            if (newValue != m_VRAvailable)
            {
                m_VRAvailable = newValue;
            }
        }

        private XRLoader GetXRLoader()
        {
            return m_OpenVRLoader;
        }

        #endregion // XR Helpers

        #region Frame Rate

        private void OnVSyncCountChanged(Int32 inCount)
        {
            // Skipped during a mode change because SetModeImpl applies frame settings for the mode
            // it ends in.
            if (!m_ModeRoutine.Exists())
            {
                UpdateTargetFrameRate(m_Mode);
            }
        }

        private void OnFrameLimitChanged(Int32 inRateLimit)
        {
            if (!m_ModeRoutine.Exists())
            {
                UpdateTargetFrameRate(m_Mode);
            }
        }

        private void UpdateTargetFrameRate(PlatformMode inMode)
        {
            var rendPipe = UnityEngine.Rendering.GraphicsSettings.renderPipelineAsset as UniversalRenderPipelineAsset;

            if (inMode == PlatformMode.Commercial)
            {
                rendPipe.msaaSampleCount = GameSettings.properties.antialiasing.Value;

                int framerateTarget = GameSettings.properties.frameRateTarget.Value;
                // A negative target means "match the monitor's refresh rate".
                if (framerateTarget < 0)
                {
                    Application.targetFrameRate = Screen.currentResolution.refreshRate;
                }
                else
                {
                    Application.targetFrameRate = framerateTarget;
                }

                // With vSync off, 60 fps is assumed; on a 144 Hz screen with vSyncCount 2, the
                // rate is 72 fps and the budget is about 13.9 ms.
                float frameRate = QualitySettings.vSyncCount == 0 ? 60 : (float) Screen.currentResolution.refreshRate / QualitySettings.vSyncCount;
                Routine.Settings.FrameDurationBudgetMS = 1000f / frameRate;
            }
            else if (inMode == PlatformMode.VR)
            {
                rendPipe.msaaSampleCount = 4;

                XRDisplaySubsystem display = XRUtil.LoadedDisplay();
                // A reported refresh rate of 0 is treated as unknown, which leaves the target at
                // 0.
                if (display != null && display.TryGetDisplayRefreshRate(out float refreshRate) && refreshRate != 0)
                {
                    Application.targetFrameRate = Mathf.RoundToInt(refreshRate);
                }
                else
                {
                    Application.targetFrameRate = 0;
                }

                // A 90 Hz headset gives a target of 90 and a budget of about 11.1 ms; an unknown
                // rate also assumes 90.
                float frameRate = Application.targetFrameRate == 0 ? 90 : Application.targetFrameRate;
                Routine.Settings.FrameDurationBudgetMS = 1000f / frameRate;
            }
        }

        #endregion // Frame Rate

        protected override void OnApplicationQuit()
        {
            // Stops and unloads any active XR loader before the base singleton handles quit.
            XRManagerSettings xrManager = XRGeneralSettings.Instance.Manager;
            if (xrManager.activeLoader != null)
            {
                xrManager.StopSubsystems();
                xrManager.DeinitializeLoader();
            }

            base.OnApplicationQuit();
        }
    }
}
