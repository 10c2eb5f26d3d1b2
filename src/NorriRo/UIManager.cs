using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cinemachine;
using UnityEngine.Advertisements;

namespace NorriRo
{
    /// <summary>
    /// Drives every screen of the game from the current GameState. It has to sit on the same object
    /// as GameManager, TutorialManager, SoundManager, AbilityUIManager, MissionManager and
    /// ScoreManager, because Init fetches each of them with GetComponent.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        //Keep these for references
        private GameManager _gameManager;
        private PlayerBase _playerBase;
        private PlayerMovement _playerMovement;
        private TutorialManager _tutorialManager;
        private SoundManager _soundManager;
        private AbilityUIManager _abilityUIManager;
        private MissionManager _missionManager;
        private ScoreManager _scoreManager;

        [SerializeField]
        private bool testMode;

        [Header("UI Settings")]
        public Text abilityNameText;
        public Text ParryPowerGaugeText;
        public Text gameVersionText;
        public TextMeshProUGUI endScoreText;
        public TextMeshProUGUI endXpBarText;
        public TextMeshProUGUI endLvlText;
        public TextMeshProUGUI unPauseCountDownText;
        public TextMeshProUGUI adWatchText;
        public TextMeshProUGUI rewardActiveText;
        public TextMeshProUGUI currencyText;

        public GameObject endGameUI;
        public GameObject gameUI;
        public GameObject onScreenGameUI;
        public GameObject permenantUI;
        public GameObject startUI;
        public GameObject abilityLoadOutUI;
        public GameObject abilityUI;
        public GameObject MenuUI;
        public GameObject SettingUI;
        public GameObject SettingButton;
        public GameObject shipShopUI;
        public GameObject shipLotteryUI;
        public GameObject menuBackgroundUI;
        public GameObject TeirLevelUI;
        public GameObject WarningUI;
        public GameObject pauseUI;
        public GameObject unPauseUI;
        public GameObject HudUI;
        public GameObject skipButton;
        public GameObject playAgainButton;
        public GameObject tutorialButton;
        public GameObject sfxButton;
        public GameObject musicButton;
        public GameObject vibrateButton;
        public GameObject HUDVisibilityButton;
        public GameObject shipLotteryButton;
        public GameObject giftButton;
        public GameObject endLvlUpText;

        public TextMeshProUGUI lottoNotification;
        public GameObject missionNotification;
        public GameObject missionRefresh;
        public GameObject dailyRewardNotification;

        //Mission UI Stuff
        public GameObject missionUI;
        public MissionUIContainer dailyMission1UI;
        public MissionUIContainer dailyMission2UI;
        public MissionUIContainer dailyMission3UI;

        //Status screen UI stuff /Font: RocketMan-lxE3
        public Button mainMenuButton;
        public Button startButton;
        public Button adButton;
        public GameObject parryButton;
        public Image endXpBar;

        public ShopUIManager _shopManager;
        private Image[] hexList;
        private bool gamePaused;
        private bool fadeAbilityNameText;

        public float unPauseCountDownTime;
        [HideInInspector]
        public bool unPauseCountDownOn;
        private float unPauseTimer;
        private GameObject currentActiveUI;

        [Header("Ad Settings")]
        [SerializeField]
        private string androidGameId = "YOUR_ANDROID_GAME_ID";
        [SerializeField]
        private string iosGameId = "YOUR_IOS_GAME_ID";
        public float adSpawnPercentage = 100;
        public int numColors = 1;
        public Color hexColorBase = new Color(0.8f, 0.8f, 0.8f, 1f);

        private bool checkForAd = true;
        public float adCountDown = 5f;

        public GameObject pivot;
        private int lvlTmp = 0;
        private float tmp = 0;
        private float tmpScore = 0;
        private bool xpCalculated = false;

        public int exchangeAmount;

        private bool deposit = false;
        private bool adFinished = false;
        public int exchangeSpeed = 1;

        private GameObject moneyOrbPool;

        private CinemachineVirtualCamera[] cineMachineList;

        /// <summary>
        /// Camera index 1 is the menu camera and index 0 is the gameplay camera, and StartGameUI
        /// swaps them. The pool therefore needs at least two CinemachineVirtualCamera children, in
        /// that order.
        /// </summary>
        private void Awake()
        {
            GameObject cinemachinePool = GameObject.FindGameObjectWithTag("CinemachinePool");
            cineMachineList = cinemachinePool.GetComponentsInChildren<CinemachineVirtualCamera>(true);
            cineMachineList[0].enabled = false;
            cineMachineList[1].enabled = true;

            // Settings child 4 is the tutorial row and child 5 is the HUD row. Their first child
            // is an overlay that shows while the option is off, so the settings panel hierarchy
            // must keep this order.
            SettingUI.transform.GetChild(4).GetChild(0).gameObject.SetActive(!ImmortalGameManager.GM.TutorialOn);
            SettingUI.transform.GetChild(5).GetChild(0).gameObject.SetActive(!ImmortalGameManager.GM.HUDVisibility);
            // The extra second is added once here, and only to the serialized value. With the
            // default of 5 the ad offer stays on screen for about 6 seconds, and the label shows a
            // truncated whole number.
            adCountDown += 1f;
        }

