/*
 * Fires a particle projectile each time the "Fire" input is performed and raises
 * PrimaryActionEvent. It then times a charge while the input stays held. Each press restarts the
 * charge coroutine. Releasing the input before timeToCharge has passed stops the charge, and
 * reaching timeToCharge calls ChargeComplete. The input callback and the coroutine share the
 * isCharging flag.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

namespace Common
{
    public class ProjectileController : MonoBehaviour , IPrimaryAction
    {
        [Header("References")]
        [SerializeField] private ParticleSystem particleProjectile;
        [SerializeField] private Transform projectileCannonTransform;

        Coroutine chargeCoroutine;
        bool isCharging;

        void OnEnable()
        {
            InputManager.BindAction("Fire", OnFire);
        }

        void OnFire(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                // A new press stops any charge still running, so only one timer is active at a
                // time.
                if (chargeCoroutine != null)
                    StopCoroutine(chargeCoroutine);

                ExecuteAction();
                chargeCoroutine = StartCoroutine(ChargeCoroutine());
            }
            else if (context.canceled)
            {
                // A cancel stops only a charge that is still in progress. Once a charge has
                // completed, isCharging is already false, so nothing is stopped.
                if (isCharging)
                {
                    isCharging = false;
                    StopCoroutine(chargeCoroutine);
                    chargeCoroutine = null;
                }
            }
        }
    
        /// <summary>
        /// Raised right after the particle system starts playing, once for each performed press.
        /// </summary>
        public event Action PrimaryActionEvent;
    
        public void ExecuteAction()
        {
            particleProjectile.Play();
            PrimaryActionEvent?.Invoke();
        }
    
        IEnumerator ChargeCoroutine()
        {
            isCharging = true;

            float elapsed = 0f;

            // With timeToCharge = 1 and frames of about 0.016 s, the loop runs for roughly 63
            // frames before the charge completes.
            while (elapsed < timeToCharge)
            {
                if (!isCharging)
                    yield break;

                elapsed += Time.deltaTime;
                yield return null;
            }

            isCharging = false;
            ChargeComplete();
        }

        void ChargeComplete()
        {
        }

        [Header("Parameters")]
        [SerializeField] private float timeToCharge = 1f;
    }
}
