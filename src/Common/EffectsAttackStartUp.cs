/*
 * Flashes the emission colour of every non-particle renderer under this object when the parent
 * Enemy raises AttackStartUp. Awake gathers the renderers and remembers the first one's emission
 * colour, and Start subscribes to the enemy. Each event pulses all materials toward the attacking
 * colour and back, then fades them to the remembered colour. OnDestroy unsubscribes and kills the
 * material tweens.
 */
using System.Linq;
using DG.Tweening;
using SlashDemo;
using UnityEngine;

namespace Common
{
    public class EffectsAttackStartUp : MonoBehaviour
    {
        private Enemy enemy;
        
        private Renderer[] allRenderers;
        /// <summary>
        /// Read from the first renderer only and restored on all of them, so every renderer is
        /// assumed to start with the same emission.
        /// </summary>
        private Color originalEmissionColor;

        [Header("Emission")]
        [ColorUsage(true, true)][SerializeField] private Color attackingEmissionColor;
        [SerializeField] private float emissionFadeOutDuration = 0.23f;
        
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        
        private AudioSource source;

        private void Awake()
        {
            allRenderers = GetComponentsInChildren<Renderer>()
                .Where(r => r is not ParticleSystemRenderer)
                .ToArray();

            if (allRenderers.Length == 0) return;
            
            originalEmissionColor = allRenderers[0].material.GetColor(EmissionColor);
        }
        
        private void Start()
        {
            enemy = GetComponentInParent<Enemy>();
            if (enemy != null)
            {
                enemy.AttackStartUp += OnAttackStartUpEvent;
            }
        }
        
        private void OnAttackStartUpEvent(float attackDelay)
        {
            Flash(attackDelay);
        }

        private void Flash(float startUpDuration)
        {
            const int alternations = 3;
            // Each leg lasts startUpDuration / 3 and six yoyo loops run. An attackDelay of 0.9
            // gives 0.3 s legs, three bright pulses and 1.8 s in total. The even loop count ends
            // each tween on the colour it started from before the fade-out runs.
            foreach (var r in allRenderers)
            {
                r.material
                    .DOColor(attackingEmissionColor, "_EmissionColor", startUpDuration / alternations)
                    .SetEase(Ease.InOutSine)
                    .SetLoops(alternations * 2, LoopType.Yoyo)
                    .OnComplete(() =>
                    {
                        r.material.DOColor(originalEmissionColor, "_EmissionColor", emissionFadeOutDuration);
                    });
            }
        }
        
        private void OnDestroy()
        {
            if (enemy != null)
            {
                enemy.AttackStartUp -= OnAttackStartUpEvent;
            }
            DOTween.Kill(transform);
            foreach (var r in allRenderers)
            {
                DOTween.Kill(r.material);
            }
        }
    }
}
