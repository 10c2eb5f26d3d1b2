/*
 * Holds the player's combat and progression state: a parry barrier that shrinks while held and
 * regrows after release, a parry power gauge clamped to parryCap, slow motion that eases
 * Time.timeScale back to 1, health and death, three ability slots, and experience with level-ups.
 * Start caches scene references and starting values, so it has to run before the other methods are
 * used. Update and ActivateParryBarrier/DeactivateParryBarrier share parryTimer, parryPressed and
 * parryOnCoolDown. The slow-down methods only set up an ease, and TrackTimePace must be called
 * repeatedly to advance it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cinemachine;

namespace NorriRo
{
    public class PlayerBase : MonoBehaviour
    {
        public GameObject parryBarrier;
        public int parryCount;
        [Header("Parry Attributes")]
        public float parryBubbleActiveTime = 5f;
        public float parryBubbleRecoverSpeed = 2f;
        /// <summary>
        /// Both IncreaseParryPowerGauge overloads clamp this to parryCap. Only the coroutine path
        /// lowers it, and only by flooring a negative value at 0.
        /// </summary>
        public float parryPowerGuage;
        public float parryPowerRateOverTime = 0.05f;
        public float spamTime = 0.7f;
        /// <summary>
        /// Stays 999 until CalculateParryCap replaces it with 100, or with 999999 in debug.
        /// </summary>
        public int parryCap = 999;
        public int parryPenalty = 2;
        public float impactTimeScale = 0.008f;
        public float parryTimeScale = 0.008f;
        public bool chainParry;

        [Header("Health Attributes")]
        public float health;
        public bool isDead;
        public bool hasImmunity;
        public bool hasAbilityImmunity;

        [Header("SlowMo Attributes")]
        public float impactSlowDownTimer = 0.5f;
        public float parrySlowDownTimer = 0.3f;
        public bool timeSlowOn = false;
        /// <summary>
        /// Real seconds since the current slowdown began. It is compared with curSlowDownTimer, and
        /// the two below hold the active slowdown's starting scale and duration.
        /// </summary>
        private float lerpSlowTime = 0;
        private float curSlowDownTimeScale;
        private float curSlowDownTimer;

        [Header("Skills Attributes")]
        public Ability lowTeir;
        public Ability midTeir;
        public Ability highTeir;
        public Ability currentAbility;
        public int parries2LowTeir = 3;
        public int parries2MidTeir = 6;
        public int parries2HighTeir = 10;

        public ParticleSystem explosionParticles;

        [HideInInspector] public ShipCollection ownedShipsInfo;
        [HideInInspector] public Mesh myShipModel;
        [HideInInspector] public ParticleSystem myExhaustTrail;
        [HideInInspector] public Material myShipMat;

        public string playerName = "GenericName";
        public float currentExp;
        public int playerLvl = 1;
        [HideInInspector] public int personalHighscore;
        public int score;

        //Parry
        [HideInInspector] public bool parryHitSomething;
        [HideInInspector] public bool hasLeveledUp;
        [HideInInspector] public bool parryPressed;

        //Mobile Dependency
        public int currency;
        public int lottoTicket;

        private ScoreManager _scoreManager;
        public GameObject gradientEdge;
        private ScreenShake _screenShake;
        private CinemachineVirtualCamera _vCam;

        private bool spamming;
        private bool parryOnCoolDown = false;
        private float parryTimer;
        private IEnumerator spamCheckCD;
        /// <summary>
        /// Full barrier size, read from the x scale only and then applied uniformly on all three
        /// axes.
        /// </summary>
        private float parryRadiusSize;

        //Calculation System
        [HideInInspector] public float baseMaxExp;
        public float maxExp = 1000;

        void Start()
        {
            // Explosion on player start    ---------------------------------
            explosionParticles = Instantiate(explosionParticles, transform.parent, true);

            AudioSource expAudio = explosionParticles.GetComponent<AudioSource>();
            if(expAudio != null)
                GameObject.FindGameObjectWithTag("GameManager").GetComponent<SoundManager>().AddToSFX(expAudio);

            explosionParticles.gameObject.SetActive(false);
            // -----------------------------------------------------------

            _scoreManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<ScoreManager>();
            _screenShake = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<ScreenShake>();
            _vCam = GameObject.FindGameObjectWithTag("CamShake").GetComponent<CinemachineVirtualCamera>();

            // Starts with the parry values so the fields are set before any slowdown is requested.
            curSlowDownTimeScale = parryTimeScale;
            curSlowDownTimer = parrySlowDownTimer;

            parryRadiusSize = parryBarrier.transform.localScale.x;

            parryTimer = parryBubbleActiveTime;

            // Snapshot of the starting threshold so RaiseMaxExp grows from the base rather than
            // from the already raised maxExp.
            baseMaxExp = maxExp;
        }

        void Update()
        {
            // While held, the barrier shrinks with the remaining time. With parryBubbleActiveTime
            // 5 and parryTimer 2.5, the size is half of parryRadiusSize. Scaled deltaTime means
            // slow motion also slows the drain.
            if (parryPressed && !parryOnCoolDown)
            {
                float newSize = Mathf.Lerp(0, parryRadiusSize, parryTimer / parryBubbleActiveTime);
                parryBarrier.transform.localScale = new Vector3(newSize, newSize, newSize);
                parryTimer -= Time.deltaTime;
                if (parryTimer <= 0f)
                {
                    // An emptied barrier forces a release and a cooldown. The cooldown only clears
                    // once parryTimer has climbed back to full.
                    DeactivateParryBarrier();
                    parryOnCoolDown = true;
                }
            }
            else
            {
                // Regrows at parryBubbleRecoverSpeed per second; with the defaults of 2 and 5, an
                // empty timer refills in 2.5 seconds. A small overshoot does no harm, because
                // Mathf.Lerp clamps t to 1.
                if (parryTimer < parryBubbleActiveTime)
                {
                    parryTimer += parryBubbleRecoverSpeed * Time.deltaTime;
                }
                else
                {
                    parryOnCoolDown = false;
                }
            }
        }
        public void CalculateParryCap(bool debug)
        {
            if (!debug)
            {
                parryCap = 100;
            }
            else
            {
                parryCap = 999999;
            }
        }
        // Single function to handle isActive toggle.
        public void ActivateParryBarrier()
        {
            //Can't parry if ability is active
            if (currentAbility.thisAbilityIsActive)
                return;

            // A press during cooldown is ignored rather than queued, so the player has to press
            // again after recovery. currentAbility is read above without a check, so it must be
            // assigned first.
            if (!parryOnCoolDown)
            {
                if (!parryBarrier.activeInHierarchy)
                {
                    parryBarrier.SetActive(true);
                }

                parryPressed = true;
            }
        }

        /// <summary>
        /// Clearing parryPressed hands Update over to recovery. parryTimer is not reset, so the
        /// next press resumes from the current size.
        /// </summary>
        public void DeactivateParryBarrier()
        {
            parryBarrier.SetActive(false);
            parryPressed = false;
        }

        /// <summary>
        /// Adds exactly 1 and ignores the global multiplier that the other overload applies.
        /// </summary>
        public void IncreaseParryPowerGauge()
        {
            parryPowerGuage++;
            if (parryPowerGuage >= parryCap)
            {
                parryPowerGuage = parryCap;
            }
            
        }

        public void IncreaseParryPowerGauge(float amount)
        {
            // Scaled by the global multiplier; for example, amount 2 with multiplier 1.5 adds 3
            // before clamping. A negative amount is not floored here.
            parryPowerGuage += amount * ImmortalGameManager.GM.parryPowerMultipler;
            
            if (parryPowerGuage >= parryCap)
            {
                parryPowerGuage = parryCap;
            }
        }

        /// <summary>
        /// Real-time wait, so slow motion does not stretch it. A missed parry opens or renews a
        /// spamTime window during which spamming stays true.
        /// </summary>
        private IEnumerator ParryTimer(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            parryBarrier.SetActive(false);
            if (!parryHitSomething)
            {
                if (spamming)
                {
                    if (parryPowerGuage <= 0)
                        parryPowerGuage = 0;

                    // Stops the earlier window so that only the newest SpamCheck clears spamming,
                    // measured from the latest miss.
                    StopCoroutine(spamCheckCD);
                }
                spamming = true;
                spamCheckCD = SpamCheck(spamTime);
                StartCoroutine(spamCheckCD);
            }
            parryHitSomething = false;
        }
        private IEnumerator SpamCheck(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            spamming = false;
        }


        // Used purely for Parrying
        public void ParrySlowTimeDown()
        {
            // Each call restarts the ease from the parry scale and also counts one parry.
            Time.timeScale = parryTimeScale;
            curSlowDownTimer = parrySlowDownTimer;
            curSlowDownTimeScale = parryTimeScale;
            lerpSlowTime = 0;
            timeSlowOn = true;
            parryCount++;
        }

        // Used For Impact
        public void ImpactSlowTimeDown()
        {
            Time.timeScale = impactTimeScale;
            curSlowDownTimer = impactSlowDownTimer;
            curSlowDownTimeScale = impactTimeScale;
            lerpSlowTime = 0;
            timeSlowOn = true;
        }

        // Manual Input
        public void SlowTimeDown(float time, float timeScale)
        {
            Time.timeScale = timeScale;
            curSlowDownTimer = time;
            curSlowDownTimeScale = timeScale;
            lerpSlowTime = 0;
            timeSlowOn = true;
        }
        /// <summary>
        /// Call once per frame while slowed. It advances with unscaled time, so the ease lasts real
        /// seconds. With scale 0.008 and timer 0.3, after 0.15 s the scale is about 0.504.
        /// </summary>
        public void TrackTimePace() 
        {
            if (timeSlowOn)
            {
                // Also catches a zero duration from SlowTimeDown(0, x), restoring 1 before the
                // Lerp could divide by zero.
                if (lerpSlowTime >= curSlowDownTimer)
                {
                    Time.timeScale = 1f;
                    timeSlowOn = false;
                }
                else
                {
                    Time.timeScale = Mathf.Lerp(curSlowDownTimeScale, 1f, lerpSlowTime / curSlowDownTimer);
                    lerpSlowTime += (Time.unscaledDeltaTime);
                }
            }
        }

        public void TakeDamage(float damage)
        {
            // Either immunity flag or being dead blocks all damage, including the flash and stats
            // update.
            if (!hasImmunity && !hasAbilityImmunity && !isDead)
            {
                health -= damage;
                _scoreManager.UpdateStats();

                gradientEdge.SetActive(true);
                // The flash-off coroutine runs on the score manager. A coroutine on this object
                // would be stopped if the death branch below deactivates it in the same call.
                _scoreManager.StartCoroutine(DelayActive(0.1f, gradientEdge, false));

                // Player Died
                if(health <= 0)
                {
                    explosionParticles.gameObject.SetActive(true);
                    explosionParticles.transform.position = gameObject.transform.position;
                    explosionParticles.Play();

                    // Pinned to -1 however large the overkill, so health is a fixed value after
                    // death.
                    health = -1;
                    isDead = true;
                    GetComponent<PlayerMovement>().ResetMobileCircles();
                    // Deactivation also stops Update and any coroutines running on this component.
                    gameObject.SetActive(false);
                }
            }
        }

        public void AddAbility(Ability abil)
        {
            // Fills the first empty slot from low to high. When all three are taken, the ability
            // is dropped without notice.
            if (lowTeir == null) lowTeir = abil;
            else if (midTeir == null) midTeir = abil;
            else if (highTeir == null) highTeir = abil;
        }

        public void RemoveAbility(int pos) 
        {
            switch (pos) 
            { 
                // pos is matched against the TeirType values cast to int; any other number changes
                // nothing.
                case (int)TeirType.LowTeir: lowTeir = null; break;
                case (int)TeirType.MidTeir: midTeir = null; break;
                case (int)TeirType.HighTeir: highTeir = null; break;
            }
        }

        public void IncreaseExp(int amount)
        {
            // The multiplier is applied once, up front, and the loop then carries any overflow
            // across several levels.
            float newExp = amount * ImmortalGameManager.GM.expMultipler;
            do
            {
                currentExp += newExp;

                newExp = 0;

                // Example: maxExp 1000, base 1000, level 1, 900 exp, gain 1300 gives 2200. That
                // reaches level 2, carries 1200 and raises maxExp to 1200. Then level 3 is
                // reached, the carry is 0 and maxExp becomes 1500.
                if (currentExp >= maxExp)
                {
                    hasLeveledUp = true;
                    playerLvl++;
                    lottoTicket++;
                    newExp = currentExp - maxExp;
                    currentExp = 0;
                    RaiseMaxExp();
                }
            } while (newExp>0);
        }

        /// <summary>
        /// Uses playerLvl after the increment, so reaching level 2 with base 1000 adds 200.
        /// </summary>
        public void RaiseMaxExp()
        {
            //10% of the base max exp * currentLevel added per Level up
            maxExp += baseMaxExp * 0.1f * playerLvl;
        }

        private IEnumerator DelayActive(float time, GameObject obj, bool active)
        {
            // Scaled-time wait, so slow motion stretches how long the damage flash stays visible.
            yield return new WaitForSeconds(time);
            obj.SetActive(active);
        }

    }

    /// <summary>
    /// The player's ships: the equipped one, how many are owned and how many exist.
    /// </summary>
    [System.Serializable]
    public class ShipCollection
    {
        public int currentShip;
        public int ownedShipCount;
        public int totalShipCount;
    }
}
