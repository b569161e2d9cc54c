/*
 * Each frame, after other updates, copies camera options from the shared settings object onto the
 * Cinemachine setup. These are the follow and locked composers' distances, whether child impulse
 * listeners react to shake, and which of the locked and dolly cameras is active. Start must run
 * first so that the settings and listener list exist.
 */
using Common;
using Unity.Cinemachine;
using UnityEngine;

namespace SlashDemo
{
    public class CameraController : MonoBehaviour
    {
        private SlashSettings data;
        [SerializeField] private CinemachinePositionComposer positionComposer;
        [SerializeField] private CinemachineCamera lockedCamera;
        [SerializeField] private CinemachinePositionComposer lockedCameraComposer;
        [SerializeField] private CinemachineCamera dollyCamera;
        private CinemachineImpulseListener[] impulseListeners;

        [Header("Parameters")]
        [SerializeField] private float closeCameraValue;
        [SerializeField] private float farCameraValue;

        void Start()
        {
            // The as cast gives null when the global data is some other settings type; that case
            // is only logged.
            data = GlobalManager.instance.data as SlashSettings;
            if (!data)
            {
                Debug.LogError("GlobalManager data is not a StarSettings!");
            }

            // Collected once, so impulse listeners added later are never switched by the shake
            // setting.
            impulseListeners = GetComponentsInChildren<CinemachineImpulseListener>();
        }

        private void LateUpdate()
        {
            if (positionComposer)
            {
                positionComposer.CameraDistance = data.cameraDistance;
            }

            if (lockedCameraComposer)
            {
                lockedCameraComposer.CameraDistance = data.lockCameraDistance;
            }

            foreach (var listener in impulseListeners)
            {
                listener.enabled = data.cameraShake;
            }

            // Type 1 disables both the locked and dolly cameras. Any value other than 1, 2 or 3
            // leaves both as they were.
            switch (data.cameraType)
            {
                case 2:
                    lockedCamera.gameObject.SetActive(true);
                    dollyCamera.gameObject.SetActive(false);
                    break;
                case 1:
                    lockedCamera.gameObject.SetActive(false);
                    dollyCamera.gameObject.SetActive(false);
                    break;
                case 3:
                    lockedCamera.gameObject.SetActive(false);
                    dollyCamera.gameObject.SetActive(true);
                    break;
            }
        }
    }
}
