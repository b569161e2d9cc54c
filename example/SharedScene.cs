// Example host (plain stand-in for the Unity editor's scenes): builds the parts both demo scenes share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Common;
using Common.SettingsUI;
using SlashDemo;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Helpers used by both scene builders: a per-session asset cache, object and UI creation,
    /// reflective field setup, shared systems and HUD, enemies, and the settings menu.
    /// </summary>
    static class Shared
    {
        // Project assets (settings, controls, mixer, sprites, sounds) live once per session, as in Unity.
        static readonly Dictionary<string, object> assets = new();

        /// <summary>
        /// Called by `Host.Load` before each scene load, so every `Asset` factory runs again for
        /// the new scene.
        /// </summary>
        public static void ClearAssets() => assets.Clear();

        /// <summary>
        /// Runs `make` only when the key is absent, then returns the stored object cast to `T`. A
        /// key stored earlier with another type makes the cast throw.
        /// </summary>
        static T Asset<T>(string key, Func<T> make)
        {
            if (!assets.TryGetValue(key, out var a))
                assets[key] = a = make();
            return (T)a;
        }

        /// <summary>
        /// The "sprite:" and "sound:" prefixes keep an icon and a sound with the same name in
        /// separate cache entries.
        /// </summary>
        public static Sprite Icon(string name) => Asset("sprite:" + name, () => UnityEngine.Sprite.Create(name));
        public static AudioResource Sound(string name) => Asset("sound:" + name, () => new AudioResource { name = name });
        public static AudioMixer Mixer => Asset("mixer", () => new AudioMixer { name = "Mixer" });
        public static T Settings<T>(string file) where T : ScriptableObject => Asset(file, () => EngineHost.LoadAsset<T>(file));

        /// <summary>
        /// Read from Common/Controls.inputactions under the application's base directory on first
        /// use after a clear.
        /// </summary>
        public static InputActionAsset Controls => Asset("controls", () =>
            InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Common", "Controls.inputactions"))));

        /// <summary>
        /// `FindAction` with true throws for an unknown action name instead of returning null.
        /// </summary>
        public static InputActionReference Ref(string action) => InputActionReference.Create(Controls.FindAction(action, true));

        /// <summary>
        /// Parents without keeping world position, then sets `localPosition`, so `pos` is relative
        /// to the parent. A null parent makes a root object.
        /// </summary>
        public static GameObject Go(string name, Transform parent = null, Vector3 pos = default, int layer = 0)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.layer = layer;
            return go;
        }

        /// <summary>
        /// Unlike `Go`, this sets the world `position`, so x and y are screen coordinates whatever
        /// the parent. For example, (960, 540) with size 1920×1080 covers the whole 1920×1080
        /// screen.
        /// </summary>
        public static GameObject Ui(string name, Transform parent, float x, float y, float w, float h)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent)
                go.transform.SetParent(parent);
            var rt = (RectTransform)go.transform;
            rt.position = new Vector3(x, y, 0);
            rt.sizeDelta = new Vector2(w, h);
            return go;
        }

        /// <summary>
        /// Reuses an existing component only when its exact type is `T`. If `GetComponent` finds a
        /// subclass, a new `T` is added instead. The field pairs are applied either way.
        /// </summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            var c = go.GetComponent<T>();
            if (!c || c.GetType() != typeof(T))
                c = go.AddComponent<T>();
            Set(c, fields);
            return c;
        }

        // Sets serialized fields (private ones too) by name, as the inspector does.
        public static void Set(object o, params object[] f)
        {
            // `f` alternates name, value; an odd count makes `f[i + 1]` throw.
            for (int i = 0; i < f.Length; i += 2)
            {
                var name = (string)f[i];
                var v = f[i + 1];
                var t = o.GetType();
                // Walks from the most derived type towards `object`, checking declared fields
                // before properties, so private members of base classes are reachable.
                for (; t != null; t = t.BaseType)
                {
                    const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                    var fi = t.GetField(name, all);
                    var pi = fi == null ? t.GetProperty(name, all) : null;
                    var type = fi?.FieldType ?? pi?.PropertyType;
                    if (type == null)
                        continue;
                    // Values that do not fit the member type are converted. An int becomes a
                    // `LayerMask` by cast, so 1 << 6 selects layer 6. Anything else goes through
                    // `Convert.ChangeType`, for example an int for a float member.
                    if (v != null && !type.IsInstanceOfType(v))
                        v = type == typeof(LayerMask) ? (LayerMask)(int)v : Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
                    if (fi != null)
                        fi.SetValue(o, v);
                    else
                        pi.SetValue(o, v);
                    // Stops at the first match, so a member on a derived type hides a same-named
                    // one on a base type.
                    break;
                }
                // `t` is null only when no type in the chain had the member.
                if (t == null)
                    throw new MissingFieldException(o.GetType().Name, name);
            }
        }

        /// <summary>
        /// Adds a renderer, sets its colour and sets emission to black. `ScreenText.Mat` then
        /// prints emission only once something raises it.
        /// </summary>
        public static void Model(GameObject go, Color c)
        {
            var r = Add<MeshRenderer>(go);
            r.material.color = c;
            r.material.SetColor("_EmissionColor", Color.black);
        }

        /// <summary>
        /// Every text box is 36 units tall; `text` defaults to empty.
        /// </summary>
        static TextMeshProUGUI Text(Transform parent, string name, float x, float y, float w, string text = "") =>
            Add<TextMeshProUGUI>(Ui(name, parent, x, y, w, 36), "text", text);

        /// <summary>
        /// A new array on each use, passed as the params pairs for `InterfaceSfx` select and submit
        /// sounds.
        /// </summary>
        static object[] Sfx => new object[] { "selectSound", Sound("UI Select"), "submitSound", Sound("UI Submit") };

        /// <summary>
        /// Navigation off, used on the +/- buttons and toggles inside setting rows.
        /// </summary>
        static Navigation NoNav => new Navigation { mode = Navigation.Mode.None };

        // EventSystem, managers, input, sound pool, scene loader, HUD prompts and health bars.
        public static Transform Systems(GameSettings data)
        {
            Add<EventSystem>(Go("EventSystem"));
            var gm = Go("GlobalManager");
            // The impulse source sits on the same object as `GlobalManager` and is handed to it.
            Add<GlobalManager>(gm, "data", data, "impulseSource", Add<CinemachineImpulseSource>(gm, "DefaultVelocity", new Vector3(0, -0.5f, 0)));
            Add<InputManager>(Go("InputManager"), "actionsReference", Controls, "rumbleOnEnemyDamage", new Vector3(0.3f, 0.5f, 0.15f),
                "rumbleOnEnemyDeath", new Vector3(0.8f, 1f, 0.3f), "rumbleOnPlayerAction", new Vector3(0.1f, 0.2f, 0.1f));
            Add<PlayerInput>(Go("PlayerInput"), "actions", Controls);
            var am = Go("AudioManager");
            // Three children, "SFX 1" to "SFX 3", each with an `AudioSource`, form the manager's
            // pool.
            var pool = Enumerable.Range(1, 3).Select(i => Add<AudioSource>(Go("SFX " + i, am.transform))).ToArray();
            Add<AudioManager>(am, "sfxSources", pool);

            var loader = Go("SceneLoader");
            // A full-screen black image whose `CanvasGroup` is given to `SceneLoader`.
            var fade = Ui("Fade", loader.transform, 960, 540, 1920, 1080);
            Add<Image>(fade, "color", Color.black);
            Add<SceneLoader>(loader, "canvasGroup", Add<CanvasGroup>(fade), "sceneToggleInput", Ref("NextScene"),
                "sceneRestartInput", Ref("RestartScene"), "audioMixer", Mixer);

            var canvas = Ui("Canvas", null, 960, 540, 1920, 1080).transform;
            var hud = Ui("HUD", canvas, 960, 540, 1920, 1080);
            Add<CanvasGroup>(hud);
            Add<CanvasSettingsActivator>(hud, "fieldName", "showUI");
            var prompts = Ui("ControlPrompts", hud.transform, 170, 300, 300, 400);
            // One prompt line with a background, icon and label. It is deactivated and handed to
            // `InputDisplay` as `controlDisplayLine`.
            var line = Ui("ControlLine", prompts.transform, 170, 460, 280, 40);
            Add<Image>(line, "color", new Color(0, 0, 0, 0.4f));
            Add<Image>(Ui("Icon", line.transform, 60, 460, 32, 32));
            Text(line.transform, "Label", 200, 460, 180);
            line.SetActive(false);
            Add<InputDisplay>(prompts, "deviceIconMaps", IconMaps(), "controlDisplayLine", line.transform);

            var bars = Ui("HealthBars", canvas, 960, 540, 1920, 1080);
            Add<CanvasGroup>(bars);
            // A single bar, deactivated and passed to `StatsUI`. Its strips share one rect and are
            // created background, delayed, fill, so the fill comes last in hierarchy order.
            var bar = Ui("HealthBar", bars.transform, 960, 540, 100, 12);
            Add<CanvasGroup>(bar);
            GameObject Strip(string n, Color c)
            {
                var s = Ui(n, bar.transform, 960, 540, 100, 12);
                Add<Image>(s, "color", c);
                return s;
            }
            var bg = Strip("Background", new Color(0.1f, 0.1f, 0.1f, 0.8f));
            var delayed = Strip("Delayed", Color.white);
            var fill = Strip("Fill", new Color(0.9f, 0.15f, 0.15f));
            Add<HealthBar>(bar, "bgRect", bg.transform, "fillRect", fill.transform, "delayedRect", delayed.transform);
            bar.SetActive(false);
            Add<StatsUI>(bars, "offset", new Vector2(0, 2.5f), "healthBar", bar.GetComponent<HealthBar>());
            return canvas;
        }

        // One icon per binding name that InputManager looks up, for each scheme.
        static DeviceIconMap[] IconMaps()
        {
            var actions = new[] { "Move", "Look", "Attack", "Lock", "Interact", "Dodge", "Fire" }.Select(n => Controls.FindAction(n, true));
            return new InputDevice[] { Keyboard.current, Gamepad.current }.Select(d => new DeviceIconMap
            {
                deviceName = d is Gamepad ? "Gamepad" : "Keyboard&Mouse",
                bindIcons = actions.Select(a => InputManager.GetBindingNameForDevice(a, d)).Where(n => n != null).Distinct()
                    .Select(n => new BindingIcon { bindName = n, bindIcon = Icon((d is Gamepad ? "Pad " : "Key ") + n) }).ToArray()
            }).ToArray();
        }

        /// <summary>
        /// Picks the `part`-th composite part binding in the Gamepad or Keyboard group and returns
        /// its path as readable text without the device. `ElementAt` throws when there are fewer
        /// parts. `Menu` uses parts 0 and 1 for the previous and next prompts.
        /// </summary>
        static string PartName(string action, bool pad, int part) =>
            InputControlPath.ToHumanReadableString(Controls.FindAction(action, true).bindings
                .Where(b => b.isPartOfComposite && b.groups.Contains(pad ? "Gamepad" : "Keyboard")).ElementAt(part).path,
                InputControlPath.HumanReadableStringOptions.OmitDevice);

        /// <summary>
        /// Builds an enemy on layer 7 at `pos`, with collider, stats, a mask, a nav agent, a player
        /// detector, both character models and damage, death and attack effects.
        /// </summary>
        public static Enemy AddEnemy(string name, Vector3 pos, EnemyType type, float speed, GameObject pickup, GameObject deathFx)
        {
            var e = Go(name, null, pos, 7);
            // Faces the origin on the horizontal plane; at (4, 0, 14) the look direction is (-4,
            // 0, -14).
            e.transform.rotation = Quaternion.LookRotation(new Vector3(-pos.x, 0, -pos.z));
            Add<CharacterController>(e, "center", new Vector3(0, 1, 0));
            Add<Stats>(e);
            // The enemy's own mask has 3 max health and 10 attack damage.
            Add<Mask>(e, "statValues", new StatValues { maxHealth = 3, attackDamage = 10 });
            Add<NavMeshAgent>(e, "speed", speed, "stoppingDistance", 1.5f);
            // The detector is a child on layer 2 with a 2.5-radius trigger.
            var pd = Add<PlayerDetector>(Go("PlayerDetector", e.transform, Vector3.zero, 2));
            Add<SphereCollider>(pd.gameObject, "isTrigger", true, "radius", 2.5f);
            var body = Go("Body", e.transform);
            var man = Go("ChibiMan", body.transform, Vector3.up);
            Model(man, new Color(0.8f, 0.3f, 0.2f));
            Add<Animator>(man);
            var woman = Go("ChibiWoman", body.transform, Vector3.up);
            Model(woman, new Color(0.7f, 0.2f, 0.6f));
            Add<Animator>(woman);
            var hit = Add<ParticleSystem>(Go("HitParticle", body.transform, Vector3.up));
            Add<AudioSource>(body, "resource", Sound("Enemy Hit"));
            Add<AudioSettingsActivator>(body, "fieldName", "enemyHitSound");
            // Colour components above 1 make a bright emission flash.
            Add<EffectsOnDamage>(body, "damageEmissionColor", new Color(3, 3, 3), "damageParticle", hit);
            Add<EffectsOnDeath>(body, "deathParticlePrefab", deathFx);
            Add<EffectsAttackStartUp>(body, "attackingEmissionColor", new Color(4, 0.6f, 0));
            // `attackLayerMask` 1 << 6 is layer 6, the cannon's layer in `FpsScene`. Both models
            // go to `Enemy`, and `SetEnemyType` below chooses between them.
            var enemy = Add<Enemy>(e, "type", type, "chibiMan", man, "chibiWoman", woman, "state", EnemyStates.Idle, "playerDetector", pd,
                "attackRange", 2f, "attackRadius", 1.2f, "attackDelay", 0.6f, "attackCooldown", 1f, "storedAttackCooldown", 1f,
                "attackForwardDash", 1.5f, "attackLayerMask", 1 << 6, "pushBackForce", 1.5f, "maskPickUpPrefab", pickup);
            enemy.SetEnemyType(type); // what the editor's OnValidate leaves in the scene
            return enemy;
        }

        // Templates kept outside the scene: the mask an enemy drops and its death particle.
        public static (GameObject pickup, GameObject deathFx) EnemyPrefabs()
        {
            var pickup = EngineHost.MakePrefab("MaskPickup");
            pickup.layer = 2;
            Add<SphereCollider>(pickup, "isTrigger", true, "radius", 1f);
            Add<Mask>(pickup);
            Model(Go("MaskModel", pickup.transform), new Color(1f, 0.85f, 0.3f));
            var fx = EngineHost.MakePrefab("DeathParticle");
            Add<ParticleSystem>(fx);
            Add<ParticleSfx>(fx, "emitSound", Sound("Enemy Death"));
            return (pickup, fx);
        }

        // Settings menu: sections of bound rows (spec "field:increment:min:max", "#curves", "#sfx"), tabs, presets.
        public static void Menu(Transform canvas, GameSettings data, params (string name, string[] rows)[] sections)
        {
            var menu = Ui("SettingsMenu", canvas, 960, 540, 1920, 1080);
            Add<Image>(menu, "color", new Color(0, 0, 0, 0.6f));
            var win = Ui("Window", menu.transform, 960, 540, 1100, 900);
            var secs = Ui("Sections", win.transform, 960, 560, 1000, 700);
            var tabs = Ui("Tabs", secs.transform, 960, 940, 1000, 60);
            // The keyboard prompt sprites are also passed as `keyboardSprites`; gamepad sprites
            // are built from the Gamepad parts.
            var prev = Add<Image>(Ui("PrevPrompt", tabs.transform, 440, 940, 40, 40), "sprite", Icon("Key " + PartName("ChangeSection", false, 0)));
            var tab = Ui("Tab", tabs.transform, 960, 940, 160, 40);
            Add<Image>(tab);
            Add<Button>(tab);
            Add<InterfaceSfx>(tab, Sfx);
            Text(tab.transform, "Label", 960, 940, 150);
            var next = Add<Image>(Ui("NextPrompt", tabs.transform, 1480, 940, 40, 40), "sprite", Icon("Key " + PartName("ChangeSection", false, 1)));
            GameObject first = null;
            foreach (var (name, rows) in sections)
            {
                var sec = Ui(name, secs.transform, 960, 560, 1000, 700);
                Add<SettingsSection>(sec);
                // Each section starts its rows at y = 870, and each row moves y down by its own
                // height.
                float y = 870;
                foreach (var spec in rows)
                    y = Row(sec.transform, data, spec, y, ref first);
            }
            var presets = Ui("Presets", win.transform, 960, 140, 1000, 60);
            var pt = Ui("Preset", presets.transform, 960, 140, 220, 44);
            Add<Image>(pt);
            Add<Button>(pt);
            Add<InterfaceSfx>(pt, Sfx);
            Text(pt.transform, "Label", 960, 140, 200);
            Add<PresetSettings>(presets, "buttonTemplate", pt.transform);
            Add<SettingsSections>(secs, "sectionButtonTemplate", tab.transform, "buttonContainer", tabs.transform,
                "changeSectionInput", Ref("ChangeSection"), "sectionSwitchPrompts", new[] { prev, next }, "presetsContainer", presets.transform,
                "keyboardSprites", new[] { prev.sprite, next.sprite },
                "gamepadSprites", new[] { Icon("Pad " + PartName("ChangeSection", true, 0)), Icon("Pad " + PartName("ChangeSection", true, 1)) });
            Add<SettingsUI>(menu, "firstSelectable", first, "mainWindow", win.transform, "toggleInput", Ref("Pause"), "cancelInput", Ref("Cancel"));
            Add<CanvasGroup>(menu);
        }

        /// <summary>
        /// Returns the y for the next row. "#curves" is handed to `Curves`, "#sfx" and "#volume"
        /// build fixed rows titled "SFX" and "Slider", and any other spec builds a bound numeric
        /// row named after its field with an empty label.
        /// </summary>
        static float Row(Transform sec, GameSettings data, string spec, float y, ref GameObject first)
        {
            if (spec == "#curves")
                return Curves(sec, data, y);
            var p = spec.Split(':');
            var title = spec == "#sfx" ? "SFX" : spec == "#volume" ? "Slider" : "";
            var row = Ui(title != "" ? title : p[0], sec, 960, y, 1000, 44);
            // Set only once across all sections, since `first` is shared by reference.
            first ??= row;
            Add<InterfaceSfx>(row, Sfx);
            Text(row.transform, "Label", 700, y, 420, title);
            if (spec == "#volume")
            {
                Add<AudioSource>(row, "resource", Sound("Slider Tick"));
                // `m_Value` is set by its serialized name; the slider starts at its maximum, 1.
                Add<Slider>(row, "maxValue", 1f, "m_Value", 1f);
                return y - 48;
            }
            if (spec == "#sfx")
            {
                var quick = Add<QuickAudioSettings>(row, "audioMixer", Mixer);
                Add<Image>(row, "sprite", Icon("Checkmark"));
                // Starts on; every change is forwarded to `QuickAudioSettings.SetSFXVolume`.
                Add<Toggle>(row, "m_IsOn", true).onValueChanged.AddListener(quick.SetSFXVolume);
                return y - 48;
            }
            Add<Selectable>(row);
            var num = Ui("Number", row.transform, 1280, y, 220, 40);
            Text(num.transform, "Value", 1280, y, 100);
            // The minus and plus buttons sit at 1190 and 1370, either side of the number at 1280.
            foreach (var (n, x) in new[] { ("-", 1190), ("+", 1370) })
            {
                var b = Ui(p[0] + n, num.transform, x, y, 40, 40);
                Add<Image>(b, "sprite", Icon(n == "-" ? "Minus" : "Plus"));
                Add<Button>(b, "navigation", NoNav);
            }
            // Reads spec part `i`, or falls back to `d` when the spec is shorter. For example,
            // "timeToCharge:0.05:0.1:3" gives increment 0.05 and clamp (0.1, 3). A part that is
            // not a number makes `float.Parse` throw.
            float F(int i, float d) => p.Length > i ? float.Parse(p[i], CultureInfo.InvariantCulture) : d;
            Add<NumberField>(num, "increment", F(1, 1), "clamp", new Vector2(F(2, 0), F(3, 0)));
            // Every field row gets both a number field and a toggle at the same spot;
            // `SettingsBinder` receives only the settings object and field name.
            var tg = Ui(p[0] + "Toggle", row.transform, 1280, y, 40, 40);
            Add<Image>(tg, "sprite", Icon("Checkmark"));
            Add<Toggle>(tg, "navigation", NoNav);
            Add<SettingsBinder>(row, "settings", data, "fieldName", p[0]);
            return y - 48;
        }

        // The curve picker: four preset curves each way, previews for acceleration and deceleration.
        static float Curves(Transform sec, GameSettings data, float y)
        {
            var go = Ui("Curves", sec, 960, y - 40, 1000, 120);
            var names = new[] { "Instant", "Linear", "EaseIn", "EaseOut" };
            var curves = new[]
            {
                new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)), AnimationCurve.Linear(0, 0, 1, 1),
                new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 2)), new AnimationCurve(new Keyframe(0, 0, 2, 2), new Keyframe(1, 1, 0, 0))
            };
            ButtonCurve[] Buttons(string way, float yy) => names.Select((n, i) =>
            {
                var b = Ui(way + n, go.transform, 560 + i * 150, yy, 140, 40);
                Add<Image>(b);
                var button = Add<Button>(b);
                Add<InterfaceSfx>(b, Sfx);
                Text(b.transform, "Label", 560 + i * 150, yy, 130);
                return new ButtonCurve { curveName = n, curve = curves[i], button = button, curveSprite = Icon("Curve " + n) };
            }).ToArray();
            var preview = Ui("Preview", go.transform, 1330, y - 40, 240, 110);
            var images = new[] { ("AccelPreview", 1250f), ("Arrow", 1330f), ("DecelPreview", 1410f) }
                .Select(i => Add<Image>(Ui(i.Item1, preview.transform, i.Item2, y - 40, 70, 70))).ToArray();
            // Only the middle image gets a sprite here; the two previews go to `AnimCurveSettings`
            // without one.
            images[1].sprite = Icon("Arrow");
            Add<AnimCurveSettings>(go, "gameSettings", data, "curveButtonsIn", Buttons("Accel", y), "curveButtonsOut", Buttons("Decel", y - 48),
                "curveImages", images);
            return y - 110;
        }
    }
}
