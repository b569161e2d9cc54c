/*
 * Plays one-shot sounds for a particle system through AudioManager: once on each enable and once
 * on each collision callback.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Common
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSfx : MonoBehaviour
    {
        [Header("Sounds")]
        public AudioResource emitSound;
        public AudioResource collisionSound;
        public AudioResource loopSound;

        
        ParticleSystem ps;
        AudioSource loopingSource;

        void Awake()
        {
            ps = GetComponent<ParticleSystem>();

            var main = ps.main;
            // An unset stop action is changed to Destroy so the object removes itself when the
            // system finishes; any other choice is kept.
            if (main.stopAction == ParticleSystemStopAction.None)
            {
                main.stopAction = ParticleSystemStopAction.Destroy;
            }
        }

        void OnEnable()
        {
            if(emitSound)
            AudioManager.instance.PlaySFX(emitSound);
        }

        void OnDisable()
        {
            
        }

        void OnParticleSystemStopped()
        {
           
        }

        
        void OnParticleCollision(GameObject other)
        {
            // Unity calls this once per collided object per callback, not once per particle.
            if(collisionSound)
            AudioManager.instance.PlaySFX(collisionSound);
        }
        
    }
}
