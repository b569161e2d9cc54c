/*
 * Drives the slash-demo player. Input callbacks bound in Start write fields that Update reads each
 * frame to apply curve-smoothed movement through the CharacterController, and RotateCharacter
 * picks a facing from the lock target, the movement direction or the mouse. An attack runs as a
 * coroutine that sweeps overlap spheres across an arc, damages each IDamageable once and raises
 * events that PlayerEffectsHandler listens to. Dashes, dodges and knockback move the controller
 * through DOTween float tweens that apply per-step deltas. Health drains continuously, moving the
 * state from Human to Ghost to Death, and the Human and Ghost states each reapply their own stat
 * values.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using DG.Tweening;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace SlashDemo
{
    /// <summary>
    /// Start fetches the CharacterController with GetComponent, and this attribute guarantees that
    /// the component exists.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class PlayerController : MonoBehaviour, IPrimaryAction, IDamageable
    {
        [Header("Player Stats")]
        [SerializeField] private Stats stats;
        [SerializeField] private StatValues humanStats;
        [SerializeField] private StatValues ghostStats;
        [SerializeField] private PlayerStates state;

        [SerializeField] private UnityEvent eventOnHuman;
        [SerializeField] private UnityEvent eventOnGhost;
        [SerializeField] private UnityEvent eventOnDeath;

        private SlashSettings data;
        public float StartAngle { get; private set; }
        private CharacterController characterController;

        public PlayerStates State
        {
            get => state;
            // The setter runs OnStateChange even when the value is unchanged, so assigning Human
            // again reapplies stats, restarts the decay and fires eventOnHuman again.
            set
            {
                state = value;
                OnStateChange();
            }
        }

        private Camera mainCam;
        private Transform cameraTransform;
        private Vector2 moveInput;
        private Quaternion targetRotation;
        /// <summary>
        /// The current lock candidate, set only through ChangeEnemyLock. Rotation and the camera
        /// group use it only while activeLockInput is true.
        /// </summary>
        [SerializeField] private Transform lockedEnemy;
        private bool activeLockInput;
        private bool isLocked;
        /// <summary>
        /// Copy of the configured cooldown, used to restore currentCooldown after a successful hit
        /// set it to zero.
        /// </summary>
        private float storedAttackCooldown;

        #region Dash

        /// <summary>
        /// Distance already applied in the running dash tween, so each tween step moves only the
        /// difference.
        /// </summary>
        private float dashProgress;

        private bool isDashing;

        /// <summary>
        /// Flips on every attack. PlayerEffectsHandler reads it to choose the direction of the
        /// sword and particles.
        /// </summary>
        public bool AttackingFromLeft { get; private set; } = true;

        #endregion

        #region Attack

        private Coroutine attackCoroutine;
        private Vector3 attackOrigin;
        private bool attackCooldownActive;

        #endregion

        #region Dodge

        private Coroutine dodgeCoroutine;
        [SerializeField] private float dodgeAmount;
        [SerializeField] private float dodgeDelay;
        private bool dodgeCooldownActive;

        #endregion

        /// <summary>
        /// Wait time after a sweep. Any hit sets it to 0, so a connecting attack can be followed
        /// immediately.
        /// </summary>
        private float currentCooldown;
        private Vector3 currentMovement;
        private float accelTimer;
        private float decelTimer;

        private Coroutine healthDecayCoroutine;

        public Stats Stats
        {
            get => stats;
            set => stats = value;
        }

        /// <summary>
        /// Plain delegate fields. Subscribers such as PlayerEffectsHandler must remove their
        /// handlers themselves.
        /// </summary>
        public System.Action SuccessfulHitEvent;
        public System.Action<Transform> PreviewLockEvent;
        public System.Action<bool> LockInputEvent;

        [Header("External References")]
        [SerializeField] private CinemachineTargetGroup targetGroup;
        [SerializeField] private GameObject zoomCamera;
        [SerializeField] private GameObject interactionObject;
        [SerializeField] private Animator playerAnim;

        private void Start()
        {
            // Every later read of data relies on this assignment, and Unity runs Start before the
            // first Update.
            data = GlobalManager.instance.data as SlashSettings;
            if (!data) Debug.LogError("GlobalManager data is not a StarSettings!");
            currentCooldown = data.attackCooldown;

            characterController = GetComponent<CharacterController>();
            // Assigning State runs OnStateChange, which already applies humanStats and starts the
            // health decay before the next line.
            State = PlayerStates.Human;

            stats.SetStatsValue(humanStats);

            //Start camera reference for later use
            if (Camera.main) mainCam = Camera.main;
            if (Camera.main)
                if (mainCam)
                    cameraTransform = mainCam.transform;

            //Calculate the start-angle of the attack, so we know where to start the attack
            StartAngle = -data.attackAngle / 2;

            storedAttackCooldown = data.attackCooldown;

            //Binding Input Actions
            InputManager.BindAction("Move", OnMove);
            InputManager.BindAction("Look", OnLook);
            InputManager.BindAction("Attack", OnAttack);
            InputManager.BindAction("Lock", OnLock);
            InputManager.BindAction("Interact", OnInteract);
            InputManager.BindAction("Dodge", OnDodge);
        }

        private void Update()
        {
            //Checks if the player wants to move
            Vector3 forward = cameraTransform.forward;
            Vector3 right = cameraTransform.right;
            // The camera axes are flattened onto the ground and normalised, so camera pitch does
            // not change speed. The final normalise gives a half-tilted stick the same speed as
            // full input.
            forward.y = 0;
            right.y = 0;
            forward.Normalize();
            right.Normalize();
            Vector3 desiredMoveDirection = (right * moveInput.x + forward * moveInput.y).normalized;
            // Because the direction was normalised, its squared length is either about 1 or 0, so
            // this test is effectively 'is there any input'.
            if (desiredMoveDirection.sqrMagnitude > 0.01f)
            {
                // Acceleration: Move with curve
                decelTimer = 0f;
                accelTimer += Time.deltaTime;
                // With accelerationTime 1, after 0.5 s t = 0.5 and a linear curve gives 0.5, so
                // each frame closes half the remaining gap to the target. That makes the real ramp
                // faster than the curve alone suggests.
                float t = Mathf.Clamp01(accelTimer / data.accelerationTime);
                float curveValue = data.accelerationCurve.Evaluate(t);
                currentMovement = Vector3.Lerp(currentMovement, desiredMoveDirection, curveValue);
            }
            else
            {
                // Deceleration: Stop with curve
                accelTimer = 0f;
                // Deceleration mirrors acceleration, resetting the other timer, so switching
                // between moving and stopping always restarts its curve from 0.
                decelTimer += Time.deltaTime;
                float t = Mathf.Clamp01(decelTimer / data.decelerationTime);
                float curveValue = data.decelerationCurve.Evaluate(t);
                currentMovement = Vector3.Lerp(currentMovement, Vector3.zero, curveValue);
            }
            // While a dash tween runs, it alone moves the controller and the normal walking step
            // is skipped.
            if (!isDashing) characterController.Move(currentMovement * (data.moveSpeed * Time.deltaTime));

            //Rotate the player towards the movement direction or the mouse.
            RotateCharacter();

            //Handles the catchLock and lockedEnemy behaviours.
            if (!targetGroup) return;
            // Assumes the target group has at least two entries. Entry 1's weight blends toward 1
            // only while lock is held on an existing enemy, at a rate of 20 per second.
            targetGroup.Targets[1].Weight = Mathf.Lerp(targetGroup.Targets[1].Weight, (lockedEnemy && activeLockInput) ? 1 : 0, 20 * Time.deltaTime);
            targetGroup.Targets[1].Object = lockedEnemy ? lockedEnemy.transform : null;
        }

        private void RotateCharacter()
        {
            bool zooming = false;

            //Shoots raycast to check if an enemy is in front and lock-onto enemy if close.
            if (Physics.SphereCast(transform.position, data.sphereCastRadius, transform.forward, out RaycastHit hit, data.detectionRange, data.attackLayerMask))
            {
                // Without lock input, whatever the forward sphere cast hits becomes the previewed
                // target. While lock is held, the current target is kept here and can only be
                // changed by OnLook or by releasing the lock.
                if (hit.transform != lockedEnemy && !activeLockInput) ChangeEnemyLock(hit.transform);
            }
            else if (!activeLockInput) ChangeEnemyLock(null); //If no enemy is close remove the lock on.

            // Facing priority is a held lock on an enemy first, then the movement direction if
            // rotateTowardsMovement is set, and otherwise the mouse.
            if (activeLockInput && lockedEnemy)
            {
                //If there is a locked enemy, focus the rotation on the enemy.
                Vector3 adjustedPosition = lockedEnemy.transform.position;
                // Levelling the target height keeps the rotation to yaw only.
                adjustedPosition.y = transform.position.y;
                targetRotation = Quaternion.LookRotation((adjustedPosition - transform.position).normalized);
                zooming = true;
            }
            else if (data.rotateTowardsMovement)
            {
                //Rotations towards the movement direction
                Vector3 forward = cameraTransform.forward;
                Vector3 right = cameraTransform.right;
                forward.y = 0;
                right.y = 0;
                forward.Normalize();
                right.Normalize();
                Vector3 moveDirection = right * moveInput.x + forward * moveInput.y;
                // Below the threshold the previous targetRotation is kept, so the player holds its
                // facing when input stops and LookRotation never gets a zero vector.
                if (moveDirection.sqrMagnitude > 0.001f) targetRotation = Quaternion.LookRotation(moveDirection.normalized);
            }
            else
            {
                //Rotation towards the mouse position
                if (InputManager.UsingKeyboardAndMouse && mainCam && Physics.Raycast(mainCam.ScreenPointToRay(Input.mousePosition), out RaycastHit mouseHit))
                {
                    Vector3 adjustedMousePos = mouseHit.point;
                    adjustedMousePos.y = transform.position.y;
                    // With minDistanceThreshold 0.8, a cursor hit closer than 0.8 units leaves the
                    // facing unchanged, which avoids spinning around the player's own position.
                    if (Vector3.Distance(transform.position, adjustedMousePos) > data.minDistanceThreshold)
                        targetRotation = Quaternion.LookRotation(adjustedMousePos - transform.position);
                }
            }

            //Apply the rotation
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * data.rotationSpeed);

            //Enables the zoom camera while locked onto an enemy.
            zoomCamera.SetActive(zooming);
        }

        private void OnMove(InputAction.CallbackContext context)
        {
            // Only stores the value. Update turns it into movement every frame.
            moveInput = context.ReadValue<Vector2>();
        }

        private void OnAttack(InputAction.CallbackContext context)
        {
            //Only execute attack on press
            if (!context.ReadValueAsButton()) return;

            //Early exit if we have a cooldown active.
            if (attackCooldownActive) return;
            // The flag is set before the coroutine's first yield, so this stop only matters if a
            // previous sweep is still in its final wait. It keeps two sweeps from sharing
            // attackHits.
            if (attackCoroutine != null) StopCoroutine(attackCoroutine);
            attackCoroutine = StartCoroutine(AttackCoroutine());

            //Dash Forward
            Dash();
            
            //Play the attack animation
            if(playerAnim) playerAnim.SetTrigger("Attack");
        }
        
        /// <summary>
        /// Death changes no stats and starts no decay. The decay loop that set it has already left
        /// its while loop.
        /// </summary>
        private void OnStateChange()
        {
            switch (state)
            {
                case PlayerStates.Human:
                    stats.SetStatsValue(humanStats);
                    StartHealthDecay();
                    eventOnHuman?.Invoke();
                    break;
                case PlayerStates.Ghost:
                    stats.SetStatsValue(ghostStats);
                    StartHealthDecay();
                    eventOnGhost?.Invoke();
                    break;
                case PlayerStates.Death:
                    eventOnDeath?.Invoke();
                    break;
            }
        }
        
        /// <summary>
        /// With the default attackForwardDash of 1.8, each attack moves the player 1.8 units
        /// forward over 0.2 s.
        /// </summary>
        private void Dash() { Dash(data.attackForwardDash); } //Fill forward dash with default value from game settings
        private void Dash(float forwardDash)
        {
            dashProgress = 0;
            isDashing = true;
            characterController.Move(Vector3.zero);
            // Tween id 12 is shared with OnDestroy. Killing it stops an earlier dash so two tweens
            // never move the controller at once. The new tween's OnComplete then clears isDashing.
            DOTween.Kill(12);
            DOVirtual.Float(0, forwardDash, 0.2f, CharControllerDash).OnComplete(()=>isDashing = false).SetId(12);
        }
        
        private void CharControllerDash(float amount)
        {
            // If the tween reports 0.3 and then 0.7, this step moves 0.4, and the steps add up to
            // exactly forwardDash.
            float change = amount - dashProgress;
            dashProgress = amount;
            
            Vector3 dashAmount = transform.forward * change;
            characterController.Move(dashAmount);
        }

        private void OnLock(InputAction.CallbackContext context)
        {
            // Pressing sets the lock flag. Releasing clears it and drops the target, and
            // RotateCharacter picks a new preview on the next frame.
            if (context.performed)
            {
                activeLockInput = true;
                LockInputEvent?.Invoke(true);
            }
            else if (context.canceled)
            {
                activeLockInput = false;
                LockInputEvent?.Invoke(false);
                ChangeEnemyLock(null);
            }

        }

        /// <summary>
        ///     Sets the enemy to lock-onto.
        /// </summary>
        private void ChangeEnemyLock(Transform enemy)
        {
            // Unity's implicit bool conversion makes isLocked true only for a non-null,
            // not-destroyed transform.
            isLocked = enemy;
            lockedEnemy = enemy;
            PreviewLockEvent?.Invoke(enemy);
        }

        private void OnLook(InputAction.CallbackContext context)
        {
            // Stick aiming only. Mouse aiming happens in RotateCharacter through a screen raycast.
            if (InputManager.UsingKeyboardAndMouse) return;

            Vector2 aim = context.ReadValue<Vector2>();
            // A squared length of 0.1 is a dead zone of about 0.32 stick magnitude.
            if (!(aim.sqrMagnitude > 0.1f) || !mainCam) return;

            //Setting up the rotation in the cameras' direction
            Vector3 forward = mainCam.transform.forward;
            forward.y = 0;
            forward.Normalize();
            Vector3 right = mainCam.transform.right;
            right.y = 0;
            right.Normalize();
            Vector3 aimDir = right * aim.x + forward * aim.y;
            // This facing persists only when RotateCharacter does not overwrite it, i.e. without a
            // held lock and either without movement input or with rotateTowardsMovement off.
            if (aimDir.sqrMagnitude > 0.01f) targetRotation = Quaternion.LookRotation(aimDir);

            // While lock is held, the stick direction picks the target. Nothing in that direction
            // clears the lock, and the same target raises no event.
            if (!activeLockInput) return;
            if (!Physics.SphereCast(transform.position, data.sphereCastRadius, aimDir, out RaycastHit hit, data.detectionRange, data.attackLayerMask))
            {
                ChangeEnemyLock(null);
                return;
            }

            if (hit.transform == lockedEnemy) return;
            ChangeEnemyLock(hit.transform);
        }

        private void OnInteract(InputAction.CallbackContext context)
        {
            if (!context.ReadValueAsButton()) return;
        }

        //Dodge

        private void OnDodge(InputAction.CallbackContext context)
        {
            //Only execute dodge on press
            if (!context.ReadValueAsButton()) return;

            //Early exit if we have a cooldown active.
            if (dodgeCooldownActive || isDashing) return;
            // A dodge is refused during any dash, including an attack's forward dash.
            if (dodgeCoroutine != null) StopCoroutine(dodgeCoroutine);
            dodgeCoroutine = StartCoroutine(DodgeCoroutine());
        }

        private void StartHealthDecay()
        {
            if (healthDecayCoroutine != null) StopCoroutine(healthDecayCoroutine);
            // Removes 0.1 health every 0.05 s, about 2 health per second, so 100 health lasts
            // roughly 50 s.
            float decayRate = 0.05f;
            healthDecayCoroutine = StartCoroutine(HealthDecayCoroutine());
            
            IEnumerator HealthDecayCoroutine()
            {
                while (stats.currentHealth > 0)
                {
                    stats.currentHealth -= 0.1f;
                    yield return new WaitForSeconds(decayRate);
                }

                // The Human-to-Ghost change restarts the decay with the ghost stats. The change
                // from Ghost leads to Death, where the decay stops.
                if (stats.currentHealth <= 0)
                {
                    switch (State)
                    {
                        case PlayerStates.Human:
                            State = PlayerStates.Ghost;
                            break;
                        case PlayerStates.Ghost:
                            State = PlayerStates.Death;
                            break;
                    }
                }
            }
        }

        public event System.Action<float, Vector3> DamageEvent;
        
        /// <summary>
        /// Always pushes the player 3 units away from origin on the ground plane in 0.1 s, through
        /// the character controller so walking still adds up, but health drops only as a Ghost.
        /// </summary>
        public void TakeDamage(float amount, Vector3 origin)
        {
            //Do knockback
            Vector3 knockDirection = transform.position - origin;
            knockDirection.y = 0;
            knockDirection.Normalize();
            // Subscribers hear about every hit in any state, before the health check.
            DamageEvent?.Invoke(amount, origin);

            if (state == PlayerStates.Ghost)
            {
                stats.currentHealth -= amount;
                stats.lastDamage = amount;
                stats.DamageEvent?.Invoke();
            }
            
            // Finishes any tween targeted at this transform, including an earlier knockback,
            // before starting this one.
            transform.DOComplete();
            float knockProgress = 0;
            DOVirtual.Float(0, 3, 0.1f, distance =>
            {
                // Applies only the distance added since the last step, as CharControllerDash does,
                // so the total push is 3 units.
                characterController.Move(knockDirection * (distance - knockProgress));
                knockProgress = distance;
            }).SetTarget(transform);
        }

        public void GetMask()
        {
            // Going back to Human reapplies the human stats and restarts the decay.
            State = PlayerStates.Human;
        }

        private void OnDrawGizmos()
        {
            Color debugColor = Color.red;
            debugColor.a = 0.3f;
            Gizmos.color = debugColor;
            // The early return keeps data, which is only set in Start, from being read while no
            // attack is active.
            if (!attackCooldownActive) return;
            Gizmos.DrawSphere(attackOrigin, data.attackRadius);
        }

        IEnumerator AttackCoroutine()
        {
            // Cleared per attack, so each target can take damage once per attack but again in the
            // next one.
            attackHits.Clear();

            float[] degrees = new float[data.slashCount];
            // With slashCount 4 and attackAngle 180 from the left, deltaDegrees is 60 and
            // StartAngle is -90, giving -90, -30, 30, 90. The next attack runs 90, 30, -30, -90.
            float deltaDegrees = (data.attackAngle / (data.slashCount - 1)) * (AttackingFromLeft ? 1 : -1);
            StartAngle = (data.attackAngle / 2) * (AttackingFromLeft ? -1 : 1);
            // The flip happens before ExecuteAction, so handlers see false after a left-to-right
            // sweep. PlayerEffectsHandler turns that into a positive sword rotation.
            AttackingFromLeft = !AttackingFromLeft;

            for (int i = 0; i < degrees.Length; i++)
            {
                degrees[i] = StartAngle + deltaDegrees * i;
            }

            ExecuteAction();
            attackCooldownActive = true;

            foreach (var degree in degrees)
            {
                Vector3 dir = Quaternion.Euler(0, degree, 0) * transform.forward;
                // Each probe is centred 1 unit up and half the range out. With defaults, that is
                // 2.25 units along the slash direction with radius 1.4.
                Vector3 origin = transform.position + Vector3.up * 1f;
                attackOrigin = origin + dir * (data.attackRange / 2);
                Collider[] hits = Physics.OverlapSphere(attackOrigin, data.attackRadius, data.attackLayerMask);

                foreach (var hit in hits)
                {
                    if (attackHits.Contains(hit.transform)) continue;
                    // Skips any collider that carries a PlayerController, so the player never
                    // damages itself.
                    if (hit.TryGetComponent(out PlayerController player)) continue;
                    if (hit.TryGetComponent(out IDamageable damageable))
                    {
                        attackHits.Add(hit.transform);
                        damageable.TakeDamage(stats.attackDamage, origin);
                        SuccessfulHitEvent?.Invoke();
                        // A single hit anywhere in the sweep removes the whole post-attack
                        // cooldown.
                        currentCooldown = 0;
                    }
                }

                // With the default 0.012 s delay, four slashes take about 0.05 s.
                yield return new WaitForSeconds(data.attackDelay);
            }

            yield return new WaitForSeconds(currentCooldown);
            attackCooldownActive = false;
            // Restored only after the wait, so the zero from a hit applies to this attack alone.
            currentCooldown = storedAttackCooldown;
        }
        
        IEnumerator DodgeCoroutine()
        {
            dodgeCooldownActive = true;
            Dash(dodgeAmount);

            yield return new WaitForSeconds(dodgeDelay);
            dodgeCooldownActive = false;
            // A dodge also resets the attack cooldown to its stored value.
            currentCooldown = storedAttackCooldown;
        }

        private void OnDestroy()
        {
            // Stops a running dash tween so its callbacks do not move the controller after it is
            // destroyed.
            DOTween.Kill(12);
            attackHits.Clear();
        }

        public void ExecuteAction()
        {
            PrimaryActionEvent?.Invoke();
        }

        public event System.Action PrimaryActionEvent;

        /// <summary>
        /// Targets already damaged by the current attack.
        /// </summary>
        private readonly List<Transform> attackHits = new List<Transform>();
    }
}
