/*
 * Drives the three tier ability icons and their fill backgrounds from the player's parry power
 * gauge. The player's PlayerBase is found by the "Player" tag in both Awake and Start, and every
 * method reads it, so that object must exist before this component wakes. Each frame, Update moves
 * each background's fill a small step toward gauge divided by that tier's threshold. It also
 * pulses each ready icon between dark grey and white on one shared phase, and holds every other
 * icon dark. The remaining public methods enable or disable the icons' buttons, swap in each
 * tier's sprite, and mark one tier's background as selected.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorriRo {
    public class AbilityUIManager : MonoBehaviour
    {
        public Image lowTeirImageBackground;
        public Image midTeirImageBackground;
        public Image highTeirImageBackground;
        public Image lowTeirImage;
        public Image midTeirImage;
        public Image highTeirImage;
        public Sprite nullSprite;
        /// <summary>
        /// Units of lerpTime per unscaled second. Its sign is flipped at each end of the pulse, so
        /// it is negative while fading back; for example, 2 gives a half-second fade each way.
        /// </summary>
        public float flashSpeed;
        /// <summary>
        /// True while lerpTime is heading from 1 back to 0. It makes sure the sign of flashSpeed
        /// flips only once at each end.
        /// </summary>
        bool flip = false;

        PlayerBase _playerBase;

        /// <summary>
        /// Pulse phase shared by all three icons and kept within 0..1 by Update's clamps, so every
        /// ready icon flashes in step.
        /// </summary>
        float lerpTime = 0;

        // Start is called before the first frame update
        void Start()
        {
            _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
        }

        void Awake()
        {
            _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
        }

        public void Init()
        {
            lowTeirImage.GetComponent<Button>().enabled = false;
            midTeirImage.GetComponent<Button>().enabled = false;
            highTeirImage.GetComponent<Button>().enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
            // 40/255 is about 0.157. It is used both as the colour of an unready icon and as the
            // dim end of a ready icon's pulse.
            float dark = 40f / 255;
            updateAbilityGauge();

            // The comparison is >=, so a gauge exactly at the threshold counts as ready. Each tier
            // is checked on its own, so several icons can pulse at once.
            if (_playerBase.parryPowerGuage >= _playerBase.parries2LowTeir)
            {
                lowTeirImage.color = Color.Lerp(new Color(dark, dark, dark, 1), new Color(1, 1, 1, 1), lerpTime);
            }
            else
            {
                lowTeirImage.color = new Color(dark, dark, dark, 1);
            }

            if (_playerBase.parryPowerGuage >= _playerBase.parries2MidTeir)
            {
                midTeirImage.color = Color.Lerp(new Color(dark, dark, dark, 1), new Color(1, 1, 1, 1), lerpTime);
            }
            else
            {
                midTeirImage.color = new Color(dark, dark, dark, 1);
            }

            if (_playerBase.parryPowerGuage >= _playerBase.parries2HighTeir)
            {
                highTeirImage.color = Color.Lerp(new Color(dark, dark, dark, 1), new Color(1, 1, 1, 1), lerpTime);
            }
            else
            {
                highTeirImage.color = new Color(dark, dark, dark, 1);
            }

            // Unscaled time keeps the pulse running even when Time.timeScale is 0.
            lerpTime += flashSpeed * Time.unscaledDeltaTime;

            // Example with flashSpeed 2: lerpTime 0.98 plus 0.02 gives 1.02, which is clamped to
            // 1, flashSpeed becomes -2 and flip becomes true. Later it falls to 0 or below, is
            // clamped to 0 and the sign turns back.
            if (!flip && lerpTime >= 1) { lerpTime = 1; flashSpeed *= -1; flip = true; }
            else if (flip && lerpTime <= 0) { lerpTime = 0; flashSpeed *= -1; flip = false; }
        }

        /// <summary>
        /// A tier with no ability shows nullSprite. Update never touches sprites, so this must be
        /// called again whenever the player's tiers change.
        /// </summary>
        public void SetAbilityImage()
        {
            if (_playerBase.lowTeir == null){ lowTeirImage.sprite = nullSprite; }
            else { lowTeirImage.sprite = _playerBase.lowTeir.mySprite; }

            if (_playerBase.midTeir == null) { midTeirImage.sprite = nullSprite; }
            else { midTeirImage.sprite = _playerBase.midTeir.mySprite; }

            if (_playerBase.highTeir == null) { highTeirImage.sprite = nullSprite; }
            else { highTeirImage.sprite = _playerBase.highTeir.mySprite; }
        }

        /// <summary>
        /// These white colours last only until the next Update, which recolours each icon from the
        /// gauge.
        /// </summary>
        public void TurnOnAbilityButtons()
        {
            lowTeirImage.color = new Color(1, 1, 1, 1);
            midTeirImage.color = new Color(1, 1, 1, 1);
            highTeirImage.color = new Color(1, 1, 1, 1);

            lowTeirImage.GetComponent<Button>().enabled = true;
            midTeirImage.GetComponent<Button>().enabled = true;
            highTeirImage.GetComponent<Button>().enabled = true;
        }

        public void TurnOffAbilityButtons()
        {
            lowTeirImage.GetComponent<Button>().enabled = false;
            midTeirImage.GetComponent<Button>().enabled = false;
            highTeirImage.GetComponent<Button>().enabled = false;
        }

        /// <summary>
        /// Makes the chosen tier's background pure red and the other two black, keeping each
        /// background's alpha. A value that matches no case leaves all three unchanged.
        /// </summary>
        public void SelectAbility(TeirType type)
        {
            switch (type)
            {
                case TeirType.LowTeir:
                    lowTeirImageBackground.color = new Color(1, 0, 0, lowTeirImageBackground.color.a);
                    midTeirImageBackground.color = new Color(0, 0, 0, midTeirImageBackground.color.a);
                    highTeirImageBackground.color = new Color(0, 0, 0, highTeirImageBackground.color.a);
                    break;
                case TeirType.MidTeir:
                    midTeirImageBackground.color = new Color(1, 0, 0, midTeirImageBackground.color.a);
                    lowTeirImageBackground.color = new Color(0, 0, 0, lowTeirImageBackground.color.a);
                    highTeirImageBackground.color = new Color(0, 0, 0, highTeirImageBackground.color.a);
                    break;
                case TeirType.HighTeir:
                    highTeirImageBackground.color = new Color(1, 0, 0, highTeirImageBackground.color.a);
                    midTeirImageBackground.color = new Color(0, 0, 0, midTeirImageBackground.color.a);
                    lowTeirImageBackground.color = new Color(0, 0, 0, lowTeirImageBackground.color.a);
                    break;
            }
        }

        /// <summary>
        /// Each call moves each fill by 0.005 toward gauge/threshold, so the speed depends on frame
        /// rate. The ±0.01 dead band stops it jittering around the target. Example: ratio 0.5 and
        /// fill 0.3 give a difference of 0.2, so the fill becomes 0.305.
        /// </summary>
        public void updateAbilityGauge()
        {
            if (_playerBase.parryPowerGuage/ _playerBase.parries2LowTeir - lowTeirImageBackground.fillAmount > 0.01f)
            { lowTeirImageBackground.fillAmount += 0.005f; }
            else if (_playerBase.parryPowerGuage / _playerBase.parries2LowTeir - lowTeirImageBackground.fillAmount < -0.01f)
            { lowTeirImageBackground.fillAmount -= 0.005f; }

            if (_playerBase.parryPowerGuage / _playerBase.parries2MidTeir - midTeirImageBackground.fillAmount > 0.01f)
            { midTeirImageBackground.fillAmount += 0.005f; }
            else if (_playerBase.parryPowerGuage / _playerBase.parries2MidTeir - midTeirImageBackground.fillAmount < -0.01f)
            { midTeirImageBackground.fillAmount -= 0.005f; }

            if (_playerBase.parryPowerGuage / _playerBase.parries2HighTeir - highTeirImageBackground.fillAmount > 0.01f)
            { highTeirImageBackground.fillAmount += 0.005f; }
            else if (_playerBase.parryPowerGuage / _playerBase.parries2HighTeir - highTeirImageBackground.fillAmount < -0.01f)
            { highTeirImageBackground.fillAmount -= 0.005f; }
        }
    }
}
