using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Closing transition of a settings panel child: TurnOff shrinks it to nothing just before the
    /// UIManager switches it off. Switching it on again restores its size.
    /// </summary>
    public class UITransition : MonoBehaviour
    {
        public float closeTime = 0.05f;            // Seconds to shrink to zero

        private Vector3 startScale;
        private bool closing;
        private float closeTimer;

        void Awake()
        {
            startScale = transform.localScale;
        }

        void OnEnable()
        {
            transform.localScale = startScale;
            closing = false;
        }

        void Update()
        {
            if (closing)
            {
                // Scaled time, like the delayed switch-off it runs ahead of.
                closeTimer += Time.deltaTime;
                transform.localScale = Vector3.Lerp(startScale, Vector3.zero, closeTimer / closeTime);
            }
        }

        public void TurnOff()
        {
            closing = true;
            closeTimer = 0f;
        }
    }
}
