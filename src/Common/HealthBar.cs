/*
 * Keeps a screen-space health bar over a target and animates it when health changes. Setup gives
 * the target and an offset, and Update projects that point to the screen each frame, hiding the
 * bar while it is behind the camera. UpdateVisual resizes the fill at once, while a delayed rect
 * catches up after a pause. With fadeWhenIdle, the bar starts transparent, pops in on a change and
 * fades out after visibleDuration seconds without an update; DestroyBar fades it before destroying
 * the object.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public class HealthBar : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private RectTransform bgRect;
        [SerializeField] private RectTransform fillRect;
        [SerializeField] private RectTransform delayedRect;

        [Header("Settings")]
        [SerializeField] private bool fadeWhenIdle = true;
        [SerializeField] private float visibleDuration = 2f;
        [SerializeField] private float fadeDuration = .5f;

        private Camera mainCamera;
        
        private Transform target;
        /// <summary>
        /// Cast to Vector3 when used, so it shifts the world anchor along x and y only.
        /// </summary>
        private Vector2 offset;

        private CanvasGroup canvasGroup;
        
        private Coroutine fadeCoroutine;
        
        private bool isVisible;
        private bool behindCamera;

        private void Start()
        {
            mainCamera = Camera.main;
            canvasGroup = GetComponent<CanvasGroup>();

            if (fadeWhenIdle && canvasGroup)
            {
                canvasGroup.alpha = 0;
                isVisible = false;
            }
        }

        public void Setup(Stats statsFromTarget, Vector2 targetOffset = default)
        {
            target = statsFromTarget.transform;
            offset = targetOffset;
        }

        private void Update()
        {
            if (!target || !mainCamera)
            {
                return;
            }

            var screenPos = mainCamera.WorldToScreenPoint(target.position + (Vector3)offset);

            // A negative z from WorldToScreenPoint means the point lies behind the camera. The bar
            // is hidden there, and its position is left as is until the point comes back in front.
            if (screenPos.z < 0f)
            {
                if (canvasGroup)
                {
                    canvasGroup.alpha = 0;
                }
                behindCamera = true;
                return;
            }

            // Back in front of the camera, the bar shows again if it was showing before.
            if (behindCamera && canvasGroup)
            {
                canvasGroup.alpha = isVisible || !fadeWhenIdle ? 1 : 0;
            }
            behindCamera = false;

            transform.position = screenPos;
        }

        public void UpdateVisual(Stats stats)
        {
            // Guards the division below; a ratio outside 0..1 is clamped.
            if (stats.maxHealth <= 0f) return;
            
            var amount = Mathf.Clamp01(stats.currentHealth / stats.maxHealth);
            
            if (!bgRect || !fillRect) return;

            var size = fillRect.sizeDelta;
            // Width follows the background: 30 of 120 health gives 0.25, so a 200 px background
            // yields a 50 px fill.
            size.x = bgRect.rect.width * amount;
            fillRect.sizeDelta = size;

            // A hit of at least half the maximum health, such as 60 on 120, holds the delayed rect
            // for 0.35 s instead of 0.23 s before it shrinks to the new size.
            var bigHit = stats.lastDamage >= stats.maxHealth/2;
            
            delayedRect.gameObject.SetActive(true);
            // Completing the previous catch-up first keeps rapid hits from tweening from a
            // half-way size.
            delayedRect.DOComplete();
            delayedRect.DOSizeDelta(size, .25f).SetEase(Ease.OutBack).SetDelay(bigHit ? .35f : .23f);

            if (!fadeWhenIdle || !canvasGroup) return;

            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }
            
            if (!isVisible)
            {
                canvasGroup.DOFade(1f, .2f);
                isVisible = true;
                transform.DOKill();
                // From() plays the scale from 0 up to the current scale, giving a pop-in on the
                // first change after being hidden.
                transform.DOScale(0f, 0.4f).From().SetEase(Ease.OutBack);
            }

            fadeCoroutine = StartCoroutine(FadeCoroutine());
        }

        private IEnumerator FadeCoroutine()
        {
            yield return new WaitForSeconds(visibleDuration);
            
            delayedRect.gameObject.SetActive(false);
            
            var elapsed = 0f;
            
            var startAlpha = canvasGroup.alpha;
            
            // This flag is cleared before the fade runs, so a change arriving mid-fade counts as
            // hidden and replays the fade-in and pop.
            isVisible = false;
            
            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / fadeDuration);
                canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t);
                yield return null;
            }
        }
        
        private void OnDestroy()
        {
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }

            transform.DOKill();
            canvasGroup.DOKill();
            fillRect.DOKill();
            delayedRect.DOKill();
        }
        
        public void DestroyBar()
        {
            canvasGroup.DOFade(0f, .13f).OnComplete(() => Destroy(gameObject));
        }
    }
}
