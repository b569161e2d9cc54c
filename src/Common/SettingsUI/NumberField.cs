/*
 * Drives a numeric stepper. Child buttons step a stored value by increment, and the result is
 * rounded, optionally clamped, shown on a child label and raised through onValueChanged. The
 * SetValue overloads update only the label and do not raise the event. Awake finds the buttons and
 * the parent SettingsBinder with its InterfaceSfx. Every click also moves selection back to the
 * binder's object.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common.SettingsUI
{
    public class NumberField : MonoBehaviour
    {
        public float increment = 1;

        /// <summary>
        /// (0,0) means no clamp; any other pair is used as the min and max.
        /// </summary>
        public Vector2 clamp = Vector2.zero;
        
        private float value;
        
        private SettingsBinder binder;
        private InterfaceSfx sfx;
        
        private TextMeshProUGUI numberLabel;
        
        /// <summary>
        /// Set by the int overload of SetValue; the float overload does not clear it.
        /// </summary>
        [HideInInspector] public bool isInteger;
        private Button[] buttons;

        [HideInInspector] public UnityEngine.Events.UnityEvent<float> onValueChanged;
        
        void Awake()
        {
            numberLabel = gameObject.GetComponentInChildren<TextMeshProUGUI>();
            
            // Button order matters: index 1 increments and every other index decrements.
            buttons = gameObject.GetComponentsInChildren<Button>();

            binder = GetComponentInParent<SettingsBinder>();
            // A SettingsBinder must exist in a parent, but the InterfaceSfx may be missing.
            sfx = binder.GetComponent<InterfaceSfx>();
            
            for (int i = 0; i < buttons.Length; i++)
            {
                // Copies the loop index so each closure keeps its own value.
                int index = i;
                // Clicks pass a PointerEventData, which skips the submit sound in IncrementValue.
                buttons[i].onClick.AddListener(() => IncrementValue(index == 1, new PointerEventData(EventSystem.current)));
                buttons[i].onClick.AddListener(() => EventSystem.current.SetSelectedGameObject(binder.gameObject));
            }
        }

        public void SetValue(float floatInput)
        {
            value = floatInput;
            UpdateLabel();
        }
        
        public void SetValue(int intInput)
        {
            isInteger = true;
            value = intInput;
            UpdateLabel();
        }

        public void IncrementValue(bool positive, BaseEventData eventData)
        {
            // In integer mode the step is rounded first, so an increment of 1.5 steps by 2.
            float adjustedIncrement = isInteger ? Mathf.RoundToInt(increment) : increment;
            value += adjustedIncrement * (positive ? 1 : -1);
            // Rounds to two decimals to drop float drift, so adding 0.1 three times shows 0.3.
            value = (float)Math.Round(value, 2);
            
            if (clamp != Vector2.zero)
                value = Mathf.Clamp(value, clamp.x, clamp.y);
            
            // Invoke the onValueChanged event
            onValueChanged.Invoke(value);
            UpdateLabel();

            // Punch the scale of the corresponding button
            buttons[positive ? 1 : 0].transform.DOComplete();
            buttons[positive ? 1 : 0].transform.DOPunchScale(Vector3.right * 0.35f, 0.2f).SetUpdate(true);

            // The sound plays only for non-pointer calls, such as navigation input passed in by
            // another caller.
            if (sfx && eventData is not PointerEventData)
                sfx.PlaySubmitSound();
        }

        void UpdateLabel()
        {
            if (numberLabel)
                numberLabel.text = value.ToString();
        }
    }
}
