/*
 * Reacts to damage and player actions with hit stop and camera shake, and exposes the active
 * GameSettings through a static instance. Awake sets the instance and collects every active
 * MonoBehaviour implementing IDamageable or IPrimaryAction, and Start subscribes to them, so
 * objects created later are not heard. A damage event freezes time briefly and sends a Cinemachine
 * impulse pushed away from the hit, while a primary action can send a plain impulse. OnDestroy
 * stops coroutines, restores time, kills all DOTween tweens and unsubscribes.
 */
using System.Collections;
using System.Linq;
using Unity.Cinemachine;
using DG.Tweening;
using UnityEngine;

namespace Common
{
    public class GlobalManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake with no duplicate check, so the last GlobalManager to wake is the one
        /// others read.
        /// </summary>
        public static GlobalManager instance;

        [Header("Settings")]
        public GameSettings data;
        
        [Header("Hit Stop")]
        public bool enableHitStop = true;
        [SerializeField] private float hitStopInterval = .05f;
        [SerializeField] private float hitStopCooldown = 0.1f;
        
        private float storedTimeScale = 0;

        [Header("Camera Shake")]
        public bool shakeOnAction = false;
        public bool shakeOnHit = true;
        public bool shakeDirection = true;
        [SerializeField] private CinemachineImpulseSource impulseSource;
        [SerializeField] private float shakeIntensity = .4f;
        
        private IDamageable[] damageables;
        private IPrimaryAction[] actionables;
        
        private bool hitStopActive;
        private Coroutine hitStopCoroutine;
        
        private void Awake()
        {
            instance = this;
            SearchForInterfaces();
        }

        private void SearchForInterfaces()
        {
            damageables = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.InstanceID).OfType<IDamageable>().ToArray();
            actionables = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.InstanceID).OfType<IPrimaryAction>().ToArray();
        }

        private void Start()
        {
            if (damageables.Length == 0) return;
            foreach (var damageable in damageables)
            {
                damageable.DamageEvent += EnemyDamageEvent;
            }

            foreach (var actionable in actionables)
            {
                actionable.PrimaryActionEvent += PlayerPrimaryActionEvent;
            }
        }

        private void EnemyDamageEvent(float amount, Vector3 origin)
        {
            // The push direction runs from the hit origin to this manager's own position,
            // flattened onto the ground plane.
            var direction = transform.position - origin;
            
            direction.y = 0;
            direction.Normalize();

            if(enableHitStop) HitStop();
            if(shakeOnHit) GenerateImpulse(direction);
        }
        
        private void PlayerPrimaryActionEvent()
        {
            if(shakeOnAction) GenerateImpulse();
        }

        private void HitStop(float intensity = 1)
        {
            // hitStopActive stays true through both the freeze and the cooldown. With the
            // defaults, a second hit stop can begin no sooner than 0.05 + 0.1 = 0.15 s of real
            // time after the first.
            if (hitStopActive) return;
           
            if (hitStopCoroutine != null) StopCoroutine(hitStopCoroutine);
            hitStopCoroutine = StartCoroutine(HitStopCoroutine());
            
            IEnumerator HitStopCoroutine()
            {
                // Storing the current scale lets an existing slow motion come back after the
                // freeze instead of snapping to 1.
                storedTimeScale = Time.timeScale;
                
                hitStopActive = true;
                Time.timeScale = 0f;

                // Realtime waits are needed because scaled-time waits would never finish while
                // timeScale is 0.
                yield return new WaitForSecondsRealtime(hitStopInterval * intensity);
                
                Time.timeScale = storedTimeScale;
                
                yield return new WaitForSecondsRealtime(hitStopCooldown);
                
                hitStopActive = false;
            }
        }
        
        private void GenerateImpulse(Vector3 worldDir = default)
        {
            if (!Camera.main || !impulseSource) return;
            
            var localDir = Camera.main.transform.InverseTransformDirection(worldDir);

            // A zero direction, as sent for primary actions, or a disabled shakeDirection leaves
            // DefaultVelocity at whatever it last was.
            if (worldDir != Vector3.zero && shakeDirection)
            {
                impulseSource.DefaultVelocity = localDir * shakeIntensity;
            }
            
            impulseSource.GenerateImpulse();
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
            // A hit stop cut short here would leave time frozen, so the stored scale comes back.
            if (hitStopActive) Time.timeScale = storedTimeScale;
            DOTween.KillAll();
            if (damageables.Length == 0) return;
            foreach (var damageable in damageables)
            {
                damageable.DamageEvent -= EnemyDamageEvent;
            }
            
            if (actionables.Length == 0) return;
            foreach (var actionable in actionables)
            {
                actionable.PrimaryActionEvent -= PlayerPrimaryActionEvent;
            }
        }
    }
}