        /// <summary>
        /// Call this once the Player and the pools exist. Update reads _playerBase and
        /// _missionManager every frame and cannot run before this.
        /// </summary>
        public void Init()
        {
            string gameId = androidGameId;
#if UNITY_IOS
            gameId = iosGameId;
#endif

            _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            _playerMovement = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
            _gameManager = GetComponent<GameManager>();
            _shopManager = shipShopUI.GetComponent<ShopUIManager>();
            _tutorialManager = GetComponent<TutorialManager>();
            _soundManager = GetComponent<SoundManager>();
            _abilityUIManager = GetComponent<AbilityUIManager>();
            _missionManager = GetComponent<MissionManager>();
            _scoreManager = GetComponent<ScoreManager>();

            moneyOrbPool = GameObject.FindGameObjectWithTag("MoneyOrbPool");

            gameVersionText.text = "Development Build " + _gameManager.gameVersion;
            hexList = menuBackgroundUI.GetComponentsInChildren<Image>();
            InitExpandUIMenuBackground();

            SettingUI.SetActive(false);
            TeirLevelUI.GetComponent<TextMeshProUGUI>().text = "Tier LV: " + (_gameManager.teirLvl + 1);

            ImmortalGameManager.LoadSettings();
            LoadTutorialUI();
            LoadSfxUI();
            LoadMusicUI();
            LoadVibrateUI();
            LoadHUDVisibilityUI();

            if (Advertisement.isInitialized == false && Advertisement.isSupported)
            {
                if (Advertisement.isInitialized == false)
                {
                    Advertisement.Initialize(gameId, testMode);
                }
            }

            // This is the pivot of the level ring. It is rotated in the EndGame branch of Update.
            pivot = endXpBarText.transform.parent.parent.gameObject;

            dailyMission1UI.Init();
            dailyMission2UI.Init();
            dailyMission3UI.Init();

            //Player exp increaser
            _playerBase.transform.GetChild(2).localScale = Vector3.zero;
            endScoreText.text = "0";
        }

