// Plain stand-in for UnityEngine.GameObject (UnityEngine): components, tags, layers, activation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Transform tr;
        internal bool template, keep;
        private bool activeState = true;

        public GameObject(string name, params Type[] components)
            : this(name, Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t)), false)
        {
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool template)
        {
            this.name = name;
            this.template = template;
            tr = rect ? new RectTransform() : new Transform();
            tr.owner = this;
            tr.messages = EngineHost.MessagesOf(tr.GetType());
            components.Add(tr);
            if (!template) EngineHost.objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public Transform transform => tr;

        public bool activeSelf => activeState;

        public bool activeInHierarchy => activeState && (tr.parentT == null || tr.parentT.owner.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeState != value)
            {
                bool was = activeInHierarchy;
                activeState = value;
                EngineHost.ActiveChanged(this, was);
            }
        }

        public Component AddComponent(Type componentType) => EngineHost.Add(this, componentType);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            var found = new List<T>();
            Collect(activeInHierarchy, false, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(includeInactive || activeInHierarchy, includeInactive, found, false);
            return found.ToArray();
        }

        void Collect<T>(bool visit, bool includeInactive, List<T> found, bool first)
        {
            if (!visit) return;
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                    if (first) return;
                }
            }
            foreach (Transform child in tr.children)
            {
                child.owner.Collect(includeInactive || child.owner.activeState, includeInactive, found, first);
                if (first && found.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too, while Unity's default call skips components on
            // inactive GameObjects.
            for (Transform t = tr; t != null; t = t.parentT)
                if (t.owner.TryGetComponent(out T found)) return found;
            return default;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in EngineHost.objects)
                if (Alive(go) && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// A method name that no component has is ignored silently, while Unity logs an error by
        /// default.
        /// </summary>
        public void SendMessage(string methodName, object arg = null)
        {
            if (template) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour b && b.enabled && Alive(b)) EngineHost.Send(b, methodName, arg);
        }
    }
}
