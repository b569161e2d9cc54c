// Plain stand-in for the Unity Input System (UnityEngine.InputSystem): action assets read from .inputactions JSON, actions, bindings, PlayerInput.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputAction> actions = new();

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            asset.name = Text(root, "name");
            foreach (var map in Items(root, "maps"))
            {
                var bindings = Items(map, "bindings").Select(b => new InputBinding(Text(b, "name"), Text(b, "path"), Text(b, "groups"),
                    Text(b, "action"), Flag(b, "isComposite"), Flag(b, "isPartOfComposite"))).ToList();
                foreach (var a in Items(map, "actions"))
                {
                    var name = Text(a, "name");
                    var own = bindings.Where(b => string.Equals(b.action, name, StringComparison.OrdinalIgnoreCase)).ToArray();
                    asset.actions.Add(new InputAction(Text(map, "name"), name, Text(a, "type") ?? "Value", own));
                }
            }
            return asset;
        }

        static IEnumerable<JsonElement> Items(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : Array.Empty<JsonElement>();

        static string Text(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        static bool Flag(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = actions.FirstOrDefault(a => string.Equals(actionNameOrId.Contains('/') ? a.map + "/" + a.name : a.name,
                actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return found;
        }

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }

    public struct InputBinding
    {
        internal InputControl control;

        internal InputBinding(string name, string path, string groups, string action, bool isComposite, bool isPartOfComposite)
        {
            this.name = name;
            this.path = path;
            this.groups = groups;
            this.action = action;
            this.isComposite = isComposite;
            this.isPartOfComposite = isPartOfComposite;
            control = isComposite ? null : InputHost.Find(path);
        }

        public string name { get; }
        public string path { get; }
        /// <summary>
        /// Returns path unchanged in this stub; the real effectivePath gives the override path when
        /// one has been set.
        /// </summary>
        public string effectivePath => path;
        public string groups { get; }
        public string action { get; }
        public bool isComposite { get; }
        public bool isPartOfComposite { get; }
    }

    public sealed class InputAction
    {
        static int created;
        readonly int order = ++created;
        readonly InputBinding[] list;
        readonly string type;
        Vector2 value;
        bool inProgress;
        internal readonly string map;

        internal InputAction(string map, string name, string type, InputBinding[] bindings)
        {
            this.map = map;
            this.name = name;
            this.type = type;
            list = bindings;
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public InputControl activeControl { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(list);

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            var l = InputHost.enabled;
            int i = l.Count;
            while (i > 0 && l[i - 1].order > order)
                i--;
            l.Insert(i, this);
            if (type == "Value")
                InputHost.pendingCheck.Add(this);
        }

        public void Disable()
        {
            if (!enabled)
                return;
            bool wasInProgress = inProgress;
            ResetState();
            InputHost.enabled.Remove(this);
            if (wasInProgress)
                Raise(canceled, 3);
        }

        internal void ResetState()
        {
            enabled = inProgress = false;
            value = Vector2.zero;
        }

        internal bool Uses(InputControl c) => list.Any(b => b.control == c);

        internal void Refresh(InputControl source)
        {
            var v = Evaluate();
            bool button = type == "Button", was = inProgress;
            bool now = button ? v.magnitude >= 0.5f : v != Vector2.zero;
            bool changed = button ? now != was : v != value;
            value = v;
            if (!changed)
                return;
            inProgress = now;
            activeControl = source ?? list.Select(b => b.control).FirstOrDefault(c => c != null && c.value != Vector2.zero) ?? activeControl;
            if (type == "PassThrough")
                Raise(performed, 2);
            else if (!now)
                Raise(canceled, 3);
            else
            {
                if (!was)
                    Raise(started, 1);
                Raise(performed, 2);
            }
        }

        Vector2 Evaluate()
        {
            var best = Vector2.zero;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].isPartOfComposite)
                    continue;
                var v = list[i].control?.value ?? Vector2.zero;
                if (list[i].isComposite)
                {
                    for (int j = i + 1; j < list.Length && list[j].isPartOfComposite; j++)
                    {
                        float p = list[j].control?.value.magnitude ?? 0;
                        switch (list[j].name?.ToLowerInvariant())
                        {
                            case "up": v.y += p; break;
                            case "down": v.y -= p; break;
                            case "left": case "negative": v.x -= p; break;
                            case "right": case "positive": v.x += p; break;
                        }
                    }
                    if (string.Equals(list[i].path, "2DVector", StringComparison.OrdinalIgnoreCase))
                        v = v.normalized;
                }
                if (v.sqrMagnitude > best.sqrMagnitude)
                    best = v;
            }
            return best;
        }

        void Raise(Action<CallbackContext> handlers, int phase)
        {
            if (handlers == null)
                return;
            var context = new CallbackContext(this, activeControl, phase, value);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
                InputHost.Guard(() => h(context));
        }

        /// <summary>
        /// Only Vector2 and float can be read here, and any other type throws; real ReadValue
        /// accepts whatever value type the bound control produces.
        /// </summary>
        internal static T Convert<T>(Vector2 v) where T : struct
        {
            if (typeof(T) == typeof(Vector2))
                return (T)(object)v;
            if (typeof(T) == typeof(float))
                return (T)(object)v.x;
            throw new InvalidOperationException($"Cannot read value of type {typeof(T).Name}");
        }

        public struct CallbackContext
        {
            readonly int phase;
            readonly Vector2 value;

            internal CallbackContext(InputAction action, InputControl control, int phase, Vector2 value)
            {
                this.action = action;
                this.control = control;
                this.phase = phase;
                this.value = value;
            }

            public InputAction action { get; }
            public InputControl control { get; }
            public bool started => phase == 1;
            public bool performed => phase == 2;
            public bool canceled => phase == 3;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);
            public bool ReadValueAsButton() => value.magnitude >= 0.5f;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    /// <summary>
    /// This stub only holds the asset; the real PlayerInput also enables its actions, pairs devices
    /// and sends action messages or events to its GameObject.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] InputActionAsset m_Actions;

        public InputActionAsset actions
        {
            get => m_Actions;
            set => m_Actions = value;
        }
    }
}
