/*
 * A ScriptableObject asset, derived from GameSettings, that holds the tuning values and on/off
 * switches for the FPS demo. It covers enemy layers, recoil, movement curves, aim speed and
 * smoothing, charge-shot timing, and toggles for camera, polish and sound effects. It has no logic
 * of its own, so changing a default here only affects newly created assets, not existing ones.
 */
using UnityEngine;
using Common;
namespace FpsDemo
{
    /// <summary>
    /// Makes the asset creatable from the Create menu under Game Settings/FPS Settings, with
    /// FpsDemoSettings as the default file name.
    /// </summary>
    [CreateAssetMenu(fileName = "FpsDemoSettings", menuName = "Game Settings/FPS Settings")]
    public class FpsSettings : GameSettings
    {
        public LayerMask enemyLayerMask;
        public RecoilSystem recoilSystem;
        
        [Header("Movement Settings")]
        public float movementSpeed = 10;
        /// <summary>
        /// Both curves default to a straight ramp from (0,0) to (1,1), so the curve returns its
        /// input until it is edited in the inspector.
        /// </summary>
        public AnimationCurve accelerationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public AnimationCurve decelerationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        public float accelerationTime = 3f;
        public float decelerationTime = 3f;
        public bool headBob = true;
        
        [Header("Aim Settings")]
        public Vector2 lookSpeed = new(120, 120);
        public float lookSmoothTime = 0.025f;
        public float mouseSensitivityMultiplier = 0.2f;
        
        public Vector2 lockOffset = new Vector2(0, 0.7f);
        
        [Header("Fire Settings")]
        public float timeToCharge = 0.65f;
        public bool recoilMechanic = true;
        public bool recoilVisuals = true;
        public float chargeFovMultiplier = 1.3f;
        public bool scaleChargeShot = true;
        
        [Header("Camera")]
        
        public bool cameraShake = true;
        public bool chargeFovChange = true;
        public bool chargeCameraNoise = true;
        public bool visorMesh = true;
        
        [Header("Polish")]
        public bool muzzleFlash = true;
        public bool chargeReadyFeedback = true;
        public bool cannonShader = true;
        
        [Header("Sounds")] 
        public bool simpleBeamSound = true;
        public bool chargedLoopSound = true;
        public bool chargedReadySound = true;
        public bool chargedReleaseSound = true;
        public bool lockSound = true;
    }
}
