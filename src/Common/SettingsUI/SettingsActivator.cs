/*
 * Shows or hides a target GameObject according to a bool field on the global settings, read by
 * name through reflection. Start resolves the field and applies it once. Start also subscribes
 * ApplyState to OnSettingsUpdated, so later changes are mirrored, and OnDestroy removes that
 * subscription. If the name is missing or the field is not a bool, the component logs an error and
 * disables itself.
 */
using System.Reflection;
using UnityEngine;

namespace Common.SettingsUI
{
    public class SettingsActivator : MonoBehaviour
    {
        protected GameSettings settings;

        [SerializeField] protected string fieldName;
        [SerializeField] protected GameObject target;
        protected FieldInfo fieldInfo;

        private void Awake()
        {
            // Falls back to this GameObject. Start repeats the fallback in case target was cleared
            // in between.
            if (!target)
                target = gameObject;
        }

        protected virtual void Start()
        {
            settings = GlobalManager.instance.data;

            if (!target)
                target = gameObject;

            // Both public and non-public instance fields can be bound.
            fieldInfo = settings.GetType().GetField(
                fieldName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (fieldInfo == null || fieldInfo.FieldType != typeof(bool))
            {
                Debug.LogError("Field " + fieldName + " not found or not a bool on " + settings.GetType().Name);
                fieldInfo = null;
                // A bad field name disables the component, and ApplyState returns early while
                // fieldInfo is null.
                enabled = false;
                return;
            }

            ApplyState();

            settings.OnSettingsUpdated += ApplyState;
        }

        protected virtual void OnDestroy()
        {
            if (settings)
                settings.OnSettingsUpdated -= ApplyState;
        }
        
        /// <summary>
        /// Public entry point so UI events can force a refresh from the current settings value.
        /// </summary>
        public void Apply()
        {
            ApplyState();
        }

        protected virtual void ApplyState()
        {
            if (!settings || fieldInfo == null)
                return;

            bool value = (bool)fieldInfo.GetValue(settings);

            if (target)
                target.SetActive(value);
            else
                Debug.LogWarning("SettingsActivator on " + name + " has no target assigned.");
        }
    }
}
