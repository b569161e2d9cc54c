/*
 * Holds health and attack values for a unit, applies damage and removes the object when its health
 * runs out. DamageEvent fires on each hit, after lastDamage has been set. DeathEvent fires before
 * a short shrink tween destroys the GameObject. StatValues holds a preset that SetStatsValue
 * copies in while refilling health.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Common
{
    [Serializable]
    public class StatValues
    {
        public float maxHealth;
        public float attackDamage;
    }
    
    public class Stats : MonoBehaviour
    {
        public float maxHealth;
        public float currentHealth;
        public float attackDamage;
        [HideInInspector] public float lastDamage;
        
        public Action DeathEvent;
        public Action DamageEvent;
        
        void Awake()
        {
            currentHealth = maxHealth;
        }
        
        public void ApplyDamage(float amount)
        {
            // There is no cap at maxHealth, so a negative amount raises health without limit.
            currentHealth -= amount;
            
            lastDamage = amount;
            DamageEvent?.Invoke();
            
            if (currentHealth <= 0)
                Die();
        }

        public void SetStatsValue(StatValues newValues)
        {
            maxHealth = newValues.maxHealth;
            // Applying new values also restores full health.
            currentHealth = maxHealth;
            attackDamage = newValues.attackDamage;
        }

        void Die()
        {
            DeathEvent?.Invoke();
            
            // Shrinks to zero over 0.12 s, then destroys the object.
            transform.DOScale(0f, 0.12f).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }
    }
}
