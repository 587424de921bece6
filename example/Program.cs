// The start: plays the engine's part for the platform module. It loads the PlatformManager prefab, boots the module
// as the game does, runs the debug console on standard input (with "plug" and "unplug" for the stand-in headset),
// and quits the application at the end of input.
using System.Reflection;
using Filament.Debugging;
using Robo;
using Robo.PlatformInternal;
using Unity.XR.OpenVR;
using UnityEngine;
using UnityEngine.XR;
using Valve.VR;

namespace Example
{
    /// <summary>
    /// Commands are every static method, public or not, in the assembly holding Platform that
    /// carries CommandAttribute. Two commands with the same name make ToDictionary throw the first
    /// time Program is used.
    /// </summary>
    static public class Program
    {
        /// <summary>
        /// The module's console commands, by name.
        /// </summary>
        static private readonly Dictionary<string, MethodInfo> s_Commands = typeof(Platform).Assembly.GetTypes()
            .SelectMany((type) => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where((method) => method.GetCustomAttribute<CommandAttribute>() != null)
            .ToDictionary((method) => method.GetCustomAttribute<CommandAttribute>().Name);

        static public void Main(string[] args)
        {
            // The headset is connected before Boot so that the module already finds it while it
            // initializes.
            if (args.Contains("-headset"))
            {
                SetHeadset(true);
            }
            Boot();
            Console.WriteLine(State());

            string line;
            // ReadLine gives null at end of input, so closing standard input ends the loop and
            // quits.
            while ((line = Console.ReadLine()) != null)
            {
                // A failing line is only reported, and the state is printed after every line,
                // failed or not.
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                Console.WriteLine(State());
            }

            // This lets the module's behaviours get OnApplicationQuit, which shuts XR down.
            Application.Quit();
        }

        /// <summary>
        /// Loads the PlatformManager prefab as Unity would, then boots the module as the game does.
        /// </summary>
        static public void Boot()
        {
            // Unity would fill this serialized field from the prefab. Here it is set by reflection
            // before PreInitialize, so the module boots with the loader in place.
            typeof(PlatformManager).GetField("m_OpenVRLoader", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(PlatformManager.I, new OpenVRLoader());
            Platform.PreInitialize();
            Platform.Initialize();
        }

        /// <summary>
        /// Runs one console line: a command and its arguments, or "plug" / "unplug".
        /// </summary>
        static public void Execute(string inLine)
        {
            string[] words = inLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // An empty or blank line gives the name "", which is no command and so throws below.
            string name = words.FirstOrDefault() ?? "";
            if (name == "plug" || name == "unplug")
            {
                SetHeadset(name == "plug");
                return;
            }
            if (!s_Commands.TryGetValue(name, out MethodInfo command))
            {
                throw new ArgumentException("Unknown command '" + name + "'.");
            }

            ParameterInfo[] parameters = command.GetParameters();
            // The argument count must match exactly, since no parameter is optional here.
            if (words.Length - 1 != parameters.Length)
            {
                throw new ArgumentException("'" + name + "' takes " + parameters.Length + " argument(s).");
            }
            // Every parameter is parsed as an enum, ignoring case: "setplatformmode vr" passes
            // PlatformMode.VR. A parameter that is not an enum makes Enum.Parse throw.
            object[] arguments = parameters.Select((parameter, i) => Enum.Parse(parameter.ParameterType, words[i + 1], true)).ToArray();
            // DoNotWrapExceptions lets the command's own exception and message reach the caller,
            // not a TargetInvocationException. The tests expect "Invalid platform.".
            command.Invoke(null, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        /// <summary>
        /// Connects or disconnects the stand-in headset, as a headset coming or going would.
        /// </summary>
        static public void SetHeadset(bool inConnected)
        {
            // OpenVR.System is set before the event, so listeners already see the new headset
            // state.
            OpenVR.System = inConnected ? new CVRSystem() : null;
            (inConnected ? InputDevices.deviceConnected : InputDevices.deviceDisconnected)?.Invoke(new InputDevice());
        }

        /// <summary>
        /// One line, always starting with "mode ", which the launch tests look for.
        /// </summary>
        static public string State()
        {
            return $"mode {Platform.mode}, vr platform {Platform.vrPlatform}, vr available {Platform.vrAvailable}, target frame rate {Application.targetFrameRate}";
        }
    }
}
