/*
 * Drives a melee enemy through a small state machine. It chases the Player-tagged object with a
 * NavMeshAgent and switches to attacking when the player detector reports the player nearby. An
 * attack is a coroutine with several steps: a wind-up turning toward the target, a DOTween-driven
 * dash through the CharacterController, and one sphere overlap that damages non-enemy IDamageable
 * hits. It then waits out a cooldown before repeating or going back to chase. Stats are loaded
 * from the attached Mask in Start. Damage pushes the enemy back, and death spawns a mask pick-up
 * carrying this enemy's mask values.
 */
using Common;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace SlashDemo
{
    /// <summary>
    /// Start reads Stats and Mask without checks, hence they are required; NavMeshAgent and
    /// CharacterController are fetched but not required.
    /// </summary>
    [RequireComponent(typeof(Stats))]
    [RequireComponent(typeof(Mask))]
    public class Enemy : MonoBehaviour, IDamageable
    {
        [Header("Behavior")]
        private Stats stats;
        private Mask mask;
        private NavMeshAgent agent;
        private CharacterController characterController;
        private GameObject target;
        public Mask Mask { get => mask; set => mask = value; }
        public Stats Stats { get => stats; set => stats = value; }
        /// <summary>
        /// Last push-back direction, kept only for the gizmo line.
        /// </summary>
        private Vector3 debugDir;
        [SerializeField] private EnemyType type;
        [SerializeField] private GameObject chibiMan;
        [SerializeField] private GameObject chibiWoman;
        [SerializeField] private EnemyStates state;
        [SerializeField] private PlayerDetector playerDetector;
        [SerializeField] private Animator enemyAnim;
        public EnemyStates State { get => state; set => state = value; }

        [Header("Attacking")]
        private float dashProgress;
        private bool isDashing;
        private Coroutine attackCoroutine;
        private Vector3 attackOrigin;
        private bool attackCooldownActive;
        [SerializeField] private float attackRange;
        [SerializeField] private float attackRadius;
        [SerializeField] private float attackDelay;
        [SerializeField] private float attackCooldown;
        /// <summary>
        /// Restored into attackCooldown after every attack, because a landed hit sets
        /// attackCooldown to zero.
        /// </summary>
        [SerializeField] private float storedAttackCooldown;
        [SerializeField] private float attackForwardDash;
        [SerializeField] private LayerMask attackLayerMask;
        /// <summary>
        /// Transforms already damaged by the current swing, so a body with several colliders is hit
        /// once.
        /// </summary>
        private readonly List<Transform> attackHits = new();

        [Header("Parameters")]
        [SerializeField] private float pushBackForce = 1.5f;
        [SerializeField] private GameObject maskPickUpPrefab;

        public event Action<float, Vector3> DamageEvent;
        public event Action<float> AttackStartUp;

        /// <summary>
        /// Runs in the editor on inspector changes, so the shown model and animator follow the type
        /// field.
        /// </summary>
        private void OnValidate()
        {
            SetEnemyType(type);
        }

        void Start()
        {
            mask = GetComponent<Mask>();
            stats = GetComponent<Stats>();
            agent = GetComponent<NavMeshAgent>();
            characterController = GetComponent<CharacterController>();
            target = GameObject.FindWithTag("Player");
            stats.DeathEvent += DeathEvent;
            stats.SetStatsValue(mask.StatValues);
        }

        void Update()
        {
            // Idle never lasts past one frame: it goes to Attacking if the player is near, else to
            // Chase. Death does nothing, so a dead enemy stops acting.
            switch (State)
            {
                case EnemyStates.Idle:
                    if (playerDetector.PlayerNearby)
                    {
                        State = EnemyStates.Attacking;
                    }
                    else if (!playerDetector.PlayerNearby)
                    {
                        State = EnemyStates.Chase;
                    }
                    if (enemyAnim)
                    {
                        enemyAnim.SetBool("Moving", true);
                    }
                    break;
                case EnemyStates.Chase:
                    ChasePlayer();
                    if (playerDetector.PlayerNearby)
                    {
                        State = EnemyStates.Attacking;
                    }
                    if (enemyAnim)
                    {
                        enemyAnim.SetBool("Moving", true);
                    }
                    break;
                // Attack is called every frame in this state but returns at once while an attack
                // is in progress.
                case EnemyStates.Attacking:
                    Attack();
                    break;
                case EnemyStates.Death:
                    break;
            }
        }

        /// <summary>
        /// Types other than Man and Woman leave the models and animator unchanged.
        /// </summary>
        public void SetEnemyType(EnemyType newType)
        {
            switch (newType)
            {
                case EnemyType.Man:
                    chibiMan.SetActive(true);
                    chibiWoman.SetActive(false);
                    enemyAnim = chibiMan.GetComponent<Animator>();
                    break;
                case EnemyType.Woman:
                    chibiMan.SetActive(false);
                    chibiWoman.SetActive(true);
                    enemyAnim = chibiWoman.GetComponent<Animator>();
                    break;
            }
        }

        public void ChasePlayer()
        {
            if (target)
            {
                agent.SetDestination(target.transform.position);
            }
        }

        private void Attack()
        {
            // The flag is set when the coroutine starts and cleared only after the cooldown wait,
            // so it spans the whole attack.
            if (attackCooldownActive)
            {
                return;
            }
            if (attackCoroutine != null)
            {
                StopCoroutine(attackCoroutine);
            }
            attackCoroutine = StartCoroutine(Attacking());

            IEnumerator Attacking()
            {
                attackHits.Clear();
                attackCooldownActive = true;
                if (enemyAnim)
                {
                    enemyAnim.SetBool("Moving", false);
                }
                AttackStartUp(attackDelay);
                float delayTimer = attackDelay;
                // Each step subtracts one frame's deltaTime and turns at most 0.75 degrees toward
                // the target, so the total turn is bounded by 0.75 degrees times the step count.
                while (delayTimer > 0)
                {
                    delayTimer -= Time.deltaTime;
                    var lookRot = Quaternion.LookRotation((target.transform.position - transform.position).normalized);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRot, 0.75f);
                    yield return new WaitForSeconds(Time.deltaTime);
                }
                // An extra fixed 0.15 s pause between the wind-up and the strike.
                yield return new WaitForSeconds(0.15f);
                Dash();
                if (enemyAnim)
                {
                    enemyAnim.SetTrigger("Attack");
                }
                // Multiplying by the identity rotation leaves forward unchanged. With attackRange
                // 2 the hit sphere sits 1 unit ahead of a point 1 unit above the pivot.
                Vector3 orientation = Quaternion.identity * transform.forward;
                Vector3 center = transform.position + (Vector3.up * 1);
                attackOrigin = center + orientation * attackRange / 2;
                // The overlap runs once, right after the dash tween is started, so it tests the
                // position at dash start.
                var hits = Physics.OverlapSphere(attackOrigin, attackRadius, attackLayerMask);
                foreach (var hit in hits)
                {
                    // Skips transforms already hit, any other Enemy, and colliders without
                    // IDamageable.
                    if (attackHits.Contains(hit.transform) || hit.TryGetComponent(out Enemy enemy) || !hit.TryGetComponent(out IDamageable d))
                    {
                        continue;
                    }
                    attackHits.Add(hit.transform);
                    d.TakeDamage(stats.attackDamage, center);
                    // Any landed hit removes the wait, so the next attack can follow immediately.
                    attackCooldown = 0f;
                }

                yield return new WaitForSeconds(attackCooldown);
                attackCooldownActive = false;
                attackCooldown = storedAttackCooldown;

                // A chained attack starts directly from here; otherwise the state falls back to
                // Chase.
                if (playerDetector.PlayerNearby)
                {
                    Attack();
                }
                else
                {
                    State = EnemyStates.Chase;
                }
            }
        }

        /// <summary>
        /// The dash tween's id is this enemy, so a new dash stops only this enemy's running dash,
        /// not another enemy's or the player's dash tween (id 12).
        /// </summary>
        private void Dash()
        {
            // Reset so that CharControllerDash measures its steps from zero.
            dashProgress = 0f;
            isDashing = true;
            characterController.Move(Vector3.zero);
            DOTween.Kill(this);
            // Tweens from 0 to attackForwardDash over 0.2 s, feeding each value to
            // CharControllerDash.
            DOVirtual.Float(0, attackForwardDash, 0.2f, CharControllerDash).OnComplete(() =>
            {
                isDashing = false;
            }).SetId(this);
        }

        /// <summary>
        /// Turns the tween's running total into per-update moves. Values 0.3 then 0.8 move 0.3 then
        /// 0.5, summing to attackForwardDash.
        /// </summary>
        private void CharControllerDash(float amount)
        {
            var change = amount - dashProgress;
            dashProgress = amount;
            Vector3 moveAmount = transform.forward * change;
            characterController.Move(moveAmount);
        }

        public void TakeDamage(float amount, Vector3 origin)
        {
            // Horizontal direction from the hit origin to this enemy. An origin straight above
            // gives a zero vector, so no push.
            Vector3 dir = (transform.position - origin);
            dir.y = 0;
            dir.Normalize();
            debugDir = dir;
            DamageEvent?.Invoke(amount, origin);
            // Finishes any running transform tween, such as a previous push, so the new push
            // starts from its end point.
            transform.DOComplete();
            stats.ApplyDamage(amount);
            // Pushes pushBackForce units (1.5 by default) along the flattened direction over 0.1
            // s.
            transform.DOMove(transform.position + dir * pushBackForce, 0.1f);
        }

        private void DeathEvent()
        {
            // Death stops all Update behaviour.
            State = EnemyStates.Death;
            var obj = Instantiate(maskPickUpPrefab, transform.position + (Vector3.up * 1.3f), Quaternion.identity);
            // This local mask is the pick-up's; this.mask is the enemy's own, whose values are
            // copied over. A prefab without Mask gets nothing.
            if (!obj.TryGetComponent(out Mask mask))
            {
                return;
            }
            mask.SetMaskValues(this.mask);
        }

        private void OnDestroy()
        {
            transform.DOComplete();
            // Lets the lock UI hide its markers if they point at this enemy.
            if(FindAnyObjectByType<InterfaceController>())
            {
                FindAnyObjectByType<InterfaceController>().TryClearTarget(transform);
            }
            stats.DeathEvent -= DeathEvent;
        }

        /// <summary>
        /// Shows the last push direction and the last attack sphere in the editor.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position, transform.position + debugDir * pushBackForce);

            Gizmos.DrawWireSphere(attackOrigin, attackRadius);
        }
    }
}
