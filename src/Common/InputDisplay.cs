/*
 * Builds an on-screen control legend. Each action that InputManager binds gets a row cloned from a
 * template line, showing the action name and an icon taken from per-device sprite maps. Rows are
 * stored by action name. InputManager's bind, device-change and action-triggered events create the
 * rows, swap their icons and highlight presses. Every tween here uses SetUpdate(true), so the
 * legend keeps animating while Time.timeScale is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Common
{
    public class InputDisplay : MonoBehaviour
    {
        InputManager inputManager;
        
        [Header("Settings")]
        [SerializeField] DeviceIconMap[] deviceIconMaps;
        
        [Header("References")]
        [SerializeField] RectTransform controlDisplayLine;
        
        readonly Dictionary<string, InputUIEntry> entries = new();
        InputDevice currentDevice;
        /// <summary>
        /// Number of rows created so far. It decides between reusing and cloning the template and
        /// staggers the pop-in delay.
        /// </summary>
        int bindingCount = 0;
        
        void OnEnable()
        {
            // Handlers are added here and removed on both disable and destroy; removing a handler
            // that is not attached has no effect.
            InputManager.BindEvent += BindEvent;
            InputManager.InputDeviceChangedEvent += OnDeviceChanged;
            InputManager.ActionTriggeredEvent +=  ActionTriggered;
        }
        
        
        void ActionTriggered(InputAction action, bool down)
        {
            // Actions that never went through BindEvent have no row and are ignored.
            if (!entries.TryGetValue(action.name, out var entry)) return;

            // A repeated performed or canceled in the same state leaves the running tweens alone.
            if (entry.isPressed == down)
                return;

            var actionDevice = action.activeControl.device;

            // The icons only follow the pressing device when the legend is not already on keyboard
            // or mouse with InputManager agreeing. So a key press while a gamepad is shown
            // switches the icons, but a mouse click after a key press does not rebuild them.
            if (!(currentDevice is Keyboard || currentDevice is Mouse) || !InputManager.UsingKeyboardAndMouse)
            {
                if (actionDevice != currentDevice)
                    OnDeviceChanged(actionDevice);
            }

            entry.isPressed = down;

            // Pressed rows go to full opacity with a 5% larger icon; released rows return to the
            // 0.2 idle alpha that BindEvent gives new rows.
            var actionColor = down ? 1.0f : 0.2f;
            var iconTargetScale = down ? 1.05f : 1f;
            
            // Killing the previous tween first keeps a fast press and release from leaving two
            // fades competing for the same alpha.
            entry.iconFadeTween?.Kill();
            entry.iconFadeTween = entry.icon.DOFade(actionColor, 0.2f).SetUpdate(true);
            
            entry.labelFadeTween?.Kill();
            entry.labelFadeTween = entry.label.DOFade(actionColor, 0.2f).SetUpdate(true);

            entry.scaleTween?.Kill();
            entry.scaleTween = entry.icon.transform.DOScale(iconTargetScale, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
        }
        
        void BindEvent(InputAction action)
        {
            if (entries.ContainsKey(action.name))
                return;

            var targetGo = bindingCount == 0
                ? controlDisplayLine.gameObject
                : Instantiate(controlDisplayLine.gameObject, controlDisplayLine.parent);

            // Scale is set to one before the From() tween, which treats the current scale as the
            // end value. The row therefore always grows from 0 to full size, even though a clone
            // copies the template's scale.
            targetGo.transform.localScale = Vector3.one;

            // The delay staggers rows; for example, the third row (bindingCount 2) starts 0.12 s
            // after it is bound.
            targetGo.transform.DOScale(0, 0.4f)
                .From()
                .SetEase(Ease.OutBack)
                .SetDelay(bindingCount * 0.06f)
                .SetUpdate(true);

            targetGo.SetActive(true);

            // The icon is the first Image below the root, skipping the root's own Image; this is
            // null when there is none.
            var icon = targetGo.GetComponentsInChildren<Image>(true)
                .FirstOrDefault(i => i.gameObject != targetGo);

            var label = targetGo.GetComponentInChildren<TextMeshProUGUI>();

            if (icon)
                icon.DOFade(0.2f, 0.2f);

            if (label)
            {
                label.text = action.name;
                label.alpha = 0.2f;
            }

            var entry = new InputUIEntry
            {
                root = targetGo,
                icon = icon,
                label = label,
                action = action,
                actionName = action.name
            };

            entries[action.name] = entry;

            bindingCount += 1;
            
            // A device stored by SceneLoader overrides the rest. Otherwise the last known device
            // is used, or the first device the Input System lists.
            if (SceneLoader.instance.storeDeviceOnLoad != null)
            {
                currentDevice = SceneLoader.instance.storeDeviceOnLoad;
            }
            
            var device = currentDevice ?? InputSystem.devices[0];
            
            // Every new binding refreshes all rows, so earlier rows also switch to the chosen
            // device's icons.
            OnDeviceChanged(device);
        }
        
        void OnDeviceChanged(InputDevice device)
        {
            currentDevice = device;

            foreach (var entry in entries.Values)
            {
                var bindingName = InputManager.GetBindingNameForDevice(entry.action, device);

                // Actions with no binding for this device keep the icon they already had.
                if (bindingName != null)
                {
                    // Every non-gamepad device uses the "Keyboard&Mouse" icon set, the same split
                    // GetBindingNameForDevice uses to choose a binding.
                    var deviceName = device is Gamepad
                        ? "Gamepad"
                        : "Keyboard&Mouse";

                    UpdateIconForEntry(entry, deviceName, bindingName);
                }
            }
        }

        void UpdateIconForEntry(InputUIEntry entry, string deviceName, string controlName)
        {
            var newSprite = GetIconForBinding(deviceName, controlName);

            // When no sprite matches, the old icon stays and no animation plays.
            if (!newSprite) return;

            // Running transform tweens are completed first so a press scale or an earlier pop
            // cannot override the new pop from 0.2 to 1.
            entry.icon.transform.DOComplete();
            entry.icon.transform.localScale = Vector3.one;
            entry.icon.transform.DOScale(0.2f, 0.2f).From().SetEase(Ease.OutBack).SetUpdate(true);
            entry.icon.sprite = newSprite;
        }

        Sprite GetIconForBinding(string deviceName, string controlName)
        {
            // The first map with a matching device name and bind name wins; the result is null
            // when none matches.
            foreach (var map in deviceIconMaps)
            {
                if (map.deviceName != deviceName)
                    continue;

                foreach (var bind in map.bindIcons)
                {
                    if (bind.bindName.Equals(controlName, StringComparison.OrdinalIgnoreCase))
                        return bind.bindIcon;
                }
            }

            return null;
        }
       
        void OnDisable()
        {
            Unsubscribe();
        }


        void OnDestroy()
        {
            // Kills only this display's tweens, so fades elsewhere still finish.
            foreach (var entry in entries.Values)
            {
                entry.root.transform.DOKill();
                entry.icon.DOKill();
                entry.icon.transform.DOKill();
                entry.label.DOKill();
            }
            Unsubscribe();
        }
        
        void Unsubscribe()
        {
            InputManager.BindEvent -= BindEvent;
            InputManager.InputDeviceChangedEvent -= OnDeviceChanged;
            InputManager.ActionTriggeredEvent -= ActionTriggered;
        }
    }

    class InputUIEntry
    {
        public GameObject root;

        public Image icon;
        public TextMeshProUGUI label;

        public InputAction action;
        public string actionName;

        /// <summary>
        /// Last state applied by ActionTriggered, used to drop repeats.
        /// </summary>
        public bool isPressed;

        /// <summary>
        /// Each new press or release kills these before starting its own tweens.
        /// </summary>
        public Tween iconFadeTween;
        public Tween labelFadeTween;
        public Tween scaleTween;
    }
}
