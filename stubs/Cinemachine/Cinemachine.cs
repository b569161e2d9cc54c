// Plain stand-in for Cinemachine 3 (Unity.Cinemachine): holders for the values the code sets; impulses are counted, not simulated.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    /// <summary>
    /// Empty in this stub; the real CinemachineCamera has Follow, LookAt and lens settings and
    /// drives the Unity camera.
    /// </summary>
    public class CinemachineCamera : MonoBehaviour { }

    public class CinemachinePositionComposer : MonoBehaviour
    {
        public float CameraDistance = 10;
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [System.Serializable]
        public class Target
        {
            public Transform Object;
            public float Weight = 1;
            public float Radius = 0.5f;
        }

        public List<Target> Targets = new List<Target>();
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public Vector3 DefaultVelocity = new Vector3(0, -1, 0);
        public int ImpulseCount { get; private set; }
        public Vector3 LastVelocity { get; private set; }

        public void GenerateImpulse() => GenerateImpulseAt(transform.position, DefaultVelocity);

        public void GenerateImpulseAt(Vector3 position, Vector3 velocity)
        {
            ImpulseCount++;
            LastVelocity = velocity;
        }
    }

    public class CinemachineImpulseListener : MonoBehaviour { }
}