        /// <summary>
        /// This runs every frame. The lotto and mission badges are refreshed in every state, and
        /// the rest depends on the game state.
        /// </summary>
        private void Update()
        {
            if (_playerBase.lottoTicket > 0)
            {
                // The badge shows the count of unused lottery tickets.
                lottoNotification.text = "" + _playerBase.lottoTicket;

                if (!shipLotteryButton.transform.GetChild(0).gameObject.activeInHierarchy)
                {
                    shipLotteryButton.transform.GetChild(0).gameObject.SetActive(true);
                }
            }
            else
            {
                if (shipLotteryButton.activeInHierarchy)
                    shipLotteryButton.transform.GetChild(0).gameObject.SetActive(false);
            }

            //Check if mission notification on
            if (_missionManager.dailyMission1.displayNotification || _missionManager.dailyMission2.displayNotification || _missionManager.dailyMission3.displayNotification)
            {
                missionNotification.SetActive(true);
            }
            else
            {
                missionNotification.SetActive(false);
            }

            switch (_gameManager.currentGameState)
            {
                case GameState.MainMenu:

                    // The run cannot start until all three tier slots hold a ship.
                    if (_playerBase.lowTeir != null && _playerBase.midTeir != null && _playerBase.highTeir != null)
                    {
                        startButton.interactable = true;
                    }
                    else
                    {
                        startButton.interactable = false;
                    }

                    break;
                case GameState.GameStart:

                    break;
                case GameState.Game:

                    if (ImmortalGameManager.GM.HUDVisibility && !parryButton.activeInHierarchy)
                    {
                        parryButton.SetActive(true);
                    }

                    // Each frame adds 0.01 to the scale until it passes 1.5, so regrowing from
                    // zero takes about 150 frames.
                    if (_playerBase.transform.GetChild(2).localScale.x < 1.5f)
                    {
                        _playerBase.transform.GetChild(2).localScale += new Vector3(.01f, .01f, .01f);
                    }

                    ParryPowerGaugeText.text = "" + (int)_playerBase.parryPowerGuage;
                    break;
                // End screen. The first tap skips the count-up and locks in the XP. The second tap
                // grants that XP and restarts. A tap while an ad is showing is ignored.
                case GameState.EndGame:

                    if (Input.GetButtonDown("Fire1") && !Advertisement.isShowing)
                    {
                        if (!deposit)
                        {
                            deposit = true;

                            // The XP target is the score divided by exchangeAmount, times the ad
                            // multiplier. For example, a score of 1000 with exchangeAmount 10 and
                            // multiplier 2 gives 200 XP.
                            if (!xpCalculated)
                            {
                                tmpScore = _playerBase.score / exchangeAmount;
                                tmpScore *= ImmortalGameManager.GM.endMoneyMultipler;
                            }

                            DepositeMoneyUI();
                        }
                        else
                        {
                            // tmpScore holds whatever XP has not yet been paid out to the player,
                            // so paying it here finishes the exchange before the restart.
                            _playerBase.IncreaseExp((int)tmpScore);
                            tmpScore = 0;
                            _gameManager.RestartLevel();
                        }
                    }

                    UpdatedScore();

                    if (_playerBase.hasLeveledUp && !endLvlUpText.activeInHierarchy)
                    {
                        endLvlUpText.SetActive(true);
                    }

                    // While the ad offer is visible, no XP is paid out. The countdown runs, and a
                    // finished ad applies its reward. tmpScore is then recounted, because
                    // xpCalculated is reset.
                    if (adButton.gameObject.activeInHierarchy)
                    {
                        // The ring's level baseline is pinned to the current level while the offer
                        // is open. This way a later level up animates as a drain.
                        lvlTmp = _playerBase.playerLvl;

                        bool isNewHighScore = ImmortalGameManager.SaveHighScore(_playerBase.score);
                        if (isNewHighScore) { _scoreManager.NewHighScore(); }

                        adButton.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = "" + (int)adCountDown;

                        // The reward is applied at most once, guarded by adFinished, and only
                        // after the ad has closed.
                        if (adCountDown > 0)
                        {
                            adCountDown -= Time.deltaTime;

                            //Update Ad button
                            if (ImmortalGameManager.GM.adWatched && !adFinished && !Advertisement.isShowing)
                            {
                                InGameReward reward = ImmortalGameManager.GM.reward;
                                switch (reward)
                                {
                                    case (InGameReward.EndMoney2x):
                                        {
                                            ImmortalGameManager.GM.endMoneyMultipler = 2;
                                        }
                                        break;
                                }
                                xpCalculated = false;
                                adFinished = true;
                            }
                        }
                        else
                        {
                            adCountDown = 0;
                            if (!deposit)
                            {
                                if (ImmortalGameManager.GM.adWatched && !adFinished)
                                {
                                    if (!Advertisement.isShowing)
                                    {
                                        InGameReward reward = ImmortalGameManager.GM.reward;
                                        switch (reward)
                                        {
                                            case (InGameReward.EndMoney2x):
                                                {
                                                    ImmortalGameManager.GM.endMoneyMultipler = 2;
                                                }
                                                break;
                                        }
                                        xpCalculated = false;
                                        adFinished = true;
                                    }
                                }
                                else if (xpCalculated)
                                {
                                    deposit = true;

                                    DepositeMoneyUI();
                                }
                            }
                        }

                    }
                    else
                    {
                        // This pays out tmpScore in steps of exchangeSpeed per frame. The last
                        // step pays only the remainder. For example, with 5 left and a speed of 2,
                        // the payments are 2, 2 and then 1.
                        if (tmpScore > 0 && xpCalculated)
                        {
                            tmpScore -= exchangeSpeed;

                            if (tmpScore <= 0)
                            {
                                tmpScore += exchangeSpeed;
                                _playerBase.IncreaseExp((int)tmpScore);
                                tmpScore = 0;
                            }
                            else
                            {
                                _playerBase.IncreaseExp(exchangeSpeed);
                            }
                        }
                    }

                    // After a level up, the ring drains to empty at 1.5 per second. It then adopts
                    // the new level and refills from zero.
                    if (lvlTmp < _playerBase.playerLvl)
                    {
                        tmp -= 1.5f * Time.deltaTime;


                        if (tmp < 0)
                        {
                            lvlTmp = _playerBase.playerLvl;
                            tmp = 0;
                        }
                    }
                    else
                    {
                        // The ring fills toward currentExp / maxExp at 0.4 per second and stops
                        // exactly on the target. For example, 0.75 is reached in about 1.9
                        // seconds.
                        if (tmp < _playerBase.currentExp / _playerBase.maxExp)
                        {
                            tmp += .4f * Time.deltaTime;

                            if (tmp >= _playerBase.currentExp / _playerBase.maxExp)
                            {
                                tmp = _playerBase.currentExp / _playerBase.maxExp;
                            }
                        }
                    }

                    // The ring turns by the filled fraction, and its first child turns the
                    // opposite way so its content stays upright.
                    pivot.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -tmp * 360f));
                    pivot.transform.GetChild(0).localRotation = Quaternion.Euler(new Vector3(0, 0, tmp * 360f));

                    endLvlText.text = "LV: " + _playerBase.playerLvl;
                    endXpBarText.text = (int)(tmp * 100f) + "%";
                    endXpBar.fillAmount = tmp;

                    break;
                case GameState.Pause:

