/*
 * Spawns the death particle prefab at the centre of the parent collider when the parent Stats
 * raises DeathEvent and the shared settings allow it. Without a Stats parent nothing is
 * subscribed, and OnDestroy removes the handler.
 */
using DG.Tweening;
using UnityEngine;

namespace Common
{
    public class EffectsOnDeath : MonoBehaviour
    {
        private GameSettings data;
        private Stats stats;
        
        private Collider myCollider;

        [Header("Particles")]
        [SerializeField] private GameObject deathParticlePrefab;
        
        private void Start()
        {
            data = GlobalManager.instance.data;
            if (!data) Debug.LogError("GlobalManager data is not a StarSettings!");
            
            stats = GetComponentInParent<Stats>();
            
            myCollider = GetComponentInParent<Collider>();
            
            if(stats) stats.DeathEvent += DeathEvent;
        }

        private void DeathEvent()
        {
            //Get styles
            if (!data) return;

            if (data.enemyDeathParticle) Instantiate(deathParticlePrefab, myCollider.bounds.center, Quaternion.identity);
        }
        
        private void OnDestroy()
        {
            if(stats) stats.DeathEvent -= DeathEvent; 
        }
    }
}
