/*
 * Shows or hides a CanvasGroup by setting its alpha from a bool settings field. Start falls back
 * to this GameObject as the target and disables the component when no CanvasGroup is found.
 */
using UnityEngine;

namespace Common.SettingsUI
{
    public class CanvasSettingsActivator : SettingsActivator
    {
        private CanvasGroup _canvasGroup;

        protected override void Start()
        {
            base.Start();
            // The base turns this off when the field is missing or not a bool.
            if (!enabled)
                return;

            if (!target)
                target = gameObject;
            
            _canvasGroup = target.GetComponent<CanvasGroup>();
            if (!_canvasGroup)
            {
                Debug.LogWarning($"CanvasSettingsActivator: No CanvasGroup found on {target.name}");
                enabled = false;
                return;
            }
            
            ApplyState();
        }

        protected override void ApplyState()
        {
            // Unlike the audio variant, this relies on settings and fieldInfo already being set by
            // the base.
            var isOn = (bool)fieldInfo.GetValue(settings);
            
            // Only alpha changes; raycast blocking and interactability stay as they are.
            if (_canvasGroup)
                _canvasGroup.alpha = isOn ? 1 : 0;
        }
    }
}
