/*
 * A ScriptableObject asset, derived from GameSettings, that holds the slash demo's tuning.
 * PlayerController reads movement, rotation, attack and lock values from it, and
 * PlayerEffectsHandler reads the polish toggles and ease. Some camera and sound fields are not
 * read in either of those scripts.
 */
using DG.Tweening;
using UnityEngine;
using Common;

namespace SlashDemo
{
    [CreateAssetMenu(fileName = "SlashSettings", menuName = "Game Settings/Slash Settings")]
    public class SlashSettings : GameSettings
    {
        [Header("Movement Parameters")]
        
        public bool rotateTowardsMovement;
        public LayerMask attackLayerMask;
        public float moveSpeed = 10;
        /// <summary>
        /// Distance covered by each attack's forward dash over 0.2 s.
        /// </summary>
        public float attackForwardDash = 1.8f;

        [Header("Acceleration Parameters")]
        public AnimationCurve accelerationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public AnimationCurve decelerationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        
        /// <summary>
        /// Seconds for the acceleration curve to reach its end. Deceleration uses its own time.
        /// </summary>
        public float accelerationTime = 1f;
        public float decelerationTime = 3f;
        
        [Header("Rotation Parameters")]
        
        public float rotationSpeed = 20;
        public float minDistanceThreshold = 0.8f;

        [Header("Attack Parameters")] 
        public int slashCount = 4;
        public float attackRange = 4.5f;
        public float attackRadius = 1.4f;
        /// <summary>
        /// Pause between probes, and the cooldown the player waits after a sweep that hits nothing.
        /// </summary>
        public float attackDelay = 0.012f;
        public float attackAngle = 180;
        public float attackCooldown = 0.1f;

        [Header("Lock Parameters")]
        
        public float sphereCastRadius = 3;
        public float detectionRange = 10;
        
        [Header("CameraSettings")]

        public float cameraDistance = 30;
        public float lockCameraDistance = 25;
        public bool cameraShake = true;
        public float cameraType = 1;
        
        [Header("Polish Steps")]
        
        public bool enableSlashParticle = true;
        public bool enableSlashTrail = true;
        public bool enableSwordStretch = true;
        public bool enableSwordSpin = true;
        public bool enableSwordBlink = true;
        /// <summary>
        /// Used for the sword rotation only when enableSwordSpin is set. Otherwise the rotation is
        /// linear.
        /// </summary>
        public Ease swordEase  = Ease.OutBack;

        [Header("Sounds")] 
        public bool swordSwingSound = true;
        public bool swordHitSound = true;
        public bool lockSound = true;
        public bool ambientSound = true;
    }
}
