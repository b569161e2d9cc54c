using UnityEngine;

namespace SlashDemo
{
    /// <summary>
    /// Sits on a trigger child of an enemy and tells whether the player is inside it.
    /// </summary>
    public class PlayerDetector : MonoBehaviour
    {
        public bool PlayerNearby { get; private set; }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                PlayerNearby = true;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                PlayerNearby = false;
            }
        }
    }
}
