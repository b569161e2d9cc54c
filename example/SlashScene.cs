// Example host (plain stand-in for the Unity editor's scenes): scene 0, the Slash demo arena.
using System.Collections.Generic;
using Common;
using Common.SettingsUI;
using SlashDemo;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using static Example.Shared;

namespace Example
{
    static class SlashScene
    {
        /// <summary>
        /// Builds the arena in dependency order: the value Systems(data) returns is kept as the
        /// parent for the lock-on layer and the menu, the camera rig and target group exist before
        /// the PlayerController that receives them, and that controller exists before the
        /// InterfaceController that points at it.
        /// </summary>
        public static void Build()
        {
            var data = Settings<SlashSettings>("SlashDemo/SlashSettings.asset.json");
            var canvas = Systems(data);

            // The -0.5 offset is half the box height of 1, so the top face lies at y = 0, the
            // height given to the player and enemies; the 60 by 60 size spans -30 to 30, which
            // contains the enemy spawns at z 12 to 15.
            var ground = Go("Ground", null, new Vector3(0, -0.5f, 0));
            Add<BoxCollider>(ground, "size", new Vector3(60, 1, 60));
            Model(ground, new Color(0.35f, 0.45f, 0.3f));
            // Pitched 55 degrees down from a height of 20, the view's centre meets the ground
            // about 20 / tan 55° ≈ 20 / 1.43 ≈ 14 units ahead, which from z = -14 is the origin
            // where the player starts.
            var cam = Go("Main Camera", null, new Vector3(0, 20, -14));
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(55, 0, 0);
            Add<Camera>(cam, "fieldOfView", 50f);
            var ambience = Go("Ambience");
            Add<AudioSource>(ambience, "resource", Sound("Ambient Wind"));
            Add<AudioSettingsActivator>(ambience, "fieldName", "ambientSound");

            var rig = Go("CameraRig");
            // Local helper for the virtual cameras under the rig: only calls with composer set to
            // true add a CinemachinePositionComposer, so the dolly camera gets none, and every
            // camera made here gets an impulse listener before the CinemachineCamera that is
            // returned.
            CinemachineCamera VCam(string n, bool composer)
            {
                var g = Go(n, rig.transform);
                if (composer)
                    Add<CinemachinePositionComposer>(g, "CameraDistance", 30f);
                Add<CinemachineImpulseListener>(g);
                return Add<CinemachineCamera>(g);
            }
            var main = VCam("DefaultCamera", true);
            var locked = VCam("LockedCamera", true);
            var dolly = VCam("DollyCamera", false);
            // The zoom camera is built by hand with neither composer nor listener, and it starts
            // inactive; PlayerController is handed this GameObject rather than its camera
            // component.
            var zoom = Go("ZoomCamera", rig.transform);
            Add<CinemachineCamera>(zoom);
            zoom.SetActive(false);
            // Both composers are fetched from cameras that VCam built with composer set to true;
            // the same GetComponent call on the dolly camera would find nothing, so it is passed
            // only as a camera.
            Add<CameraController>(rig, "positionComposer", main.GetComponent<CinemachinePositionComposer>(), "lockedCamera", locked,
                "lockedCameraComposer", locked.GetComponent<CinemachinePositionComposer>(), "dollyCamera", dolly,
                "closeCameraValue", 20f, "farCameraValue", 30f);
            var group = Add<CinemachineTargetGroup>(Go("TargetGroup"));

            var player = Go("Player", null, Vector3.zero, 6);
            player.tag = "Player";
            Add<CharacterController>(player, "center", new Vector3(0, 1, 0));
            // Stats starts with the same 100 health and 1 damage as humanStats, which matches the
            // Human state handed to PlayerController below; ghostStats keeps the damage at 1 but
            // halves the health to 50.
            var stats = Add<Stats>(player, "maxHealth", 100f, "attackDamage", 1f);
            Add<StatsOffset>(player, "offset", new Vector2(0, 3));
            var body = Go("Model", player.transform, Vector3.up);
            Model(body, new Color(0.2f, 0.4f, 0.9f));
            var anim = Add<Animator>(body);
            // PlayerEffectsHandler gets this pivot, placed 1 unit up, rather than the blade; the
            // blade sits 1 unit ahead of the pivot and the trail a further 0.8 along the blade, so
            // both follow any turn of the pivot.
            var pivot = Go("SwordPivot", player.transform, Vector3.up);
            var sword = Go("Sword", pivot.transform, new Vector3(0, 0, 1));
            Model(sword, new Color(0.75f, 0.75f, 0.8f));
            var trail = Go("Trail", sword.transform, new Vector3(0, 0, 0.8f));
            var trailFx = Add<ParticleSystem>(trail);
            Add<SettingsActivator>(trail, "fieldName", "enableSlashTrail");
            var slash = Add<ParticleSystem>(Go("SlashParticle", player.transform, new Vector3(0, 1, 0.5f)));
            var fx = Go("Effects", player.transform);
            var swing = Add<AudioSource>(fx, "resource", Sound("Sword Swing"));
            Add<AudioSettingsActivator>(fx, "fieldName", "swordSwingSound");
            Add<PlayerEffectsHandler>(fx, "swordPivot", pivot.transform, "swordRenderer", sword.GetComponent<Renderer>(), "slashParticle", slash,
                "trailParticle", trailFx, "slashSource", swing, "swordEmissionColor", new Color(4, 4, 4), "swordAlbedoColor", new Color(1, 0.95f, 0.7f));
            var pc = Add<PlayerController>(player, "stats", stats, "humanStats", new StatValues { maxHealth = 100, attackDamage = 1 },
                "ghostStats", new StatValues { maxHealth = 50, attackDamage = 1 }, "state", PlayerStates.Human, "dodgeAmount", 4f, "dodgeDelay", 0.6f,
                "targetGroup", group, "zoomCamera", zoom, "interactionObject", Go("InteractionPoint", player.transform, new Vector3(0, 1, 1.5f)),
                "playerAnim", anim);
            // Set only once the player exists, because the first target needs its transform; the
            // second entry has no object and weight 0, so at the start only the player carries
            // weight in the group.
            group.Targets = new List<CinemachineTargetGroup.Target>
            {
                new() { Object = player.transform, Weight = 1, Radius = 1 }, new() { Object = null, Weight = 0, Radius = 1 }
            };

            // One pickup and one death effect are shared by all three enemies, which also share
            // the 2.5 argument and differ only in name, position and EnemyType.
            var (pickup, deathFx) = EnemyPrefabs();
            AddEnemy("Enemy 1", new Vector3(0, 0, 12), EnemyType.Man, 2.5f, pickup, deathFx);
            AddEnemy("Enemy 2", new Vector3(-8, 0, 13), EnemyType.Woman, 2.5f, pickup, deathFx);
            AddEnemy("Enemy 3", new Vector3(8, 0, 15), EnemyType.Man, 2.5f, pickup, deathFx);

            var lockUi = Ui("LockMarkers", canvas, 960, 540, 1920, 1080);
            // Each marker passes its own name to Icon, so "Preview Marker" and "Lock Marker" also
            // serve as icon keys; both begin with alpha 0, and the returned RectTransforms become
            // previewRect and lockRect.
            RectTransform Marker(string n, float size)
            {
                var m = Ui(n, lockUi.transform, 960, 540, size, size);
                Add<Image>(m, "sprite", Icon(n));
                Add<CanvasGroup>(m, "alpha", 0f);
                return (RectTransform)m.transform;
            }
            var preview = Marker("Preview Marker", 80);
            var lockMark = Marker("Lock Marker", 100);
            Add<AudioSource>(lockUi, "resource", Sound("Lock On"));
            Add<AudioSettingsActivator>(lockUi, "fieldName", "lockSound");
            Add<InterfaceController>(lockUi, "player", pc, "previewRect", preview, "lockRect", lockMark, "offset", new Vector3(0, 2.5f, 0));

            // Each tuple pairs a group title with its entry strings; the bare names in the Polish
            // and Sound groups include the fieldName strings given to the activators above, such
            // as "enableSlashTrail", "swordSwingSound", "lockSound" and "ambientSound", so
            // renaming one side means renaming the other.
            Menu(canvas, data,
                ("Movement", new[] { "moveSpeed:1:1:30", "accelerationTime:0.1:0.1:5", "decelerationTime:0.1:0.1:5", "rotateTowardsMovement", "#curves" }),
                ("Combat", new[] { "slashCount:1:2:8", "attackAngle:15:30:360", "attackCooldown:0.05:0:2", "attackForwardDash:0.2:0:5" }),
                ("Camera", new[] { "cameraDistance:1:5:60", "lockCameraDistance:1:5:60", "cameraType:1:1:3", "cameraShake" }),
                ("Polish", new[] { "enableSlashParticle", "enableSlashTrail", "enableSwordStretch", "enableSwordSpin", "enableSwordBlink",
                    "enemyLean", "enemyBlink", "enemyScale", "enemyHitParticle", "enemyDeathParticle", "enemyHealthBar", "showUI" }),
                ("Sound", new[] { "swordSwingSound", "swordHitSound", "lockSound", "ambientSound", "enemyHitSound", "enemyDeathSound", "#sfx", "#volume" }));
        }
    }
}
