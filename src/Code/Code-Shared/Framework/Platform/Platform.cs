using System.Collections;
using BeauCast;
using Filament.Debugging;
using Robo.PlatformInternal;
using UnityEngine.Scripting;

namespace Robo
{
    public static class Platform
    {
        /// <summary>
        /// Current platform mode.
        /// </summary>
        static public PlatformMode mode {
            // Reads as None whenever no PlatformManager instance exists, instead of going through
            // PlatformManager.I.
            get { return PlatformManager.Exists ? PlatformManager.I.mode : PlatformMode.None; }
        }

        /// <summary>
        /// Current VR platform.
        /// </summary>
        static public VRPlatform vrPlatform {
            get { return PlatformManager.I.vrPlatform; }
        }

        /// <summary>
        /// If VR is available.
        /// This doesn't mean VR is supported, or that VR is initialized.
        /// </summary>
        static public bool vrAvailable {
            get { return PlatformManager.I.vrAvailable; }
        }

        /// <summary>
        /// Prepares the platform module.
        /// </summary>
        static public void PreInitialize() {
            // Call before Initialize. This picks the launch mode and, for VR, starts XR
            // synchronously, so Initialize then sees the settled mode.
            PlatformManager.I.PreInitialize();
        }

        /// <summary>
        /// Initializes the platform module.
        /// </summary>
        static public void Initialize() {
            PlatformManager.I.Initialize();
        }

        /// <summary>
        /// Sets the platform mode.
        /// </summary>
        static public void SetMode(PlatformMode inMode, bool inForce = false) {
            // A None mode throws. The call is ignored with a log while a change is running or when
            // already in inMode. inForce keeps VR selected, as Forced, when no headset platform
            // starts.
            PlatformManager.I.SetMode(inMode, inForce);
        }

        /// <summary>
        /// Waits for any mode changes to complete.
        /// </summary>
        static public IEnumerator Wait() {
            // Yields until the running mode routine, if any, completes.
            return PlatformManager.I.Wait();
        }

        /// <summary>
        /// Messages.
        /// </summary>
        static public class Message
        {
            /// <summary>
            /// Broadcasted when the platform is about to change mode.
            /// </summary>
            static public readonly MsgType<PlatformMode> ModeWillChange = MsgType.Declare<PlatformMode>("Platform.ModeWillChange")
                .Force().Immediate()
                .Editor("Platform/ModeWillChange");

            /// <summary>
            /// Broadcasted when the platform has changed mode.
            /// </summary>
            static public readonly MsgType<PlatformMode> ModeChanged = MsgType.Declare<PlatformMode>("Platform.ModeChanged")
                .Force().Immediate()
                .Editor("Platform/ModeChanged");
        }

        #region Debug

        /// <summary>
        /// Forces the change, so VR stays selected even without a working headset. Does nothing
        /// while no manager exists.
        /// </summary>
        [Command("setplatformmode", "Sets the platform mode.")]
        [Preserve]
        static private void DebugSetPlatformMode(PlatformMode mode)
        {
            if (PlatformManager.Exists)
            {
                PlatformManager.I.SetMode(mode, true);
            }
        }

        /// <summary>
        /// Skipped while the mode is still None. VR switches to Commercial and any other mode
        /// switches to VR, always forced.
        /// </summary>
        [Command("toggleplatformmode", "Toggles the platform mode between desktop and vr.")]
        [Preserve]
        static private void DebugTogglePlatformMode()
        {
            if (PlatformManager.Exists && PlatformManager.I.mode != PlatformMode.None)
            {
                PlatformManager.I.SetMode(PlatformManager.I.mode == PlatformMode.VR ? PlatformMode.Commercial : PlatformMode.VR, true);
            }
        }

        #endregion // Debug
    }
}
