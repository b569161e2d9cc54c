// Plain stand-in for the Unity Input System (UnityEngine.InputSystem): devices, controls, control paths and the host's simulated input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal readonly bool is2D;
        internal Vector2 value;

        internal InputControl(string name, InputDevice device, bool is2D)
        {
            this.name = name;
            this.device = device ?? (InputDevice)this;
            this.is2D = is2D;
        }

        public string name { get; }
        public InputDevice device { get; }
        public string path => device == this ? "/" + name : device.path + "/" + name;
        internal bool isPressed => value.magnitude >= 0.5f;
    }

    public class InputDevice : InputControl
    {
        internal readonly Dictionary<string, InputControl> controls = new(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string name, string buttons, string sticks) : base(name, null, false)
        {
            foreach (var c in buttons.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                controls[c] = new InputControl(c, this, false);
            foreach (var c in sticks.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                controls[c] = new InputControl(c, this, true);
        }

        internal virtual void Clear()
        {
            foreach (var c in controls.Values)
                c.value = Vector2.zero;
        }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Always this one instance, never null, while in the Input System Keyboard.current is null
        /// until a keyboard is added; Mouse and Gamepad below work the same way.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        Keyboard() : base("Keyboard", string.Join(" ", "abcdefghijklmnopqrstuvwxyz0123456789".ToCharArray())
            + " space escape enter tab backspace leftShift rightShift leftCtrl rightCtrl leftAlt rightAlt upArrow downArrow leftArrow rightArrow", "")
        {
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        Mouse() : base("Mouse", "leftButton rightButton middleButton", "position delta")
        {
        }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new Gamepad();

        Gamepad() : base("Gamepad", "buttonSouth buttonEast buttonWest buttonNorth start select leftShoulder rightShoulder"
            + " leftTrigger rightTrigger leftStickPress rightStickPress", "leftStick rightStick dpad")
        {
        }

        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        /// <summary>
        /// Only records the speeds for tests to read; the Input System sends them to the device as
        /// a rumble command.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }

        internal override void Clear()
        {
            base.Clear();
            SetMotorSpeeds(0, 0);
        }
    }

    public static class InputSystem
    {
        internal static readonly InputDevice[] all = { Keyboard.current, Mouse.current, Gamepad.current };
        internal static readonly List<Action<InputEventPtr, InputDevice>> listeners = new();

        /// <summary>
        /// Always the same three devices, where the Input System lists only those connected.
        /// </summary>
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(all);

        /// <summary>
        /// The getter gives a default value and the setter does nothing, so onEvent += cb works
        /// only through the operators on InputEventListener, which add to listeners.
        /// InputHost.Apply calls each listener once per queued input, with an event that carries no
        /// state.
        /// </summary>
        public static InputEventListener onEvent
        {
            get => default;
            set { }
        }
    }

    public static class InputControlPath
    {
        [Flags]
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 2
        }

        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            int close = path?.IndexOf('>') ?? -1;
            if (close < 1 || path[0] != '<')
                return path ?? string.Empty;
            var words = path.Substring(close + 1).Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => Regex.Replace(p, "(?<=[a-z0-9])(?=[A-Z])", " "))
                .Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1));
            var text = string.Join(" ", words);
            return (options & HumanReadableStringOptions.OmitDevice) != 0 ? text : $"{text} [{path.Substring(1, close - 1)}]";
        }
    }

    public static class InputHost
    {
        static readonly List<(InputControl control, Vector2 value)> queue = new();
        static Vector2 pointer;
        static readonly HashSet<InputControl> pressedThisFrame = new();
        internal static readonly List<InputAction> enabled = new();
        internal static readonly List<InputAction> pendingCheck = new();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineHost.FrameStart += Apply;
            EngineHost.ResetAll += Clear;
        }

        public static Vector2 MousePosition => Mouse.current.controls["position"].value;

        /// <summary>
        /// Press, Release and Stick only queue the value. Controls take it at the next frame start,
        /// when Apply runs, so IsPressed stays false until then.
        /// </summary>
        public static void Press(string controlPath) => Enqueue(controlPath, false, new Vector2(1, 0));
        public static void Release(string controlPath) => Enqueue(controlPath, false, Vector2.zero);
        public static void Stick(string controlPath, float x, float y) => Enqueue(controlPath, true, new Vector2(x, y));
        // The pointer's movement since the last move; it falls back to zero a frame later.
        public static void MouseMove(float x, float y)
        {
            Stick("<Mouse>/delta", x - pointer.x, y - pointer.y);
            Stick("<Mouse>/position", pointer.x = x, pointer.y = y);
        }

        public static bool WasPressedThisFrame(string controlPath)
        {
            var c = Find(controlPath);
            return c != null && pressedThisFrame.Contains(c);
        }

        public static bool IsPressed(string controlPath) => Find(controlPath)?.isPressed ?? false;

        internal static InputControl Find(string path)
        {
            int close = path?.IndexOf(">/") ?? -1;
            if (close < 1 || path[0] != '<')
                return null;
            var device = InputSystem.all.FirstOrDefault(d => string.Equals(d.name, path.Substring(1, close - 1), StringComparison.OrdinalIgnoreCase));
            return device != null && device.controls.TryGetValue(path.Substring(close + 2), out var c) ? c : null;
        }

        static void Enqueue(string path, bool stick, Vector2 value)
        {
            var c = Find(path) ?? throw new ArgumentException($"unknown control '{path}'");
            if (c.is2D != stick)
                throw new ArgumentException($"'{path}' is {(c.is2D ? "a 2D control" : "a button")}");
            queue.Add((c, value));
        }

        static void Apply()
        {
            pressedThisFrame.Clear();
            var delta = Mouse.current.controls["delta"];
            if (delta.value != Vector2.zero)
            {
                delta.value = Vector2.zero;
                pendingCheck.AddRange(enabled.Where(a => a.Uses(delta)));
            }
            var pending = pendingCheck.ToArray();
            pendingCheck.Clear();
            foreach (var a in pending)
                if (a.enabled)
                    a.Refresh(null);
            var events = queue.ToArray();
            queue.Clear();
            foreach (var (c, v) in events)
            {
                if (!c.isPressed && v.magnitude >= 0.5f)
                    pressedThisFrame.Add(c);
                c.value = v;
                var ptr = new InputEventPtr(StateEvent.Type);
                foreach (var listener in InputSystem.listeners.ToArray())
                    Guard(() => listener(ptr, c.device));
                foreach (var a in enabled.ToArray())
                    if (a.enabled && a.Uses(c))
                        a.Refresh(c);
            }
        }

        internal static void Guard(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        static void Clear()
        {
            queue.Clear();
            pointer = Vector2.zero;
            pressedThisFrame.Clear();
            pendingCheck.Clear();
            InputSystem.listeners.Clear();
            foreach (var d in InputSystem.all)
                d.Clear();
            foreach (var a in enabled.ToArray())
                a.ResetState();
            enabled.Clear();
        }
    }
}
