/*
 * Binds one named field of a GameSettings asset to a row of settings UI, using reflection. Start
 * resolves the field and labels the row with a spaced version of its name. It then hides the
 * number control unless the field is a float or int, and hides the toggle unless it is a bool.
 * BindUI pushes the current value into the matching control, then adds listeners that write edits
 * back and call UpdateSettings(false). RefreshFromSettings pulls the value back when settings
 * change elsewhere. The row also handles submit, click, select and left/right move events itself:
 * it flips the toggle, punches the row's scale, and steps the number field.
 */
using System.Reflection;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common.SettingsUI
{
    [SelectionBase]
    public class SettingsBinder :
        MonoBehaviour,
        ISubmitHandler,
        IPointerDownHandler,
        ISelectHandler,
        IDeselectHandler,
        IMoveHandler
    {
        [SerializeField] private GameSettings settings;

        [SerializeField] private string fieldName;

        private FieldInfo fieldInfo;

        private NumberField numberField;
        private Toggle toggle;
        private TextMeshProUGUI settingLabel;

        private void Start()
        {
            // With an empty name nothing is bound, and fieldInfo stays null.
            if (fieldName == string.Empty)
                return;

            fieldInfo = settings.GetType().GetField(
                fieldName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);


            numberField = GetComponentInChildren<NumberField>();
            toggle = GetComponentInChildren<Toggle>();

            settingLabel = GetComponentInChildren<TextMeshProUGUI>();

            

            // The label is set before the field is validated, so a misspelt name still shows as
            // readable text.
            if (settingLabel)
                settingLabel.text = NicifyFieldName(fieldName);

            if (fieldInfo == null)
            {
                Debug.LogError("Field " + fieldName + " not found on " + settings.GetType().Name);
                enabled = false;
                return;
            }

            if (fieldInfo.FieldType != typeof(bool))
            {
                toggle.gameObject.SetActive(false);
            }

            if (fieldInfo.FieldType != typeof(float) && fieldInfo.FieldType != typeof(int))
            {
                            
                numberField.gameObject.SetActive(false);
            }


            BindUI();
        }

        public void OnSettingsUpdated()
        {
            RefreshFromSettings();
        }

        private void BindUI()
        {
            if (numberField && fieldInfo.FieldType == typeof(float))
            {
                // The first listener writes the edited value into the field. The second then tells
                // the settings object it changed, so listeners run in that order.
                numberField.SetValue((float)fieldInfo.GetValue(settings));
                numberField.onValueChanged.AddListener(v => { fieldInfo.SetValue(settings, v); });
                numberField.onValueChanged.AddListener(v => { settings.UpdateSettings(false); });
            }
            else if (numberField && fieldInfo.FieldType == typeof(int))
            {
                numberField.SetValue((int)fieldInfo.GetValue(settings));
                // The number field reports a float, which is rounded for int fields. For example,
                // 2.6 becomes 3.
                numberField.onValueChanged.AddListener(v => { fieldInfo.SetValue(settings, Mathf.RoundToInt(v)); });
                numberField.onValueChanged.AddListener(v => { settings.UpdateSettings(false); });
            }
            else if (toggle && fieldInfo.FieldType == typeof(bool))
            {
                // Changing isOn fires onValueChanged, so UseToggle's flip reaches the settings
                // through these listeners.
                toggle.isOn = (bool)fieldInfo.GetValue(settings);
                toggle.onValueChanged.AddListener(v => { fieldInfo.SetValue(settings, v); });
                toggle.onValueChanged.AddListener(v => { settings.UpdateSettings(false); });

                UpdateToggleState();
            }

            else
            {
                Debug.LogWarning($"Unsupported binding for {fieldName} on {fieldInfo.FieldType}");
            }
        }

        private void RefreshFromSettings()
        {
            // Guards against a row whose field never resolved.
            if (fieldInfo == null || !settings)
                return;

            if (numberField && fieldInfo.FieldType == typeof(float))
                numberField.SetValue((float)fieldInfo.GetValue(settings));
            else if (numberField && fieldInfo.FieldType == typeof(int))
                numberField.SetValue((int)fieldInfo.GetValue(settings));
            else if (toggle && fieldInfo.FieldType == typeof(bool))
            {
                toggle.isOn = (bool)fieldInfo.GetValue(settings);
                UpdateToggleState();
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            UseToggle();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            UseToggle();
        }

        /// <summary>
        /// Both submit and pointer-down flip the toggle. Rows without a toggle ignore them.
        /// </summary>
        private void UseToggle()
        {
            if (!toggle)
                return;

            toggle.isOn = !toggle.isOn;

            toggle.transform.DOComplete();
            toggle.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f, 10, 1).SetUpdate(true);
            
            UpdateToggleState();
        }

        private void UpdateToggleState()
        {
            // The toggle is interactable only while on, which ties its visual state to the value.
            toggle.interactable = toggle.isOn;
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Completes any running punch so the row returns to its resting scale first. The punch
            // is then shown only for non-keyboard-and-mouse input.
            transform.DOComplete();

            if (!InputManager.UsingKeyboardAndMouse)
            {
                transform.DOPunchScale(Vector3.one * 0.05f, 0.2f, 10, 1).SetUpdate(true);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
        }


        /// <summary>
        /// Upper-cases the first letter and puts a space before each later capital. For example,
        /// "masterVolume" becomes "Master Volume".
        /// </summary>
        private string NicifyFieldName(string raw)
        {
            if (string.IsNullOrEmpty(raw))
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append(char.ToUpper(raw[0]));

            for (int i = 1; i < raw.Length; i++)
            {
                char c = raw[i];
                if (char.IsUpper(c))
                    sb.Append(' ');
                sb.Append(c);
            }

            return sb.ToString();
        }

        public void OnMove(AxisEventData eventData)
        {
            // Left and right step the value only when this row shows a number field.
            if (!numberField || !numberField.gameObject.activeSelf)
                return;

            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    numberField.IncrementValue(false, new BaseEventData(EventSystem.current));
                    break;
                case MoveDirection.Right:
                    numberField.IncrementValue(true, new BaseEventData(EventSystem.current));
                    break;
            }
        }
    }
}
