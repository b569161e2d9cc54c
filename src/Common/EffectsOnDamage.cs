/*
 * Plays hit feedback on the object under an IDamageable parent: a particle at the hit point, an
 * emission blink, a scale shake, a lean away from the hit and a sound. Start finds the damageable,
 * collider and audio source, then subscribes to DamageEvent. Each event checks the shared
 * GameSettings flags at that moment, so toggling a setting changes the next hit without
 * resubscribing. OnDestroy unsubscribes and kills the material and transform tweens.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Common
{
    public class EffectsOnDamage : MonoBehaviour
    {
        private GameSettings data;
        private IDamageable damageable;
        
        private Renderer[] allRenderers;
        private Color originalEmissionColor;
        private Collider myCollider;

        [Header("Emission")]
        [ColorUsage(true, true)][SerializeField] private Color damageEmissionColor;
        [SerializeField] private float emissionFadeInDuration = .1f;
        [SerializeField] private float emissionFadeOutDuration = .23f;
        
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        
        [Header("Tweens")]
        [SerializeField] private float shakeScaleDuration = .9f;
        [SerializeField] private float shakeScaleStrength = .2f;
        [SerializeField] private float punchRotationAngle = 50;
        
        [Header("Particles")]
        [SerializeField] private ParticleSystem damageParticle;
        [SerializeField] private bool particlePrecisePosition = true;
        
        private AudioSource source;

        private void Awake()
        {            
            // Particle renderers are left out so the emission tint only touches mesh materials.
            // Renderer.material returns a per-renderer instance, so tinting leaves the shared
            // asset unchanged.
            allRenderers = GetComponentsInChildren<Renderer>()
                .Where(r => r is not ParticleSystemRenderer)
                .ToArray();

            if (allRenderers.Length == 0) return;
            
            originalEmissionColor = allRenderers[0].material.GetColor(EmissionColor);
        }
        
        private void Start()
        {
            damageable = GetComponentInParent<IDamageable>();
            if (damageable != null)
            {
                damageable.DamageEvent += DamageableOnDamageEvent;
            }
            
            myCollider = GetComponentInParent<Collider>();
            
            source = GetComponent<AudioSource>();
            
            //Styles
            data = GlobalManager.instance.data;
            if (!data) Debug.LogError("GlobalManager data is not a StarSettings!");
        }

        private void DamageableOnDamageEvent(float amount, Vector3 origin)
        {
            //Get styles
            if (!data) return;
            
            if (data.enemyHitParticle) Particle(origin);
            if (data.enemyBlink) Blink();
            if (data.enemyScale) Scale();
            if (data.enemyLean) Lean(origin, amount);
            
            if(source) source.Play();
        }
        
        private void Particle(Vector3 origin)
        {
            if (!damageParticle) return;

            var offset = 0;
            
            // With a zero offset, MoveTowards returns the collider centre unchanged, so an
            // imprecise particle spawns at the centre of the bounds rather than at the hit point.
            if(!particlePrecisePosition)
                origin = Vector3.MoveTowards(myCollider.bounds.center, origin, offset);
            
            damageParticle.transform.position = origin;
            damageParticle.Play();
        }

        private void Blink()
        {
            // Each material fades to the damage colour over emissionFadeInDuration, then back to
            // the colour stored in Awake over emissionFadeOutDuration.
            foreach (var r in allRenderers)
            {
                    r.material
                        .DOColor(damageEmissionColor, "_EmissionColor", emissionFadeInDuration)
                        .OnComplete(() =>
                        {
                            r.material.DOColor(originalEmissionColor, "_EmissionColor", emissionFadeOutDuration);
                        });
            }
        }

        private void Scale()
        {
            // Completing first snaps any running transform tween, including a lean punch, to its
            // end, so the new shake starts from the rest scale instead of stacking.
            transform.DOComplete();
            transform.DOShakeScale(shakeScaleDuration, shakeScaleStrength);
        }

        private void Lean(Vector3 origin, float damage)
        {
            var direction = transform.position - origin;
            
            // Flattening keeps the lean to a tilt around a horizontal axis. If the hit origin sits
            // straight above or below, the direction normalises to zero and the punch does
            // nothing.
            direction.y = 0;
            direction.Normalize();
            
            var localDirection = transform.InverseTransformDirection(direction);
            
            // The cross product with up gives the tilt axis. A hit from directly behind yields
            // localDirection (0, 0, 1) and an axis of (1, 0, 0), which means a punch of
            // punchRotationAngle degrees about local X lasting 0.3 s, with vibrato 5 and
            // elasticity 0.5.
            var forwardTilt = Vector3.Cross(-localDirection.normalized, Vector3.up).normalized;
            
            var forwardMul = 1;

            transform.DOPunchRotation(forwardTilt * (punchRotationAngle * forwardMul), .3f* forwardMul, 5, 0.5f);
        }
        
        private void OnDestroy()
        {
            if (damageable != null)
            {
                damageable.DamageEvent -= DamageableOnDamageEvent;
            }
            DOTween.Kill(transform);
            foreach (var r in allRenderers)
            {
                DOTween.Kill(r.material);
            }
        }
    }
}
