/*
 * Plays the sword feedback for the slash player: on each primary action it rotates and stretches
 * the sword pivot, fires the slash and trail particles and plays a swing sound. On each successful
 * hit it flashes the sword's albedo and emission colours. It finds the player in its parents,
 * subscribes to both events in Start, and removes them in OnDestroy. Settings flags from
 * SlashSettings switch each effect on or off.
 */
using DG.Tweening;
using UnityEngine;

namespace SlashDemo
{
    public class PlayerEffectsHandler : MonoBehaviour
    {
        private SlashSettings data;
        private PlayerController player;
        private Common.IPrimaryAction primaryAction;
        private float startAngle;

        [Header("References")]
        [SerializeField] private Transform swordPivot;
        [SerializeField] private Renderer swordRenderer;
        [SerializeField] private ParticleSystem slashParticle;
        [SerializeField] private ParticleSystem trailParticle;
        [SerializeField] private AudioSource slashSource;
        
        [SerializeField] [ColorUsage(true, true)] private Color swordEmissionColor;
        [SerializeField][ColorUsage(true, true)] private Color swordAlbedoColor;
        
        /// <summary>
        /// Cached property id for reading the colour. The tweens below address the same property by
        /// its name.
        /// </summary>
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        private Color originalEmissionColor;
        private Color originalAlbedoColor;

        private void Start()
        {
            data = Common.GlobalManager.instance.data as SlashSettings;
            if (!data) Debug.LogError("GlobalManager data is not a StarSettings!");

            player = GetComponentInParent<PlayerController>();
            primaryAction = GetComponentInParent<Common.IPrimaryAction>();
            // Both handlers are removed in OnDestroy, so this object must find a PlayerController
            // and an IPrimaryAction in its parents.
            player.SuccessfulHitEvent += SuccessfulHit;
            primaryAction.PrimaryActionEvent += PrimaryAction;
            startAngle = -data.attackAngle / 2;
            // Starts the sword at the left edge of the arc. For 180 degrees that is -90, matching
            // the first attack.
            swordPivot.localEulerAngles = new Vector3(0, startAngle, 0);
            // Accessing material gives this renderer its own copy. The colours saved here are what
            // each blink returns to.
            originalEmissionColor = swordRenderer.material.GetColor(EmissionColor);
            originalAlbedoColor = swordRenderer.material.color;
        }

        private void SuccessfulHit()
        {
            if (!data.enableSwordBlink) return;

            // Finishing running colour tweens first stops overlapping blinks from saving and
            // restoring the wrong colours. Each flash lasts 0.08 s and fades back over 0.15 s.
            swordRenderer.material.DOComplete();
            swordRenderer.material.DOColor(swordAlbedoColor, 0.08f).OnComplete(() =>
            {
                swordRenderer.material.DOColor(originalAlbedoColor, 0.15f);
            });
            swordRenderer.material.DOColor(swordEmissionColor, "_EmissionColor", 0.08f).OnComplete(() =>
            {
                swordRenderer.material.DOColor(originalEmissionColor, "_EmissionColor",  0.15f);
            });
        }

        private void PrimaryAction()
        {
            SwordAnimation();
            SlashParticle();
            PlaySound(slashSource);
        }

        private void PlaySound(AudioSource source)
        {
            if (!source) return;
            source.Play();
        }

        private void SwordAnimation()
        {
            swordPivot.DOComplete();
            // The rotation is added to the current angle, so alternating signs swing the sword
            // back and forth across the arc. A false AttackingFromLeft, set after a left sweep,
            // gives a positive rotation.
            swordPivot.DOLocalRotate(new Vector3(0,data.attackAngle * (player.AttackingFromLeft? -1: 1), 0), 0.2f, RotateMode.LocalAxisAdd).SetEase(data.enableSwordSpin? data.swordEase : Ease.Linear);
            if(data.enableSwordStretch) swordPivot.DOPunchScale(Vector3.right, 0.3f, 10, .2f);
        }

        private void SlashParticle()
        {
            if (data.enableSlashParticle)
            {
                var rot = slashParticle.rotationOverLifetime;
                // Spins the particle at 1500 degrees per second, with the sign following the swing
                // direction, and converts to the radians that ParticleSystem expects.
                rot.y = new ParticleSystem.MinMaxCurve(Mathf.Deg2Rad * (1500 * (player.AttackingFromLeft? -1: 1)));
                var main = slashParticle.main;
                // Starts the particle 1.4 times past the attack's start angle, e.g. -126 degrees
                // for a -90 start.
                main.startRotationY = Mathf.Deg2Rad * (player.StartAngle * 1.4f);
                slashParticle.Play();
            }
            
            if (!data.enableSlashTrail) return;
            // Tilts the trail by plus or minus 90 degrees around X so it faces the swing
            // direction.
            trailParticle.transform.localEulerAngles = new Vector3(player.AttackingFromLeft? 90:-90, 90, 0);
            trailParticle.Play();
            StartCoroutine(StopTrailParticle());
        }

        System.Collections.IEnumerator StopTrailParticle()
        {
            // Keeps the trail emitting for only 0.1 s of the swing.
            yield return new WaitForSeconds(0.1f);
            trailParticle.Stop();
        }

        private void OnDestroy()
        {
            primaryAction.PrimaryActionEvent -= PrimaryAction;
            player.SuccessfulHitEvent -= SuccessfulHit;
        }
    }
}