                    // The countdown uses unscaled time, because timeScale is only set back to 1
                    // when the countdown finishes.
                    if (unPauseCountDownOn)
                    {
                        if (unPauseTimer <= 0)
                        {
                            unPauseCountDownOn = false;
                            //Swap back to regular game state
                            _gameManager.currentGameState = GameState.Game;
                            Time.timeScale = 1f;
                            UnPauseGameUI();
                        }
                        else
                        {
                            UpdatePauseCDText(unPauseTimer);
                            unPauseTimer -= Time.unscaledDeltaTime;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// XP still pending from the end screen is granted before going home, so leaving early
        /// loses nothing.
        /// </summary>
        public void QuickHomeClick()
        {
            _playerBase.IncreaseExp((int)tmpScore);
            _gameManager.GoToMainMenu();
        }

        //StartGame
        #region
        public void StartGameUI()
        {
            gameUI.SetActive(true);
            onScreenGameUI.SetActive(true);
            startUI.SetActive(false);
            abilityUI.SetActive(true);
            abilityLoadOutUI.SetActive(false);

            // This switches from the menu camera to the gameplay camera.
            cineMachineList[0].enabled = true;
            cineMachineList[1].enabled = false;

            _playerMovement.idleAcceleration = 0f;
            _playerMovement.InitSpeed();

            // The tier label hides 2 seconds after the run starts.
            StartCoroutine(UIDisplayFade(2f, TeirLevelUI, false));
        }
        #endregion

        public void GameUI()
        {
            // The reward label is hidden once health drops below 2.
            if(_playerBase.health < 2)
            {
                rewardActiveText.gameObject.SetActive(false);
            }

            // The ability name disappears on the first call after AbilityNameDisplay sets the
            // flag.
            if (fadeAbilityNameText)
            {
                abilityNameText.gameObject.SetActive(false);
                fadeAbilityNameText = false;
            }
        }

        #region EndGameUI
        public void EndGameUI()
        {
            abilityUI.SetActive(false);
            abilityNameText.gameObject.SetActive(false);
            onScreenGameUI.SetActive(false);
            SettingButton.SetActive(false);
            // The high score is stored before the end screen is built.
            if (ImmortalGameManager.SaveHighScore(_playerBase.score)) { _scoreManager.NewHighScore(); }
            _scoreManager.SetHighScore();

            // If the menu background is already open, another panel is in front, so the end screen
            // is not toggled here.
            if (!menuBackgroundUI.activeInHierarchy)
            {
                ToggleUIElement(endGameUI);
            }

            startUI.SetActive(true);
            MenuUI.SetActive(true);
            ExpandUIMenuBackground(true);
            // This resets the tap-to-deposit step for the new end screen.
            deposit = false;
            rewardActiveText.gameObject.SetActive(false);

            // The ad roll happens only once for this instance. Random.Range(0, 100) returns 0 to
            // 99, so a percentage of 100 always offers the ad. A first startup always offers it as
            // well.
            if (checkForAd)
            {
                int spawnNum = Random.Range(0, 100);
                if (spawnNum < adSpawnPercentage || ImmortalGameManager.GM.firstStartedUp)
                {
                    DisplayAdButton();
                }
                checkForAd = false;
            }
        }
        #endregion

        //Load Settings
        #region
        public void LoadTutorialUI()
        {
            // This can run before Init, so the tutorial manager is fetched here on demand.
            if (_tutorialManager == null) { _tutorialManager = GetComponent<TutorialManager>(); }

            // The displayed state follows whether the TutorialManager component is enabled, not
            // the saved flag.
            if (_tutorialManager.isActiveAndEnabled)
            {
                tutorialButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1); //green
                tutorialButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
            }
            else
            {
                tutorialButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1); //red
                tutorialButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
            }
        }

        public void LoadSfxUI()
        {
            if (ImmortalGameManager.GM.SfxOn)
            {
                sfxButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                sfxButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
                _soundManager.SetSfxActive(true);
            }
            else
            {
                sfxButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                sfxButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
                _soundManager.SetSfxActive(false);
            }
        }

        public void LoadMusicUI()
        {
            if (ImmortalGameManager.GM.MusicOn)
            {
                musicButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                musicButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
                _soundManager.SetMusicActive(true);
            }
            else
            {
                musicButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                musicButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
                _soundManager.SetMusicActive(false);
            }
        }

        public void LoadVibrateUI()
        {
            if (ImmortalGameManager.GM.VibrateOn)
            {
                vibrateButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                vibrateButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
            }
            else
            {
                vibrateButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                vibrateButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
            }
        }

        public void LoadHUDVisibilityUI()
        {
            if (ImmortalGameManager.GM.HUDVisibility)
            {
                HUDVisibilityButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                HUDVisibilityButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
            }
            else
            {
                HUDVisibilityButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                HUDVisibilityButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
                // Only the off branch touches HudUI. Turning it back on is done by
                // ToggleHUDVisibility and SetHUDVisibility.
                HudUI.SetActive(false);
            }
        }
        #endregion

        #region UnpauseCountDown
        //UnpauseCountDing
        public void UpdatePauseCDText(float time)
        {
            // The label rounds up. A time of 2.3 seconds shows "3", and the label never shows "0"
            // because the countdown ends at zero.
            unPauseCountDownText.text = "" + (int)System.Math.Ceiling(time);
        }

        public void UnPauseGameUI()
        {
            gameUI.SetActive(true);
            ExpandUIMenuBackground(false);

            permenantUI.SetActive(true);
            unPauseUI.SetActive(false);
            pauseUI.SetActive(false);
            onScreenGameUI.SetActive(true);

            _playerMovement.isControlOn = true;
            _playerMovement.ActivateMobileCircles();
        }

