namespace Robo
{
    /// <summary>
    /// Platform that runs VR mode.
    /// </summary>
    public enum VRPlatform
    {
        FailureState,
        SteamVR,
        /// <summary>
        /// VR mode forced by SetMode without a headset.
        /// </summary>
        Forced
    }
}
