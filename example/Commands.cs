// Example host (plain stand-in for the Unity player): scene registration and the typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Holds the typed-command front end. `Setup` registers both scene builders once. `Load`
    /// rebuilds a scene from a clean state. `Execute` turns one text line into engine, input or UI
    /// calls and reports whether it succeeded.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Guards `Setup`, so the two scenes are registered only on the first call, however many
        /// times `Load` runs.
        /// </summary>
        static bool registered;

        public static void Setup()
        {
            if (registered)
                return;
            registered = true;
            // Scene index 0 is the Slash scene and index 1 is the FPS scene; `Load` passes its
            // index straight to `EngineHost.LoadScene`.
            EngineHost.RegisterScene(0, "Slash", SlashScene.Build);
            EngineHost.RegisterScene(1, "FPS", FpsScene.Build);
        }

        public static void Load(int scene)
        {
            Setup();
            EngineHost.Reset();
            // The asset cache is cleared before loading, so the new scene's `Build` creates its
            // settings, controls, mixer, sprites and sounds afresh instead of reusing the previous
            // scene's objects.
            Shared.ClearAssets();
            EngineHost.LoadScene(scene);
        }

        public static string Show() => ScreenText.Text();

        public static bool Execute(string line, TextWriter output)
        {
            // Splitting drops empty entries, so "  press   Space " gives ["press", "Space"]; a
            // blank line gives no words and counts as success.
            var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return true;
            // Joins the remaining words with single spaces, so names containing spaces can be
            // clicked or selected; runs of spaces collapse to one.
            var rest = string.Join(" ", w.Skip(1));
            try
            {
                // When a case guard fails, control leaves the switch and reaches the
                // unknown-command error. Exceptions thrown by `F` inside a guard are caught below.
                switch (w[0])
                {
                    // A negative wait fails the guard and is reported as wrong arguments.
                    case "wait" when w.Length == 2 && F(w[1]) >= 0:
                        EngineHost.Run(F(w[1]));
                        return true;
                    case "press" when w.Length == 2:
                        InputHost.Press(w[1]);
                        return true;
                    case "release" when w.Length == 2:
                        InputHost.Release(w[1]);
                        return true;
                    case "stick" when w.Length == 4:
                        InputHost.Stick(w[1], F(w[2]), F(w[3]));
                        return true;
                    case "mouse" when w.Length == 3:
                        InputHost.MouseMove(F(w[1]), F(w[2]));
                        return true;
                    case "click" when w.Length > 1:
                        return UIHost.Click(Find(rest)) || Fail(output, $"'{rest}' cannot be clicked now");
                    case "select" when w.Length > 1:
                        UIHost.Select(Find(rest));
                        return true;
                    // Parsing ignores case, so "navigate up" gives `Up`; the value `None` is
                    // rejected.
                    case "navigate" when w.Length == 2 && Enum.TryParse(w[1], true, out MoveDirection d) && d != MoveDirection.None:
                        UIHost.Navigate(d);
                        return true;
                    case "submit" when w.Length == 1:
                        UIHost.Submit();
                        return true;
                    case "show" when w.Length == 1:
                        output.Write(Show());
                        return true;
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from number parsing, `Find` or the host calls, becomes an
                // error line and a false result.
                return Fail(output, e.Message);
            }
            return Fail(output, "unknown command or wrong arguments: " + line.Trim());
        }

        /// <summary>
        /// Uses the invariant culture, so "0.5" parses the same in every locale. NaN and infinities
        /// are rejected, and the thrown message reaches the user through `Execute`'s catch.
        /// </summary>
        static float F(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) && float.IsFinite(f)
            ? f : throw new ArgumentException($"'{s}' is not a number");

        /// <summary>
        /// Returns false, so a case can end with `... || Fail(...)` and report the error in one
        /// expression.
        /// </summary>
        static bool Fail(TextWriter output, string message)
        {
            output.WriteLine("error: " + message);
            return false;
        }

        // A UI object by name, or a selectable whose label reads NAME.
        static GameObject Find(string name)
        {
            // Materialised once because it may be searched three times.
            var all = ScreenText.Active().ToList();
            // Tries three matches in order. First, a selectable whose name or label equals the
            // text exactly. Second, any object with that exact name. Third, a selectable whose
            // label matches ignoring case. So "play" finds a button labelled "Play" only at the
            // third step.
            return all.FirstOrDefault(g => g.GetComponent<Selectable>() && (g.name == name || Label(g) == name))
                ?? all.FirstOrDefault(g => g.name == name)
                ?? all.FirstOrDefault(g => string.Equals(Label(g), name, StringComparison.OrdinalIgnoreCase) && g.GetComponent<Selectable>())
                ?? throw new ArgumentException($"no active object named '{name}'");
        }

        /// <summary>
        /// Null when the object and its children have no TextMeshPro text.
        /// </summary>
        static string Label(GameObject g) => g.GetComponentInChildren<TextMeshProUGUI>()?.text;
    }
}
