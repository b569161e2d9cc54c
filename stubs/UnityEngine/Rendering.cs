// Plain stand-in for Unity rendering (UnityEngine): cameras, renderers, materials and particle systems keep visible state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                {
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        float Focal => Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float k = Math.Abs(v.z) < 1e-6f ? 0 : Focal / v.z;
            return new Vector3(Screen.width / 2f + v.x * k, Screen.height / 2f + v.y * k, v.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 local = new Vector3((pos.x - Screen.width / 2f) / Focal, (pos.y - Screen.height / 2f) / Focal, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                ids[name] = id = ids.Count + 1;
            }
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal Renderer owner;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<int, Color> p in source.colors)
            {
                colors[p.Key] = p.Value;
            }
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Color GetColor(int nameID) =>
            colors.TryGetValue(nameID, out Color c) ? c : nameID == Shader.PropertyToID("_Color") ? Color.white : Color.black;

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
    }

    public class Renderer : Component
    {
        Material instance;

        public Material material
        {
            get
            {
                if (instance == null || instance.owner != this)
                {
                    instance = instance == null ? new Material { name = name } : new Material(instance);
                    instance.owner = this;
                }
                return instance;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public enum ParticleSystemStopAction
    {
        None = 0,
        Destroy = 2
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Component colliderComponent { get; internal set; }
    }

    public class ParticleSystem : Component
    {
        ParticleSystemStopAction stopAction;
        float startRotationY;
        MinMaxCurve rotationY;
        bool playing;
        public int playCount;
        readonly List<ParticleCollisionEvent> events = new List<ParticleCollisionEvent>();

        public bool isPlaying => playing;
        public MainModule main => new MainModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);

        public void Play()
        {
            playing = true;
            playCount++;
            events.Clear();
            Transform root = transform;
            while (root.parent != null)
            {
                root = root.parent;
            }
            bool Own(Collider c)
            {
                for (Transform t = c.transform; t != null; t = t.parent)
                {
                    if (t == root)
                    {
                        return true;
                    }
                }
                return false;
            }
            // Play emits no particles here. It casts one ray forward from the system, skipping
            // colliders under its own root, and records at most one collision event at once,
            // unlike Unity, where particles fly and collide over later frames.
            if (Physics.Cast(transform.position, 0, transform.forward, out RaycastHit hit, float.PositiveInfinity, ~(1 << 2), Own))
            {
                events.Add(new ParticleCollisionEvent { intersection = hit.point, normal = hit.normal, colliderComponent = hit.collider });
                gameObject.SendMessage("OnParticleCollision", hit.collider.gameObject);
            }
        }

        public void Stop()
        {
            playing = false;
            if (stopAction == ParticleSystemStopAction.Destroy)
            {
                // The stop action runs at once here, unlike Unity, which destroys the object only
                // after the remaining particles have died.
                Destroy(gameObject);
            }
        }

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            collisionEvents.AddRange(events.FindAll(e => e.colliderComponent && e.colliderComponent.gameObject == go));
            return collisionEvents.Count;
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public ParticleSystemStopAction stopAction
            {
                get => system.stopAction;
                set => system.stopAction = value;
            }

            public float startRotationY
            {
                get => system.startRotationY;
                set => system.startRotationY = value;
            }
        }

        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal RotationOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve y
            {
                get => system.rotationY;
                set => system.rotationY = value;
            }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }
        }
    }
}
