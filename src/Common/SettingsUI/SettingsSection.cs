/*
 * Resets a UI section's horizontal anchored position to zero while keeping its vertical offset,
 * using the RectTransform cached in Awake.
 */
using UnityEngine;

namespace Common.SettingsUI
{
    /// <summary>
    /// One section´s internal position fixer.
    /// </summary>
    public class SettingsSection : MonoBehaviour
    {
        private RectTransform rect;
        private void Awake()
        {
            rect = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Call only after Awake has run, since rect is unset until then.
        /// </summary>
        public void ResetPosition()
        {
            rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
        }
    }
}
