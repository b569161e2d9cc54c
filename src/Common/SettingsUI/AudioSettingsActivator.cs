/*
 * Mutes or unmutes an AudioSource according to a bool field on the settings object, read by
 * reflection. Start runs the base setup, falls back to this GameObject as the target, and disables
 * the component when there is no AudioSource. ApplyState fills in the settings from GlobalManager
 * and looks up the field by name when either is still missing, then reads the flag.
 */
using System.Reflection;
using UnityEngine;

namespace Common.SettingsUI
{
    public class AudioSettingsActivator : SettingsActivator
    {
        private AudioSource _audioSource;

        protected override void Start()
        {
            base.Start();
            // The base turns this off when the field is missing or not a bool.
            if (!enabled)
                return;

            if (!target)
                target = gameObject;

            _audioSource = target.GetComponent<AudioSource>();
            if (!_audioSource)
            {
                Debug.LogWarning($"AudioSettingsActivator: No AudioSource found on {target.name}");
                enabled = false;
                return;
            }
            
            ApplyState();
        }

        protected override void ApplyState()
        {
            if (!settings)
            {
                // The global data is used only when no settings object was assigned.
                settings =  GlobalManager.instance.data;
            }

            if (fieldInfo == null)
            {
                // Both public and non-public instance fields are found by name.
                fieldInfo = settings.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            
            // true leaves the source audible; false mutes it.
            var isOn = (bool)fieldInfo.GetValue(settings);

            if (_audioSource)
                _audioSource.mute = !isOn;
        }
    }
}
