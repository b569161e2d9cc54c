/*
 * Loads a scene and steps one engine frame, runs text commands through Host.Execute and fails the
 * test on the first rejected one, and finds objects and reads or writes their fields by
 * reflection.
 */
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Drives the example host the way a player types commands.
    static class Play
    {
        public static void Load(int scene)
        {
            Host.Load(scene);
            EngineHost.Frame();
        }

        public static string Do(params string[] lines)
        {
            var output = new StringWriter();
            foreach (var line in lines)
                Assert.True(Host.Execute(line, output), line + ": " + output);
            return output.ToString();
        }

        public static T One<T>() where T : Object => Object.FindAnyObjectByType<T>();

        public static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        public static void Set(object target, string name, object value) =>
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }
}
