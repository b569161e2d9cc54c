/*
 * Turns particle hits into gameplay effects. For each collision event against the struck object,
 * it deals direct damage, triggers a camera impulse and a sound, pushes and damages everything
 * inside an explosion sphere, and can leave a decal on ground layers.
 */
using Unity.Cinemachine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleCollision : MonoBehaviour
    {
        /// <summary>
        /// Reused buffer that GetCollisionEvents refills on every callback.
        /// </summary>
        readonly List<ParticleCollisionEvent> collisionEvents = new();
        ParticleSystem particleSystem;

        [Header("Parameters")]
        [SerializeField] float collisionDamage = 1f;
        [SerializeField] float explosiveRadius = 0f;
        [SerializeField] float explosiveForce = 500f;
        [SerializeField] LayerMask explosionMask;

        /// <summary>
        /// Upward modifier passed to AddExplosionForce.
        /// </summary>
        float explosiveUp = 0.5f;
        [SerializeField] bool ignoreVerticalExplosion = true;
        [SerializeField] CinemachineImpulseSource impulseSource;

        [SerializeField] LayerMask groundMask;
        [SerializeField] GameObject decalPrefab;
        
        AudioSource audioSource;
        
        void Awake()
        {
            particleSystem = GetComponent<ParticleSystem>();
            audioSource = GetComponent<AudioSource>();
        }

        void OnParticleCollision(GameObject other)
        {
            // Number of events for this object. The loop runs once per event, so several particles
            // hitting together repeat every effect.
            var numCollisionEvents = particleSystem.GetCollisionEvents(other, collisionEvents);

            for (var i = 0; i < numCollisionEvents; i++)
            {
                var position = collisionEvents[i].intersection;
                var normal = collisionEvents[i].normal;

                // Direct damage
                if (other.TryGetComponent<IDamageable>(out var damageable))
                {
                    damageable.TakeDamage(collisionDamage, position);
                }

                // Camera shake
                if (impulseSource && impulseSource.gameObject.activeSelf)
                {
                    impulseSource.GenerateImpulseAt(position, normal);
                }
                
                // audio
                if (audioSource)
                {
                    audioSource.Play();
                }
                
                // Explosion
                var colliders = Physics.OverlapSphere(position, explosiveRadius, explosionMask);

                foreach (var collider in colliders)
                {
                    var displacement = (collider.transform.position - position).normalized;
                    var distance = Vector3.Distance(position, collider.transform.position);
                    // Force falls off linearly with distance. With explosiveForce 500 and a radius
                    // of 4, a collider 1 unit away gets 375.
                    var force = Mathf.Lerp(explosiveForce, 0, distance / explosiveRadius);

                    if (collider.TryGetComponent<Rigidbody>(out var rb))
                    {
                        rb.AddExplosionForce(force, position, explosiveRadius, explosiveUp, ForceMode.Impulse);
                    }

                    if (collider.TryGetComponent<IDamageable>(out var damageableExplosion))
                    {
                        // Splash damage is collisionDamage / 40 times distance; for example, 1
                        // damage at 4 units gives 0.1.
                        damageableExplosion.TakeDamage(collisionDamage / 40f * distance, position);

                        // Damageables are also tweened for half a second along the push direction
                        // by force / 3 units, which is 125 units for a force of 375.
                        var targetPos = collider.transform.position + displacement * (force / 3);

                        if (ignoreVerticalExplosion)
                        {
                            // This sets the target to world height zero instead of keeping the
                            // object's own height.
                            targetPos.y = 0;
                        }

                        collider.transform.DOMove(targetPos, 0.5f);
                            
                    }
                }

                // Create decal
                if ((1 << collisionEvents[0].colliderComponent.gameObject.layer & groundMask) == 0) continue;
                // A decal is only made when the struck collider's layer is in groundMask and a
                // prefab is assigned.
                if (!decalPrefab) continue;

                var normalRotation = Quaternion.LookRotation(-normal);
                // The decal faces into the surface and is then given a random spin about the
                // normal.
                var finalRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), normal) * normalRotation;
                var obj = Instantiate(decalPrefab, position, finalRotation);

                // Parenting makes the decal follow the struck object.
                obj.transform.parent = collisionEvents[0].colliderComponent.transform;
            }
        }
    }
}
