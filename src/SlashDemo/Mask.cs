using Common;
using UnityEngine;

namespace SlashDemo
{
    /// <summary>
    /// The stats an enemy wearing it gets; on a dropped pickup, the player touching its trigger
    /// becomes Human again and the pickup is removed.
    /// </summary>
    public class Mask : MonoBehaviour
    {
        [SerializeField] private StatValues statValues;
        public StatValues StatValues => statValues;

        public void SetMaskValues(Mask other)
        {
            statValues = new StatValues
            {
                maxHealth = other.statValues.maxHealth,
                attackDamage = other.statValues.attackDamage
            };
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out PlayerController player))
            {
                return;
            }
            player.GetMask();
            Destroy(gameObject);
        }
    }
}
