// Plain stand-in for UnityEngine (UnityEngine): animator, canvas group, sprite, cursor, IMGUI labels, gizmos.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public int triggerCount;

        public IReadOnlyDictionary<string, object> Parameters => parameters;

        /// <summary>
        /// Any parameter name is accepted, and a trigger becomes a count that only grows. In Unity
        /// the parameter must exist in the controller, and a trigger clears once a transition
        /// consumes it.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[name] = value;

        public void SetTrigger(string name)
        {
            parameters[name] = parameters.TryGetValue(name, out object n) && n is int i ? i + 1 : 1;
            triggerCount++;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Sprite : Object
    {
        public static Sprite Create(string name) => new Sprite { name = name };
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static readonly List<(string text, float alpha)> Labels = new List<(string text, float alpha)>();
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing here and only records the text with GUI.color's alpha, unlike Unity, which
        /// draws the label.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add((text, color.a));
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    static class WorldHooks
    {
        [ModuleInitializer]
        internal static void Init()
        {
            EngineHost.FrameStart += GUI.Labels.Clear;
            EngineHost.PhysicsUpdate += Physics.Step;
            EngineHost.ResetAll += () =>
            {
                Physics.Reset();
                GUI.Labels.Clear();
                GUI.color = Color.white;
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                Random.InitState(0);
            };
        }
    }
}
