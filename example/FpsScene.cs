// Example host (plain stand-in for the Unity editor's scenes): scene 1, the FPS demo range.
using System.Collections.Generic;
using Common;
using Common.SettingsUI;
using FpsDemo;
using SlashDemo;
using Unity.Cinemachine;
using UnityEngine;
using static Example.Shared;

namespace Example
{
    /// <summary>
    /// Builds scene 1. Shared systems and a canvas come first, then ground, camera, a cannon that
    /// fires a particle projectile, three still targets, and the settings menu bound to
    /// `FpsSettings`.
    /// </summary>
    static class FpsScene
    {
        public static void Build()
        {
            // Cached under its file path, so a scene reload after `ClearAssets` loads the settings
            // again.
            var data = Settings<FpsSettings>("FpsDemo/FpsSettings.asset.json");
            var canvas = Systems(data);

            var ground = Go("Ground", null, new Vector3(0, -0.5f, 0));
            // A 1-unit-tall box centred at y = -0.5, so its top surface sits at y = 0.
            Add<BoxCollider>(ground, "size", new Vector3(60, 1, 80));
            Model(ground, new Color(0.4f, 0.4f, 0.45f));
            var cam = Go("Main Camera", null, new Vector3(0, 2.4f, -3));
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(8, 0, 0);
            Add<Camera>(cam, "fieldOfView", 70f);
            var visor = Go("Visor", cam.transform, new Vector3(0, 0, 0.3f));
            Model(visor, new Color(0.2f, 0.8f, 1f, 0.3f));
            // Ties the visor object to the `visorMesh` setting, which also appears as a row in the
            // Polish section of the menu.
            Add<SettingsActivator>(visor, "fieldName", "visorMesh");

            // Layer 6 is the layer that `AddEnemy` puts in each enemy's `attackLayerMask`.
            var cannon = Go("Cannon", null, new Vector3(0, 1, 0), 6);
            cannon.tag = "Player";
            Model(cannon, new Color(0.3f, 0.3f, 0.35f));
            // The same impulse source is handed to `ParticleCollision` below.
            var impulse = Add<CinemachineImpulseSource>(cannon, "DefaultVelocity", new Vector3(0, -0.3f, 0));
            var barrel = Go("Barrel", cannon.transform, new Vector3(0, 0.5f, 0.5f));
            Model(barrel, new Color(0.5f, 0.5f, 0.55f));
            var muzzle = Go("Projectile", barrel.transform, new Vector3(0, 0, 0.5f));
            muzzle.transform.rotation = Quaternion.Euler(7.6f, 0, 0);
            var projectile = Add<ParticleSystem>(muzzle);
            Add<AudioSource>(muzzle, "resource", Sound("Beam Impact"));
            Add<AudioSettingsActivator>(muzzle, "fieldName", "simpleBeamSound");
            var decal = EngineHost.MakePrefab("Decal");
            Model(decal, new Color(0.1f, 0.1f, 0.1f));
            // `explosionMask` 1 << 7 matches layer 7, which `AddEnemy` gives every enemy.
            // `groundMask` 1 | 1 << 3 covers layers 0 and 3; the ground stays on layer 0, the
            // default in `Go`.
            Add<ParticleCollision>(muzzle, "collisionDamage", 1f, "explosiveRadius", 5f, "explosiveForce", 12f, "explosionMask", 1 << 7,
                "impulseSource", impulse, "groundMask", 1 | 1 << 3, "decalPrefab", decal);
            Add<ParticleSfx>(muzzle, "collisionSound", Sound("Beam Hit"));
            // `timeToCharge` is copied from the settings at build time.
            Add<ProjectileController>(cannon, "particleProjectile", projectile, "projectileCannonTransform", barrel.transform,
                "timeToCharge", data.timeToCharge);

            // One pickup prefab and one death effect are shared by all three targets.
            var (pickup, deathFx) = EnemyPrefabs();
            // Speed 0 is passed to each target's `NavMeshAgent`.
            AddEnemy("Target 1", new Vector3(0, 0, 7), EnemyType.Man, 0, pickup, deathFx);
            AddEnemy("Target 2", new Vector3(-4, 0, 14), EnemyType.Woman, 0, pickup, deathFx);
            AddEnemy("Target 3", new Vector3(4, 0, 14), EnemyType.Man, 0, pickup, deathFx);

            // Row specs are "field:increment:min:max". For example, "movementSpeed:1:1:30" steps
            // by 1 and clamps to (1, 30). A bare name such as "headBob" gets increment 1 and clamp
            // (0, 0) from `Row`'s defaults.
            Menu(canvas, data,
                ("Movement", new[] { "movementSpeed:1:1:30", "accelerationTime:0.1:0.1:5", "decelerationTime:0.1:0.1:5", "headBob", "#curves" }),
                ("Fire", new[] { "timeToCharge:0.05:0.1:3", "chargeFovMultiplier:0.1:1:2", "recoilMechanic", "recoilVisuals", "scaleChargeShot" }),
                ("Polish", new[] { "cameraShake", "chargeFovChange", "chargeCameraNoise", "visorMesh", "muzzleFlash", "chargeReadyFeedback",
                    "cannonShader", "enemyLean", "enemyBlink", "enemyScale", "enemyHitParticle", "enemyDeathParticle", "enemyHealthBar", "showUI" }),
                ("Sound", new[] { "simpleBeamSound", "chargedLoopSound", "chargedReadySound", "chargedReleaseSound", "lockSound",
                    "enemyHitSound", "enemyDeathSound", "#sfx", "#volume" }));
        }
    }
}
