/*
 * End-to-end tests that load a scene through Play, drive it with typed commands such as press,
 * release, wait, click, select and navigate, and then assert on the state the game scripts leave
 * behind. Small static helpers find objects by name across every root's transform tree, and read
 * labels, sprite names, the selected UI object, gamepad motor speeds and the mixer's SFX level.
 * Each test calls Play.Load first. Parallel runs are turned off in Play.cs, so static state such
 * as Time.timeScale, Cursor, GUI.Labels and the InputManager events is touched by one test at a
 * time. Scene 0 holds the hero and the slash settings; scene 1 holds the ProjectileController and
 * FpsSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.SettingsUI;
using FpsDemo;
using SlashDemo;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SharedJobTests
    {
        /// <summary>
        /// Depth first, a transform comes before its children: root A with child B and grandchild C
        /// yields A, B, C. It relies on enumerating a Transform, which gives its direct children.
        /// </summary>
        static IEnumerable<Transform> Tree(Transform t) => new[] { t }.Concat(t.Cast<Transform>().SelectMany(Tree));
        /// <summary>
        /// First throws when no object has the name, so a missing name fails the test at once; with
        /// duplicates the first in root order wins.
        /// </summary>
        static GameObject Go(string name) => EngineHost.Roots.ToList().SelectMany(g => Tree(g.transform)).First(t => t.name == name).gameObject;

        /// <summary>
        /// Returns the first label found on the object or under it.
        /// </summary>
        static string Text(string name) => Go(name).GetComponentInChildren<TextMeshProUGUI>().text;
        /// <summary>
        /// Gives null when the Image has no sprite.
        /// </summary>
        static string Sprite(string name) => Go(name).GetComponent<Image>().sprite?.name;
        /// <summary>
        /// Null when nothing is selected, which PauseMenu checks after closing.
        /// </summary>
        static string Selected => EventSystem.current.currentSelectedGameObject?.name;
        /// <summary>
        /// Ordered as (low, high), so it compares directly with tuples such as (0.3f, 0.5f).
        /// </summary>
        static (float, float) Motors => (Gamepad.current.lowFrequencyMotorSpeed, Gamepad.current.highFrequencyMotorSpeed);
        /// <summary>
        /// GetFloat returns false when the mixer has no exposed SFX value. NaN then makes every
        /// equality or range assertion on it fail instead of passing on a default.
        /// </summary>
        static float Sfx => Play.Field<AudioMixer>(SceneLoader.instance, "audioMixer").GetFloat("SFX", out var db) ? db : float.NaN;
        /// <summary>
        /// Escape toggles the pause menu; holding it 0.3 s before release leaves time for the menu
        /// to open.
        /// </summary>
        static void Menu() => Play.Do("press <Keyboard>/escape", "wait 0.3", "release <Keyboard>/escape");

        [Fact] // device tracking, cursor, change event; gamepad rumble on damage and death, then off, also when a switch to the keyboard cuts one short
        public void DeviceTrackingAndRumble()
        {
            Play.Load(1);
            // Pressing W before subscribing makes the keyboard current, so the first change
            // recorded is the switch to the gamepad.
            Play.Do("press <Keyboard>/w", "wait 0.05");
            var seen = new List<InputDevice>();
            Action<InputDevice> onChange = seen.Add;
            // The event is static, so the handler is removed in finally; otherwise it would keep
            // collecting devices in later tests.
            InputManager.InputDeviceChangedEvent += onChange;
            try
            {
                Play.Do("press <Gamepad>/buttonNorth", "wait 0.05");
                Assert.False(InputManager.UsingKeyboardAndMouse);
                Assert.False(Cursor.visible);
                var targets = Play.All<Enemy>();
                targets[0].TakeDamage(1, Vector3.zero);
                // A 1-point hit starts the light pair at once. It still runs after 0.1 s and is
                // off after 0.2 s, so it lasts between 0.1 and 0.2 s.
                Assert.Equal((0.3f, 0.5f), Motors);
                Play.Do("wait 0.1");
                Assert.Equal((0.3f, 0.5f), Motors);
                Play.Do("wait 0.1");
                Assert.Equal((0f, 0f), Motors);
                // The heavier 5-point hit gives the strong pair (0.8, 1), which is off again
                // within 0.35 s.
                targets[1].TakeDamage(5, Vector3.zero);
                Assert.Equal((0.8f, 1f), Motors);
                Play.Do("wait 0.35");
                Assert.Equal((0f, 0f), Motors);
                targets[0].TakeDamage(1, Vector3.zero);
                Assert.Equal((0.3f, 0.5f), Motors);
                // The light rumble from the hit just before is still running when W switches to
                // the keyboard.
                Play.Do("press <Keyboard>/w", "wait 0.05");
                Assert.True(InputManager.UsingKeyboardAndMouse);
                Assert.True(Cursor.visible);
                targets[2].TakeDamage(1, Vector3.zero);
                // After the switch the motors read zero even though another hit lands, so keyboard
                // play gets no rumble and the running one was stopped.
                Assert.Equal((0f, 0f), Motors);
                // Exactly two changes are seen, gamepad then keyboard; the earlier W press
                // happened before subscribing.
                Assert.Equal(new InputDevice[] { Gamepad.current, Keyboard.current }, seen);
            }
            finally
            {
                InputManager.InputDeviceChangedEvent -= onChange;
            }
        }

        [Fact] // a prompt line per bound action, device icons that swap, full alpha and pop while pressed, also after the display is re-enabled
        public void ControlPrompts()
        {
            Play.Load(0);
            var display = Play.One<InputDisplay>().gameObject;
            // The toggle happens before any input, so every check below runs on the re-enabled
            // display.
            display.SetActive(false);
            display.SetActive(true);
            // W makes the keyboard the current device, and the half-second waits let any press
            // effect settle before reading.
            Play.Do("press <Keyboard>/w", "wait 0.5", "release <Keyboard>/w", "wait 0.5");
            var labels = Play.One<InputDisplay>().GetComponentsInChildren<TextMeshProUGUI>();
            // One line per action in this order, so index 2 is Attack and index 5 is Dodge.
            Assert.Equal(new[] { "Move", "Look", "Attack", "Lock", "Interact", "Dodge" }, labels.Select(l => l.text));
            var attack = labels[2];
            // The icon Image is the first child of the line's parent, beside the label.
            var icon = attack.transform.parent.GetChild(0).GetComponent<Image>();
            Assert.Equal("Key Left Button", icon.sprite.name);
            Image Icon(int line) => labels[line].transform.parent.GetChild(0).GetComponent<Image>();
            Assert.Equal("Key WASD", Icon(0).sprite.name);
            // Look is not pressed, so its icon sits at scale 1.
            Assert.Equal(("Key Delta", 1f), (Icon(1).sprite.name, Icon(1).transform.localScale.x));
            // A gamepad press swaps every icon to its Pad sprite; Attack maps to Button West on
            // the pad.
            Play.Do("press <Gamepad>/leftStickPress", "wait 0.3");
            Assert.Equal("Pad Button West", icon.sprite.name);
            Assert.Equal("Pad Left Stick", Icon(0).sprite.name);
            Assert.Equal("Pad Right Stick", Icon(1).sprite.name);
            // While West is held, the Attack icon and label go to alpha 1 and the icon to scale
            // 1.05, while the unpressed Dodge label stays at the idle 0.2.
            Play.Do("press <Gamepad>/buttonWest", "wait 0.3");
            Assert.Equal(1f, icon.color.a, 2);
            Assert.Equal(1f, attack.color.a, 2);
            Assert.Equal(1.05f, icon.transform.localScale.x, 2);
            Assert.Equal(0.2f, labels[5].color.a, 2);
            // Releasing returns the icon to alpha 0.2 and scale 1.
            Play.Do("release <Gamepad>/buttonWest", "wait 0.3");
            Assert.Equal(0.2f, icon.color.a, 2);
            Assert.Equal(1f, icon.transform.localScale.x, 2);
            // A keyboard press swaps the Attack icon back to the mouse button sprite.
            Play.Do("press <Keyboard>/w", "wait 0.3");
            Assert.Equal("Key Left Button", icon.sprite.name);
        }

        [Fact] // fade and SFX fade, next scene (presses while loading ignored), wrap, restart, loader survives, one triggered event a press after the round trip
        public void SceneSwitching()
        {
            Play.Load(0);
            var loader = SceneLoader.instance;
            var fade = Play.Field<CanvasGroup>(loader, "canvasGroup");
            // 0.02 s after the release the fade is part way: alpha between 0.2 and 0.9 and SFX
            // pulled down to between -20 and -1 dB.
            Play.Do("press <Keyboard>/n", "wait 0.1", "release <Keyboard>/n", "wait 0.02");
            Assert.InRange(fade.alpha, 0.2f, 0.9f);
            Assert.InRange(Sfx, -20f, -1f);
            // This second N lands while loading. After 1 s the scene is the projectile one, not
            // the one after it, so the press was ignored.
            Play.Do("press <Keyboard>/n", "wait 1");
            Assert.NotNull(Play.One<ProjectileController>());
            Assert.Null(Play.One<PlayerController>());
            // The loader persists across the load, and loading brings no second copy.
            Assert.Same(loader, SceneLoader.instance);
            Assert.Single(Play.All<SceneLoader>());
            // Once loaded the fade is clear and SFX is back at 0 dB.
            Assert.Equal(0f, fade.alpha);
            Assert.Equal(0f, Sfx, 2);
            // N is still held from before, so it is released first for a fresh press. From the
            // last scene the next one wraps back to the hero scene.
            Play.Do("release <Keyboard>/n", "wait 0.05", "press <Keyboard>/n", "wait 1");
            var hero = Play.One<PlayerController>();
            Assert.NotNull(hero);
            int dodges = 0;
            // Counts only Dodge presses; a handler subscribed twice after the round trip would
            // make this 2.
            Action<InputAction, bool> count = (action, down) => dodges += action.name == "Dodge" && down ? 1 : 0;
            InputManager.ActionTriggeredEvent += count;
            Play.Do("press <Keyboard>/space", "wait 0.05", "release <Keyboard>/space");
            InputManager.ActionTriggeredEvent -= count;
            Assert.Equal(1, dodges);
            Play.Do("press <Keyboard>/r", "wait 1");
            // Unity's == makes a destroyed object equal null, which Assert.Null would not see. R
            // reloads the scene with a new PlayerController.
            Assert.True(hero == null);
            Assert.NotNull(Play.One<PlayerController>());
            Assert.Same(loader, SceneLoader.instance);
            Assert.Equal(0f, fade.alpha);
        }

        [Fact] // SFX pool round robin, particle emit/collision sounds, UI select/submit, slider sound stops 0.2 s after change
        public void Sounds()
        {
            Play.Load(1);
            // The private source pool, read by reflection.
            var pool = Play.Field<AudioSource[]>(AudioManager.instance, "sfxSources");
            Assert.DoesNotContain(pool, s => s.isPlaying);
            // Sounds take sources in turn: the beam hit takes source 0, the death source 1, the
            // menu select source 2.
            Play.Do("press <Mouse>/leftButton", "wait 0.1", "release <Mouse>/leftButton");
            Assert.Equal("Beam Hit", pool[0].resource?.name);
            Play.All<Enemy>()[1].TakeDamage(5, Vector3.zero);
            Assert.Equal("Enemy Death", pool[1].resource?.name);
            Menu();
            Assert.Equal("UI Select", pool[2].resource?.name);
            Play.Do("submit");
            // A fourth sound wraps back to source 0.
            Assert.Equal("UI Submit", pool[0].resource?.name);
            // Counts 2, 1, 1 over three sources confirm the wrap.
            Assert.Equal(new[] { 2, 1, 1 }, pool.Select(s => s.playCount));
            // Opens the Sound tab and selects the slider so left and right move its value.
            Play.Do("click Sound", "select Slider", "wait 0.1");
            var tick = Go("Slider").GetComponent<AudioSource>();
            // One step left starts the slider's tick. It still plays at 0.1 s and has stopped by
            // 0.25 s, with a single play.
            Play.Do("navigate left", "wait 0.1");
            Assert.True(tick.isPlaying);
            Play.Do("wait 0.15");
            Assert.False(tick.isPlaying);
            Assert.Equal(1, tick.playCount);
        }

        [Fact] // pause menu freezes time, shows menu, frees cursor, blocks input, selects; closing restores; a menu with only its toggle input opens fully
        public void PauseMenu()
        {
            Play.Load(0);
            var ui = Play.One<SettingsUI>();
            var group = ui.GetComponent<CanvasGroup>();
            var attack = Play.One<PlayerInput>().actions.FindAction("Attack");
            // The gamepad Start button opens the menu.
            Play.Do("press <Gamepad>/start", "wait 0.3", "release <Gamepad>/start");
            Assert.True(ui.isPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1f, group.alpha);
            Assert.True(group.interactable);
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.False(attack.enabled);
            // The first opening selects the first row.
            Assert.Equal("moveSpeed", Selected);
            // Cancel on the gamepad East button closes the menu while it is open. The row selected
            // first is remembered.
            Play.Do("select accelerationTime", "press <Gamepad>/buttonEast", "wait 0.3", "release <Gamepad>/buttonEast");
            Assert.False(ui.isPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.interactable);
            Assert.False(Cursor.visible);
            Assert.True(attack.enabled);
            // Closing clears the UI selection.
            Assert.Null(Selected);
            Play.Do("press <Gamepad>/start", "wait 0.1", "release <Gamepad>/start");
            // Reopening returns to the row selected last instead of the first row.
            Assert.Equal("accelerationTime", Selected);
            // A full Escape press and release closes the menu.
            Play.Do("press <Keyboard>/escape", "wait 0.1", "release <Keyboard>/escape", "wait 0.05");
            Assert.False(ui.isPaused);
            // Escape opens it on press, without waiting for the release.
            Play.Do("press <Keyboard>/escape", "wait 0.1");
            Assert.True(ui.isPaused);
            // Reloading gives a new SettingsUI, so the remembered row is gone. Removing its cancel
            // input by reflection checks that opening still selects the first row.
            Play.Load(0);
            Play.Set(Play.One<SettingsUI>(), "cancelInput", null);
            Play.Do("press <Gamepad>/start", "wait 0.1", "release <Gamepad>/start");
            Assert.Equal("moveSpeed", Selected);
        }

        [Fact] // tabs named after sections, ChangeSection wraps, tab click, active tab grows, navigation, prompts follow device, also after the menu is re-enabled
        public void MenuSections()
        {
            Play.Load(0);
            // The menu is re-enabled before any use, so the checks below run on the re-enabled
            // menu.
            Go("SettingsMenu").SetActive(false);
            Go("SettingsMenu").SetActive(true);
            // W makes the keyboard current, so the prompts show Q and E.
            Play.Do("press <Keyboard>/w", "wait 0.05", "release <Keyboard>/w");
            Menu();
            var tabs = Go("Tabs").GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Movement", "Combat", "Camera", "Polish", "Sound" }, tabs.Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text));
            string Shown() => string.Join(",", Play.All<SettingsSection>().Select(s => s.name));
            Assert.Equal("Movement", Shown());
            // The active tab is 64 high; the others are 40, as the later check shows.
            Assert.Equal(64f, ((RectTransform)tabs[0].transform).sizeDelta.y, 1);
            Assert.Equal(("Key Q", "Key E"), (Sprite("PrevPrompt"), Sprite("NextPrompt")));
            // E moves from Movement to Combat and selects the Combat tab.
            Play.Do("press <Keyboard>/e", "wait 0.3", "release <Keyboard>/e");
            Assert.Equal("Combat", Shown());
            Assert.Same(tabs[1].gameObject, EventSystem.current.currentSelectedGameObject);
            // Two Q presses from Combat go to Movement and then wrap from the first tab to the
            // last, Sound.
            Play.Do("press <Keyboard>/q", "wait 0.05", "release <Keyboard>/q", "wait 0.05", "press <Keyboard>/q", "wait 0.3", "release <Keyboard>/q");
            Assert.Equal("Sound", Shown());
            Play.Do("click Polish", "wait 0.3");
            Assert.Equal("Polish", Shown());
            // Only Polish, the fourth tab, is at 64; rounding to one decimal takes up small
            // leftovers after the 0.3 s wait.
            Assert.Equal(new[] { 40f, 40f, 40f, 64f, 40f }, tabs.Select(t => (float)Math.Round(((RectTransform)t.transform).sizeDelta.y, 1)));
            // Down from the Polish tab lands on that section's first row.
            Play.Do("select Polish", "navigate down");
            Assert.Equal("enableSlashParticle", Selected);
            // The right shoulder wraps from Polish to Sound and switches the prompts to the pad
            // shoulder sprites.
            Play.Do("press <Gamepad>/rightShoulder", "wait 0.3");
            Assert.Equal("Sound", Shown());
            Assert.Equal(("Pad Left Shoulder", "Pad Right Shoulder"), (Sprite("PrevPrompt"), Sprite("NextPrompt")));
        }

        [Fact] // rows show nicified names and values; steppers, left/right and toggles write settings the game uses
        public void SettingRows()
        {
            Play.Load(0);
            var data = (SlashSettings)GlobalManager.instance.data;
            Menu();
            // The row's first child shows the field name split into words.
            Assert.Equal("Move Speed", Go("moveSpeed").transform.GetChild(0).GetComponent<TextMeshProUGUI>().text);
            // The first object named Number is the moveSpeed value, as the 11 after the click
            // shows.
            Assert.Equal("10", Text("Number"));
            Play.Do("click moveSpeed+");
            Assert.Equal(11f, data.moveSpeed);
            Assert.Equal("11", Text("Number"));
            // Three right steps give 1.3.
            Play.Do("select accelerationTime", "navigate right", "navigate right", "navigate right");
            Assert.Equal(1.3f, data.accelerationTime);
            // Twenty left steps land on 0.1 and not below, so the value stops at a lower bound.
            Play.Do(Enumerable.Repeat("navigate left", 20).ToArray());
            Assert.Equal(0.1f, data.accelerationTime);
            // After five increment clicks the count is 8, and the row's second label shows the
            // same number.
            Play.Do(new[] { "click Combat" }.Concat(Enumerable.Repeat("click slashCount+", 5)).ToArray());
            Assert.Equal(8, data.slashCount);
            Assert.Equal("8", Go("slashCount").GetComponentsInChildren<TextMeshProUGUI>()[1].text);
            // The decrement gives 29, and the camera's composer has the new distance within 0.05
            // s.
            Play.Do("click Camera", "click cameraDistance-", "wait 0.05");
            Assert.Equal(29f, data.cameraDistance);
            Assert.Equal(29f, Go("DefaultCamera").GetComponent<CinemachinePositionComposer>().CameraDistance);
            // Clicking a toggle row flips the bool; submit on the selected row flips it back.
            Play.Do("click Polish", "click enableSwordSpin");
            Assert.False(data.enableSwordSpin);
            Assert.False(Go("enableSwordSpinToggle").GetComponent<Toggle>().isOn);
            Play.Do("select enableSwordSpin", "submit");
            Assert.True(data.enableSwordSpin);
        }

        [Fact] // activators show/hide an object, mute a source, fade a group to match a bool setting, and follow changes
        public void Activators()
        {
            Play.Load(0);
            var trail = Go("Trail");
            var ambience = Go("Ambience").GetComponent<AudioSource>();
            var hud = Go("HUD").GetComponent<CanvasGroup>();
            Assert.True(trail.activeSelf);
            Assert.False(ambience.mute);
            Assert.Equal(1f, hud.alpha);
            Menu();
            // Each click flips one bool: the slash trail and the UI on the Polish tab, ambient
            // sound on the Sound tab.
            Play.Do("click Polish", "click enableSlashTrail", "click showUI", "click Sound", "click ambientSound");
            Assert.False(trail.activeSelf);
            Assert.True(ambience.mute);
            Assert.Equal(0f, hud.alpha);
            // Flipping them back restores the trail and unmutes the ambience.
            Play.Do("click ambientSound", "click Polish", "click enableSlashTrail");
            Assert.False(ambience.mute);
            Assert.True(trail.activeSelf);
        }

        [Fact] // a button per preset; key 1 or a click copies it into the settings, refreshes rows/activators/curves, title when closed; a key past the last preset leaves the closed menu non-interactable
        public void Presets()
        {
            Play.Load(0);
            var data = (SlashSettings)GlobalManager.instance.data;
            Menu();
            Assert.Equal(new[] { "Raw", "Juicy" }, Go("Presets").GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text));
            // The preview is moved off Linear first, so the preset's curve change shows up later.
            Play.Do("click AccelEaseIn");
            Assert.Equal("Curve EaseIn", Sprite("AccelPreview"));
            // Escape closes the menu Menu opened and stays held; key 1 then applies the first
            // preset, Raw, while the menu is closed.
            Play.Do("press <Keyboard>/escape", "wait 0.3", "press <Keyboard>/1", "wait 0.5");
            Assert.Equal("Raw", data.settingsTitle);
            Assert.False(data.enemyHitSound);
            Assert.Equal(1f, data.accelerationCurve[1].inTangent);
            Assert.False(Go("enemyHitSoundToggle").GetComponent<Toggle>().isOn);
            Assert.All(Play.All<EffectsOnDamage>(), e => Assert.True(e.GetComponent<AudioSource>().mute));
            Assert.False(Go("Trail").activeSelf);
            Assert.Equal("Curve Linear", Sprite("AccelPreview"));
            // The title label is drawn while the menu is closed, with alpha above 0.5 after 0.5 s.
            Assert.Contains(GUI.Labels, l => l.text == "RAW" && l.alpha > 0.5f);
            // Only two presets exist, so key 3 applies nothing and the closed menu stays
            // non-interactable.
            Play.Do("press <Keyboard>/3", "wait 0.05");
            Assert.False(Go("SettingsMenu").GetComponent<CanvasGroup>().interactable);
            Play.Do("wait 2", "release <Keyboard>/escape");
            Menu();
            Play.Do("click Juicy", "wait 0.5");
            Assert.Equal("Juicy", data.settingsTitle);
            Assert.True(data.enemyHitSound);
            Assert.True(Go("Trail").activeSelf);
            Assert.True(Go("enemyHitSoundToggle").GetComponent<Toggle>().isOn);
            // GUI.Labels is cleared at the start of each frame, so empty means no title was drawn
            // in the last frame when a preset is applied from the open menu.
            Assert.Empty(GUI.Labels);
        }

        [Fact] // curve buttons set the curve and preview; previews match the current curves on open
        public void CurvePicker()
        {
            Play.Load(0);
            var data = (SlashSettings)GlobalManager.instance.data;
            Menu();
            Assert.Equal(("Curve Linear", "Curve Linear"), (Sprite("AccelPreview"), Sprite("DecelPreview")));
            // EaseOut sets the first key's outgoing tangent to 2.
            Play.Do("click AccelEaseOut");
            Assert.Equal(2f, data.accelerationCurve[0].outTangent);
            Assert.Equal("Curve EaseOut", Sprite("AccelPreview"));
            // Selecting the button, without a click, already applies the instant curve, and the
            // other preview stays as it was.
            Play.Do("select DecelInstant");
            Assert.Equal(1f, data.decelerationCurve[0].value);
            Assert.Equal("Curve Instant", Sprite("DecelPreview"));
            Assert.Equal("Curve EaseOut", Sprite("AccelPreview"));
        }

        [Fact] // the SFX toggle sets the mixer's SFX to -80 dB and back to 0 dB
        public void SfxMuteToggle()
        {
            Play.Load(0);
            Menu();
            // The first click on SFX mutes it and the second unmutes it.
            Play.Do("click Sound", "click SFX");
            Assert.Equal(-80f, Sfx);
            Play.Do("click SFX");
            Assert.Equal(0f, Sfx);
        }

        [Fact] // a press fires the projectile and the action event (rumble); holding charges; early release cancels; a re-enabled cannon fires once a press
        public void FireAndCharge()
        {
            Play.Load(1);
            var pc = Play.One<ProjectileController>();
            var ps = Play.Field<ParticleSystem>(pc, "particleProjectile");
            bool Charging() => Play.Field<bool>(pc, "isCharging");
            // A trigger press plays the particle system once and sets the light rumble pair.
            Play.Do("press <Gamepad>/rightTrigger", "wait 0.05");
            Assert.Equal(1, ps.playCount);
            Assert.Equal((0.1f, 0.2f), Motors);
            // Held 0.3 s, it is charging; by 0.8 s, still held, charging has ended.
            Play.Do("wait 0.25");
            Assert.True(Charging());
            Play.Do("wait 0.5");
            Assert.False(Charging());
            // A release and a fresh press play the system a second time and start charging again.
            Play.Do("release <Gamepad>/rightTrigger", "wait 0.1", "press <Gamepad>/rightTrigger", "wait 0.3");
            Assert.Equal(2, ps.playCount);
            Assert.True(Charging());
            // Releasing after 0.35 s ends the charge.
            Play.Do("release <Gamepad>/rightTrigger", "wait 0.05");
            Assert.False(Charging());
            // After a disable and re-enable, one press plays exactly one more time, not twice.
            pc.enabled = false;
            pc.enabled = true;
            Play.Do("press <Gamepad>/rightTrigger", "wait 0.05");
            Assert.Equal(3, ps.playCount);
        }

        [Fact] // a hit damages and knocks back the target, shakes, plays the impact sound, explodes, leaves a ground decal
        public void ProjectileImpact()
        {
            Play.Load(1);
            var targets = Play.All<Enemy>().Select(e => e.GetComponent<Stats>()).ToArray();
            var impulse = Play.One<ProjectileController>().GetComponent<CinemachineImpulseSource>();
            var impact = Go("Projectile").GetComponent<AudioSource>();
            void Fire() => Play.Do("press <Mouse>/leftButton", "wait 0.3", "release <Mouse>/leftButton", "wait 0.3");
            // The first shot damages only the first target, by a fraction of a point, and pushes
            // it past z 8, leaving the second at 3.
            Fire();
            Assert.InRange(targets[0].currentHealth, 1.8f, 1.999f);
            Assert.True(targets[0].transform.position.z > 8f);
            Assert.Equal(1, impulse.ImpulseCount);
            Assert.Equal(1, impact.playCount);
            Assert.Equal(3f, targets[1].currentHealth);
            Fire();
            Fire();
            // The decal spawned by the shots is parented under Ground.
            var decal = Go("Decal(Clone)");
            Assert.Equal("Ground", decal.transform.parent.name);
            // After three shots the second target is damaged and knocked to x between -4.8 and
            // -4.2, with one impulse per shot.
            Assert.InRange(targets[1].currentHealth, 2.5f, 2.99f);
            Assert.InRange(targets[1].transform.position.x, -4.8f, -4.2f);
            Assert.Equal(3, impulse.ImpulseCount);
        }

        [Fact] // spray pattern steps and loops, empty pattern gives zero, Raw preset's random spread stays in bounds
        public void RecoilPatterns()
        {
            Play.Load(1);
            var data = (FpsSettings)GlobalManager.instance.data;
            var spray = Assert.IsType<SprayPatternRecoil>(data.recoilSystem);
            // The fifth value repeats the first, so the pattern wraps after its fourth step.
            var shots = Enumerable.Range(0, 5).Select(_ => spray.GetRecoil()).ToArray();
            Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0.5f, 1.5f), new Vector2(-0.5f, 2), new Vector2(1, 2.5f), new Vector2(0, 1) }, shots);
            // Clearing the pattern by reflection gives zero recoil rather than an error.
            Play.Field<List<Vector2>>(spray, "pattern").Clear();
            Assert.Equal(Vector2.zero, spray.GetRecoil());
            // Key 1 applies Raw, which replaces the recoil system with a random spread.
            Play.Do("press <Keyboard>/1", "wait 0.1");
            var spread = Assert.IsType<RandomSpreadRecoil>(data.recoilSystem);
            // 200 samples must stay within 2 in x and 1 in y, and reach past ±1 and ±0.5, so the
            // spread covers most of its range.
            var r = Enumerable.Range(0, 200).Select(_ => spread.GetRecoil()).ToArray();
            Assert.All(r, v => Assert.True(Math.Abs(v.x) <= 2 && Math.Abs(v.y) <= 1));
            Assert.True(r.Max(v => v.x) > 1 && r.Min(v => v.x) < -1 && r.Max(v => v.y) > 0.5f && r.Min(v => v.y) < -0.5f);
        }
    }
}