        public void DisplayTeirLvl()
        {
            TeirLevelUI.SetActive(true);
            TeirLevelUI.GetComponent<TextMeshProUGUI>().text = "Tier LV: " + (_gameManager.teirLvl + 1);
            StartCoroutine(UIDisplayFade(2f, TeirLevelUI, false));
        }

        public void StartUnPauseCountDown()
        {
            unPauseCountDownOn = true;
            unPauseUI.SetActive(true);
            pauseUI.SetActive(false);
        }

        public void PauseGameUI()
        {
            // Pausing again cancels any unpause countdown that is running and resets the timer to
            // the full length.
            unPauseCountDownOn = false;

            ExpandUIMenuBackground(true);
            unPauseTimer = unPauseCountDownTime;

            pauseUI.SetActive(true);
            unPauseUI.SetActive(false);
        }

        public void ResetPlayerProgressionButtons()
        {
            tutorialButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1); //green
            tutorialButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";

            SetHUDVisibility(true);
        }
        #endregion

        #region DeathUI
        private void DisplayAdButton()
        {
            adButton.gameObject.SetActive(true);
            playAgainButton.SetActive(false);
            mainMenuButton.gameObject.SetActive(false);
            // Time is restored so that the ad countdown, which uses scaled deltaTime, keeps
            // running on the end screen.
            Time.timeScale = 1;
        }

        /// <summary>
        /// This hides the ad offer and shows the exits. It is called when the deposit begins,
        /// either by a tap or when the countdown expires.
        /// </summary>
        public void DepositeMoneyUI()
        {
            adButton.gameObject.SetActive(false);
            skipButton.SetActive(false);
            playAgainButton.SetActive(true);
            mainMenuButton.gameObject.SetActive(true);
        }
        #endregion

        //Ability UI
        #region
        public void ActivateAbilityName(Ability ability)
        {
            abilityNameText.text = ability.GetFullName();
            abilityNameText.gameObject.SetActive(true);

            // The name is hidden through GameUI once this real-time delay has passed, so pausing
            // does not stretch it.
            StartCoroutine(AbilityNameDisplay(_gameManager.abilityNameShowTime));
        }

        public void AddAbility2Player(Ability abil)
        {
            _playerBase.AddAbility(abil);
            _abilityUIManager.SetAbilityImage();
        }

        public void RemoveAbility2Player(int pos)
        {
            _playerBase.RemoveAbility(pos);
            _abilityUIManager.SetAbilityImage();
        }
        #endregion

        //On buttonClicks
        #region
        public void ToggleTutorial()
        {
            ImmortalGameManager.ToggleTutorial();
            SettingUI.transform.GetChild(4).GetChild(0).gameObject.SetActive(!ImmortalGameManager.GM.TutorialOn);

            // The label follows the TutorialManager component state after the toggle.
            if (_tutorialManager.isActiveAndEnabled)
            {
                tutorialButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1); //green
                tutorialButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
            }
            else
            {
                tutorialButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1); //red
                tutorialButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
            }
        }

        public void ToggleSfx()
        {
            _soundManager.ToggleSfxVolume();
            // The saved flag copies whatever state the sound manager ended in.
            ImmortalGameManager.GM.SfxOn = _soundManager.sfxOn;
            if (_soundManager.sfxOn)
            {
                sfxButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                sfxButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
            }
            else
            {
                sfxButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                sfxButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
            }
        }

        public void ToggleMusic()
        {
            _soundManager.ToggleMusicVolume();
            ImmortalGameManager.GM.MusicOn = _soundManager.musicOn;
            if (_soundManager.musicOn)
            {
                musicButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                musicButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
            }
            else
            {
                musicButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                musicButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
            }
        }

        public void ToggleVibrate()
        {
            ImmortalGameManager.GM.VibrateOn = ImmortalGameManager.GM.VibrateOn ? false : true;
            if (ImmortalGameManager.GM.VibrateOn)
            {
                vibrateButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                vibrateButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
            }
            else
            {
                vibrateButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                vibrateButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
            }
        }

        public void ToggleHUDVisibility()
        {
            ImmortalGameManager.GM.HUDVisibility = ImmortalGameManager.GM.HUDVisibility ? false : true;
            SettingUI.transform.GetChild(5).GetChild(0).gameObject.SetActive(!ImmortalGameManager.GM.HUDVisibility);

            if (ImmortalGameManager.GM.HUDVisibility)
            {
                HUDVisibilityButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                HUDVisibilityButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
                HudUI.SetActive(true);
            }
            else
            {
                HUDVisibilityButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                HUDVisibilityButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
                HudUI.SetActive(false);
            }
        }

        public void SetHUDVisibility(bool isActive)
        {
            ImmortalGameManager.GM.HUDVisibility = isActive;
            SettingUI.transform.GetChild(5).GetChild(0).gameObject.SetActive(!isActive);

            if (ImmortalGameManager.GM.HUDVisibility)
            {
                HUDVisibilityButton.transform.GetChild(1).GetComponent<Image>().color = new Color(0, 1, 0, 1);
                HUDVisibilityButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ON";
                HudUI.SetActive(true);
            }
            else
            {
                HUDVisibilityButton.transform.GetChild(1).GetComponent<Image>().color = new Color(1, 0, 0, 1);
                HUDVisibilityButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "OFF";
                HudUI.SetActive(false);
            }
        }

        //Video ad Display
        public void ShowAd()
        {
            // adWatched is set straight away, so further taps cannot start a second ad. The reward
            // is rolled before the ad plays.
            if (!ImmortalGameManager.GM.adWatched && Advertisement.IsReady())
            {
                StartCoroutine(ShowAdWait());
                ImmortalGameManager.GM.adWatched = true;
                ImmortalGameManager.GM.reward = ImmortalGameManager.GenerateReward();
                adButton.enabled = false;

                // The reward text appears 0.2 seconds later, while the ad is still waiting or
                // showing.
                StartCoroutine(ShowAdCD(.2f));
            }
        }

        private void DisplayReward()
        {
            adWatchText.color = Color.green;
            adWatchText.text = "REWARD: ";

            InGameReward reward = ImmortalGameManager.GM.reward;
            switch (reward)
            {
                case (InGameReward.EndMoney2x):
                    {
                        adWatchText.text += "[Double the XP]";
                    }
                    break;
            }
        }

        public void ToggleLottoShop()
        {
            ToggleUIElement(shipLotteryUI);
        }

        //wiill toggle the appropiate UI off and on depending
        public void ToggleUIElement(GameObject element)
        {
            bool b = element.activeInHierarchy;

            //turnOff current active component
            if (currentActiveUI)
            { currentActiveUI.SetActive(false); }

            element.SetActive(!b);
            if (!b)
                currentActiveUI = element;
            else
                currentActiveUI = null;

            // While alive, the menu background, the menu and player control flip together with the
            // panel.
            if (!_playerBase.isDead)
            {
                ExpandUIMenuBackground(!b);
                MenuUI.SetActive(b);
                _playerMovement.isControlOn = b;
            }
            else
            {
                // After death, closing a panel reopens the end screen. The recursive call stops
                // because endGameUI is then active.
                if (!endGameUI.activeInHierarchy && !element.activeInHierarchy)
                {
                    ToggleUIElement(endGameUI);
                }
            }
        }

        //SettingUI pop up
        public void ToggleSettingsUI()
        {
            if (!SettingUI.activeInHierarchy)
            {
                SettingUI.SetActive(!SettingUI.activeInHierarchy);

                // Children appear in a staggered way, 0.05 seconds apart.
                for (int i = 0; i < SettingUI.transform.childCount; i++)
                {
                    StartCoroutine(UIDisplayFade(.05f * i, SettingUI.transform.GetChild(i).gameObject, true));
                }
            }
            else
            {
                // The panel itself switches off only after the last child has faded.
                StartCoroutine(UIDisplayFade(.05f * SettingUI.transform.childCount, SettingUI.gameObject, false));

                for (int i = 0; i < SettingUI.transform.childCount; i++)
                {
                    SettingUI.transform.GetChild(i).GetComponent<UITransition>().TurnOff();
                    StartCoroutine(UIDisplayFade(.05f * i, SettingUI.transform.GetChild(i).gameObject, false));
                }
            }
        }

        public void SettingSettingUI()
        {
            RectTransform settingsButtonRect = SettingButton.GetComponent<RectTransform>();
            ExpandUIMenuBackground(!SettingUI.activeInHierarchy);

            if (SettingUI.activeInHierarchy)
            {
                // Children close in reverse order at 1/20 of a second each, and the panel follows
                // after the last one.
                for (int i = SettingUI.transform.childCount - 1; i > -1; i--)
                {
                    StartCoroutine(UIDisplayFade(((float)(SettingUI.transform.childCount - i) / 20), SettingUI.transform.GetChild(i).gameObject, false));
                }
                StartCoroutine(UIDisplayFade(((float)SettingUI.transform.childCount / 20), SettingUI, false));
                settingsButtonRect.localScale = new Vector3(.4f, .4f, 0);
                _playerMovement.isControlOn = true;

                MenuUI.SetActive(true);
            }
            else
            {
                MenuUI.SetActive(false);
                SettingUI.SetActive(true);
                settingsButtonRect.localScale = new Vector3(.7f, .7f, 0);

                for (int i = 0; i < SettingUI.transform.childCount; i++)
                {
                    StartCoroutine(UIDisplayFade(((float)i) / 20, SettingUI.transform.GetChild(i).gameObject, true));
                }
            }
        }

        /// <summary>
        /// This is the first build of the background. On a fresh start it always opens the menu. On
        /// a return to the main menu it keeps its current state and plays the matching animation.
        /// </summary>
        public void InitExpandUIMenuBackground()
        {
            // Child i fades at i / 35 seconds. With 35 hexes the whole sweep takes 1 second.
            float effectTime = 35f;
            bool active = ImmortalGameManager.GM.back2MainMenu ? menuBackgroundUI.activeInHierarchy : true;

            if (_playerBase == null) { _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>(); }

            _playerBase.transform.GetChild(2).gameObject.SetActive(active);
            StartCoroutine(UIDisplayFade(.2f, transform.parent.GetChild(1).gameObject, active));
            StartCoroutine(UIDisplayFade(.2f, _playerBase.transform.GetChild(0).gameObject, active));

			if (menuBackgroundUI.activeInHierarchy || !ImmortalGameManager.GM.back2MainMenu)
			{
				for (int i = menuBackgroundUI.transform.childCount - 1; i > -1; i--)
				{
					StartCoroutine(UIDisplayFade(((menuBackgroundUI.transform.childCount - i) / effectTime), menuBackgroundUI.transform.GetChild(i).gameObject, false));
				}
				StartCoroutine(UIDisplayFade(menuBackgroundUI.transform.childCount / effectTime, menuBackgroundUI, false));
			}
			else
			{
				_playerMovement.isControlOn = false;

				menuBackgroundUI.SetActive(true);
				for (int i = 0; i < menuBackgroundUI.transform.childCount; i++)
				{
					StartCoroutine(UIDisplayFade(i / effectTime, menuBackgroundUI.transform.GetChild(i).gameObject, true));
				}
			}
		}

        /// <summary>
        /// isActive true covers the screen with the hex background and takes away control. False
        /// reveals the game and gives control back.
        /// </summary>
        public void ExpandUIMenuBackground(bool isActive)
        {
            _playerBase.transform.GetChild(2).gameObject.SetActive(!isActive);

            float effectTime = 35f;
            StartCoroutine(UIDisplayFade(.2f, transform.parent.GetChild(1).gameObject, !isActive));
            StartCoroutine(UIDisplayFade(.2f, _playerBase.transform.GetChild(0).gameObject, !isActive));

            if (!isActive)
            {
                _playerMovement.isControlOn = true;
                _playerMovement.ActivateMobileCircles();
                for (int i = menuBackgroundUI.transform.childCount - 1; i > -1; i--)
                {
                    StartCoroutine(UIDisplayFade(((menuBackgroundUI.transform.childCount - i) / effectTime), menuBackgroundUI.transform.GetChild(i).gameObject, false));
                }
                StartCoroutine(UIDisplayFade(menuBackgroundUI.transform.childCount / effectTime, menuBackgroundUI, false));
                // The player reappears halfway through the background sweep.
                StartCoroutine(UIDisplayFade((menuBackgroundUI.transform.childCount / effectTime) * .5f, _playerBase.gameObject, true));
            }
            else
            {
                _playerBase.gameObject.SetActive(false);
                _playerMovement.isControlOn = false;
                _playerMovement.DeactivateMobileCircles();
                menuBackgroundUI.SetActive(true);
                for (int i = 0; i < menuBackgroundUI.transform.childCount; i++)
                {
                    StartCoroutine(UIDisplayFade(i / effectTime, menuBackgroundUI.transform.GetChild(i).gameObject, true));
                }
            }
        }

        public void ChangeHexColor()
        {
            // Even indices are lighter than the base and odd indices are darker, by 0.01 × i per
            // channel. Each hex then picks one of these colors at random.
            Color[] hexColorArr = new Color[numColors];
            for (int i = 0; i < numColors; i++)
            {
                hexColorArr[i] = new Color(hexColorBase.r + 0.01f * i, hexColorBase.g + 0.01f * i, hexColorBase.b + 0.01f * i, 1);

                //Dark Gray
                if (i % 2 == 1)
                {
                    hexColorArr[i] = new Color(hexColorBase.r - 0.01f * i, hexColorBase.g - 0.01f * i, hexColorBase.b - 0.01f * i, 1);
                }
            }

            for (int i = 0; i < hexList.Length; i++)
            {
                hexList[i].color = hexColorArr[Random.Range(0, hexColorArr.Length)]; //Gray
            }
        }

        //Warning
        public void TurnWarning(bool on)
        {
            WarningUI.SetActive(on);
        }

        //Mission piecies
        public void ToggleMissionDisplay()
        {
            // While alive, the mission screen sits over the menu background. After death it
            // replaces the end screen, and closing it brings the end screen back.
            if (!missionUI.activeInHierarchy)
            {
                MenuUI.SetActive(false);
                if (!_playerBase.isDead)
                {
                    ExpandUIMenuBackground(true);
                }
                else
                {
                    endGameUI.SetActive(false);
                }

                //Setup the mission uis
                dailyMission1UI.SetupMissionUI(1);
                dailyMission2UI.SetupMissionUI(2);
                dailyMission3UI.SetupMissionUI(3);

                missionUI.SetActive(true);
            }
            else
            {
                if (!_playerBase.isDead)
                {
                    ExpandUIMenuBackground(false);
                }
                else
                {
                    endGameUI.SetActive(true);
                }

                missionRefresh.SetActive(false);
                missionUI.SetActive(false);
                MenuUI.SetActive(true);
            }
        }

        /// <summary>
        /// This counts the displayed XP up by 4 per frame until it reaches the target, then clamps
        /// and marks it as calculated. For example, a target of 200 takes about 50 frames.
        /// </summary>
        public void UpdatedScore()
        {
            if (tmpScore >= (_playerBase.score / exchangeAmount) * ImmortalGameManager.GM.endMoneyMultipler)
            {
                // After a rewarded ad, the recount adds one second to the countdown, and only
                // once, so the doubled total can be seen.
                if (ImmortalGameManager.GM.adWatched && adFinished && !xpCalculated)
                {
                    adCountDown += 1;
                }
                xpCalculated = true;
                tmpScore = (_playerBase.score / exchangeAmount) * ImmortalGameManager.GM.endMoneyMultipler;
            }
            else
            {
                if (adButton.gameObject.activeInHierarchy || !xpCalculated)
                {
                    tmpScore += 4f;
                }
            }

            endScoreText.text = _playerBase.score + " -> (" + tmpScore + "XP)";
        }

        public void SetActiveDailyMission1On()
        {
            dailyMission1UI.setMissionOnObj.SetActive(true);
            dailyMission2UI.setMissionOnObj.SetActive(false);
            dailyMission3UI.setMissionOnObj.SetActive(false);
        }

        public void SetActiveDailyMission2On()
        {
            dailyMission1UI.setMissionOnObj.SetActive(false);
            dailyMission2UI.setMissionOnObj.SetActive(true);
            dailyMission3UI.setMissionOnObj.SetActive(false);
        }

        public void SetActiveDailyMission3On()
        {
            dailyMission1UI.setMissionOnObj.SetActive(false);
            dailyMission2UI.setMissionOnObj.SetActive(false);
            dailyMission3UI.setMissionOnObj.SetActive(true);
        }

        public void SetActiveDailyAllOff()
        {
            dailyMission1UI.setMissionOnObj.SetActive(false);
            dailyMission2UI.setMissionOnObj.SetActive(false);
            dailyMission3UI.setMissionOnObj.SetActive(false);
        }

        #endregion
        //Daily reward UI
        #region
        public void AcceptDailyReward1UI()
        {
            // The mission is marked accepted before granting, and the button is disabled
            // afterward, so the reward can be taken only once.
            _missionManager.dailyMission1.rewardsAccepted = true;
            //Grant rewards
            for (int i = 0; i < _missionManager.dailyMission1.rewards.Count; i++)
            {
                int ammount = _missionManager.dailyMission1.rewards[i].ammount;
                RewardScript rewardScript = _missionManager.dailyMission1.rewards[i].reward.GetComponent<RewardScript>();
                rewardScript.quantity = ammount;
                rewardScript.ReapRewards();
            }

            // The displayed mission is cleared and the mission manager is rebuilt after claiming.
            _missionManager.curMissionDisplay = null;
            _missionManager.curMisNum = 0;
            _missionManager.Init();

            dailyMission1UI.acceptRewardButton.interactable = false;
        }

        public void AcceptDailyReward2UI()
        {
            _missionManager.dailyMission2.rewardsAccepted = true;
            //Grant rewards
            for (int i = 0; i < _missionManager.dailyMission2.rewards.Count; i++)
            {
                int ammount = _missionManager.dailyMission2.rewards[i].ammount;
                RewardScript rewardScript = _missionManager.dailyMission2.rewards[i].reward.GetComponent<RewardScript>();
                rewardScript.quantity = ammount;
                rewardScript.ReapRewards();
            }

            _missionManager.curMissionDisplay = null;
            _missionManager.curMisNum = 0;
            _missionManager.Init();

            dailyMission2UI.acceptRewardButton.interactable = false;
        }

        public void AcceptDailyReward3UI()
        {
            _missionManager.dailyMission3.rewardsAccepted = true;
            //Grant rewards
            for (int i = 0; i < _missionManager.dailyMission3.rewards.Count; i++)
            {
                int ammount = _missionManager.dailyMission3.rewards[i].ammount;
                RewardScript rewardScript = _missionManager.dailyMission3.rewards[i].reward.GetComponent<RewardScript>();
                rewardScript.quantity = ammount;
                rewardScript.ReapRewards();
            }

            _missionManager.curMissionDisplay = null;
            _missionManager.curMisNum = 0;
            _missionManager.Init();

            dailyMission3UI.acceptRewardButton.interactable = false;
        }
        #endregion

        IEnumerator AbilityNameDisplay(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            fadeAbilityNameText = true;
        }



        /// <summary>
        /// This waits in scaled time. With timeScale at 0 the toggle is put off until time runs
        /// again.
        /// </summary>
        IEnumerator UIDisplayFade(float time, GameObject obj, bool active)
        {
            yield return new WaitForSeconds(time);
            obj.SetActive(active);
        }

        IEnumerator ShowAdWait()
        {
            // This polls once per second until an ad is ready, then shows it.
            while (!Advertisement.IsReady())
            {
                yield return new WaitForSeconds(1);
            }
            Advertisement.Show();
        }

        IEnumerator ShowAdCD(float time)
        {
            yield return new WaitForSeconds(time);
            DisplayReward();
        }
    }
}
