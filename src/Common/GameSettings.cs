/*
 * Holds the feature toggles shared by the effect scripts and pushes changes out to the scene.
 * UpdateSettings either just raises OnSettingsUpdated or, with updateAll, first makes every
 * SettingsActivator, SettingsBinder and AnimCurveSettings in the loaded scenes re-read the values,
 * inactive ones included. ApplyPreset copies another asset's fields into this one by reflection,
 * then runs the full update so scene objects and listeners see the preset at once.
 */
using System;
using System.Reflection;
using Common.SettingsUI;
using UnityEngine;

namespace Common
{
    public class GameSettings : ScriptableObject
    {
        [Header("Information")]
        public string settingsTitle = "New Settings";
        public string settingsDescription = "New settings description";
        
        [Header("Global Settings")]
        public bool enemyLean = true;
        public bool enemyBlink = true;
        public bool enemyScale = true;
        public bool enemyHitParticle = true;
        public bool enemyDeathParticle = true;
        public bool enemyHealthBar = true;
        public bool showUI = true;
        
        [Header("Global Sounds")]
        public bool enemyHitSound = true;
        public bool enemyDeathSound = true;

        /// <summary>
        /// ApplyPreset skips this delegate field, so subscribers survive loading a preset.
        /// </summary>
        public Action OnSettingsUpdated;
        
        public void UpdateSettings(bool updateAll = false)
        {
            if (updateAll)
            {
                var toggles = FindObjectsByType<SettingsActivator>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
                foreach (var toggle in toggles)
                {
                    toggle.Apply();
                }
                
                var togglesUI = FindObjectsByType<SettingsBinder>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
                foreach (var toggleUI in togglesUI)
                {
                    toggleUI.OnSettingsUpdated();
                }

                var curves = FindObjectsByType<AnimCurveSettings>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
                foreach (var curve in curves)
                {
                    curve.Refresh();
                }
            }
            
            OnSettingsUpdated?.Invoke();
        }
        
        public void ApplyPreset(GameSettings preset)
        {
            if (!preset) return;
            
            // The types must match exactly, so a preset of a subclass or base class is rejected
            // even though they share fields.
            if (preset.GetType() != GetType())
            {
                Debug.LogWarning($"Preset type {preset.GetType().Name} does not match target type {GetType().Name}");
                return;
            }
            
            var fields = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (var f in fields)
            {
                // Fields marked NonSerialized and delegate fields such as OnSettingsUpdated are
                // skipped. Everything else is overwritten, title and description included.
                if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    continue;

                var value = f.GetValue(preset);

                if (value is AnimationCurve originalCurve)
                {
                    // Each curve gets a fresh copy of its keys and wrap modes, so later edits to
                    // this asset leave the preset's curve object unchanged.
                    var newCurve = new AnimationCurve(originalCurve.keys);
                    newCurve.preWrapMode = originalCurve.preWrapMode;
                    newCurve.postWrapMode = originalCurve.postWrapMode;
                    f.SetValue(this, newCurve);
                }
                else
                {
                    f.SetValue(this, value);
                }
            }

            UpdateSettings(true);
        }
    }
}
