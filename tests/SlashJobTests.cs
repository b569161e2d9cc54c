/*
 * Drives the slash demo scene with scripted input and checks gameplay results: movement, facing,
 * lock-on, slashing, dodging, health drain and forms, enemy behaviour, damage, hit feedback,
 * health bars, camera rig and hit stop. Each test loads scene 0 through Play.Load, sends input and
 * wait commands as strings through Play.Do, then reads component state, private fields or settings
 * and asserts on them. The helpers build on one another: Aim turns a world point into a mouse
 * command, Swing clicks once, Hit repeats aim-and-swing until an enemy's health changes, and Kill
 * repeats Hit. Several tests change settings through Data partway through and read the effect
 * after a short wait.
 */
using System.Linq;
using Common;
using SlashDemo;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SlashJobTests
    {
        /// <summary>
        /// Expression-bodied, so the player is looked up again on every read and no reference is
        /// cached.
        /// </summary>
        static PlayerController P => Play.One<PlayerController>();
        /// <summary>
        /// The cast throws if the global data object is not a SlashSettings.
        /// </summary>
        static SlashSettings Data => (SlashSettings)GlobalManager.instance.data;
        /// <summary>
        /// Gives null when no enemy with that name exists, for example after it has been destroyed.
        /// </summary>
        static Enemy E(int n) => Play.All<Enemy>().FirstOrDefault(e => e.name == "Enemy " + n);
        /// <summary>
        /// Inactive objects are included, so deactivated cameras such as ZoomCamera can still be
        /// found; First throws when no object has the name.
        /// </summary>
        static GameObject Go(string name) =>
            Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).First(g => g.name == name);
        /// <summary>
        /// Passing true includes inactive children; First throws if no child has the name.
        /// </summary>
        static Transform Child(Component c, string name) => c.gameObject.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
        /// <summary>
        /// Only the red channel of the emission colour is read; the tests treat a value above 1 as
        /// a glow or flash.
        /// </summary>
        static float Glow(Material m) => m.GetColor("_EmissionColor").r;
        /// <summary>
        /// Horizontal distance with height ignored; for (0,5,0) and (3,0,4) it gives 5.
        /// </summary>
        static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
        static Vector3 Pos => P.transform.position;

        /// <summary>
        /// The screen point is formatted with "0", so the mouse lands on the nearest whole pixel.
        /// </summary>
        static void Aim(Vector3 world)
        {
            var s = Camera.main.WorldToScreenPoint(world);
            Play.Do($"mouse {s.x:0} {s.y:0}");
        }

        static void Swing() => Play.Do("press <Mouse>/leftButton", "wait 0.02", "release <Mouse>/leftButton");

        /// <summary>
        /// Stops when health changes, when the enemy is destroyed (Unity's bool conversion turns
        /// false), or after 200 tries, each adding a 0.03 s wait.
        /// </summary>
        static void Hit(Enemy e)
        {
            float hp = e.Stats.currentHealth;
            for (int i = 0; i < 200 && e && e.Stats.currentHealth == hp; i++)
            {
                Aim(e.transform.position);
                // Swings only within 3.3 horizontal units; farther away it just re-aims and waits
                // for the enemy to come closer.
                if (Flat(e.transform.position, Pos) < 3.3f) Swing();
                Play.Do("wait 0.03");
            }
        }

        static void Kill(Enemy e)
        {
            // At most 10 calls to Hit, stopping once health reaches zero or the enemy is gone.
            for (int i = 0; i < 10 && e && e.Stats.currentHealth > 0; i++) Hit(e);
        }

        [Fact] // camera-relative movement, acceleration, easing out, knockback adds to walking
        public void MoveHero()
        {
            Play.Load(0);
            // a is the x reached after the first 0.1 s of holding d.
            Play.Do("press <Keyboard>/d", "wait 0.1");
            float a = Pos.x;
            Play.Do("wait 0.4");
            float b = Pos.x;
            Play.Do("wait 0.1");
            // top is the distance covered in a 0.1 s window after 0.5 s; it must be more than
            // twice the first window, which shows acceleration, and at most 1.01, a top speed of
            // about 10 units per second.
            float top = Pos.x - b;
            Assert.True(top > 2 * a && top <= 1.01f, $"{a} {top}");
            Assert.Equal(0, Pos.z, 3);
            Play.Do("release <Keyboard>/d", "wait 0.1");
            float c = Pos.x;
            // c - b spans the top window plus the first 0.1 s after release, so subtracting top
            // leaves only the post-release movement.
            float early = c - b - top;
            Play.Do("wait 0.2");
            float d = Pos.x;
            Play.Do("wait 0.1");
            float late = Pos.x - d;
            Play.Do("wait 1");
            float stop = Pos.x;
            Play.Do("wait 0.1");
            // Easing out means the first window after release moves less than top speed, a later
            // window less than half as much, and after one more second the hero has stopped within
            // 1e-3.
            Assert.True(early > 0 && early < top && late > 0 && late < early / 2 && Pos.x - stop < 1e-3f, $"{top} {early} {late}");
            // With the camera yawed 90 degrees, w must move the hero along +x, which proves
            // movement is camera-relative.
            Camera.main.transform.rotation = Quaternion.Euler(55, 90, 0);
            var start = Pos;
            Play.Do("press <Keyboard>/w", "wait 0.3", "release <Keyboard>/w");
            Assert.True(Pos.x - start.x > 0.5f && Mathf.Abs(Pos.z - start.z) < 0.2f, $"{start} {Pos}");
            Play.Do("press <Keyboard>/w", "wait 0.5");
            var walking = Pos;
            // Zero damage from a point one unit toward -z only knocks the hero toward +z; the z
            // shift must be 3 within 0.01 while x still advances more than 2.2 units, so knockback
            // adds to walking.
            P.TakeDamage(0, Pos - Vector3.forward);
            Play.Do("wait 0.3", "release <Keyboard>/w");
            Assert.True(Pos.x - walking.x > 2.2f && Mathf.Abs(Pos.z - walking.z - 3) < 0.01f, $"{walking} {Pos}");
        }

        [Fact] // face the mouse point (not too close), the movement, or the right stick
        public void FaceDirection()
        {
            Play.Load(0);
            Aim(new Vector3(5, 0, 0));
            Play.Do("wait 0.3");
            Assert.True(P.transform.forward.x > 0.99f, P.transform.forward.ToString());
            // This point lies 0.4 units from the origin, where the hero is expected to stand; the
            // test treats it as too close, so facing must stay +x.
            Aim(new Vector3(0, 0, 0.4f));
            Play.Do("wait 0.3");
            Assert.True(P.transform.forward.x > 0.99f, P.transform.forward.ToString());
            // With rotateTowardsMovement on, walking along +z turns the hero that way.
            Data.rotateTowardsMovement = true;
            Play.Do("press <Keyboard>/w", "wait 0.3", "release <Keyboard>/w");
            Assert.True(P.transform.forward.z > 0.99f, P.transform.forward.ToString());
            // Right stick pushed to the left must turn the hero to face -x.
            Play.Do("stick <Gamepad>/rightStick -1 0", "wait 0.3");
            Assert.True(P.transform.forward.x < -0.99f, P.transform.forward.ToString());
            Data.rotateTowardsMovement = false;
            Aim(Pos + new Vector3(0, 0, 5));
            Play.Do("wait 0.3");
            Assert.True(P.transform.forward.z > 0.99f, P.transform.forward.ToString());
        }

        [Fact] // preview marker, lock held (marker, sound, zoom, group weight, facing), release clears, a re-lock inside the hiding fade keeps the marker
        public void LockOn()
        {
            Play.Load(0);
            Aim(new Vector3(1.5f, 0, 6));
            Play.Do("wait 0.3");
            var preview = Go("Preview Marker").GetComponent<CanvasGroup>();
            var mark = Go("Lock Marker").GetComponent<CanvasGroup>();
            // Index 1 of the target group is the entry the lock should fill with the enemy at full
            // weight.
            var group = Play.One<CinemachineTargetGroup>().Targets[1];
            var zoom = Go("ZoomCamera");
            // Before any button is pressed, aiming near enemy 1 already stores it in lockedEnemy,
            // with only the preview marker showing.
            Assert.Equal(E(1).transform, Play.Field<Transform>(P, "lockedEnemy"));
            Assert.Equal((1f, 0f), (preview.alpha, mark.alpha));
            Play.Do("press <Mouse>/rightButton", "wait 0.1");
            // Aim moves away from the enemy while the lock is held, yet the hero must keep facing
            // the enemy.
            Aim(new Vector3(5, 0, 0));
            Play.Do("wait 0.3");
            var toEnemy = (E(1).transform.position - Pos).normalized;
            Assert.Equal((0f, 1f), (preview.alpha, mark.alpha));
            Assert.True(zoom.activeSelf && group.Object == E(1).transform && group.Weight > 0.95f);
            Assert.True(Vector3.Dot(P.transform.forward, toEnemy) > 0.99f, P.transform.forward.ToString());
            // The lock sound must play exactly once.
            Assert.Equal(1, Go("LockMarkers").GetComponent<AudioSource>().playCount);
            Play.Do("release <Mouse>/rightButton", "wait 0.3");
            Assert.True(mark.alpha == 0 && !zoom.activeSelf && group.Weight < 0.05f && !Play.Field<Transform>(P, "lockedEnemy"));
            // The gamepad path locks with the left trigger held and the right stick pushed up.
            Play.Do("press <Gamepad>/leftTrigger", "stick <Gamepad>/rightStick 0 1", "wait 0.2");
            Assert.Equal((E(1).transform, 1f), (Play.Field<Transform>(P, "lockedEnemy"), mark.alpha));
            // The stick is down for only 0.03 s before the re-lock, which falls inside the hiding
            // fade, so the marker must still be fully shown.
            Play.Do("stick <Gamepad>/rightStick 0 -1", "wait 0.03", "stick <Gamepad>/rightStick 0 1", "wait 0.3");
            Assert.Equal((E(1).transform, 1f), (Play.Field<Transform>(P, "lockedEnemy"), mark.alpha));
        }

        [Fact] // sweep hits each enemy once, forward dash, alternating sides, Attack trigger, cooldown
        public void Slash()
        {
            Play.Load(0);
            var anim = Go("Model").GetComponent<Animator>();
            Aim(new Vector3(0, 0, 5));
            // The 3.5 s wait gives enemy 1 time to come within reach.
            Play.Do("wait 3.5");
            Swing();
            Play.Do("wait 0.15");
            // Each slash takes one point; the first comes from the right and the second from the
            // left, each firing one Attack trigger.
            Assert.Equal(2, E(1).Stats.currentHealth);
            Assert.False(P.AttackingFromLeft);
            Swing();
            Play.Do("wait 0.15");
            Assert.Equal(1, E(1).Stats.currentHealth);
            Assert.True(P.AttackingFromLeft);
            Assert.Equal(2, anim.triggerCount);
            // Facing away, two swings are sent back to back; only one may fire, so the trigger
            // count rises to 3, the side flips once back to false, and the enemy behind is
            // untouched.
            Aim(Pos + new Vector3(0, 0, -5));
            Play.Do("wait 0.3");
            var after = Pos;
            Swing();
            Swing();
            Play.Do("wait 0.2");
            Assert.Equal((1f, 3, false), (E(1).Stats.currentHealth, anim.triggerCount, P.AttackingFromLeft));
            // That one slash dashes the hero about 1.8 units forward.
            Assert.Equal(1.8f, Flat(after, Pos), 1);
        }

        [Fact] // dodge along the facing, none before dodgeDelay
        public void Dodge()
        {
            Play.Load(0);
            Aim(new Vector3(20, 0, 0));
            // Holding space for 0.3 s while facing +x carries the hero to about x = 4.
            Play.Do("wait 0.3", "press <Keyboard>/space", "wait 0.3", "release <Keyboard>/space");
            Assert.Equal(4, Pos.x, 1);
            // A second dodge right away is refused, as it comes before dodgeDelay ends.
            Play.Do("press <Keyboard>/space", "wait 0.2", "release <Keyboard>/space");
            Assert.Equal(4, Pos.x, 1);
            // After 0.2 s more, 0.7 s after the first dodge began, a dodge is allowed again,
            // reaching about x = 8.
            Play.Do("wait 0.2", "press <Keyboard>/space", "wait 0.3", "release <Keyboard>/space");
            Assert.Equal(8, Pos.x, 1);
        }

        [Fact] // drain ~2/s, Human -> Ghost -> Death, only a Ghost loses health to hits, knockback, mask makes Human
        public void DrainFormsMasks()
        {
            Play.Load(0);
            int hits = 0;
            // Counts every damage event the player raises, including those that cost no health.
            P.DamageEvent += (a, o) => hits++;
            Play.Do("wait 4.6");
            Assert.Equal(1, hits);
            Assert.True(Pos.z < -2.9f, Pos.ToString());
            // Health must equal 100 minus 2 per second, rounded to whole units, so the enemy hit
            // took nothing from a Human; at 4.6 s that is about 91.
            Assert.Equal(100 - 2 * Time.time, P.Stats.currentHealth, 0);
            while (P.State == PlayerStates.Human && Time.time < 60) Play.Do("wait 0.05");
            // Reaching Ghost only after 49 s matches draining all 100 points at 2 per second, even
            // though more than three hits landed.
            Assert.True(hits > 3 && Time.time > 49, $"{hits} {Time.time}");
            Assert.Equal((PlayerStates.Ghost, 50f), (P.State, P.Stats.maxHealth));
            Assert.InRange(P.Stats.currentHealth, 49, 50);
            float ghost = Time.time;
            while (P.State == PlayerStates.Ghost && Time.time < 90) Play.Do("wait 0.05");
            // The Ghost must die within 20 s of the change.
            Assert.True(P.State == PlayerStates.Death && Time.time - ghost < 20, $"{Time.time - ghost}");
            // The nearest enemy is killed so that it drops a mask to collect.
            var near = Play.All<Enemy>().OrderBy(e => Flat(e.transform.position, Pos)).First();
            Kill(near);
            // A Mask with no Enemy on the same object is a dropped one; the loop dodges toward it
            // until none is left, or 100 tries pass.
            for (int i = 0; i < 100 && Play.All<Mask>().FirstOrDefault(m => !m.GetComponent<Enemy>()) is { } mask; i++)
            {
                // The camera follows the hero, as the game's camera rig does, so the aim stays on screen.
                Camera.main.transform.position = Pos + new Vector3(0, 20, -14);
                Aim(mask.transform.position);
                Play.Do("press <Keyboard>/space", "wait 0.05", "release <Keyboard>/space", "wait 0.05");
            }
            Assert.Equal((PlayerStates.Human, 100f), (P.State, P.Stats.maxHealth));
            // Picking up the mask makes the hero Human again with 100 max health and nearly full
            // health.
            Assert.True(P.Stats.currentHealth > 95);
        }

        [Fact] // chase, wind up with a flash, dash and hit the hero; a killed enemy drops its mask
        public void Enemies()
        {
            Play.Load(0);
            var e = E(1);
            var model = Go("ChibiMan").GetComponent<Renderer>().material;
            int hits = 0;
            P.DamageEvent += (a, o) => hits++;
            Play.Do("wait 2");
            Assert.Equal(EnemyStates.Chase, e.State);
            // After 2 s enemy 1 is chasing and has closed to between z = 6 and 8.
            Assert.InRange(e.transform.position.z, 6, 8);
            while (e.State == EnemyStates.Chase) Play.Do("wait 0.02");
            Play.Do("wait 0.2");
            // 0.2 s into the wind-up the model flashes and the hero has not been hit yet; 0.8 s
            // later exactly one hit landed and the enemy dashed past to z < 1.
            Assert.True(model.GetColor("_EmissionColor").r > 1, model.GetColor("_EmissionColor").ToString());
            Assert.Equal(0, hits);
            Play.Do("wait 0.8");
            Assert.Equal(1, hits);
            Assert.True(e.transform.position.z < 1, e.transform.position.ToString());
            // With no forward dash, the hero stays in place while swinging at the enemy.
            Data.attackForwardDash = 0;
            Aim(new Vector3(0, 0, 5));
            Play.Do("wait 0.5");
            Mask drop = null;
            for (int i = 0; i < 300 && e; i++)
            {
                Hit(e);
                // ??= keeps the first dropped mask found, so later passes cannot replace it.
                drop ??= Play.All<Mask>().FirstOrDefault(m => !m.GetComponent<Enemy>());
            }
            Assert.NotNull(drop);
            // The dropped mask carries 3 max health and 10 attack damage.
            Assert.Equal((3f, 10f), (drop.StatValues.maxHealth, drop.StatValues.attackDamage));
        }

        [Fact] // health falls by the damage, knockback away, death shrinks and destroys
        public void DamageAndDeath()
        {
            Play.Load(0);
            var e = E(1);
            Hit(e);
            var at = e.transform.position;
            Assert.Equal(2, e.Stats.currentHealth);
            Play.Do("wait 0.1");
            // Within 0.1 s of the hit the enemy must be at least one unit farther away
            // horizontally.
            Assert.True(Flat(e.transform.position, Pos) - Flat(at, Pos) > 1, $"{at} {e.transform.position}");
            Hit(e);
            Assert.Equal(1, e.Stats.currentHealth);
            Hit(e);
            Assert.Equal(0, e.Stats.currentHealth);
            Assert.Equal(EnemyStates.Death, e.State);
            // Right after the killing hit the enemy is partly shrunk, then 0.15 s later it is
            // destroyed.
            Assert.InRange(e.transform.localScale.x, 0.01f, 0.9f);
            Play.Do("wait 0.15");
            Assert.True(!e);
        }

        [Fact] // hit feedback (particle, blink, shake, lean, sound), death particle, swing feedback, sword blink
        public void HitAndSwingFeedback()
        {
            Play.Load(0);
            Data.attackForwardDash = 0;
            var pivot = Go("SwordPivot").transform;
            var sword = Go("Sword").GetComponent<Renderer>().material;
            var slash = Go("SlashParticle").GetComponent<ParticleSystem>();
            var trail = Go("Trail").GetComponent<ParticleSystem>();
            Aim(new Vector3(0, 0, 5));
            Play.Do("wait 0.5");
            Swing();
            // Swinging at once changes the pivot scale, starts the slash and trail particles, and
            // plays the effects sound once.
            Assert.True(pivot.localScale.x != 1 && slash.isPlaying && trail.isPlaying);
            Assert.Equal(1, Go("Effects").GetComponent<AudioSource>().playCount);
            Play.Do("wait 0.3");
            // 0.3 s later the pivot has turned to 90 degrees, the trail has stopped and the sword
            // does not glow.
            Assert.Equal(90, pivot.localEulerAngles.y, 0);
            Assert.False(trail.isPlaying);
            Assert.Equal(0, Glow(sword));
            var e = E(1);
            var body = Child(e, "Body");
            var spark = e.GetComponentInChildren<ParticleSystem>();
            Play.Do("wait 2.7");
            Swing();
            Assert.Equal(1, spark.playCount);
            // The spark is placed within 2 units of the hero while the enemy's centre is over 3
            // units away, so it sits at the hit point rather than on the enemy.
            Assert.True(Flat(spark.transform.position, Pos) < 2 && Flat(e.transform.position, Pos) > 3, spark.transform.position.ToString());
            Play.Do("wait 0.1");
            Assert.True(Glow(Child(e, "ChibiMan").GetComponent<Renderer>().material) > 1 && Glow(sword) > 1);
            // The hit makes the enemy body squash and lean, and plays its sound once.
            Assert.True(body.localScale != Vector3.one && Quaternion.Angle(body.localRotation, Quaternion.identity) > 1);
            Assert.Equal(1, body.GetComponent<AudioSource>().playCount);
            // With enemyHitParticle off the spark count stays at 1, while the death particle still
            // appears at height 1 near where the enemy stood.
            Data.enemyHitParticle = false;
            var at = e.transform.position;
            Kill(e);
            Assert.Equal(1, spark.playCount);
            var death = Play.All<ParticleSystem>().Single(p => p.name == "DeathParticle(Clone)").transform.position;
            Assert.True(Mathf.Abs(death.y - 1) < 0.01f && Flat(death, at) < 2, $"{death} {at}");
        }

        [Fact] // a bar per Stats over its target, hidden until hit, fill and trail shrink, fade, hidden by setting, removed on death, shown again back in front of the camera
        public void HealthBars()
        {
            Play.Load(0);
            Play.Do("wait 0.1");
            var bars = Play.All<HealthBar>();
            var targets = bars.Select(b => Play.Field<Transform>(b, "target")).ToList();
            // Each Stats object has exactly one bar targeting it, matched by sorting both lists by
            // name.
            Assert.Equal(Play.All<Stats>().Select(s => s.transform).OrderBy(t => t.name), targets.OrderBy(t => t.name));
            foreach (var b in bars)
            {
                var lift = Play.Field<Vector2>(b, "offset");
                var over = Camera.main.WorldToScreenPoint(Play.Field<Transform>(b, "target").position + (Vector3)lift);
                // Each bar sits within one pixel of its target's screen point lifted by offset,
                // and starts hidden.
                Assert.True(lift.y >= 2.5f && ((Vector2)b.transform.position - (Vector2)over).magnitude < 1, $"{b.transform.position} {over}");
                Assert.Equal(0, b.GetComponent<CanvasGroup>().alpha);
            }
            var e = E(1);
            var bar = bars[targets.IndexOf(e.transform)];
            var fill = (RectTransform)Child(bar, "Fill");
            var trail = (RectTransform)Child(bar, "Delayed");
            Hit(e);
            Play.Do("wait 0.2");
            Assert.Equal(1, bar.GetComponent<CanvasGroup>().alpha);
            // After one of three points is lost the fill is 200/3, about 66.7 wide, while the
            // delayed bar is still above 90 and only catches up by 0.7 s.
            Assert.Equal(200 / 3f, fill.sizeDelta.x, 1);
            Assert.True(trail.sizeDelta.x > 90);
            Play.Do("wait 0.5");
            Assert.Equal(200 / 3f, trail.sizeDelta.x, 1);
            var view = Camera.main.transform.rotation;
            // Yawing the camera 180 degrees puts the enemy behind it, which must hide the bar
            // until the view is restored.
            Camera.main.transform.rotation = Quaternion.Euler(0, 180, 0);
            Play.Do("wait 0.05");
            Assert.Equal(0, bar.GetComponent<CanvasGroup>().alpha);
            Camera.main.transform.rotation = view;
            Play.Do("wait 0.05");
            Assert.Equal(1, bar.GetComponent<CanvasGroup>().alpha);
            // Two seconds without a hit fades the bar out.
            Play.Do("wait 2");
            Assert.Equal(0, bar.GetComponent<CanvasGroup>().alpha);
            var all = Go("HealthBars").GetComponent<CanvasGroup>();
            Data.enemyHealthBar = false;
            Play.Do("wait 0.05");
            Assert.Equal(0, all.alpha);
            Data.enemyHealthBar = true;
            Play.Do("wait 0.05");
            Assert.Equal(1, all.alpha);
            Kill(e);
            Play.Do("wait 0.2");
            // The killed enemy's bar is destroyed, leaving three.
            Assert.True(!bar && Play.All<HealthBar>().Length == 3);
        }

        [Fact] // composer distances, impulse listeners and active camera follow the settings
        public void CameraRig()
        {
            Play.Load(0);
            var locked = Go("LockedCamera");
            var dolly = Go("DollyCamera");
            // By default neither the locked nor the dolly camera is active.
            Assert.False(locked.activeSelf || dolly.activeSelf);
            Data.cameraDistance = 40;
            Data.lockCameraDistance = 12;
            Data.cameraShake = false;
            // cameraType 2 turns on LockedCamera and 3 turns on DollyCamera; cameraShake enables
            // or disables every impulse listener.
            Data.cameraType = 2;
            Play.Do("wait 0.05");
            Assert.Equal(40, Go("DefaultCamera").GetComponent<CinemachinePositionComposer>().CameraDistance);
            Assert.Equal(12, locked.GetComponent<CinemachinePositionComposer>().CameraDistance);
            Assert.All(Play.All<CinemachineImpulseListener>(), l => Assert.False(l.enabled));
            Assert.True(locked.activeSelf && !dolly.activeSelf);
            Data.cameraType = 3;
            Data.cameraShake = true;
            Play.Do("wait 0.05");
            Assert.True(!locked.activeSelf && dolly.activeSelf);
            Assert.All(Play.All<CinemachineImpulseListener>(), l => Assert.True(l.enabled));
        }

        [Fact] // hit stop for hitStopInterval of real time, impulse along the hit, impulse on action when shakeOnAction, a scene load during a freeze restores time
        public void HitStopAndShake()
        {
            Play.Load(0);
            var gm = GlobalManager.instance;
            var source = Play.One<CinemachineImpulseSource>();
            Data.attackForwardDash = 0;
            Aim(new Vector3(0, 0, -5));
            Play.Do("wait 0.3");
            Swing();
            // A swing that hits nothing sends no impulse until shakeOnAction is turned on.
            Assert.Equal(0, source.ImpulseCount);
            gm.shakeOnAction = true;
            Play.Do("wait 0.3");
            Swing();
            Assert.Equal(1, source.ImpulseCount);
            gm.shakeOnAction = false;
            while (Time.timeScale == 1 && Time.time < 8) Play.Do("wait 0.016");
            float frozen = Time.unscaledTime;
            Assert.Equal((0f, 2), (Time.timeScale, source.ImpulseCount));
            // Rotated into world space, the impulse points 0.4 along -z, the direction of the hit.
            var push = Camera.main.transform.rotation * source.LastVelocity;
            Assert.True(Vector3.Distance(push, new Vector3(0, 0, -0.4f)) < 0.01f, push.ToString());
            while (Time.timeScale == 0 && Time.unscaledTime < frozen + 1) Play.Do("wait 0.016");
            Assert.Equal(1, Time.timeScale);
            // The freeze lasts about 0.05 s of real time.
            Assert.Equal(0.05f, Time.unscaledTime - frozen, 2);
            Play.Do("wait 0.2");
            P.TakeDamage(0, Pos + Vector3.forward);
            Assert.Equal(0, Time.timeScale);
            // Loading a scene while TakeDamage holds time at zero must still leave timeScale at 1
            // afterwards.
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0, UnityEngine.SceneManagement.LoadSceneMode.Single);
            Play.Do("wait 0.1");
            Assert.Equal(1, Time.timeScale);
        }
    }
}
