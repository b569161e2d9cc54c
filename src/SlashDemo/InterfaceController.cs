/*
 * Draws the player's target-lock UI. A preview marker appears over the enemy reported by
 * PreviewLockEvent, and a lock marker appears while LockInputEvent reports lock input. Each frame
 * both markers are moved to the target's screen position. Their visibility is set through
 * CanvasGroup alpha and the lock marker's scale. Enemies call TryClearTarget when destroyed so
 * that markers on them are hidden.
 */
using DG.Tweening;
using UnityEngine;

namespace SlashDemo
{
    public class InterfaceController : MonoBehaviour
    {
        private Camera mainCam;
        [SerializeField] private PlayerController player;
        [SerializeField] private RectTransform previewRect;
        [SerializeField] private RectTransform lockRect;
        [SerializeField] private Vector3 offset;
        private CanvasGroup previewGroup;
        private CanvasGroup lockGroup;
        [SerializeField] private Transform target;
        /// <summary>
        /// Remembered lock input, so a newly previewed target is locked at once while input is
        /// held.
        /// </summary>
        private bool activeLockInput;
        private AudioSource source;


        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            player.PreviewLockEvent += PreviewLockEvent;
            player.LockInputEvent += LockInputEvent;
            previewGroup = previewRect.GetComponent<CanvasGroup>();
            lockGroup = lockRect.GetComponent<CanvasGroup>();
            mainCam = Camera.main;
            source = GetComponent<AudioSource>();


            // Endless pulse and spin loops, killed by target in OnDestroy.
            previewRect.DOSizeDelta(previewRect.sizeDelta * 1.2f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutBack);
            lockRect.DORotate(new Vector3(0, 0, 180), 2f).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            lockRect.DOSizeDelta(lockRect.sizeDelta / 1.5f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            previewRect.DOScaleX(lockRect.localScale.x / 1.2f, 0.7f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        }

        private void LockInputEvent(bool active)
        {
            activeLockInput = active;
            // Without a target only the lock marker is hidden; the preview alpha is left
            // unchanged.
            if (!target)
            {
                lockGroup.alpha = 0f;
                return;
            }
            if (active)
            {
                previewGroup.alpha = 0f;
                ActivateLock(true);
            }
            else
            {
                previewGroup.alpha = 1f;
                lockGroup.alpha = 0f;
            }
        }

        private void PreviewLockEvent(Transform enemy)
        {
            // A null enemy clears the target and hides both markers.
            if (!enemy)
            {
                target = null;
                previewGroup.alpha = 0f;
                ActivateLock(false);
                return;
            }
            if (activeLockInput)
            {
                ActivateLock(true);
            }
            else
            {
                previewGroup.alpha = 1f;
            }
            target = enemy.transform;
        }

        private void ActivateLock(bool activate)
        {
            if (activate)
            {
                // A hiding fade still running would otherwise take the alpha back to zero.
                lockGroup.DOKill();
                lockGroup.alpha = 1f;
                lockRect.localScale = Vector3.one;
                // From() makes the marker shrink from scale 4 down to 1.
                lockRect.DOScale(4f, 0.3f).From().SetEase(Ease.OutBack);
                if (source)
                {
                    source.Play();
                }
            }
            else
            {
                // The scale is zeroed right away, so the lock marker vanishes at once whatever the
                // fade does.
                if (lockGroup.alpha != 0f)
                {
                    lockGroup.DOFade(0f, 0.07f);
                }
                if (lockRect.localScale != Vector3.zero)
                {
                    lockRect.localScale = Vector3.zero;
                }
            }
        }

        private void Update()
        {
            if (!mainCam)
            {
                return;
            }
            if (!target)
            {
                return;
            }
            // The lock marker is placed at the target position plus offset.
            previewRect.position = mainCam.WorldToScreenPoint(target.position);
            lockRect.position = mainCam.WorldToScreenPoint(target.position + offset);
        }

        private void OnDestroy()
        {
            player.PreviewLockEvent -= PreviewLockEvent;
            player.LockInputEvent -= LockInputEvent;
            DOTween.Kill(lockRect);
            DOTween.Kill(previewRect);
        }

        /// <summary>
        /// Only hides the markers; the target itself stays set, so Update keeps moving the hidden
        /// rects.
        /// </summary>
        public void TryClearTarget(Transform reference)
        {
            if (target != reference)
            {
                return;
            }
            previewGroup.alpha = 0f;
            ActivateLock(false);
        }
    }
}
