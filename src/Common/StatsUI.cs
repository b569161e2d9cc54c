/*
 * Gives each active Stats in the scene its own health bar and keeps the bars' visibility in step
 * with the enemy-health-bar setting. Awake collects the Stats once, so objects spawned later get
 * no bar. Start reuses the template bar for the first Stats, clones it for the rest, sets each
 * offset and subscribes damage and death handlers. The canvas alpha follows the setting both on
 * the settings event and in every LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    public class StatsUI : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private Vector2 offset;
        
        [Header("References")]
        [SerializeField] private HealthBar healthBar;
        
        private GameSettings data;
        
        private Stats[] allStats;
        
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Keeps each damage handler so OnDestroy can remove the same delegate instance; the death
        /// lambdas are not stored.
        /// </summary>
        private readonly Dictionary<Stats, Action> damageHandlers = new Dictionary<Stats, Action>();

        void Awake()
        {
            allStats = FindObjectsByType<Stats>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            canvasGroup = GetComponent<CanvasGroup>();
        }
        
        void Start()
        {
            data = GlobalManager.instance.data;

            if (data)
                data.OnSettingsUpdated += OnSettingsUpdated;
            
            for (int i = 0; i < allStats.Length; i++)
            {
                Stats stat = allStats[i];
                
                HealthBar barInstance;

                // The template bar itself serves the first Stats, so no bar is left unused.
                if (i == 0)
                {
                    healthBar.gameObject.SetActive(true);  
                    barInstance = healthBar;
                }
                else
                {
                    // Clones are parented next to the template.
                    barInstance = Instantiate(healthBar, healthBar.transform.parent);
                    barInstance.gameObject.SetActive(true);
                }

                var myOffset = offset;

                if (stat.TryGetComponent(out StatsOffset statsOffset))
                    myOffset = statsOffset.offset;
                
                barInstance.Setup(stat, myOffset);
                
                // The lambda captures this iteration's stat and bar, so each handler updates its
                // own pair.
                Action damageHandler = () => OnDamage(stat, barInstance);
                damageHandlers[stat] = damageHandler;
                stat.DamageEvent += damageHandler;
                stat.DeathEvent += () => OnDeath(stat, barInstance);
            }
        }

        void OnSettingsUpdated()
        {
            canvasGroup.alpha = data.enemyHealthBar ? 1 : 0;
        }
        
        void LateUpdate()
        {
            if (data)
            {
                // Re-applied every frame, so a changed setting shows even without the event.
                canvasGroup.alpha = data.enemyHealthBar ? 1 : 0;
            }
        }
        
        void OnDamage(Stats stat, HealthBar bar)
        {
            bar.UpdateVisual(stat);
        }
        
        void OnDeath(Stats stat, HealthBar bar)
        {
            bar.DestroyBar();
        }
        
        void OnDisable()
        {
            if (data)
                data.OnSettingsUpdated -= OnSettingsUpdated;
        }
        
        void OnDestroy()
        {
            foreach (var stat in allStats)
                if (damageHandlers.TryGetValue(stat, out var damageHandler))
                    stat.DamageEvent -= damageHandler;
        }
    }
}
