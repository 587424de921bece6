/*
 * Tests the platform module in two ways. LaunchTests runs the example program as its own dotnet
 * process, with given arguments and input already closed, and checks the first state line it
 * prints. PlatformTests drives one module booted inside the test process. All tests in that class
 * share the module, the settings and the recorded message list. Each test therefore calls Begin
 * first to reset the headset, the mode and the settings.
 */
using System.Diagnostics;
using Beaudio;
using BeauCast;
using BeauRoutine;
using Example;
using Robo;
using Robo.PlatformInternal;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR.Management;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start, run as its users run it.
    /// </summary>
    public class LaunchTests
    {
        /// <summary>
        /// Each row pairs command-line arguments with the state line the program should print after
        /// booting; only "-headset" connects a headset, so "-vr" alone still ends on the desktop at
        /// the 60 Hz screen rate.
        /// </summary>
        [Theory]
        [InlineData("", "mode Commercial, vr platform FailureState, vr available False, target frame rate 60")]
        [InlineData("-vr -headset", "mode VR, vr platform SteamVR, vr available True, target frame rate 90")]
        [InlineData("-vr", "mode Commercial, vr platform FailureState, vr available False, target frame rate 60")]
        public void LaunchesInTheModeItCan(string inArgs, string inState)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "Example.dll " + inArgs)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using Process process = Process.Start(start);
            // With input closed, ReadLine returns null at once, so the program prints its boot
            // state and quits without waiting.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // The first line starting with "mode " is the state printed right after Boot; TrimEnd
            // drops a carriage return left by splitting on '\n'.
            Assert.Equal(inState, output.Split('\n').First((line) => line.StartsWith("mode ")).TrimEnd());
        }
    }

    /// <summary>
    /// The module's one instance, booted as the start boots it.
    /// </summary>
    public class PlatformTests
    {
        /// <summary>
        /// Bus id whose spatial amount is read back through AudioEngine.Settings; an id never set
        /// reads 0.
        /// </summary>
        private const int k_UIBusId = -2097302895;

        static private readonly List<string> s_Messages = new List<string>();

        /// <summary>
        /// Listeners are added before Program.Boot so no broadcast is missed, and booting happens
        /// once here for all tests in this class.
        /// </summary>
        static PlatformTests()
        {
            Messenger.Root.Listen(Platform.Message.ModeWillChange, (mode) => s_Messages.Add("will " + mode));
            Messenger.Root.Listen(Platform.Message.ModeChanged, (mode) => s_Messages.Add("changed " + mode));
            Program.Boot();
        }

        static private UniversalRenderPipelineAsset Pipeline
        {
            get { return (UniversalRenderPipelineAsset) GraphicsSettings.renderPipelineAsset; }
        }

        /// <summary>
        /// Each test's own start: desktop, default settings, a headset connected or not.
        /// </summary>
        static private void Begin(bool inHeadset)
        {
            // The headset is set first, so later VR switches see whether OpenVR.System is set.
            Program.SetHeadset(inHeadset);
            // Guarded because calling SetMode with the current mode does nothing.
            if (Platform.mode != PlatformMode.Commercial)
            {
                Platform.SetMode(PlatformMode.Commercial);
            }
            // Setting a value raises its listeners even when it is unchanged, so the module
            // reapplies the desktop defaults.
            GameSettings.properties.vSyncCount.Value = 1;
            GameSettings.properties.frameRateTarget.Value = -1;
            GameSettings.properties.antialiasing.Value = 4;
            // Cleared last, so only messages from the test's own calls remain.
            s_Messages.Clear();
        }

        [Fact]
        public void SwitchesToVRAndBack()
        {
            Begin(true);
            Platform.SetMode(PlatformMode.VR);
            Assert.Equal(new[] { "will VR", "changed VR" }, s_Messages);
            Assert.Equal(VRPlatform.SteamVR, Platform.vrPlatform);
            Assert.Equal(4, Pipeline.msaaSampleCount);
            Assert.Equal(1, AudioEngine.Settings.GetSpatial(k_UIBusId));

            // Changed while in VR; the pipeline takes the new count only after the return to
            // Commercial, as the 2 below shows.
            GameSettings.properties.antialiasing.Value = 2;
            Platform.SetMode(PlatformMode.Commercial);
            Assert.Equal(PlatformMode.Commercial, Platform.mode);
            Assert.Null(XRGeneralSettings.Instance.Manager.activeLoader);
            Assert.Equal(2, Pipeline.msaaSampleCount);
            Assert.Equal(0, AudioEngine.Settings.GetSpatial(k_UIBusId));
            // The enumerator from Wait ends at once, so no mode change is still running.
            Assert.False(Platform.Wait().MoveNext());
        }

        [Fact]
        public void VRWithoutAHeadsetFallsBackUnlessForced()
        {
            Begin(false);
            Platform.SetMode(PlatformMode.VR);
            Assert.Equal(PlatformMode.Commercial, Platform.mode);
            Assert.Equal(VRPlatform.FailureState, Platform.vrPlatform);
            Assert.Equal(60, Application.targetFrameRate);
            // The switch is announced as VR but completes as Commercial, because no headset is
            // connected.
            Assert.Equal(new[] { "will VR", "changed Commercial" }, s_Messages);

            // The second argument forces VR without a headset.
            Platform.SetMode(PlatformMode.VR, true);
            Assert.Equal(PlatformMode.VR, Platform.mode);
            Assert.Equal(VRPlatform.Forced, Platform.vrPlatform);
        }

        [Fact]
        public void SetModeRefusesNoneAndIgnoresTheCurrentMode()
        {
            Begin(true);
            Assert.Throws<ArgumentException>(() => Platform.SetMode(PlatformMode.None));
            Platform.SetMode(PlatformMode.Commercial);
            Assert.Equal(PlatformMode.Commercial, Platform.mode);
            Assert.Empty(s_Messages);
        }

        [Fact]
        public void DesktopFollowsTheSettings()
        {
            Begin(false);
            GameSettings.properties.frameRateTarget.Value = 0;
            Assert.Equal(0, Application.targetFrameRate);
            GameSettings.properties.frameRateTarget.Value = -1;
            Assert.Equal(60, Application.targetFrameRate);

            GameSettings.properties.vSyncCount.Value = 2;
            // On the 60 Hz screen, vSyncCount 2 gives 60 / 2 = 30 frames, a budget of about 33.333
            // ms; 0 falls back to 60 Hz, about 16.667 ms.
            Assert.Equal(1000f / 30, Routine.Settings.FrameDurationBudgetMS, 3);
            GameSettings.properties.vSyncCount.Value = 0;
            Assert.Equal(1000f / 60, Routine.Settings.FrameDurationBudgetMS, 3);

            GameSettings.properties.antialiasing.Value = 8;
            GameSettings.properties.frameRateTarget.Value = -1;
            Assert.Equal(8, Pipeline.msaaSampleCount);
        }

        [Fact]
        public void UnpluggedHeadsetReturnsToDesktop()
        {
            Begin(true);
            Platform.SetMode(PlatformMode.VR);
            // Unplugging clears OpenVR.System and raises deviceDisconnected.
            Program.Execute("unplug");
            Assert.Equal(PlatformMode.Commercial, Platform.mode);
            Assert.False(Platform.vrAvailable);
        }

        [Fact]
        public void DebugCommandsRunByName()
        {
            Begin(true);
            // Commands are found by the name in CommandAttribute. Arguments are parsed
            // case-insensitively as enum values, so "none" becomes PlatformMode.None. The command
            // rejects that value with its own message, which reaches the test unwrapped.
            Program.Execute("toggleplatformmode");
            Assert.Equal(PlatformMode.VR, Platform.mode);
            Program.Execute("setplatformmode Commercial");
            Assert.Equal(PlatformMode.Commercial, Platform.mode);
            Assert.Equal("Invalid platform.", Assert.Throws<ArgumentException>(() => Program.Execute("setplatformmode none")).Message);
        }

        [Fact]
        public void QuitStopsXR()
        {
            Begin(true);
            Platform.SetMode(PlatformMode.VR);
            // Fetched before Quit, which clears the active loader.
            UnityEngine.XR.XRDisplaySubsystem display = XRUtil.LoadedDisplay();
            Application.Quit();
            Assert.Null(XRGeneralSettings.Instance.Manager.activeLoader);
            Assert.False(display.running);
        }
    }
}
