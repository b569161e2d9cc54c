// Example host (plain stand-in for the Unity player's screen): the `show` text, one line per active object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Common;
using Common.SettingsUI;
using SlashDemo;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Produces the `show` text. Its `Active` walk also feeds `Host.Find`, so only objects listed
    /// here can be clicked or selected.
    /// </summary>
    static class ScreenText
    {
        /// <summary>
        /// Rounds to two decimals with the invariant culture; `Math.Round` rounds halves to even,
        /// so 0.125 becomes "0.12".
        /// </summary>
        static string N(float f) => Math.Round(f, 2).ToString(CultureInfo.InvariantCulture);
        static string V(Vector3 v) => $"({N(v.x)},{N(v.y)},{N(v.z)})";
        /// <summary>
        /// Alpha is printed only when it is below 1.
        /// </summary>
        static string C(Color c) => $"({N(c.r)},{N(c.g)},{N(c.b)}{(c.a < 1 ? "," + N(c.a) : "")})";

        // Active objects, depth first, in hierarchy order.
        public static IEnumerable<GameObject> Active()
        {
            IEnumerable<GameObject> Walk(Transform t) =>
                t.gameObject.activeSelf ? new[] { t.gameObject }.Concat(t.Cast<Transform>().SelectMany(Walk)) : Enumerable.Empty<GameObject>();
            return EngineHost.Roots.ToList().SelectMany(r => Walk(r.transform));
        }

        /// <summary>
        /// Writes a header line (time, cursor, input device, selected object, rumble motors,
        /// optional SFX mixer level), then one line per GUI label. After that comes one line per
        /// active object, indented two spaces for each ancestor.
        /// </summary>
        public static string Text()
        {
            var sb = new StringBuilder();
            var pad = Gamepad.current;
            var selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            sb.Append($"time={N(Time.time)} timeScale={N(Time.timeScale)} cursor={(Cursor.visible ? "visible" : "hidden")},{Cursor.lockState}");
            sb.Append($" device={(InputManager.UsingKeyboardAndMouse ? "Keyboard&Mouse" : "Gamepad")} selected={(selected ? selected.name + Label(selected) : "none")}");
            sb.Append($" motors=({N(pad.lowFrequencyMotorSpeed)},{N(pad.highFrequencyMotorSpeed)})");
            // `mixerSFX` is appended only when the mixer reports an "SFX" value.
            if (Shared.Mixer.GetFloat("SFX", out var sfx))
                sb.Append($" mixerSFX={N(sfx)}dB");
            sb.AppendLine();
            foreach (var (text, alpha) in GUI.Labels)
                sb.AppendLine($"gui \"{text}\" alpha={N(alpha)}");
            foreach (var go in Active())
            {
                int depth = 0;
                for (var t = go.transform.parent; t; t = t.parent)
                    depth++;
                sb.Append(' ', depth * 2).Append(go.name);
                foreach (var part in Describe(go))
                    sb.Append(' ').Append(part);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Yields the short parts printed after an object's name. Parts that come out empty are
        /// skipped.
        /// </summary>
        static IEnumerable<string> Describe(GameObject go)
        {
            var t = go.transform;
            if (t is RectTransform rt)
            {
                yield return $"at=({N(rt.position.x)},{N(rt.position.y)}) size=({N(rt.sizeDelta.x)},{N(rt.sizeDelta.y)})";
                if (Math.Abs(t.eulerAngles.z) > 0.5f)
                    yield return "spin=" + N(t.eulerAngles.z);
            }
            else
            {
                yield return "pos=" + V(t.position);
                var f = t.forward;
                // Facing is printed only when it is not straight along +z. The camera's 8° pitch
                // gives z ≈ 0.99, so it is printed.
                if (Math.Abs(f.x) > 1e-3f || f.z < 0.9999f)
                    yield return $"facing=({N(f.x)},{N(f.y)},{N(f.z)})";
            }
            var s = t.localScale;
            // Scale is printed as one number when all three axes match after rounding; (2, 2, 2)
            // gives "scale=2".
            if (s != Vector3.one)
                yield return N(s.x) == N(s.y) && N(s.y) == N(s.z) ? "scale=" + N(s.x) : "scale=" + V(s);
            // Includes inactive components but keeps only those on `go` itself.
            foreach (var c in go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go))
            {
                // The first matching case wins, so `Toggle` and `Slider` are described by their
                // own cases rather than the `Selectable` case further down.
                var part = c switch
                {
                    Stats st => $"hp={N(st.currentHealth)}/{N(st.maxHealth)}",
                    PlayerController p => $"state={p.State}" + (Field(p, "lockedEnemy") is Transform e && e ? " target=" + e.name : ""),
                    Enemy e => $"state={e.State}",
                    Mask m => $"mask=({N(m.StatValues.maxHealth)}hp,{N(m.StatValues.attackDamage)}dmg)",
                    PlayerDetector d => d.PlayerNearby ? "playerNearby" : null,
                    Camera cam => "camera fov=" + N(cam.fieldOfView),
                    ParticleSystem ps => ps.playCount > 0 ? $"particle={(ps.isPlaying ? "playing" : "stopped")} plays={ps.playCount}" : null,
                    Renderer r => Mat(r.material),
                    Animator a => a.Parameters.Count > 0 ? "anim[" + string.Join(",", a.Parameters.Select(kv => kv.Key + "=" + kv.Value)) + "]" : null,
                    AudioSource a => (a.isPlaying ? $"sound=\"{a.resource?.name}\"" : "") + (a.mute ? " muted" : "") + (a.volume != 1 ? " volume=" + N(a.volume) : "") + (a.playCount > 0 ? $" plays={a.playCount}" : ""),
                    CanvasGroup g => "alpha=" + N(g.alpha) + (g.interactable ? "" : " noninteractable"),
                    Image i => (i.sprite ? $"sprite=\"{i.sprite.name}\"" : "") + (i.color != Color.white ? " color=" + C(i.color) : ""),
                    TextMeshProUGUI x => $"text=\"{x.text}\"" + (x.color.a < 1 ? " alpha=" + N(x.color.a) : ""),
                    Slider sl => "value=" + N(sl.value),
                    ProjectileController pc => Field(pc, "isCharging") is true ? "charging" : null,
                    Toggle tg => (tg.isOn ? "on" : "off") + (tg.interactable ? "" : " greyed"),
                    Selectable sel => sel.interactable ? null : "disabled",
                    SettingsUI ui => ui.isPaused ? "paused" : null,
                    CinemachineImpulseSource i => i.ImpulseCount > 0 ? $"impulses={i.ImpulseCount} velocity={V(i.LastVelocity)}" : null,
                    CinemachinePositionComposer pc => "distance=" + N(pc.CameraDistance),
                    CinemachineImpulseListener l => "shake=" + (l.enabled ? "on" : "off"),
                    CinemachineTargetGroup tg => "group=" + string.Join(",", tg.Targets.Select(x => (x.Object ? x.Object.name : "none") + ":" + N(x.Weight))),
                    CinemachineCamera => "vcam",
                    _ => null
                };
                // Trimming removes the leading space an `AudioSource` part has when it is not
                // playing.
                if (!string.IsNullOrWhiteSpace(part))
                    yield return part.Trim();
            }
        }

        static string Mat(Material m)
        {
            // Emission is added only when r + g + b is above 0, so the black emission set by
            // `Model` stays hidden.
            var e = m.GetColor("_EmissionColor");
            return "color=" + C(m.color) + (e.r + e.g + e.b > 0 ? " emission=" + C(e) : "");
        }

        /// <summary>
        /// Returns the label as ("text"), or an empty string, and is appended directly to the
        /// selected object's name.
        /// </summary>
        static string Label(GameObject g) => g.GetComponentInChildren<TextMeshProUGUI>() is { } t && t ? $"(\"{t.text}\")" : "";

        /// <summary>
        /// Reads a non-public instance field declared on the object's own runtime type; returns
        /// null if there is none.
        /// </summary>
        static object Field(object o, string name) =>
            o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(o);
    }
}
