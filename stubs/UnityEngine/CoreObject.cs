// Plain stand-in for the UnityEngine object model (UnityEngine): Object, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1
    }

    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }

    public class Object
    {
        private static int lastId;
        private readonly int instanceId = ++lastId;
        private string objectName = "";
        private bool destroyed;

        internal bool Destroyed { get => destroyed; set => destroyed = value; }

        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : objectName;
            set
            {
                if (this is Component c && c.gameObject != null) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public int GetInstanceID() => instanceId;

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;

        public static implicit operator bool(Object exists) => Alive(exists);

        public static bool operator ==(Object x, Object y)
        {
            if (!Alive(x) || !Alive(y)) return !Alive(x) && !Alive(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => instanceId;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            EngineHost.Clone(original, null, position, rotation);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            EngineHost.Clone(original, parent, null, default);

        public static void Destroy(Object obj) => EngineHost.QueueDestroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.tr.Root().owner.keep = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>
        /// The sortMode argument is ignored, so results always come back in the order of
        /// EngineHost's lists. Unity, by contrast, sorts them by instance ID when InstanceID is
        /// requested.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            bool all = findObjectsInactive == FindObjectsInactive.Include;
            if (typeof(T) == typeof(GameObject))
            {
                foreach (GameObject go in EngineHost.objects)
                    if (Alive(go) && (all || go.activeInHierarchy)) found.Add(go as T);
            }
            else
            {
                foreach (Component c in EngineHost.components)
                    if (c is T t && Alive(c) && !c.gameObject.template && (all || c.gameObject.activeInHierarchy)) found.Add(t);
            }
            return found.ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            T[] all = FindObjectsByType<T>(FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal EngineHost.Messages messages;
        internal bool awoken, live, started;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);

        public bool CompareTag(string tag) => owner.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        private bool enabledState = true;

        public bool enabled
        {
            get => enabledState;
            set
            {
                if (enabledState == value) return;
                enabledState = value;
                if (value) EngineHost.Enable(this);
                else EngineHost.Disable(this);
            }
        }

        public bool isActiveAndEnabled => enabledState && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartRoutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines() => EngineHost.StopRoutines(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillDefaults(so);
            return so;
        }
    }
}
