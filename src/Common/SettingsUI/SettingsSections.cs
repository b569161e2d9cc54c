/*
 * Builds a tab button for each SettingsSection child, shows one section at a time, and wires
 * explicit controller navigation. That navigation links the fields within each section, the tab
 * bar, and the presets container. Start must create the buttons before SetupFieldsNavigation and
 * ShowSection, since both index into spawnedButtons. A section-switch input action cycles the tabs
 * with wrap-around while the settings UI is paused. Input-device events swap the two prompt icons
 * between keyboard and gamepad sprites. Event subscriptions follow OnEnable and OnDisable, so they
 * are active only while this object is enabled.
 */
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Common.SettingsUI
{
    public class SettingsSections : MonoBehaviour
    {
        private SettingsUI settingsUI;
        private GameSettings gameSettings;

        private SettingsSection[] allSections;

        [SerializeField] private Transform sectionButtonTemplate;

        [SerializeField] private Transform buttonContainer;

        [SerializeField] private float tweenDuration = 0.25f;

        public InputActionReference changeSectionInput;
        
        /// <summary>
        /// Index 0 and index 1 are the two switch prompts. Both sprite arrays use the same indices.
        /// </summary>
        public Image[] sectionSwitchPrompts;
        public Sprite[] keyboardSprites;
        public Sprite[] gamepadSprites;

        private Button[] spawnedButtons;
        /// <summary>
        /// Height of an unselected tab, read once from the template.
        /// </summary>
        private float defaultHeight;
        
        /// <summary>
        /// Index of the tab currently shown. ShowSection updates it.
        /// </summary>
        private int currentIndex;

        [SerializeField] private Transform presetsContainer;
        private void OnEnable()
        {
            // Subscribed on each enable, as OnDisable removes them.
            changeSectionInput.action.performed += ChangeSectionInput;
            // Both handlers refresh the prompt icons, on a device change and on each triggered
            // action.
            InputManager.InputDeviceChangedEvent += InputManagerOnInputDeviceChangedEvent;
            InputManager.ActionTriggeredEvent += InputManagerOnActionTriggeredEvent;
        }

        private void Start()
        {
            settingsUI = GetComponentInParent<SettingsUI>();
            // Inactive children are skipped by default, so only sections active at Start get a
            // tab.
            allSections = GetComponentsInChildren<SettingsSection>();
            defaultHeight = sectionButtonTemplate.GetComponent<RectTransform>().sizeDelta.y;

            SetupButtons();
            SetupFieldsNavigation();
            ShowSection(0);
            gameSettings = GlobalManager.instance.data;
        }

        private void InputManagerOnActionTriggeredEvent(InputAction action, bool down)
        {
            // Keyboard or gamepad sprites are chosen by the input mode InputManager currently
            // reports.
            sectionSwitchPrompts[0].sprite =
                InputManager.UsingKeyboardAndMouse ? keyboardSprites[0] : gamepadSprites[0];
            sectionSwitchPrompts[1].sprite =
                InputManager.UsingKeyboardAndMouse ? keyboardSprites[1] : gamepadSprites[1];
        }

        private void InputManagerOnInputDeviceChangedEvent(InputDevice device)
        {
            sectionSwitchPrompts[0].sprite =
                InputManager.UsingKeyboardAndMouse ? keyboardSprites[0] : gamepadSprites[0];
            sectionSwitchPrompts[1].sprite =
                InputManager.UsingKeyboardAndMouse ? keyboardSprites[1] : gamepadSprites[1];
        }

        private void OnDisable()
        {
            changeSectionInput.action.performed -= ChangeSectionInput;
            InputManager.InputDeviceChangedEvent -= InputManagerOnInputDeviceChangedEvent;
            InputManager.ActionTriggeredEvent -= InputManagerOnActionTriggeredEvent;
        }

        private void ChangeSectionInput(InputAction.CallbackContext context)
        {
            if (!settingsUI)
                return;
            
            // Switching sections works only while the settings UI is paused.
            if (!settingsUI.isPaused)
                return;

            // The action value is added to the current index and wrapped. For example, with 4
            // sections, index 0 and a value of -1 gives Repeat(-1, 4) = 3, the last section.
            int newSection = (int)Mathf.Repeat(currentIndex + context.ReadValue<float>(), allSections.Length);
            // Maps a negative value to prompt 0 and a positive value to prompt 1, so the matching
            // icon is punched.
            int index = (int)Mathf.Clamp01(context.ReadValue<float>());
            
            sectionSwitchPrompts[index].transform.DOComplete();
            sectionSwitchPrompts[index].transform.DOPunchScale(Vector3.one * 0.2f, 0.2f, 10, 1).SetUpdate(true);
            
            EventSystem.current.SetSelectedGameObject(spawnedButtons[newSection].gameObject);
            
            ShowSection(newSection);
            currentIndex = newSection;
        }

        private void SetupButtons()
        {
            sectionButtonTemplate.gameObject.SetActive(false);
            spawnedButtons = new Button[allSections.Length];

            for (int i = 0; i < allSections.Length; i++)
            {
                // Each lambda captures its own copy, so button i always shows section i.
                int sectionIndex = i;
                var button = Instantiate(sectionButtonTemplate, buttonContainer);
                button.gameObject.SetActive(true);

                TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
                if (label)
                    label.text = allSections[i].name;

                Button btn = button.GetComponent<Button>();
                spawnedButtons[i] = btn;

                if (btn)
                    btn.onClick.AddListener(() => ShowSection(sectionIndex));

                allSections[i].ResetPosition();
            }
        }

        /// <summary>
        /// The chosen section is activated first, because UpdateCurrentSectionNavigation looks up
        /// its children, and inactive children are skipped.
        /// </summary>
        private void ShowSection(int index)
        {
            for (int i = 0; i < allSections.Length; i++)
            {
                allSections[i].gameObject.SetActive(i == index);
            }

            // The previous tab loses its navigation. If the same index is shown again,
            // UpdateCurrentSectionNavigation below restores it.
            if (currentIndex >= 0 && currentIndex < spawnedButtons.Length)
            {
                Navigation prevNav = new Navigation()
                {
                    mode = Navigation.Mode.None
                };
                spawnedButtons[currentIndex].navigation = prevNav;
            }
            // The previous tab shrinks back and the new one grows.
            AnimateButton(currentIndex, false);
            AnimateButton(index, true);
            currentIndex = index;

            UpdateCurrentSectionNavigation(index);
        }

        private void AnimateButton(int index, bool selected)
        {
            if (index < 0 || index >= spawnedButtons.Length)
                return;

            RectTransform rect = spawnedButtons[index].GetComponent<RectTransform>();
            // The selected tab is 1.6 times the default height. For example, 40 becomes 64.
            float targetHeight = selected ? defaultHeight * 1.6f : defaultHeight;

            // OutExpo over tweenDuration on unscaled time, so tabs animate while paused.
            rect.DOSizeDelta(new Vector2(rect.sizeDelta.x, targetHeight), tweenDuration)
                .SetEase(Ease.OutExpo)
                .SetUpdate(true);
        }

        private void SetupFieldsNavigation()
        {
            foreach (SettingsSection section in allSections)
            {
                // Only direct children are considered, in sibling order, so order in the hierarchy
                // sets the up/down order.
                Transform[] settings = section.transform.Cast<Transform>().ToArray();
                for (int i = 0; i < settings.Length; i++)
                {
                    Selectable selectable = settings[i].GetComponent<Selectable>();
                    if (selectable)
                    {
                        var nav = new Navigation() { mode = Navigation.Mode.Explicit };

                        // UP navigation
                        if (i == 0)
                        {
                            // The first field links upward to the tab button at its section's
                            // sibling index minus one.
                            nav.selectOnUp = spawnedButtons[selectable.transform.parent.GetSiblingIndex() - 1];
                        }
                        else
                        {
                            Selectable up = null;
                            // Walks up to the nearest earlier child that has a Selectable. An
                            // AnimCurveSettings child offers the button returned by
                            // ButtonReference(false). If nothing is found, Unity's automatic
                            // lookup is used.
                            for (int j = i - 1; j >= 0; j--)
                            {
                                up = settings[j].GetComponent<Selectable>();
                                if (up)
                                    break;
                                // Handle AnimCurveSettings case
                                if (settings[j].TryGetComponent(out AnimCurveSettings animCurveSettings))
                                {
                                    up = animCurveSettings.ButtonReference(false);
                                    if (up)
                                        break;
                                }
                            }

                            nav.selectOnUp = up ?? selectable.FindSelectableOnUp();
                        }

                        // DOWN navigation
                        if (i == settings.Length - 1)
                        {
                            // The last field links to whatever the automatic lookup finds below.
                            // If it finds nothing, it links to the first Selectable inside
                            // presetsContainer.
                            nav.selectOnDown = selectable.FindSelectableOnDown();
                            
                            
                            if (selectable.FindSelectableOnDown())
                            {
                                nav.selectOnDown = selectable.FindSelectableOnDown();
                            }
                            else
                            {
                                nav.selectOnDown =
                                    presetsContainer.GetComponentInChildren<Selectable>();
                            }
                        }
                        else
                        {
                            // Mirrors the upward scan, using ButtonReference(true) for
                            // AnimCurveSettings children.
                            Selectable down = null;
                            for (int j = i + 1; j < settings.Length; j++)
                            {
                                down = settings[j].GetComponent<Selectable>();
                                if (down)
                                    break;
                                // Handle AnimCurveSettings case
                                if (settings[j].TryGetComponent(out AnimCurveSettings animCurveSettings))
                                {
                                    down = animCurveSettings.ButtonReference(true);
                                    if (down)
                                        break;
                                }
                            }

                            nav.selectOnDown = down ?? selectable.FindSelectableOnDown();
                        }

                        selectable.navigation = nav;
                    }
                }
            }
        }

        /// <summary>
        /// The active tab links left and right to its neighbours, if they exist. Down goes to the
        /// Selectable on the first SettingsBinder in the section, when that exists. The first and
        /// last tabs have no left or right target, since there is no wrap-around here.
        /// </summary>
        private void UpdateCurrentSectionNavigation(int index)
        {
            if (index < 0 || index >= spawnedButtons.Length)
                return;

            Selectable button = spawnedButtons[index];
            Navigation nav = new Navigation { mode = Navigation.Mode.Explicit };

            // Set left/right
            if (index > 0)
                nav.selectOnLeft = spawnedButtons[index - 1];
            if (index < spawnedButtons.Length - 1)
                nav.selectOnRight = spawnedButtons[index + 1];

            // Set down to first UI element in the active section
            SettingsBinder settingsBinder = allSections[index].GetComponentInChildren<SettingsBinder>();
            if (settingsBinder)
            {
                Selectable selectable = settingsBinder.GetComponent<Selectable>();
                if (selectable)
                    nav.selectOnDown = selectable;
            }

            nav.selectOnUp = null; // disable up nav (optional)
            button.navigation = nav;
        }
    }
}
