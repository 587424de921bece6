using UnityEngine.XR;
using UnityEngine.XR.Management;

namespace Robo.PlatformInternal
{
    /// <summary>
    /// Queries against the XR manager's active loader.
    /// </summary>
    static internal class XRUtil
    {
        /// <summary>
        /// Returns the currently active display subsystem, if any.
        /// </summary>
        static public XRDisplaySubsystem LoadedDisplay()
        {
            var xrManager = XRGeneralSettings.Instance.Manager;
            // Null when no loader is active or the loader has no display subsystem.
            return xrManager.activeLoader?.GetLoadedSubsystem<XRDisplaySubsystem>();
        }

        /// <summary>
        /// Returns if the headset is present.
        /// </summary>
        static public bool IsPresent()
        {
            // True once a display subsystem is loaded, even if it is not running.
            return LoadedDisplay() != null;
        }
    }
}
