/*
 * Runs a first-play tutorial that teaches three inputs by looping hand animations over screen
 * regions and showing slide panels: movement on the left region, a swipe on the lower right region
 * and a tap on the upper right region. Saved progress from ImmortalGameManager decides at load
 * whether the movement lesson starts. The swipe lesson starts from Update once the player's parry
 * gauge reaches the low tier, which freezes time, and it finishes when the current ability becomes
 * active. Each lesson's animation is a per-frame state machine that Update drives through shared
 * flags and timers (spawn fade, press squash, impact pulse), advanced with unscaled time so it
 * keeps running while Time.timeScale is 0. Slides are the children of a panel's first child;
 * TurnOnTutorialUI opens them, Fire1 steps them through UpdateSlide and the TurnOff methods close
 * them.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorriRo
{
    /// <summary>
    /// Needs a GameObject tagged Player that carries both PlayerBase and PlayerMovement, because
    /// Update reads both every frame.
    /// </summary>
    public class TutorialManager : MonoBehaviour
    {
        [HeaderAttribute("Movement Systtem Settings")]
        public float movementRadius = 30.5f;
        /// <summary>
        /// Degrees per unscaled second that the left hand circles; at 300, the three turns (1080
        /// degrees) take 3.6 s.
        /// </summary>
        public float rotSpeed       = 300.0f;

        /// <summary>
        /// Each TimeScale value is the rate per unscaled second at which a 0-to-1 timer advances,
        /// so a phase lasts about 1/scale seconds; 2.0 gives a 0.5 s press.
        /// </summary>
        public float movementPressDownTimeScale = 2.0f;
        public float movementHandSpawnTimeScale = 0.8f;
        public float movemenImpactTimeScale     = 1f;
        /// <summary>
        /// Rate at which the spiral radius grows from 1 to movementRadius; at 1 it reaches full
        /// radius after one second and then circles at that radius.
        /// </summary>
        public float movementSpiralTimeScale    = 1f; 

        [HeaderAttribute("Swipe Systtem Settings")]
        public float swipeRadius                = 220.5f;
        public float swipePressDownTimeScale    = 3.0f;
        public float swipeHandSpawnTimeScale    = 0.8f;
        /// <summary>
        /// At 3, each impact pulse on the lower right region lasts about a third of a second.
        /// </summary>
        public float swipeImpactTimeScale       = 3f;
        public float swipeTimeScale             = 2f;

        [HeaderAttribute("Tap Systtem Settings")]
        public int maxTapCount                  = 2;
        public float tapPressDownTimeScale      = 2.0f;
        public float tapHandSpawnTimeScale      = 0.8f;
        public float tapImpactTimeScale         = 2.0f;

        /// <summary>
        /// Lesson regions; each must hold its background Image at child 0 and its hand Image at
        /// child 1, because Awake reads them by index.
        /// </summary>
        public GameObject leftSideUI;
        public GameObject rightSide1UI;
        public GameObject rightSide2UI;
        /// <summary>
        /// Impact rings, scaled from zero to one for each pulse and reset to zero between pulses
        /// and when a lesson closes.
        /// </summary>
        public GameObject leftImpact;
        public GameObject right1Impact;
        public GameObject right2Impact;

        /// <summary>
        /// Shared slide frame; each lesson panel below keeps its slides as the children of its own
        /// first child.
        /// </summary>
        public GameObject TutorialUI;
        public GameObject movingTutUI;
        public GameObject parryTutUI;
        public GameObject abilityTutUI;
        /// <summary>
        /// Shown while slides remain and hidden once the last slide is reached.
        /// </summary>
        public GameObject tutButton;
        public TextMeshProUGUI numOfSlidesText;

        private GameObject curSlidesObj;
        private PlayerBase _playerBase;
        private PlayerMovement _playerMovement;

        private Image leftSideScreen;
        private Image leftHand;
        private Image rightSideScreen;
        private Image rightHand1;
        private Image rightHand2;
        private Image rightSide2Screen;

        private Vector2 lefthandStartPos;
        private Vector2 rightHand1StartPos;
        private Vector2 rightHand2StartPos;

        /// <summary>
        /// Press pose: the left hand widens and flattens by pressDownDist, the right hands shrink
        /// on both axes, and z is set to 0.
        /// </summary>
        private Vector3 leftHandStartScale;
        private Vector3 leftHandEndScale;
        private Vector3 rightHand1StartScale;
        private Vector3 rightHand1EndScale;
        private Vector3 rightHand2StartScale;
        private Vector3 rightHand2EndScale;

        /// <summary>
        /// Resting tint of the left background: its own RGB with alpha 7/255, the target of the
        /// fade-in.
        /// </summary>
        private Color originalLeftScreenColor;
        /// <summary>
        /// Set true whenever a lesson is turned on, and false when a hand animation cycle
        /// completes.
        /// </summary>
        [HideInInspector] public bool tutorialImmunity;
        [HideInInspector] public bool movementTutorialFinished;
        [HideInInspector] public bool swipeTutorialFinished;
        [HideInInspector] public bool tapTutorialFinished;
        [HideInInspector] public bool menuTutorialFinished;
        /// <summary>
        /// Lessons stay locked until they are turned on; Update only animates lessons that are
        /// unlocked and unfinished.
        /// </summary>
        [HideInInspector] public bool movementSystemLocked = true;
        [HideInInspector] public bool swipeSystemLocked = true;
        [HideInInspector] public bool tapSystemLocked = true;

        public GameObject pointerToMenu;
        public GameObject pointerToShop;
        public GameObject pointerToLottery;

        public Button menuBttuon;
        public Button shopButton;
        public Button lotteryButton;
        public Button shopBackButton;
        public Button lotteryBackButton;
        /// <summary>
        /// Record which menu buttons the player has already opened, so their pointers are not shown
        /// again.
        /// </summary>
        [HideInInspector] public bool shopButtonPressed;
        [HideInInspector] public bool lotteryButtonPressed;

        /// <summary>
        /// Animation state shared by the tap, swipe and movement state machines; all of them read
        /// and reset the same flags and timers.
        /// </summary>
        private bool leftHandSpawned;
        private bool rightHandSpawned;
        private bool leftHandPressed;
        private bool rightHandPressed;
        private bool impactFinished;
        private bool fadeInMovementTutotrial;
        private bool pointerTurned;
        private bool gameStarted;
        /// <summary>
        /// Gates UpdateSwipeSystem together with the lock; ResetSwipeSystem sets it back to true.
        /// </summary>
        private bool canStartSwipeSystem = true;
        private bool inMenu;
        /// <summary>
        /// Set once the last slide of the open panel is shown; while true, Fire1 no longer advances
        /// slides.
        /// </summary>
        [HideInInspector] public bool reachedTheEndOfSlides;

        /// <summary>
        /// Counts completed extra impact pulses in both the tap and the swipe animations, and is
        /// compared with maxTapCount.
        /// </summary>
        private int tapCount        = 0;
        /// <summary>
        /// Slide count of the open panel, taken from its child count.
        /// </summary>
        private int curMaxSlide     = 1;
        private int curSlideNum;

        /// <summary>
        /// Pointers sway along x at this speed per scaled second; the sign flips at each end of the
        /// sway.
        /// </summary>
        private float pointerMovementScale  = 20.0f;
        private float maxPointerDist        = 20.0f;

        private float pressDownDist         = 0.25f;
        /// <summary>
        /// Parry gauge value captured when the swipe lesson starts, and restored every frame until
        /// that lesson ends.
        /// </summary>
        private float parryGaugeCopy;
        /// <summary>
        /// Accumulated rotation, in degrees, of the spiralling left hand.
        /// </summary>
        private float curTurn               = 0.0f;
        private float fadeInMovementTime    = 0.0f;
        private float leftHandPressTime     = 0.0f;
        private float rightHandPressTime    = 0.0f;
        private float impactTime            = 0.0f;
        private float spawnTime             = 0.0f;
        private float leftHandSpiralOutTime = 0.0f;
        private float rightHandSwipeMovementTime = 0.0f;

        /// <summary>
        /// Signed x distance the pointers have travelled from their start; it swings between 0 and
        /// maxPointerDist.
        /// </summary>
        private float pointerDistMoved;
        private float maxPointerDistCopy;

        // Start is called before the first frame update
        void Start()
        {
            // Repeats Awake's caching and progress read after every object's Awake has run; the
            // hand poses are unchanged at this point, because the movement animation only begins
            // after a 2 s real-time wait.
            leftSideScreen = leftSideUI.transform.GetChild(0).GetComponent<Image>();
            leftHand = leftSideUI.transform.GetChild(1).GetComponent<Image>();
            lefthandStartPos = leftHand.transform.position;
            leftHandStartScale = leftHand.transform.localScale;
            leftHandEndScale = new Vector3(leftHandStartScale.x + pressDownDist, leftHandStartScale.y - pressDownDist, 0.0f);
            
            rightSideScreen = rightSide1UI.transform.GetChild(0).GetComponent<Image>();
            rightHand1 = rightSide1UI.transform.GetChild(1).GetComponent<Image>();
            rightHand1StartPos = rightHand1.transform.position;
            rightHand1StartScale = rightHand1.transform.localScale;
            rightHand1EndScale = new Vector3(rightHand1StartScale.x - pressDownDist, rightHand1StartScale.y - pressDownDist, 0.0f);

            rightSide2Screen = rightSide2UI.transform.GetChild(0).GetComponent<Image>();
            rightHand2 = rightSide2UI.transform.GetChild(1).GetComponent<Image>();
            rightHand2StartPos = rightHand2.transform.position;
            rightHand2StartScale = rightHand2.transform.localScale;
            rightHand2EndScale = new Vector3(rightHand2StartScale.x - pressDownDist, rightHand2StartScale.y - pressDownDist, 0.0f);

            // Alpha is fixed at 7/255, whatever alpha the background was given in the editor.
            originalLeftScreenColor = new Color(leftSideScreen.color.r, leftSideScreen.color.g, leftSideScreen.color.b, 7.0f/255.0f);

            // Progress order is movement, swipe, tap, menu, so the array needs at least four
            // entries.
            bool[] tutProgress  = ImmortalGameManager.GrabTutorialProgress();
            movementTutorialFinished = tutProgress[0];
            swipeTutorialFinished = tutProgress[1];
            tapTutorialFinished = tutProgress[2];
            menuTutorialFinished = tutProgress[3];

            if (!movementTutorialFinished)
            {
                TurnOnMovementSystem();
            }

            // The pointer sway starts by moving toward maxPointerDist.
            maxPointerDistCopy = maxPointerDist;
        }

        void Awake()
        {
            // Caches the region images and the hands' start poses before anything moves them, so
            // each animation can return its hand to these values.
            leftSideScreen = leftSideUI.transform.GetChild(0).GetComponent<Image>();
            leftHand = leftSideUI.transform.GetChild(1).GetComponent<Image>();
            lefthandStartPos = leftHand.transform.position;
            leftHandStartScale = leftHand.transform.localScale;
            leftHandEndScale = new Vector3(leftHandStartScale.x + pressDownDist, leftHandStartScale.y - pressDownDist, 0.0f);

            rightSideScreen = rightSide1UI.transform.GetChild(0).GetComponent<Image>();
            rightHand1 = rightSide1UI.transform.GetChild(1).GetComponent<Image>();
            rightHand1StartPos = rightHand1.transform.position;
            rightHand1StartScale = rightHand1.transform.localScale;
            rightHand1EndScale = new Vector3(rightHand1StartScale.x - pressDownDist, rightHand1StartScale.y - pressDownDist, 0.0f);

            rightSide2Screen = rightSide2UI.transform.GetChild(0).GetComponent<Image>();
            rightHand2 = rightSide2UI.transform.GetChild(1).GetComponent<Image>();
            rightHand2StartPos = rightHand2.transform.position;
            rightHand2StartScale = rightHand2.transform.localScale;
            rightHand2EndScale = new Vector3(rightHand2StartScale.x - pressDownDist, rightHand2StartScale.y - pressDownDist, 0.0f);

            originalLeftScreenColor = new Color(leftSideScreen.color.r, leftSideScreen.color.g, leftSideScreen.color.b, 7.0f/255.0f);

            bool[] tutProgress  = ImmortalGameManager.GrabTutorialProgress();
            // A null progress array leaves every lesson unfinished, so the movement lesson starts.
            if (tutProgress != null)
            {
                movementTutorialFinished = tutProgress[0];
                swipeTutorialFinished = tutProgress[1];
                tapTutorialFinished = tutProgress[2];
                menuTutorialFinished = tutProgress[3];
            }

            if (!movementTutorialFinished)
            {
                TurnOnMovementSystem();
            }

            maxPointerDistCopy = maxPointerDist;
        }  

        // Update is called once per frame
        void Update()
        {
            // The player is looked up lazily by the Player tag, so it may spawn after this
            // manager; both components come from the same object.
            if(_playerBase == null)
            {
                _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
                _playerMovement = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
            }

            if(_playerMovement.isThereInput)
            {
                gameStarted = true;
            }
            
            // TutorialUI
            if(TutorialUI.activeInHierarchy && Input.GetButtonDown("Fire1") && !reachedTheEndOfSlides)
            {
                UpdateSlide();
            }

            // Updates tutorial
            if(!swipeTutorialFinished)
            {
                // Once the gauge reaches the low-tier threshold while the swipe lesson is still
                // locked, the game is frozen with timeScale 0, the player is stopped and the swipe
                // lesson opens; the hand animation keeps running because it uses unscaled time.
                if(swipeSystemLocked && _playerBase.parryPowerGuage >= _playerBase.parries2LowTeir)
                {
                    parryGaugeCopy = _playerBase.parryPowerGuage;
                    Time.timeScale = 0.0f;
                    _playerMovement.StopPlayer();
                    TurnOnSwipeSystem();
                }
                else if (_playerBase.currentAbility.thisAbilityIsActive)
                {
                    swipeTutorialFinished = true;
                    Time.timeScale = 1.0f;
                    TurnOffSwipeSystem();
                }
                else if(!swipeSystemLocked)
                {
                    // Pins the gauge at the captured value while the lesson is open.
                    _playerBase.parryPowerGuage = parryGaugeCopy;
                }
            }
            

            

            // Fade phase started by WaitForFadeIn: the left background goes from transparent red
            // to its resting tint; at 0.4 per scaled second this takes 2.5 s at timeScale 1.
            if(fadeInMovementTutotrial)
            {
                leftSideScreen.color = Color.Lerp(new Color(1, 0, 0, 0), originalLeftScreenColor, fadeInMovementTime);
                fadeInMovementTime += 0.4f*Time.deltaTime;

                if(fadeInMovementTime >= 1.0f)
                {
                    fadeInMovementTutotrial = false;
                    fadeInMovementTime = 0.0f;
                }

                // Input during the fade turns off player control and opens the movement slides.
                if(_playerMovement.isThereInput)
                {
                    _playerMovement.isControlOn = false;
                    TurnOnTutorialUI(movingTutUI);
                }
            }
            else
            {
                // After the fade, the hand animation runs every frame; input before the last slide
                // freezes control and opens the slides, reaching the last slide gives control
                // back, and the next input closes the lesson.
                if(!movementSystemLocked && !movementTutorialFinished)
                {
                    UpdateMovementSystem();

                    if(_playerMovement.isThereInput && !reachedTheEndOfSlides)
                    {
                        _playerMovement.isControlOn = false;
                        TurnOnTutorialUI(movingTutUI);
                    }

                    if(reachedTheEndOfSlides)
                    {
                        _playerMovement.isControlOn = true;
                    }

                    if(_playerMovement.isThereInput && reachedTheEndOfSlides)
                    {
                        TurnOffMovementSystem();
                        movementTutorialFinished = true;
                    }
                }
            }

            if(!swipeSystemLocked && !swipeTutorialFinished && canStartSwipeSystem)
            {
                UpdateSwipeSystem();
            }

            // Within this class, only the public TurnOnTapSystem unlocks this lesson.
            if(!tapSystemLocked && !tapTutorialFinished)
            {
                UpdateTapSystem();
            }

            // Menu progress is not part of this check, and TutorialOFF is called on every frame
            // once all three lessons are finished.
            if(movementTutorialFinished && swipeTutorialFinished && tapTutorialFinished)
            {
                ImmortalGameManager.TutorialOFF();
            }
        }

        /// <summary>
        /// Clears flags only; open UI, animation timers and slide state are left as they are.
        /// </summary>
        public void ResetTutorial()
        {
            tutorialImmunity            = false;
            movementTutorialFinished    = false;
            swipeTutorialFinished       = false;
            tapTutorialFinished         = false;
            menuTutorialFinished        = false;
            movementSystemLocked        = true;
            swipeSystemLocked           = true;
            tapSystemLocked             = true; 
            shopButtonPressed           = false;
            lotteryButtonPressed        = false;
        }

        /// <summary>
        /// Opening the shop hides both the shop and lottery pointers and marks the menu as open; it
        /// does nothing until the movement lesson is finished.
        /// </summary>
        private void TurnOffShopPointer()
        {
            if(movementTutorialFinished)
            {
                pointerToLottery.SetActive(false);
                pointerToShop.SetActive(false);
                shopButtonPressed = true;
                inMenu = true;
            }
        }

        /// <summary>
        /// Same as TurnOffShopPointer, but it records that the lottery button was pressed.
        /// </summary>
        private void TurnOffLotteryPointer()
        {
            if(movementTutorialFinished)
            {
                pointerToLottery.SetActive(false);
                pointerToShop.SetActive(false);
                lotteryButtonPressed = true;
                inMenu = true;
            }
        }

        /// <summary>
        /// On leaving a menu page, shows again only the pointers whose button has not yet been
        /// pressed.
        /// </summary>
        private void TurnOnRemainingPointers()
        {
            if(movementTutorialFinished)
            {           
                if(!shopButtonPressed)
                {
                    pointerToShop.SetActive(true);
                }

                if(!lotteryButtonPressed)
                {
                    pointerToLottery.SetActive(true);
                }

                inMenu = false;
            }
        }

        /// <summary>
        /// Moves all three pointers by the same x step. pointerDistMoved climbs to
        /// maxPointerDistCopy (20); then the target drops to 0 and the direction flips, and on the
        /// return to 0 the target and direction flip back. At 20 units per second each leg takes
        /// one second, and a large frame step can carry a pointer slightly past an end before it
        /// turns.
        /// </summary>
        private void MovePointers()
        {
            float moveAmount = pointerMovementScale*Time.deltaTime;
            pointerDistMoved += moveAmount;

            pointerToMenu.transform.position += new Vector3(moveAmount, 0.0f, 0.0f);
            pointerToShop.transform.position += new Vector3(moveAmount, 0.0f, 0.0f);
            pointerToLottery.transform.position += new Vector3(moveAmount, 0.0f, 0.0f);

            if(!pointerTurned && pointerDistMoved >= maxPointerDistCopy)
            {
                maxPointerDistCopy = 0;
                pointerMovementScale *= -1.0f;
                pointerTurned = true;
            }
            else if(pointerTurned && pointerDistMoved <= maxPointerDistCopy)
            {
                maxPointerDistCopy = maxPointerDist;
                pointerMovementScale *= -1.0f;
                pointerTurned = false;
            }
        }

        #region TUT STARTER

        /// <summary>
        /// Shows the left region fully transparent with the hand at its start, then after 2
        /// real-time seconds WaitForFadeIn unlocks the lesson and begins the fade, so the delay
        /// holds even when time is frozen.
        /// </summary>
        public void TurnOnMovementSystem()
        {
            // Enable guiding circles on left
            leftSideUI.SetActive(true);
            tutorialImmunity = true;
            leftSideScreen.color = new Color(255.0f/255.0f, 0, 0, 0);
            leftHand.color = new Color(1, 0, 0, 0);
            leftHand.transform.position = lefthandStartPos;

            StartCoroutine(WaitForFadeIn(2.0f));
        }

        /// <summary>
        /// Unlocking here is what makes Update start pinning the gauge and running
        /// UpdateSwipeSystem; the background keeps its alpha but is set red for the not-pressed
        /// state.
        /// </summary>
        public void TurnOnSwipeSystem()
        {
            // Enable guiding circles on right lower size
            rightSide2UI.SetActive(true);
            tutorialImmunity = true;
            swipeSystemLocked = false;
            rightSide2Screen.color = new Color(1, 0, 0, rightSide2Screen.color.a);
            rightHand2.transform.position = rightHand2StartPos;

            TurnOnTutorialUI(abilityTutUI);
        }

        /// <summary>
        /// Resets tapCount so a new lesson plays the full pulse count.
        /// </summary>
        public void TurnOnTapSystem()
        {
            // Enable guiding circles on right upper size
            rightSide1UI.SetActive(true);
            tutorialImmunity = true;
            tapSystemLocked = false;
            rightSideScreen.color = new Color(1, 0, 0, rightSideScreen.color.a);
            tapCount = 0;
            rightHand1.transform.position = rightHand1StartPos;

            TurnOnTutorialUI(parryTutUI);
        }
        #endregion

        #region TUT REMOVERS

        /// <summary>
        /// Each TurnOff method locks its lesson, hides its impact and region, and closes the
        /// slides; TurnOffTutorialUI needs a panel opened earlier by TurnOnTutorialUI.
        /// </summary>
        public void TurnOffMovementSystem()
        {
            movementSystemLocked = true;
            leftImpact.transform.localScale = Vector3.zero;
            leftSideUI.SetActive(false);

            TurnOffTutorialUI();
        }

        public void TurnOffSwipeSystem()
        {
            swipeSystemLocked = true;
            right2Impact.transform.localScale = Vector3.zero;
            rightSide2UI.SetActive(false);

            TurnOffTutorialUI();
        }

        public void TurnOffTapSystem()
        {
            tapSystemLocked = true;
            right1Impact.transform.localScale = Vector3.zero;
            rightSide1UI.SetActive(false);

            TurnOffTutorialUI();
        }
        #endregion
        
        #region TAP UPDATE
        /// <summary>
        /// State machine that runs one phase per frame: fade the hand in (spawnTime), squash it
        /// toward the press pose (rightHandPressTime) and turn the background green, play one
        /// impact pulse, then play maxTapCount more pulses. Afterwards it resets the hand, clears
        /// immunity and sets the background red, so the next frame starts a fresh fade-in. Example
        /// with tapImpactTimeScale 2 and maxTapCount 2: three pulses of 0.5 s each.
        /// </summary>
        private void UpdateTapSystem()
        {
            if(impactFinished)
            {
                right1Impact.transform.localScale = Vector3.Lerp(new Vector3(0.0f, 0.0f, 0.0f), new Vector3(1, 1, 0), impactTime);
                impactTime += tapImpactTimeScale * Time.unscaledDeltaTime;

                if (impactTime >= 1)
                {
                    impactTime = 0.0f;
                    right1Impact.transform.localScale = Vector3.zero;
                    tapCount++;
                }

                // tapCount is checked in the same frame it is incremented, so the reset follows
                // the last pulse without an extra frame.
                if(tapCount == maxTapCount)
                {
                    tapCount = 0;
                    tutorialImmunity = false;
                    impactFinished = false;

                    rightHandPressed = false;
                    rightHandSpawned = false;

                    rightHand1.transform.position = rightHand1StartPos;
                    rightHand1.transform.localScale = rightHand1StartScale;
                    rightHand1.color = new Color(1, 1, 1, 0);

                    rightSideScreen.color = new Color(1, 0, 0, rightSideScreen.color.a);
                }
            }
            else
            {
                if (rightHandPressed)
                {
                    right1Impact.transform.localScale = Vector3.Lerp(new Vector3(0.0f, 0.0f, 0.0f), new Vector3(1, 1, 0), impactTime);
                    impactTime += tapImpactTimeScale * Time.unscaledDeltaTime;

                    if (impactTime >= 1)
                    {
                        impactFinished = true;
                        impactTime = 0.0f;
                        right1Impact.transform.localScale = Vector3.zero;
                    }
                }
                else
                {
                    if(rightHandSpawned)
                    {

                        rightHand1.transform.localScale = Vector3.Lerp(rightHand1StartScale, rightHand1EndScale, rightHandPressTime);

                        // Vector3.Lerp clamps t to 1, so the final frame shows the exact press
                        // pose before the phase switches.
                        if(rightHandPressTime >= 1)
                        {
                            rightHandPressed = true;
                            rightHandPressTime = 0.0f;

                            rightSideScreen.color = new Color(0, 1, 0, rightSideScreen.color.a);
                        }
                        else
                        {
                            rightHandPressTime += tapPressDownTimeScale * Time.unscaledDeltaTime;
                        }
                    }
                    else
                    {
                        rightHand1.color = Color.Lerp(new Color(1, 1, 1, 0), new Color(1, 1, 1, 1), spawnTime);

                        if (spawnTime >= 1)
                        {
                            rightHandSpawned = true;
                            spawnTime = 0.0f;
                        }
                        else
                        {
                            spawnTime += tapHandSpawnTimeScale * Time.unscaledDeltaTime;
                        }
                    }
                }
            }
        }
        #endregion

        #region SWIPE UPDATE
        /// <summary>
        /// Same phases as the tap animation, applied to the lower right hand with the swipe rates,
        /// and sharing the same flags, timers and tapCount.
        /// </summary>
        private void UpdateSwipeSystem()
        {
            if(impactFinished)
            {
                right2Impact.transform.localScale = Vector3.Lerp(new Vector3(0.0f, 0.0f, 0.0f), new Vector3(1, 1, 0), impactTime);
                impactTime += swipeImpactTimeScale * Time.unscaledDeltaTime;

                if (impactTime >= 1)
                {
                    impactTime = 0.0f;
                    right2Impact.transform.localScale = Vector3.zero;
                    tapCount++;
                }

                if(tapCount == maxTapCount)
                {
                    tapCount = 0;
                    tutorialImmunity = false;
                    impactFinished = false;

                    rightHandPressed = false;
                    rightHandSpawned = false;

                    rightHand2.transform.position = rightHand2StartPos;
                    rightHand2.transform.localScale = rightHand2StartScale;
                    rightHand2.color = new Color(1, 1, 1, 0);

                    rightSide2Screen.color = new Color(1, 0, 0, rightSide2Screen.color.a);
                }
            }
            else
            {
                if (rightHandPressed)
                {
                    right2Impact.transform.localScale = Vector3.Lerp(new Vector3(0.0f, 0.0f, 0.0f), new Vector3(1, 1, 0), impactTime);
                    impactTime += swipeImpactTimeScale * Time.unscaledDeltaTime;

                    if (impactTime >= 1)
                    {
                        impactFinished = true;
                        impactTime = 0.0f;
                        right2Impact.transform.localScale = Vector3.zero;
                    }
                }
                else
                {
                    if(rightHandSpawned)
                    {

                        rightHand2.transform.localScale = Vector3.Lerp(rightHand2StartScale, rightHand2EndScale, rightHandPressTime);

                        if(rightHandPressTime >= 1)
                        {
                            rightHandPressed = true;
                            rightHandPressTime = 0.0f;

                            rightSide2Screen.color = new Color(0, 1, 0, rightSide2Screen.color.a);
                        }
                        else
                        {
                            rightHandPressTime += swipePressDownTimeScale * Time.unscaledDeltaTime;
                        }
                    }
                    else
                    {
                        rightHand2.color = Color.Lerp(new Color(1, 1, 1, 0), new Color(1, 1, 1, 1), spawnTime);

                        if (spawnTime >= 1)
                        {
                            rightHandSpawned = true;
                            spawnTime = 0.0f;
                        }
                        else
                        {
                            spawnTime += swipeHandSpawnTimeScale * Time.unscaledDeltaTime;
                        }
                    }
                }
            }
        }
        #endregion

        #region MOVEMENT WANDER UPDATE
        /// <summary>
        /// Before the spiral: fade the hand in, press it with the widen-and-flatten pose, turn the
        /// background green, then play one impact pulse; after that the hand spirals outward.
        /// </summary>
        private void UpdateMovementSystem()
        {
            if(impactFinished)
            {
                // Rotates the up vector by curTurn degrees about z, while the radius is lerped
                // from 1 to movementRadius as leftHandSpiralOutTime grows, so the hand spirals out
                // from its start and then circles. Example: after 0.5 s at rotSpeed 300 and spiral
                // scale 1, the hand is 150 degrees round at radius 15.75.
                Vector2 handPosUpdater = Quaternion.Euler(0, 0, curTurn)*new Vector3(0, 1, 0);
                handPosUpdater.Normalize();
                handPosUpdater *= Mathf.Lerp(1.0f, movementRadius, leftHandSpiralOutTime);

                leftHand.transform.position = handPosUpdater + lefthandStartPos;
                if(leftHandSpiralOutTime < 1) { leftHandSpiralOutTime += movementSpiralTimeScale*Time.unscaledDeltaTime; }
                
                curTurn += rotSpeed * Time.unscaledDeltaTime;

                // Three full turns end the cycle; every phase flag and the hand are reset, so the
                // animation loops from the fade-in.
                if (curTurn >= 1080.0f)
                {
                    leftHandSpiralOutTime = 0.0f;
                    curTurn = 0.0f;
                    tutorialImmunity = false;
                    impactFinished = false;

                    leftHandPressed = false;
                    leftHandSpawned = false;

                    leftImpact.transform.localScale = Vector3.zero;

                    leftHand.transform.localScale = leftHandStartScale;
                    leftHand.transform.position = lefthandStartPos;
                    leftHand.color = new Color(1, 1, 1, 0);

                    leftSideScreen.color = new Color(1, 0, 0, leftSideScreen.color.a);
                }
            }
            else
            {
                if (leftHandPressed)
                {
                    leftImpact.transform.localScale = Vector3.Lerp(new Vector3(0.0f, 0.0f, 0.0f), new Vector3(1, 1, 0), impactTime);
                    impactTime += movemenImpactTimeScale * Time.unscaledDeltaTime;

                    if (impactTime >= 1)
                    {
                        impactFinished = true;
                        impactTime = 0.0f;
                        leftImpact.transform.localScale = Vector3.zero;
                    }
                }
                else
                {
                    if(leftHandSpawned)
                    {

                        leftHand.transform.localScale = Vector3.Lerp(leftHandStartScale, leftHandEndScale, leftHandPressTime);

                        if(leftHandPressTime >= 1)
                        {
                            leftHandPressed = true;
                            leftHandPressTime = 0.0f;

                            leftSideScreen.color = new Color(0, 1, 0, leftSideScreen.color.a);
                        }
                        else
                        {
                            leftHandPressTime += movementPressDownTimeScale * Time.unscaledDeltaTime;
                        }
                    }
                    else
                    {
                        leftHand.color = Color.Lerp(new Color(1, 1, 1, 0), new Color(1, 1, 1, 1), spawnTime);

                        if (spawnTime >= 1)
                        {
                            leftHandSpawned = true;
                            spawnTime = 0.0f;
                        }
                        else
                        {
                            spawnTime += movementHandSpawnTimeScale * Time.unscaledDeltaTime;
                        }
                    }
                }
            }
        }
        #endregion

        #region Timers
        /// <summary>
        /// Waits in real time, then returns the lower right hand and background to their idle state
        /// and reopens the swipe gate.
        /// </summary>
        private IEnumerator ResetSwipeSystem(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            rightHand2.transform.localScale = rightHand2StartScale;
            rightHand2.transform.position = rightHand2StartPos;
            rightHand2.color = new Color(1, 1, 1, 0);

            rightSide2Screen.color = new Color(1, 0, 0, rightSide2Screen.color.a);

            canStartSwipeSystem = true;
        }

        /// <summary>
        /// Real-time wait, so the delay passes even while timeScale is 0; afterwards Update runs
        /// the fade and then the movement animation.
        /// </summary>
        private IEnumerator WaitForFadeIn(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            movementSystemLocked = false;
            fadeInMovementTutotrial = true;
        }

        #endregion
        #region SLIDES
        /// <summary>
        /// Hides the current slide, advances, then shows the next slide if one exists. Example with
        /// 3 slides: the text reads (1/3) on open, (2/3) after one press, and (3/3) after two, when
        /// the button is hidden and further presses are ignored.
        /// </summary>
        public void UpdateSlide()
        {
            curSlidesObj.transform.GetChild(curSlideNum).gameObject.SetActive(false);
            curSlideNum++;
            numOfSlidesText.text = "(" + (curSlideNum+1) + "/" + curMaxSlide + ")";

            if(curSlideNum < curMaxSlide)
            {
                curSlidesObj.transform.GetChild(curSlideNum).gameObject.SetActive(true);
            }
            
            if(curSlideNum + 1>= curMaxSlide)
            {
                tutButton.SetActive(false);
                reachedTheEndOfSlides = true;
            }
        }

        /// <summary>
        /// Slide 0 is not activated here; it relies on the panel's first slide already being
        /// active, which TurnOffTutorialUI restores on close.
        /// </summary>
        private void TurnOnTutorialUI(GameObject tutUI)
        {

            curSlidesObj = tutUI.transform.GetChild(0).gameObject;
            curSlideNum = 0;
            curMaxSlide = curSlidesObj.transform.childCount;
            reachedTheEndOfSlides = false;
            tutButton.SetActive(true);

            int tmpNumOfSlides = curSlidesObj.transform.childCount;
            numOfSlidesText.text = "(" + (curSlideNum+1) + "/" + tmpNumOfSlides + ")";

            tutUI.SetActive(true);
            TutorialUI.SetActive(true);
        }

        /// <summary>
        /// Hides the slide left showing, re-activates slide 0 for the next open, and hides the
        /// lesson panel (the parent of the slide container) and the shared frame.
        /// </summary>
        private void TurnOffTutorialUI()
        {
            curSlidesObj.transform.GetChild(curSlideNum).gameObject.SetActive(false);
            curSlidesObj.transform.GetChild(0).gameObject.SetActive(true);
            curSlidesObj.transform.parent.gameObject.SetActive(false);

            TutorialUI.SetActive(false);
        }
        #endregion
    }
}
