namespace Robo
{
    /// <summary>
    /// Mode the game runs in.
    /// </summary>
    public enum PlatformMode
    {
        /// <summary>
        /// Not a mode to switch to: SetMode throws for it.
        /// </summary>
        None,
        Commercial,
        VR
    }
}
