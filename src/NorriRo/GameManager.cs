/*
 * Drives one game session: it wires scene references, restores the player, runs the game state
 * machine and handles tier scaling, money drops and daily missions. Awake gets the
 * ImmortalGameManager instance first, because every later step reads its flags. Start then finds
 * objects by tag and chooses a load path from the flags resetPlayer, firstStartedUp and
 * back2MainMenu, and after that sets up missions. Update checks for a reset, refreshes the UI and
 * missions, and advances currentGameState. Restart, menu and reset all save or clear data, set
 * flags on the ImmortalGameManager and reload the scene, so those flags carry the intent into the
 * next Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

namespace NorriRo
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Passed with gameVersion to ImmortalGameManager.GetInstance in Awake.
        /// </summary>
        public bool majorFileChange = false;

        #region Game References
        private PlayerBase _playerBase;
        private PlayerMovement _playerMovement;
        private InputManager _inputManager;
        private AbilityUIManager _abilityUIManager;
        private TutorialManager _tutorialManager;
        private UIManager _uiManager;
        private ImmortalGameManager _immortalGM;
        private EnemySpawnManager _enemySpawnManager;
        private MissionManager _missionManager;
        
        private GameObject enemies;
        private GameObject abilityPool;
        private GameObject parryOrbPool;
        private GameObject expOrbPool;
        private GameObject moneyOrbPool;
        #endregion

        #region Money Spawning Variables
        [Header("Money Spawning Settings")]
        public float moneySpawnRadius;
        public float moneySpawnDeadZone;
        public float minMoneySpawnCD;
        public float maxMoneySpawnCD;
        /// <summary>
        /// True while no money cooldown coroutine is pending. Update clears it when it starts
        /// SpawnMoneyCD, and the coroutine sets it back, so only one drop is ever queued.
        /// </summary>
        private bool startMoneySpawnCD      = true;
        /// <summary>
        /// Once cleared, it stays false until the scene reloads and the field initializer runs
        /// again.
        /// </summary>
        private bool startPlayerDeath       = true;
        #endregion
        #region Teir System Variables
        // List for special scores to hit to make the game harder
        public List<int> teirCaps;                            // List of Caps that I want to impose to scale the game when max teir cap is hit

        [HeaderAttribute("Other Settings")]
        public int defaultTeirCountUp = 50;                  // Default base score to increment the level up when running out of caps
        #endregion
        #region Other Variables
        public GameObject shipListRef;                     // Used to reference the list of possible player models
        public GameObject exhaustList;                      // Used to reference list of possible player particles
        public GameObject MissionPool;

        [SerializeField] public string gameVersion = string.Empty; // Mobile version of the game
        
        public int scoreIncrement = 500;                    // Base Increment for score to trigger something
        public float abilityNameShowTime;

        /// <summary>
        /// GameStart is set by StartGame and turns into Game on the next Update. Pause is set only
        /// by PauseGame, and EndGame only by DelayPlayerDeath.
        /// </summary>
        public GameState currentGameState = GameState.MainMenu;
        /// <summary>
        /// Written at the end of every Update with the state left after the switch.
        /// </summary>
        public GameState prevGameState = GameState.MainMenu;
        public int sceneLoadNum = 0;                       // Scene to load When reseting level or going back to main menu
        public bool debugModeOn = false;                   // Used to see if I have trigger a debug level
        [HideInInspector]
        public bool gameStart = false;                     // Used for animation purposes

        // Used for animation purposes
        private float timeLeft = 0f;                       // Used for animation purposes
        private float tmp = 0f;                            // Animation
        /// <summary>
        /// Index in exhaustList of the particle child whose name matches the current ship. It stays
        /// 0 when no name matches.
        /// </summary>
        private int loadShiptmp = 0;
        
        #region Teir Gauge Variables
        /// <summary>
        /// Score at which the next tier starts. It comes from teirCaps while entries remain,
        /// otherwise it grows by defaultTeirCountUp.
        /// </summary>
        public int currentMaxTeirCap;
        /// <summary>
        /// Passed to EnemySpawnManager.SpawnEnemy, so enemy spawns follow the tier.
        /// </summary>
        public int teirLvl;
        private int maxScore = 0;
        #endregion
        #endregion

        /// <summary>
        /// Awake runs before any Start, so _immortalGM is ready when Start reads its flags.
        /// </summary>
        void Awake()
        {
            Application.targetFrameRate = 60;
            _immortalGM = ImmortalGameManager.GetInstance(gameVersion, majorFileChange);
        }

        void Start()
        {
            #region Setting Up Game References
            _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            _playerMovement = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>();
            _uiManager = GetComponent<UIManager>();
            _inputManager = _playerBase.GetComponent<InputManager>();
            _abilityUIManager = GetComponent<AbilityUIManager>();
            _tutorialManager = GetComponent<TutorialManager>(); 
            _missionManager = GetComponent<MissionManager>();
            
            enemies = GameObject.FindGameObjectWithTag("EnemyObject");
            abilityPool = GameObject.FindGameObjectWithTag("AbilityPool");
            parryOrbPool = GameObject.FindGameObjectWithTag("ParryOrbPool");
            expOrbPool = GameObject.FindGameObjectWithTag("ExpOrbPool");
            moneyOrbPool = GameObject.FindGameObjectWithTag("MoneyOrbPool");
            
            #endregion
            _enemySpawnManager = enemies.GetComponent<EnemySpawnManager>();
            enemies.SetActive(false);
            _uiManager.Init();

            // Each ability records its child index. LoadPlayer later picks tier abilities with
            // GetChild and the saved indices, so the order of children in the pool must match.
            for(int i = 0; i < abilityPool.transform.childCount; i++)
            {
                Ability tAbility = abilityPool.transform.GetChild(i).GetComponent<Ability>();
                tAbility.childPos = i;
            }

            if (_playerBase.currentAbility != null)
            {
                _abilityUIManager.SetAbilityImage();
            }
            // The ship count comes from the shop's ship list. currentShip is set to 0 here, and a
            // load path below may replace it.
            int shipCount = _uiManager._shopManager.shipListRef.transform.childCount;
            _playerBase.ownedShipsInfo.totalShipCount = shipCount;
            _playerBase.ownedShipsInfo.currentShip = 0;
            GetComponent<ScoreManager>().UpdateShipCount();

            

            // Example: with caps [100, 250] the first threshold is 100. With no caps the field's
            // current value grows by defaultTeirCountUp, so 0 becomes 50.
            if (teirCaps.Count > 0)        // If there are caps listed, make the first cap, the new max cap
            { 
                currentMaxTeirCap = teirCaps[0];
            }
            else
            {
                currentMaxTeirCap += defaultTeirCountUp;         // Else, Just increment the cap like normal
            }

            if (!debugModeOn)           // Used to hot fix anything in the game.
            {
                // ResetPlayerProgression sets resetPlayer before it reloads. Clearing it here,
                // before the first Update, stops Update from resetting and reloading again. No
                // save is loaded, so the fresh defaults remain.
                if (_immortalGM.resetPlayer)
                {
                    _immortalGM.resetPlayer = false;
                    _immortalGM.back2MainMenu = false;
                }
                else if (!_immortalGM.firstStartedUp)
                {
                    LoadPlayer();
                    if (!_immortalGM.back2MainMenu)
                    {
                        StartGame();
                    }
                    else
                    {
                        _immortalGM.back2MainMenu = false;
                    }
                }
                else
                {
                    // Reads the save file into _playerBase. Only when that returns true are the
                    // player data, the ship mesh and material at index currentShip, and the high
                    // score applied.
                    if (ImmortalGameManager.LoadPlayerFile(_playerBase))
                    {
                        LoadPlayer();
                        ShopUIManager shopManager = _uiManager._shopManager.GetComponent<ShopUIManager>();
                        _playerBase.myShipModel = shopManager.shipListRef.transform.GetChild(
                                                    _playerBase.ownedShipsInfo.currentShip).GetComponent<MeshFilter>().mesh;
                        _playerBase.myShipMat = shopManager.shipListRef.transform.GetChild(
                                                    _playerBase.ownedShipsInfo.currentShip).GetComponent<Renderer>().material;
                        _playerBase.transform.GetChild(0).GetComponent<MeshFilter>().mesh = _playerBase.myShipModel;
                        _playerBase.transform.GetChild(0).GetComponent<Renderer>().material = _playerBase.myShipMat;
                        GetComponent<ScoreManager>().SetHighScore();
                    }
                }
            }
            else
            {
                // Debug mode skips the save-file branch, fills the parry gauge with 999 and starts
                // a run straight away.
                if (!_immortalGM.firstStartedUp)
                {
                    LoadPlayer();
                }
                _playerBase.IncreaseParryPowerGauge(999f);
                StartGame();
            }
            maxScore = scoreIncrement;

            // The run multipliers go back to 1 on every scene load.
            ImmortalGameManager.GM.moneyMultipler = 1;
            ImmortalGameManager.GM.expMultipler = 1;
            ImmortalGameManager.GM.parryPowerMultipler = 1;
            ImmortalGameManager.GM.endMoneyMultipler = 1;
            // A pending ad reward is read into reward, then adWatched is set to false and reward
            // to None, so neither flag reaches the next scene.
            if (ImmortalGameManager.GM.adWatched)
            {
                InGameReward reward = ImmortalGameManager.GM.reward;
                ImmortalGameManager.GM.adWatched = false;
                ImmortalGameManager.GM.reward = InGameReward.None;
            }

            // Turn Off all Missions
            for (int tmp = 0; tmp < MissionPool.transform.childCount; tmp++)
            {
                // Every mission object is turned off before LoadMissionData. The dailyRefresh
                // branch then resets them all and picks three new ones before _missionManager.Init
                // runs.
                MissionPool.transform.GetChild(tmp).gameObject.SetActive(false);
            }
            ImmortalGameManager.LoadMissionData();
            if (_immortalGM.dailyRefresh)       // Used to make sure the missions auto refresh if starting up
            {
                for (int tmp = 0; tmp < MissionPool.transform.childCount; tmp++)
                {
                    MissionPool.transform.GetChild(tmp).GetComponent<MissionBase>().ResetMission();
                    MissionPool.transform.GetChild(tmp).gameObject.SetActive(false);
                }
                GenerateNewDailyMissions();
                _immortalGM.dailyRefresh = false;
            }
            _missionManager.Init();
        }
        /// <summary>
        /// Copies the stored player state onto the scene's player, then restores the tier
        /// abilities, the ship visuals, the exhaust particles with their sound, and the owned-ship
        /// containers.
        /// </summary>
        private void LoadPlayer()           // Loading in previous player data from the file stored on that device
        {
            PlayerBase tmp = ImmortalGameManager.GetPlayerCopy();
            _playerBase.lottoTicket = tmp.lottoTicket;
            _playerBase.personalHighscore = tmp.personalHighscore;
            _playerBase.playerLvl = tmp.playerLvl;
            _playerBase.currentExp = tmp.currentExp;

            if (ImmortalGameManager.GM.firstStartedUp)             // If the player is starting up the game for the first time, recalculate the new next max Exp base on the current level
            {
                // Rebuilds maxExp from the level. With baseMaxExp 100 at level 3: 100, plus
                // 100×0.1×2 = 120, plus 100×0.1×3 = 150. Level 1 gives 100.
                float expN = _playerBase.baseMaxExp;
                int pLvlTmp = 1;
                while (pLvlTmp < _playerBase.playerLvl)
                {
                    pLvlTmp++;
                    expN += _playerBase.baseMaxExp * 0.1f * pLvlTmp;
                    Debug.Log(expN);
                }
                _playerBase.maxExp = expN;
            }
            else
            {
                _playerBase.maxExp = tmp.maxExp;        // If your playing as normal, use the serialize variable from the file
            }
            

            _playerBase.myShipModel = tmp.myShipModel;
            _playerBase.ownedShipsInfo = tmp.ownedShipsInfo;

            // The saved values are child indices in abilityPool. Start set each Ability's childPos
            // to the same index.
            _playerBase.lowTeir = abilityPool.transform.GetChild(_immortalGM.lowTeirAbilitySave).GetComponent<Ability>();
            _playerBase.midTeir = abilityPool.transform.GetChild(_immortalGM.midTeirAbilitySave).GetComponent<Ability>();
            _playerBase.highTeir = abilityPool.transform.GetChild(_immortalGM.highTeirAbilitySave).GetComponent<Ability>();

            _playerBase.transform.GetChild(0).GetComponent<MeshFilter>().mesh = tmp.myShipModel;
            _playerBase.transform.GetChild(0).GetComponent<Renderer>().material = tmp.myShipMat;
            loadShiptmp = 0;

            for (int i = 0; i < exhaustList.transform.childCount; i++)      // Load in Previously selected player ship and its other propertied
            {
                // Children are turned off up to and including the first match. The loop stops
                // there, so children after it keep their current active state.
                exhaustList.transform.GetChild(i).gameObject.SetActive(false);
                if (exhaustList.transform.GetChild(i).name == shipListRef.transform.GetChild(_playerBase.
                                                                            ownedShipsInfo.currentShip).name)
                {
                    loadShiptmp = i;
                    break;
                }
            }

            for (int j = 0; j < shipListRef.transform.childCount; j++)             // Load in all the ships into the players playthough
            {
                ShipContainer tmpShip = shipListRef.transform.GetChild(j).GetComponent<ShipContainer>();
                // Each ship container copies the ImmortalGameManager.ownedShips entry found by its
                // shipID.
                tmpShip.CopyContainer(ImmortalGameManager.ownedShips[tmpShip.shipID]);
            }
            
            _playerMovement.exhaustParticles = exhaustList.transform.GetChild(loadShiptmp).GetComponent<ParticleSystem>();
            exhaustList.transform.GetChild(loadShiptmp).gameObject.SetActive(true);

            AudioSource tmpSrc = exhaustList.transform.GetChild(loadShiptmp).GetComponent<AudioSource>();
            if (tmpSrc != null)
            {
                GetComponent<SoundManager>().AddToSFX(tmpSrc);
            }
            // sfxVolume is on a 0–100 scale, so a value of 80 gives a maximum exhaust volume of
            // 0.8.
            _playerMovement.exhuastMaxVolume = GetComponent<SoundManager>().sfxVolume / 100f;
            GetComponent<ScoreManager>().UpdateShipCount();
            GetComponent<ScoreManager>().UpdateStats();
        }

        void Update()
        {
            // Checked before anything else each frame. ResetPlayerProgression ends by reloading
            // the scene.
            if (_immortalGM.resetPlayer)
            {
                ResetPlayerProgression();
            }
            _uiManager.GameUI();         // Used for Parry Gauge Display
            UpdateDailyRefresh();       // Used to see if the daily time frame is over so it can refresh new missions
            switch (currentGameState)
            {
                case GameState.MainMenu:
                    // The first input on the menu starts a run, but only while control is on.
                    if (_playerMovement.isThereInput && _playerMovement.isControlOn)
                    {
                        StartGame();
                    }
                    break;
                case GameState.GameStart:
                    // GameStart lasts exactly one Update before it becomes Game.
                    currentGameState = GameState.Game;
                    break;
                case GameState.Game:
                    if (Input.GetButtonDown("Cancel"))
                    {
                        PauseGame();
                    }
                    if (!_playerBase.isDead)
                    {
                        timeLeft += Time.deltaTime;

                        // Grows child 2 by 0.1 per frame while its x scale is below 1.5. The x
                        // value sets all three axes.
                        if (_playerBase.transform.GetChild(2).transform.localScale.x < 1.5f)
                        {
                            _playerBase.transform.GetChild(2).transform.localScale = Vector3.one *
                                (_playerBase.transform.GetChild(2).transform.localScale.x + 0.1f);
                            _playerBase.transform.GetChild(2).gameObject.SetActive(true);
                        }
                        if (timeLeft > .15)
                        {
                            timeLeft = 0;
                            _playerBase.IncreaseParryPowerGauge(_playerBase.parryPowerRateOverTime);

                            // At most one tier step per tick. Example: caps [100, 250], teirLvl 0
                            // and score 120 give teirLvl 1 and cap 250. At teirLvl 2 with two caps
                            // the cap grows from 250 to 300.
                            if (GetComponent<ScoreManager>().GetScore() >= currentMaxTeirCap)
                            {
                                teirLvl++;
                                _uiManager.DisplayTeirLvl();
                                if (teirCaps.Count > teirLvl)
                                {
                                    currentMaxTeirCap = teirCaps[teirLvl];
                                }
                                else
                                {
                                    currentMaxTeirCap += defaultTeirCountUp;
                                }
                            }
                        }
                        if (startMoneySpawnCD && !(_playerBase.isDead))
                        {
                            // The delay is drawn from minMoneySpawnCD to maxMoneySpawnCD.
                            // WaitForSeconds uses scaled time, so the wait stops while the game is
                            // paused.
                            float cd = Random.Range(minMoneySpawnCD, maxMoneySpawnCD);
                            StartCoroutine(SpawnMoneyCD(cd));
                            startMoneySpawnCD = false;
                        }
                    }
                    if (_playerBase.isDead && startPlayerDeath)
                    {
                        // startPlayerDeath lets only one delay coroutine start before the state
                        // changes to EndGame.
                        StartCoroutine(DelayPlayerDeath(0.2f));
                        startPlayerDeath = false;
                    }
                    break;
                case GameState.Pause:
                    // PauseGame called while paused starts the unpause countdown, unless that
                    // countdown is already running.
                    if (Input.GetButtonDown("Cancel"))
                    {
                        PauseGame();
                    }
                    break;
                case GameState.EndGame:
                    // The player is moved to z 4000 on every frame of EndGame.
                    _playerBase.transform.position = new Vector3(0, 0, 4000);
                    break;
                default:
                    break;
            }
            prevGameState = currentGameState;
        }

        public void PauseGame()                         // Pause the Game
        {
            // Also pauses again while the unpause countdown is running. Time.timeScale 0 stops
            // scaled time and physics until something sets it back.
            if (currentGameState == GameState.Game || _uiManager.unPauseCountDownOn)
            {
                _playerMovement.isControlOn = false;
                _playerMovement.DeactivateMobileCircles();
                Time.timeScale = 0;
                _uiManager.PauseGameUI();
                currentGameState = GameState.Pause;
            }
            else
            {
                _uiManager.StartUnPauseCountDown();
            }
        }
        private void SaveTutorialProgress()             // Save Tutorial Progress
        {
            // The index order movement, swipe, tap, menu is the layout passed to
            // CopyTutorialProgress.
            bool[] tmp = new bool[4];
            tmp[0] = _tutorialManager.movementTutorialFinished;
            tmp[1] = _tutorialManager.swipeTutorialFinished;
            tmp[2] = _tutorialManager.tapTutorialFinished;
            tmp[3] = _tutorialManager.menuTutorialFinished;
            ImmortalGameManager.CopyTutorialProgress(tmp);
        }
        public void ResetPlayerProgression()            // Delete Player File and adjust cells accordingly 
        {
            ImmortalGameManager.ResetPlayerFile();
            _uiManager.ResetPlayerProgressionButtons();
            _tutorialManager.ResetTutorial();
            SaveTutorialProgress();

            int shipIDTmp = _playerBase.ownedShipsInfo.totalShipCount;

            // Turns off the exhaust of the current ship before currentShip is set back to 0.
            exhaustList.transform.GetChild(_playerBase.ownedShipsInfo.currentShip).gameObject.SetActive(false);
            _playerBase.lottoTicket = 0;
            _playerBase.personalHighscore = 0;
            _playerBase.playerLvl = 1;
            _playerBase.currentExp = 0;
            _playerBase.maxExp = _playerBase.baseMaxExp;
            _playerBase.ownedShipsInfo.currentShip = 0;
            _playerBase.ownedShipsInfo.ownedShipCount = 1;

            GameObject tmp = shipListRef.transform.GetChild(0).gameObject;
            _playerBase.myShipModel = tmp.GetComponent<MeshFilter>().mesh;
            _playerBase.myShipMat = tmp.GetComponent<Renderer>().material;
            _playerBase.transform.GetChild(0).GetComponent<MeshFilter>().mesh = tmp.GetComponent<MeshFilter>().mesh;
            _playerBase.transform.GetChild(0).GetComponent<Renderer>().material = tmp.GetComponent<Renderer>().material;
            exhaustList.transform.GetChild(0).gameObject.SetActive(true);
            GetComponent<ScoreManager>().UpdateShipCount();
            
            // These flags steer the next Start: resetPlayer selects the no-load branch, which also
            // clears back2MainMenu, and dailyRefresh makes it generate fresh missions.
            _immortalGM.back2MainMenu = true;
            _immortalGM.dailyRefresh = true;
            _immortalGM.resetPlayer = true;
            
            SceneManager.LoadScene(sceneLoadNum);
        }

        public void RestartLevel()                      // Restart Level
        {
            // Saves the player and the tutorial progress before reloading. back2MainMenu is left
            // as is, so a reload with firstStartedUp false goes straight into a new run.
            _immortalGM.SavePLayer(_playerBase);
            SaveTutorialProgress();
            SceneManager.LoadScene(sceneLoadNum);
        }
        
        public void RespawnEnemy(EnemyType eneType)     // Spawn One Enemy
        {
            // The mission kill count is updated first, then one replacement enemy is spawned at
            // the current tier.
            _missionManager.UpdateKillCount(eneType);
            _enemySpawnManager.SpawnEnemy(teirLvl);
        }

        public void StartGame()                         // Start the Game
        {
            currentGameState = GameState.GameStart;
            _playerBase.currency = 0;
            _playerMovement.isControlOn = true;
            _playerMovement.ActivateMobileCircles();
            _abilityUIManager.enabled = true;
            _abilityUIManager.TurnOffAbilityButtons();
            _abilityUIManager.SetAbilityImage();
            _inputManager.Init();
            // The enemy root is activated before its children are cleared and the spawner is
            // initialised.
            enemies.SetActive(true);
            
            removeAllEnemies();
            _enemySpawnManager.Init();
            _uiManager.StartGameUI();
        }

        public void GoToMainMenu()                      // Go back to Main menu
        {
            _immortalGM.SavePLayer(_playerBase);
            _immortalGM.back2MainMenu = true;
            SaveTutorialProgress();
            // Time.timeScale is global and survives a scene load, so it is reset here in case the
            // menu is opened while paused.
            Time.timeScale = 1;
            SceneManager.LoadScene(sceneLoadNum);
        }

        public ItemBase GetParryOrb()                   // Get an inactive Parry Orb from the Parry Orb Pool
        {
            if (_playerBase.isDead)        // If the player is dead, disable future ones. This is mainly used Element Poison that sticks after hitting the player
            {
                return null;
            }
            // Returns the first inactive child, or null when the player is dead or every orb is in
            // use. Callers must check for null.
            for (int i = 0; i < parryOrbPool.transform.childCount; i++)
            {
                GameObject tmp = parryOrbPool.transform.GetChild(i).gameObject;
                if (!tmp.activeSelf)
                {
                    return tmp.GetComponent<ItemBase>();
                }
            }
            return null;
        }
        public ItemBase GetExpOrb()                     // Get an inactive Xp Orb from the Xp Orb Pool
        {
            if (_playerBase.isDead)        // If the player is dead, disable future ones. 
            {
                return null;
            }
            for (int i = 0; i < expOrbPool.transform.childCount; i++)
            {
                GameObject tmp = expOrbPool.transform.GetChild(i).gameObject;
                if (!tmp.activeSelf)
                {
                    return tmp.GetComponent<ItemBase>();
                }
            }
            return null;

        }
        public ItemBase GetMoneyOrb()                   // Get an inactive Money Orb from the Money Orb Pool
        {
            if (_playerBase.isDead)        // If the player is dead, disable future ones
            {
                return null;
            }
            for (int i = 0; i < moneyOrbPool.transform.childCount; i++)
            {
                GameObject tmp = moneyOrbPool.transform.GetChild(i).gameObject;
                if (!tmp.activeSelf)
                {
                    return tmp.GetComponent<ItemBase>();
                }
            }
            return null;
        }

        /// <summary>
        /// Money orb drops happen at a random point in a ring around the player. startMoneySpawnCD
        /// is set again even when no orb was free, so Update queues another try.
        /// </summary>
        private IEnumerator SpawnMoneyCD(float time)    // Spawn a money orb around the player after a cooldown
        {
            yield return new WaitForSeconds(time);
            ItemBase orb = GetMoneyOrb();
            if (orb != null)
            {
                Vector3 pos = _playerBase.transform.position;
                float randomX = Random.Range(-moneySpawnRadius, moneySpawnRadius);
                float randomY = Random.Range(-moneySpawnRadius, moneySpawnRadius);
                // A random x and z are normalised to a direction and then scaled to a distance
                // between moneySpawnDeadZone and moneySpawnRadius. Example: (4, 0, -3) becomes
                // (0.8, 0, -0.6), which at distance 5 gives an offset of (4, 0, -3). If both draws
                // are 0, normalized returns zero and the orb spawns on the player.
                Vector3 randomOffSet = new Vector3(randomX, 0, randomY).normalized;
                float randomRange = Random.Range(moneySpawnDeadZone, moneySpawnRadius);
                randomOffSet *= randomRange;
                // The orb keeps the player's y, so it spawns on the player's plane.
                Vector3 spawnPoint = new Vector3(pos.x + randomOffSet.x, pos.y, pos.z + randomOffSet.z);
                orb.SpawnItem(spawnPoint);
            }
            startMoneySpawnCD = true;
        }
        /// <summary>
        /// The three mission indices are kept distinct by drawing again. The pool must hold at
        /// least three children, or the loops never end.
        /// </summary>
        public void GenerateNewDailyMissions()          // Used to randomly generate three different missions that are not repeating and spawn them into the world
        {
            GetComponent<UIManager>().missionRefresh.SetActive(true);
            int rnd = Random.Range(0, MissionPool.transform.childCount);
            int rnd2 = Random.Range(0, MissionPool.transform.childCount);
            while(rnd == rnd2)
            {
                rnd2 = Random.Range(0, MissionPool.transform.childCount);
            }
            int rnd3 = Random.Range(0, MissionPool.transform.childCount);
            while (rnd == rnd3 || rnd2 == rnd3)
            {
                rnd3 = Random.Range(0, MissionPool.transform.childCount);
            }
            _missionManager.dailyMission1 = MissionPool.transform.GetChild(rnd).GetComponent<MissionBase>();
            // Random.Range with ints leaves out the maximum, so the draw is 0–999. Difficulty 0
            // has a 60% chance, 1 and 2 have 15% each, and 3 has 10%.
            rnd = Random.Range(0, 1000);
            if(rnd < 600)
            {
                rnd = 0;
            }
            else if(rnd < 750)
            {
                rnd = 1;
            }
            else if(rnd < 900)
            {
                rnd = 2;
            }
            else
            {
                rnd = 3;
            }
            _missionManager.dailyMission1.difficulty = (MissionDifficulty)rnd;
            _missionManager.dailyMission1.missionSetUp = true;
            _missionManager.dailyMission1.gameObject.SetActive(true);

            _missionManager.dailyMission2 = MissionPool.transform.GetChild(rnd2).GetComponent<MissionBase>();
            rnd2 = Random.Range(0, 1000);
            if (rnd2 < 600)
            {
                rnd2 = 0;
            }
            else if (rnd2 < 750)
            {
                rnd2 = 1;
            }
            else if (rnd2 < 900)
            {
                rnd2 = 2;
            }
            else
            {
                rnd2 = 3;
            }
            _missionManager.dailyMission2.difficulty = (MissionDifficulty)rnd2;
            _missionManager.dailyMission2.missionSetUp = true;
            _missionManager.dailyMission2.gameObject.SetActive(true);

            _missionManager.dailyMission3 = MissionPool.transform.GetChild(rnd3).GetComponent<MissionBase>();
            rnd3 = Random.Range(0, 1000);
            if (rnd3 < 600)
            {
                rnd3 = 0;
            }
            else if (rnd3 < 750)
            {
                rnd3 = 1;
            }
            else if (rnd3 < 900)
            {
                rnd3 = 2;
            }
            else
            {
                rnd3 = 3;
            }
            _missionManager.dailyMission3.difficulty = (MissionDifficulty)rnd3;
            _missionManager.dailyMission3.missionSetUp = true;
            _missionManager.dailyMission3.gameObject.SetActive(true);
        }
        private void UpdateDailyRefresh()               // Used to cancel and remove current missions and generate new ones
        {
            // Called every frame. Work is done only when the refresh flag is set, and that flag is
            // cleared at the end.
            ImmortalGameManager.CheckDailyRefresh();
            if (_immortalGM.dailyRefresh)
            {
                for(int i = 0; i < MissionPool.transform.childCount; i++)
                {
                    MissionPool.transform.GetChild(i).GetComponent<MissionBase>().ResetMission();
                    MissionPool.transform.GetChild(i).gameObject.SetActive(false);
                    
                }
                // Mission objects are reset and turned off before the manager is reset and new
                // missions are drawn, so no earlier mission stays active.
                _missionManager.ResetManager();
                GenerateNewDailyMissions();
                GenerateDailyReward();
                _missionManager.Init();
                _immortalGM.dailyRefresh = false;
            }
        }
        private void GenerateDailyReward()
        {

        }

        /// <summary>
        /// Searches the whole mission pool, not only the three daily missions. Returns the first
        /// missionID that matches, or null.
        /// </summary>
        public MissionBase GetDailyMissionByID(string ID)
        {
            MissionBase mission = null;
            for(int i = 0; i < MissionPool.transform.childCount; i++)
            {
                MissionBase tmp = MissionPool.transform.GetChild(i).GetComponent<MissionBase>();
                if(tmp.missionID == ID)
                {
                    mission = tmp;
                    break;
                }
            }
            return mission;
        }
        
        /// <summary>
        /// startPlayerDeath ensures this runs once per death. After the scaled delay it enters
        /// EndGame, turns enemies off and shows the end UI.
        /// </summary>
        private IEnumerator DelayPlayerDeath(float time)                // Used for visual effects before death
        {
            yield return new WaitForSeconds(time);
            currentGameState = GameState.EndGame;
            enemies.SetActive(false);
            _uiManager.EndGameUI();
        }
        /// <summary>
        /// Saves the player file when the application quits.
        /// </summary>
        private void OnApplicationQuit()                                // Save info for future use, necessary when devices are sleeping
        {
            ImmortalGameManager.SaveToPlayerFile(_playerBase);
        }

        /// <summary>
        /// One pass over the children of enemy child 0. At each index it also turns off the child
        /// of enemy child 1 with the same index, when that child exists.
        /// </summary>
        private void removeAllEnemies()                 //Turn off all the enemies
        {
            for (int i = 0; i < enemies.transform.GetChild(0).childCount; i++)
            {
                enemies.transform.GetChild(0).GetChild(i).gameObject.SetActive(false);
                if (i < enemies.transform.GetChild(1).childCount)
                {
                    enemies.transform.GetChild(1).GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        public GameObject GetPlayer()
        {
            return _playerBase.gameObject;
        }
    }

    /// <summary>
    /// States of one run. GameStart lasts a single frame between MainMenu and Game.
    /// </summary>
    public enum GameState
    {
        MainMenu,
        GameStart,
        Game,
        Pause,
        EndGame
    }

    /// <summary>
    /// Reward granted for watching an ad on the end screen. None means no reward is pending.
    /// </summary>
    public enum InGameReward
    {
        None,
        EndMoney2x
    }
}
