// Stand-in for SteamVR and its OpenVR API (Valve.VR). A headset is connected while OpenVR.System is set, by the host.
namespace Valve.VR
{
    public class CVRSystem { }

    static public class OpenVR
    {
        /// <summary>
        /// The headset's system while one is connected, else null.
        /// </summary>
        static public CVRSystem System;
    }

    static public class SteamVR
    {
        public enum InitializedStates
        {
            None,
            InitializeSuccess,
            InitializeFailure
        }

        static public InitializedStates initializedState { get; private set; }

        static public bool active { get { return initializedState == InitializedStates.InitializeSuccess; } }

        /// <summary>
        /// Enabling initializes SteamVR, which succeeds only with a headset.
        /// </summary>
        static public bool enabled
        {
            get { return initializedState != InitializedStates.None; }
            set
            {
                initializedState = !value ? InitializedStates.None
                    : OpenVR.System != null ? InitializedStates.InitializeSuccess : InitializedStates.InitializeFailure;
            }
        }
    }

    static public class SteamVR_Input
    {
        /// <summary>
        /// Releases SteamVR's input actions; there are none here.
        /// </summary>
        static public void Shutdown() { }
    }
}
