using System;
using System.IO;
using System.Linq;
using Common;
using Common.SettingsUI;
using Example;
using SlashDemo;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        static Enemy Foe(string name) => Play.All<Enemy>().First(e => e.name == name);

        [Fact] // two enemies hit within one sweep (inside hitStopInterval + cooldown) freeze time only once
        public void HitStopOncePerIntervalAndCooldown()
        {
            Play.Load(0);
            var aim = Camera.main.WorldToScreenPoint(new Vector3(0, 0, 6));
            Play.Do($"mouse {aim.x} {aim.y}", "wait 0.2");
            Foe("Enemy 1").transform.position = new Vector3(-2.5f, 0, 0);
            Foe("Enemy 2").transform.position = new Vector3(2.5f, 0, 0);
            Play.Do("press <Mouse>/leftButton");
            int freezes = 0;
            for (int i = 0; i < 18; i++)
            {
                float before = Time.timeScale;
                Play.Do("wait 0.0167");
                if (before != 0 && Time.timeScale == 0)
                    freezes++;
            }
            Assert.Equal(1, freezes);
            Assert.Equal(new[] { 2f, 2f }, new[] { Foe("Enemy 1"), Foe("Enemy 2") }.Select(e => e.Stats.currentHealth));
        }

        [Fact] // Cancel alone does not open the menu; Escape (Pause and Cancel in one frame) opens it and keeps it open; a second Escape closes it
        public void CancelOnlyClosesAndEscapeTogglesOnce()
        {
            Play.Load(0);
            var ui = Play.One<SettingsUI>();
            Play.Do("press <Gamepad>/buttonEast", "wait 0.1", "release <Gamepad>/buttonEast");
            Assert.False(ui.isPaused);
            Play.Do("press <Keyboard>/escape", "wait 0.1", "release <Keyboard>/escape");
            Assert.True(ui.isPaused);
            Assert.Equal(0, Time.timeScale);
            Play.Do("press <Keyboard>/escape", "wait 0.1");
            Assert.False(ui.isPaused);
            Assert.Equal(1, Time.timeScale);
        }

        [Fact] // GameSettings.ApplyPreset rejects a preset of another settings type and changes nothing
        public void PresetOfOtherTypeRejected()
        {
            Play.Load(0);
            var data = GlobalManager.instance.data;
            var fps = Resources.LoadAll<GameSettings>("Settings/FpsSettings").First(p => !p.enemyHitParticle);
            data.ApplyPreset(fps);
            Assert.Equal("Slash Demo", data.settingsTitle);
            Assert.True(data.enemyHitParticle);
        }

        [Fact] // an activator naming a missing or non-bool field, or a binder naming a missing field, logs, disables itself, leaves its object; an unbound row ignores left and right
        public void MisnamedFieldsDisableActivatorAndBinder()
        {
            Play.Load(0);
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                var ambience = Play.All<AudioSource>().First(a => a.name == "Ambience").gameObject;
                var activators = new[] { "noSuchField", "moveSpeed" }.Select(f =>
                {
                    var a = ambience.AddComponent<SettingsActivator>();
                    Play.Set(a, "fieldName", f);
                    return a;
                }).ToArray();
                Play.Do("press <Keyboard>/escape", "wait 0.1", "click Sound");
                var row = Play.One<Slider>().gameObject;
                var binder = row.AddComponent<SettingsBinder>();
                Play.Set(binder, "settings", GlobalManager.instance.data);
                Play.Set(binder, "fieldName", "noSuchField");
                Play.Do("wait 0.1");
                Assert.All(activators, a => Assert.False(a.enabled));
                Assert.True(ambience.activeSelf);
                Assert.False(binder.enabled);
                Assert.Equal("No Such Field", row.GetComponentInChildren<TextMeshProUGUI>().text);
                Assert.Equal(1f, row.GetComponent<Slider>().value);
                Play.Do("press <Keyboard>/1", "wait 0.1");
                Assert.False(Play.All<Toggle>().First(t => t.name == "swordSwingSoundToggle").isOn);
                Assert.Contains("[Error] Field noSuchField not found or not a bool on SlashSettings", log.ToString());
                Assert.Contains("[Error] Field moveSpeed not found or not a bool on SlashSettings", log.ToString());
                Assert.Contains("[Error] Field noSuchField not found on SlashSettings", log.ToString());
                Play.Set(row.AddComponent<SettingsBinder>(), "settings", GlobalManager.instance.data);
                Play.Do("wait 0.1", "select Slider", "navigate left");
            }
            finally
            {
                Console.SetError(stderr);
            }
        }

        [Fact] // GetBindingNameForDevice gives a composite's name or a control's name for the device's scheme
        public void BindingNamesForDevice()
        {
            Play.Load(0);
            var actions = Play.One<PlayerInput>().actions;
            string Name(string action, InputDevice d) => InputManager.GetBindingNameForDevice(actions.FindAction(action), d);
            Assert.Equal("WASD", Name("Move", Keyboard.current));
            Assert.Equal("Left Stick", Name("Move", Gamepad.current));
            Assert.Equal("Delta", Name("Look", Mouse.current));
            Assert.Equal("Right Stick", Name("Look", Gamepad.current));
            Assert.Equal("Left Button", Name("Attack", Mouse.current));
            Assert.Equal("Keys", Name("ChangeSection", Keyboard.current));
            Assert.Equal("Shoulders", Name("ChangeSection", Gamepad.current));
        }

        [Fact] // an enemy's attack dash does not cut off the hero's dodge, which would leave the hero unable to walk
        public void EnemyDashLeavesHeroDodgeAlone()
        {
            Play.Load(0);
            var hero = Play.One<PlayerController>();
            Play.Do("mouse 960 1000", "wait 4.5");
            for (int i = 0; i < 3; i++)
                Play.Do("press <Keyboard>/space", "wait 0.05", "release <Keyboard>/space", "wait 0.3");
            Play.Do("wait 1");
            Assert.False(Play.Field<bool>(hero, "isDashing"));
        }

        [Fact] // Host: each kind of bad command returns false and prints one `error: ...` line; the next command still works
        public void BadCommandPrintsOneErrorAndLoopGoesOn()
        {
            Play.Load(0);
            foreach (var bad in new[] { "jump 3", "wait x", "click Nowhere", "click moveSpeed+" })
            {
                var output = new StringWriter();
                Assert.False(Host.Execute(bad, output));
                Assert.StartsWith("error: ", Assert.Single(output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)));
            }
            Play.Do("press <Keyboard>/escape", "wait 0.1", "click moveSpeed+");
            Assert.Equal(11f, ((SlashSettings)GlobalManager.instance.data).moveSpeed);
        }

        [Fact] // Mask, PlayerDetector: a dropped mask ignores an enemy touching it; detectors ignore enemy bodies (only the "Player" tag counts)
        public void PickupAndDetectorIgnoreEnemies()
        {
            Play.Load(0);
            Play.Do("wait 0.1");
            Assert.DoesNotContain(Play.All<PlayerDetector>(), d => d.PlayerNearby);
            Foe("Enemy 1").TakeDamage(5, Vector3.zero);
            Play.Do("wait 0.3");
            var pickup = Play.All<Mask>().SingleOrDefault(m => !m.GetComponent<Enemy>());
            Assert.NotNull(pickup);
            Foe("Enemy 2").transform.position = new Vector3(pickup.transform.position.x, 0, pickup.transform.position.z);
            Play.Do("wait 0.1");
            Assert.True(pickup);
            Assert.DoesNotContain(Play.All<PlayerDetector>(), d => d.PlayerNearby);
            Assert.Equal(EnemyStates.Chase, Foe("Enemy 2").State);
        }
    }
}
