/*
 * Builds a settings panel where the player picks acceleration and deceleration curves from preset
 * buttons, and writes the chosen curve into the active GameSettings. Awake labels each preset
 * button and wires its click, select and pointer-enter to the same apply-and-preview path. Start
 * caches the image color, sets the edge navigation and calls Refresh. Refresh compares the
 * settings' current curves with the presets to show the matching sprite. Image slot 0 previews
 * acceleration and slot 2 previews deceleration.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FpsDemo;
using SlashDemo;
using TMPro;

namespace Common.SettingsUI
{
    public class AnimCurveSettings : MonoBehaviour
    {
        [Header("Target Settings")]
        [SerializeField] private Color blinkColor = Color.white;
        /// <summary>
        /// Only FpsSettings and SlashSettings are handled. ApplyCurve logs a warning for any other
        /// type, and Refresh ignores it.
        /// </summary>
        public GameSettings gameSettings;

        [Header("Acceleration Buttons")]
        public ButtonCurve[] curveButtonsIn;

        [Header("Deceleration Buttons")]
        public ButtonCurve[] curveButtonsOut;

        [Header("Image References")]
        public Image[] curveImages;
        /// <summary>
        /// Read from image 0 in Start and restored onto whichever image blinks.
        /// </summary>
        Color originalImageColor;

        private void Awake()
        {
            // Each foreach iteration gets its own btnCurve variable, so every closure applies its
            // own button's curve.
            foreach (var btnCurve in curveButtonsIn)
            {
                if (btnCurve.button)
                {
                    // Assign acceleration logic + sprite
                    btnCurve.button.onClick.AddListener(() => {
                        ApplyCurve(btnCurve.curve, true);
                        UpdateCurveImage(0, btnCurve.curveSprite);
                    });

                    AddTriggers(btnCurve.button, btnCurve.curve, true, btnCurve.curveSprite);
                    // Expects a TextMeshProUGUI child on the button; the label is set to
                    // curveName.
                    btnCurve.button.GetComponentInChildren<TextMeshProUGUI>().text = btnCurve.curveName;
                }
            }

            foreach (var btnCurve in curveButtonsOut)
            {
                if (btnCurve.button)
                {
                    // Assign deceleration logic + sprite
                    btnCurve.button.onClick.AddListener(() => {
                        ApplyCurve(btnCurve.curve, false);
                        UpdateCurveImage(2, btnCurve.curveSprite);
                    });
                    AddTriggers(btnCurve.button, btnCurve.curve, false, btnCurve.curveSprite);
                    btnCurve.button.GetComponentInChildren<TextMeshProUGUI>().text = btnCurve.curveName;
                }
            }
        }

        void Start()
        {
            originalImageColor = curveImages[0].color;
            SetupNavigation();
            Refresh();
        }
        
        /// <summary>
        /// Only the first and last button of each row get an explicit up or down target, taken from
        /// FindSelectableOnUp/Down. Using indices 0 and 3 requires at least four buttons per array.
        /// </summary>
        void SetupNavigation()
        {
            // Set navigation for the top buttons
            var topFirstNav = curveButtonsIn[0].button.navigation;
            // Navigation is a struct copy, so each one is written back to its button.
            topFirstNav.selectOnUp = curveButtonsIn[0].button.FindSelectableOnUp();
            curveButtonsIn[0].button.navigation = topFirstNav;

            var topLastNav = curveButtonsIn[3].button.navigation; // exclude actual value
            topLastNav.selectOnDown = curveButtonsIn[3].button.FindSelectableOnDown();
            curveButtonsIn[3].button.navigation = topLastNav;

            // Set navigation for the bottom buttons
            var bottomFirstNav = curveButtonsOut[0].button.navigation;
            bottomFirstNav.selectOnUp = curveButtonsOut[0].button.FindSelectableOnUp();
            curveButtonsOut[0].button.navigation = bottomFirstNav;

            var bottomLastNav = curveButtonsOut[3].button.navigation; // exclude actual value
            bottomLastNav.selectOnDown = curveButtonsOut[3].button.FindSelectableOnDown();
            curveButtonsOut[3].button.navigation = bottomLastNav;
        }
    
        public void Refresh()
        {
            // Refresh does nothing when gameSettings is null or of another type.
            switch (gameSettings)
            {
                case FpsSettings fpsSettings:
                    TryMatchCurve(fpsSettings.accelerationCurve, curveButtonsIn, 0);
                    TryMatchCurve(fpsSettings.decelerationCurve, curveButtonsOut, 2);
                    return;
                
                case SlashSettings slashSettings:
                    TryMatchCurve(slashSettings.accelerationCurve, curveButtonsIn, 0);
                    TryMatchCurve(slashSettings.decelerationCurve, curveButtonsOut, 2);
                    return;
            }
        }

        void ApplyCurve(AnimationCurve curve, bool isAcceleration)
        {
            // The settings get their own copy, so later edits to them leave the preset untouched.
            // A null preset is assigned as null.
            var cloned = CloneCurve(curve);
            
            switch (gameSettings)
            {
                case FpsSettings fpsSettings:
                    if (isAcceleration)
                        fpsSettings.accelerationCurve = cloned;
                    else
                        fpsSettings.decelerationCurve = cloned;
                    return;
                
                case SlashSettings slashSettings:
                    if (isAcceleration)
                        slashSettings.accelerationCurve = cloned;
                    else
                        slashSettings.decelerationCurve = cloned;
                    return; 
            }

            Debug.LogWarning(gameSettings.name + " does not support acceleration curves");
        }
        
        static AnimationCurve CloneCurve(AnimationCurve source)
        {
            if (source == null) return null;

            // The constructor copies the keyframes. Wrap modes are not part of the constructor, so
            // they are copied separately.
            var copy = new AnimationCurve(source.keys)
            {
                preWrapMode = source.preWrapMode,
                postWrapMode = source.postWrapMode
            };
            return copy;
        }
        
        void UpdateCurveImage(int index, Sprite sprite)
        {
            // The guard checks only for a null array and the upper bound. Slot 0 must exist
            // because its parent is punched for every index.
            if (curveImages == null || index >= curveImages.Length)
                return;

            // Update curve image sprite
            if (curveImages[index])
                curveImages[index].sprite = sprite;

            // Restart parent scale punch
            curveImages[0].transform.parent.DOComplete();
            // DOComplete finishes a running punch first so repeated hovers don't stack scale.
            // SetUpdate(true) runs the tween on unscaled time, so it still plays at timeScale 0.
            curveImages[0].transform.parent.DOPunchScale(-Vector3.one * 0.025f, 0.2f, 0).SetUpdate(true);

            // Restart image color blink
            curveImages[index].DOComplete();
            // Blinks to blinkColor over 0.25 s, then returns to the cached original color over
            // another 0.25 s.
            curveImages[index]
                .DOColor(blinkColor, 0.25f).SetUpdate(true)
                .OnComplete(() => { curveImages[index].DOColor(originalImageColor, 0.25f).SetUpdate(true); });
        }

        /// <summary>
        /// The first preset whose keys match wins. If none match, the image keeps its current
        /// sprite.
        /// </summary>
        void TryMatchCurve(AnimationCurve current, ButtonCurve[] options, int imageIndex)
        {
            foreach (var option in options)
            {
                if (CurvesEqual(current, option.curve))
                {
                    UpdateCurveImage(imageIndex, option.curveSprite);
                    break;
                }
            }
        }

        /// <summary>
        /// Compares key count, then each key's time, value and both tangents with
        /// Mathf.Approximately. Wrap modes and weights are not compared. For example, two 2-key
        /// curves that differ only in the second key's outTangent return false.
        /// </summary>
        bool CurvesEqual(AnimationCurve a, AnimationCurve b)
        {
            if (a == null || b == null)
                return false;

            if (a.length != b.length)
                return false;

            for (int i = 0; i < a.length; i++)
            {
                var keyA = a[i];
                var keyB = b[i];

                if (!Mathf.Approximately(keyA.time, keyB.time)) return false;
                if (!Mathf.Approximately(keyA.value, keyB.value)) return false;
                if (!Mathf.Approximately(keyA.inTangent, keyB.inTangent)) return false;
                if (!Mathf.Approximately(keyA.outTangent, keyB.outTangent)) return false;
            }

            return true;
        }
        
        void AddTriggers(Button button, AnimationCurve curve, bool isAcceleration, Sprite sprite)
        {
            // Reuses an existing EventTrigger so the entries are added to it rather than to a
            // second component.
            var trigger = button.gameObject.GetComponent<EventTrigger>();
            if (!trigger)
                trigger = button.gameObject.AddComponent<EventTrigger>();

            // Select covers keyboard and gamepad navigation, and PointerEnter covers mouse hover.
            // Both apply the curve at once, so just moving onto a button changes the setting
            // without a click.
            AddEvent(trigger, EventTriggerType.Select, data =>
            {
                ApplyCurve(curve, isAcceleration);
                UpdateCurveImage(isAcceleration ? 0 : 2, sprite);
            });

            AddEvent(trigger, EventTriggerType.PointerEnter, data =>
            {
                ApplyCurve(curve, isAcceleration);
                UpdateCurveImage(isAcceleration ? 0 : 2, sprite);
            });
        }

        void AddEvent(EventTrigger trigger, EventTriggerType type, Action<BaseEventData> callback)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            // Wraps the Action so it can be added as a UnityEvent listener.
            entry.callback.AddListener((data) => callback(data));
            trigger.triggers.Add(entry);
        }
        
        /// <summary>
        /// Returns the first acceleration button when entering from above and the one at index 3
        /// otherwise.
        /// </summary>
        public Button ButtonReference(bool comingFromTop)
        {
            return curveButtonsIn[comingFromTop ? 0 : 3].button;
        }
    }
    
    [Serializable]
    public class ButtonCurve
    {
        public string curveName = "Instant";
        public AnimationCurve curve;
        public Button button;
        public Sprite curveSprite;
    }
}
