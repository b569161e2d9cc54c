/*
 * Loads every settings preset asset stored under Resources/Settings/ in a folder named after the
 * runtime type of the global settings object, and builds one button per preset from a hidden
 * template. Clicking a button applies that preset to the global settings, and the number keys 1 to
 * 9 press the first nine buttons. When the settings UI is not paused, applying a preset also fades
 * in its title near the bottom of the screen. ShowPresetText drives guiAlpha with a tween, and
 * OnGUI draws the title from guiAlpha each frame. Start must run before Update, because Update
 * reads buttons and parentCanvasGroup.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common.SettingsUI
{
    public class PresetSettings : MonoBehaviour
    {
        private SettingsUI settingsUI;

        [SerializeField] private Transform buttonTemplate;

        /// <summary>
        /// One entry per asset found in the Resources folder. An entry's index matches its slot in
        /// buttons.
        /// </summary>
        private ScriptableObject[] loadedPresets;
        private GameSettings targetSettings;

        /// <summary>
        /// Slots stay null for any preset whose template copy has no Button component.
        /// </summary>
        private Button[] buttons;

        private CanvasGroup parentCanvasGroup;
        
        private void Start()
        {
            settingsUI = GetComponentInParent<SettingsUI>();
            parentCanvasGroup = GetComponentInParent<CanvasGroup>();
            
            targetSettings = GlobalManager.instance.data;
            if (!targetSettings)
            {
                Debug.LogError("No target settings found in GlobalManager.instance.data");
                return;
            }

            string type = targetSettings.GetType().Name;
            loadedPresets = Resources.LoadAll<ScriptableObject>("Settings/" + type);
            // The folder name comes from the concrete class name, so each settings subclass gets
            // its own preset folder.
            buttons = new Button[loadedPresets.Length];

            // The template is only a prototype, so it is hidden even when no presets exist.
            buttonTemplate.gameObject.SetActive(false);

            if (loadedPresets == null || loadedPresets.Length == 0)
            {
                Debug.LogWarning("No presets found at Resources/Settings/" + type);
                return;
            }

            for (int i = 0; i < loadedPresets.Length; i++)
            {
                // Every asset in the folder must be a GameSettings, or this cast throws.
                GameSettings gameSetting = (GameSettings)loadedPresets[i];
                var button = Instantiate(buttonTemplate, transform);
                button.gameObject.SetActive(true);

                TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
                if (label)
                {
                    label.text = gameSetting.settingsTitle;
                }

                Button btn = button.GetComponent<Button>();
                if (btn)
                {
                    buttons[i] = btn;
                    // Capture locals for closure correctness
                    btn.onClick.AddListener(() => { ApplyPreset(gameSetting); });
                }
            }
        }

        private void Update()
        {
            // Check numbers 1-9
            for (int i = 1; i <= 9; i++)
            {
                // Alpha0 + i gives Alpha1 to Alpha9. For example, i = 3 gives Alpha3, which
                // presses buttons[2].
                if (Input.GetKeyDown(KeyCode.Alpha0 + i))
                {
                    bool madeInteractable = false;
                    // A Button ignores submit while its CanvasGroup is not interactable. The group
                    // is opened for this one press and closed again afterward.
                    if (!parentCanvasGroup.interactable)
                    {
                        parentCanvasGroup.interactable = true;
                        madeInteractable = true;
                    }
                    
                    int buttonIndex = i - 1;
                    if (buttonIndex < buttons.Length)
                    {
                        Button targetButton = buttons[buttonIndex];
                        EventSystem.current.SetSelectedGameObject(targetButton.gameObject);
                        // Sends a submit event to the button, which runs its onClick listener and
                        // so calls ApplyPreset.
                        ExecuteEvents.Execute(targetButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                        
                        // Finishes any running punch first, so quick repeated presses start from
                        // the resting scale.
                        targetButton.transform.DOComplete();
                        // SetUpdate(true) runs the tween on unscaled time, so it still plays while
                        // Time.timeScale is zero.
                        targetButton.transform.DOPunchScale(Vector3.one/3, 0.2f, 10, 1).SetUpdate(true);
                    }

                    if (madeInteractable)
                    {
                        parentCanvasGroup.interactable = false;
                        // Clears the selection so the menu is not left with a highlighted button
                        // while it is non-interactive.
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }
            }
        }

        private void ApplyPreset(GameSettings preset)
        {
            if (targetSettings && preset)
            {
                targetSettings.ApplyPreset(preset);
                // The title banner is shown only when settingsUI reports it is not paused.
                if (!settingsUI.isPaused)
                {
                    ShowPresetText(preset.settingsTitle.ToUpper()); 
                }
                
            }
            else
            {
                Debug.LogWarning("PresetButton missing targetSettings or preset reference.");
            }
        }

        private string guiMessage = "";
        private float guiAlpha = 0f;
        /// <summary>
        /// Holds the running fade so that a newer preset can cancel it.
        /// </summary>
        private Tween fadeTween;


        private void ShowPresetText(string message)
        {
            guiMessage = message;
                    
            // Kill(false) stops the old fade where it is instead of jumping it to the end, and
            // guiAlpha is then reset to 0 for a fresh fade-in.
            fadeTween?.Kill(false);
            guiAlpha = 0f;

            
            // Fades in over 0.4 s, holds for 1.2 s, then fades out over 0.6 s, 2.2 s in total. It
            // runs on unscaled time so it also plays while paused.
            fadeTween = DOTween.Sequence()
                .Append(DOTween.To(() => guiAlpha, x => guiAlpha = x, 1, 0.4f).SetEase(Ease.OutCubic))
                .AppendInterval(1.2f)
                .Append(DOTween.To(() => guiAlpha, x => guiAlpha = x, 0, 0.6f).SetEase(Ease.OutCubic))
                .SetUpdate(true);
        }

        private void OnGUI()
        {
            // Nothing is drawn once the fade has finished or before any preset has been applied.
            if (guiAlpha <= 0f) return;

            GUIStyle style = new GUIStyle(GUI.skin.label)
            {
                fontSize = 24,
                alignment = TextAnchor.MiddleCenter
            };

            Color old = GUI.color;
            // Keeps the current tint and replaces only its alpha with the tweened value.
            GUI.color = new Color(old.r, old.g, old.b, guiAlpha);

            // The label spans the full width, 40 px tall, with its top at 90% of the screen
            // height. On a 1080 px screen that puts it at y = 972.
            GUI.Label(
                new Rect(0, Screen.height * 0.9f, Screen.width, 40),
                guiMessage,
                style
            );

            // Restores the colour so later OnGUI drawing is not faded.
            GUI.color = old;
        }

    }
}
