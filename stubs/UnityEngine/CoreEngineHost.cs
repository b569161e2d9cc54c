// Plain stand-in for the Unity player loop (UnityEngine): scenes, frames, lifecycle messages, cloning, destroying.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<GameObject> templates = new List<GameObject>();
        static readonly SortedDictionary<int, Action> scenes = new SortedDictionary<int, Action>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(int index, AsyncOperation op)> pendingLoads = new List<(int, AsyncOperation)>();
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> sendCache = new Dictionary<(Type, string, Type), MethodInfo>();
        static int defer, looping;
        internal static int activeScene = -1;

        public static event Action FrameStart;
        public static event Action<float, float> TweenUpdate;
        public static event Action PhysicsUpdate;
        public static event Action ResetAll;

        internal sealed class Messages
        {
            internal Action<object> Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
        }

        public static IEnumerable<GameObject> Roots => objects.FindAll(g => Object.Alive(g) && g.tr.parentT == null);

        internal static int SceneCount => scenes.Count;

        internal static bool HasScene(int buildIndex) => scenes.ContainsKey(buildIndex);

        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = build;

        public static void LoadScene(int buildIndex)
        {
            if (!scenes.TryGetValue(buildIndex, out Action build))
                throw new ArgumentException("No scene registered with build index " + buildIndex);
            foreach (GameObject go in Roots)
                if (!go.keep) DestroyNow(go);
            activeScene = buildIndex;
            int start = components.Count;
            defer++;
            try
            {
                build();
            }
            finally
            {
                defer--;
            }
            WakeFrom(start);
            FlushDestroys();
            Compact();
        }

        internal static void QueueLoad(int buildIndex, AsyncOperation op) => pendingLoads.Add((buildIndex, op));

        public static void Frame()
        {
            Safe(FrameStart);
            Time.Advance();
            looping++;
            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
                if (!c.live || c.started) continue;
                c.started = true;
                Call(c, c.messages.Start);
            }
            RunAll(m => m.Update);
            looping--;
            while (pendingLoads.Count > 0)
            {
                var (index, op) = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                LoadScene(index);
                op.isDone = true;
            }
            StepRoutines();
            Safe(() => TweenUpdate?.Invoke(Time.deltaTime, Time.unscaledDeltaTime));
            looping++;
            RunAll(m => m.LateUpdate);
            RunAll(m => m.OnGUI);
            looping--;
            // Physics runs once a frame after LateUpdate and OnGUI, while Unity steps physics in
            // its fixed-timestep loop ahead of Update.
            Safe(PhysicsUpdate);
            FlushDestroys();
            Compact();
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds * 60); i > 0; i--)
                Frame();
        }

        public static void Reset()
        {
            pendingLoads.Clear();
            foreach (GameObject go in Roots)
                DestroyNow(go);
            foreach (GameObject go in templates)
                MarkDestroyed(go);
            pendingDestroy.Clear();
            templates.Clear();
            objects.Clear();
            components.Clear();
            routines.Clear();
            activeScene = -1;
            Time.Reset();
            Safe(ResetAll);
        }

        public static GameObject MakePrefab(string name)
        {
            var go = new GameObject(name, false, true);
            templates.Add(go);
            return go;
        }

        static void RunAll(Func<Messages, Action<object>> pick)
        {
            int n = components.Count;
            for (int i = 0; i < n && i < components.Count; i++)
            {
                Component c = components[i];
                if (c.live && c.started) Call(c, pick(c.messages));
            }
        }

        static void Safe(Action hook)
        {
            try
            {
                hook?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        static void Call(Component c, Action<object> message)
        {
            if (message == null) return;
            try
            {
                message(c);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        static void Compact()
        {
            if (looping > 0) return;
            objects.RemoveAll(g => g.Destroyed);
            components.RemoveAll(c => c.Destroyed);
        }

        static void WakeFrom(int start)
        {
            for (int i = start; i < components.Count; i++)
                Enable(components[i]);
        }

        static bool Ready(Component c) => !c.Destroyed && !c.owner.template && c.owner.activeInHierarchy;

        internal static void Enable(Component c)
        {
            if (defer > 0 || !Ready(c)) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, c.messages.Awake);
            }
            if (c.live || !Ready(c) || c is Behaviour b && !b.enabled) return;
            c.live = true;
            Call(c, c.messages.OnEnable);
        }

        internal static void Disable(Component c)
        {
            if (!c.live) return;
            c.live = false;
            Call(c, c.messages.OnDisable);
        }

        static void Stop(Component c)
        {
            Disable(c);
            StopRoutines(c);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (!go.template && defer == 0 && go.activeInHierarchy != was) Activate(go, !was);
        }

        static void Activate(GameObject go, bool on)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (on) Enable(c);
                else Stop(c);
            }
            foreach (Transform child in go.tr.children.ToArray())
                if (child.owner.activeSelf) Activate(child.owner, on);
        }

        internal static Component Add(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!typeof(Transform).IsAssignableFrom(r.type) && !go.components.Exists(r.type.IsInstanceOfType)) Add(go, r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            Serialization.FillDefaults(c);
            Enable(c);
            return c;
        }

        static void Attach(GameObject go, Component c)
        {
            c.owner = go;
            c.messages = MessagesOf(c.GetType());
            go.components.Add(c);
            if (!go.template) components.Add(c);
        }

        internal static Messages MessagesOf(Type t)
        {
            if (!messageCache.TryGetValue(t, out Messages m))
            {
                messageCache[t] = m = new Messages
                {
                    Awake = Compile(t, "Awake"), OnEnable = Compile(t, "OnEnable"), Start = Compile(t, "Start"),
                    Update = Compile(t, "Update"), LateUpdate = Compile(t, "LateUpdate"), OnGUI = Compile(t, "OnGUI"),
                    OnDisable = Compile(t, "OnDisable"), OnDestroy = Compile(t, "OnDestroy"),
                };
            }
            return m;
        }

        static Action<object> Compile(Type t, string name)
        {
            MethodInfo mi = FindMethod(t, name, null);
            if (mi == null) return null;
            ParameterExpression p = Expression.Parameter(typeof(object));
            // A Start that returns IEnumerator compiles too, but the returned enumerator is
            // discarded, so none of its body runs; Unity runs such a Start as a coroutine.
            return Expression.Lambda<Action<object>>(Expression.Call(Expression.Convert(p, mi.DeclaringType), mi), p).Compile();
        }

        static MethodInfo FindMethod(Type t, string name, Type arg)
        {
            MethodInfo plain = null;
            for (; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethod) continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 1 && arg != null && ps[0].ParameterType.IsAssignableFrom(arg)) return mi;
                    if (ps.Length == 0) plain ??= mi;
                }
            }
            return plain;
        }

        internal static void Send(Component c, string name, object arg)
        {
            var key = (c.GetType(), name, arg?.GetType());
            if (!sendCache.TryGetValue(key, out MethodInfo mi))
                sendCache[key] = mi = FindMethod(key.Item1, name, key.Item3);
            try
            {
                mi?.Invoke(c, mi.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (Object.Alive(obj) && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                    DestroyNow(o);
            }
        }

        static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored here, while Unity logs an error for it.
            if (!Object.Alive(obj) || obj is Transform) return;
            // Objects that are neither GameObjects nor Components are only flagged, with no
            // OnDisable or OnDestroy call, while Unity sends both messages to a ScriptableObject
            // that is destroyed.
            if (!(obj is GameObject) && !(obj is Component))
            {
                obj.Destroyed = true;
                return;
            }
            var go = obj as GameObject;
            List<Component> doomed = go != null ? Collect(go) : new List<Component> { (Component)obj };
            foreach (Component c in doomed)
                Stop(c);
            foreach (Component c in doomed)
                if (c.awoken && !c.Destroyed) Call(c, c.messages.OnDestroy);
            if (go == null)
            {
                obj.Destroyed = true;
                ((Component)obj).owner.components.Remove((Component)obj);
                return;
            }
            go.tr.parentT?.children.Remove(go.tr);
            go.tr.parentT = null;
            MarkDestroyed(go);
        }

        static List<Component> Collect(GameObject go, List<Component> into = null)
        {
            into ??= new List<Component>();
            into.AddRange(go.components);
            foreach (Transform child in go.tr.children)
                Collect(child.owner, into);
            return into;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in Collect(go))
            {
                c.Destroyed = c.owner.Destroyed = true;
                c.live = false;
            }
        }

        internal static void MakeTemplate(GameObject go)
        {
            foreach (Component c in Collect(go))
            {
                c.owner.template = true;
                objects.Remove(c.owner);
                components.Remove(c);
            }
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (!Object.Alive(src)) throw new ArgumentException("Instantiate needs a live GameObject or Component");
            int start = components.Count;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            defer++;
            try
            {
                GameObject copy = CloneTree(src, map, pairs);
                copy.name = src.name + "(Clone)";
                foreach (var (from, to) in pairs)
                    Serialization.CopyFields(from, to, map);
                // When a position is given, the parent argument is ignored and the copy stays a
                // root placed by local values; Unity's Instantiate with position, rotation and
                // parent attaches the copy to that parent and places it in world space.
                if (position.HasValue)
                {
                    copy.tr.localPosition = position.Value;
                    copy.tr.localRotation = rotation;
                }
                else
                {
                    copy.tr.SetParent(parent, false);
                }
            }
            finally
            {
                defer--;
            }
            if (defer == 0) WakeFrom(start);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.tr is RectTransform, false) { tag = src.tag, layer = src.layer };
            go.SetActive(src.activeSelf);
            map[src] = go;
            map[src.tr] = go.tr;
            go.tr.localPosition = src.tr.localPosition;
            go.tr.localRotation = src.tr.localRotation;
            go.tr.localScale = src.tr.localScale;
            // Only sizeDelta is carried over from a RectTransform, and no other rect value is
            // copied, while Unity's Instantiate copies the whole RectTransform.
            if (src.tr is RectTransform rect) ((RectTransform)go.tr).sizeDelta = rect.sizeDelta;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, n);
                Serialization.FillDefaults(n);
                if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in src.tr.children)
            {
                GameObject copy = CloneTree(child.owner, map, pairs);
                copy.tr.parentT = go.tr;
                go.tr.children.Add(copy.tr);
            }
            return go;
        }
    }
}
