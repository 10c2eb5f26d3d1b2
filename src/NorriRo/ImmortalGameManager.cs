using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Process-wide store that outlives every scene load: the saved player, ship table, tier
    /// abilities, tutorial progress, settings, high score and daily missions, plus the flags one
    /// scene leaves for the next. It is created on first access and reads the save file then, so
    /// it can be used before any GameManager has called GetInstance. Everything is written to one
    /// text file of key=value lines under Application.persistentDataPath.
    /// </summary>
    public class ImmortalGameManager
    {
        private static ImmortalGameManager instance;
        private static Dictionary<string, ShipContainer> shipTable;

        /// <summary>
        /// One fixed ID per ship of the game, in the order of the shop's ship list: ship i has the
        /// ID shipIDList[i].
        /// </summary>
        public static List<string> shipIDList = new List<string>
        {
            "n0r1r0s01", "n0r1r0s02", "n0r1r0s03", "n0r1r0s04", "n0r1r0s05", "n0r1r0s06"
        };

        private const string saveFileName = "player.sav";
        private const long dailyWindowTicks = TimeSpan.TicksPerDay;         // Daily missions refresh every 24 hours

        // True for the whole first scene of a launch, false in every scene loaded after it
        public bool firstStartedUp = true;
        private bool instanceHandedOut;

        // Flags one scene leaves for the next, kept in memory only
        public bool back2MainMenu;
        public bool resetPlayer;
        public bool dailyRefresh;
        public bool adWatched;
        public InGameReward reward = InGameReward.None;

        // Multipliers, set back to 1 by GameManager on every scene load
        public int moneyMultipler = 1;
        public float expMultipler = 1;
        public float parryPowerMultipler = 1;
        public float endMoneyMultipler = 1;

        #region Settings
        public bool SfxOn = true;
        public bool MusicOn = true;
        public bool VibrateOn = true;
        public bool HUDVisibility = true;
        public bool TutorialOn = true;
        #endregion

        // Tier abilities as child positions in AbilityPool
        public int lowTeirAbilitySave;
        public int midTeirAbilitySave;
        public int highTeirAbilitySave;

        private PlayerBase playerCopy;                      // Last saved player, on a hidden object
        private bool hasSavedPlayer;                        // Whether playerCopy holds a saved player
        private bool[] tutorialProgress = new bool[4];      // 0 movement, 1 swipe, 2 tap, 3 menu
        private int highScore;
        private long dailyWindowEnd;                        // UTC ticks at which the daily missions refresh
        private List<string> savedMissions = new List<string>();   // MissionBase.GenerateSaveData lines
        private List<string> savedShips = new List<string>();      // ShipContainer.PrintInfo lines read from the file

        /// <summary>
        /// The one instance, created on first access.
        /// </summary>
        public static ImmortalGameManager GM
        {
            get
            {
                if (instance == null)
                {
                    instance = new ImmortalGameManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Ship ownership by shipID, with an entry for every ID of shipIDList. It is read from the
        /// save file on first access.
        /// </summary>
        public static Dictionary<string, ShipContainer> ownedShips
        {
            get
            {
                if (shipTable == null)
                {
                    shipTable = NewShipTable();
                }
                return shipTable;
            }
        }

        /// <summary>
        /// Reads the save file, when there is one, into memory. Without one the daily window starts
        /// now.
        /// </summary>
        private ImmortalGameManager()
        {
            playerCopy = NewPlayerCopy();
            dailyWindowEnd = DateTime.UtcNow.Ticks + dailyWindowTicks;

            foreach (string line in ReadSaveFile())
            {
                string[] pair = line.Split(new char[] { '=' }, 2);
                switch (pair[0])
                {
                    case "SfxOn": SfxOn = bool.Parse(pair[1]); break;
                    case "MusicOn": MusicOn = bool.Parse(pair[1]); break;
                    case "VibrateOn": VibrateOn = bool.Parse(pair[1]); break;
                    case "HUDVisibility": HUDVisibility = bool.Parse(pair[1]); break;
                    case "TutorialOn": TutorialOn = bool.Parse(pair[1]); break;
                    case "TutorialProgress":
                        string[] progress = pair[1].Split(',');
                        for (int i = 0; i < tutorialProgress.Length; i++)
                        {
                            tutorialProgress[i] = bool.Parse(progress[i]);
                        }
                        break;
                    case "HighScore": highScore = int.Parse(pair[1]); break;
                    case "DailyWindowEnd": dailyWindowEnd = long.Parse(pair[1]); break;
                    // The player lines are written only for a saved player, and PlayerLvl marks one.
                    case "PlayerLvl": playerCopy.playerLvl = int.Parse(pair[1]); hasSavedPlayer = true; break;
                    case "LottoTicket": playerCopy.lottoTicket = int.Parse(pair[1]); break;
                    case "PersonalHighscore": playerCopy.personalHighscore = int.Parse(pair[1]); break;
                    case "CurrentExp": playerCopy.currentExp = float.Parse(pair[1], CultureInfo.InvariantCulture); break;
                    case "MaxExp": playerCopy.maxExp = float.Parse(pair[1], CultureInfo.InvariantCulture); break;
                    case "CurrentShip": playerCopy.ownedShipsInfo.currentShip = int.Parse(pair[1]); break;
                    case "OwnedShipCount": playerCopy.ownedShipsInfo.ownedShipCount = int.Parse(pair[1]); break;
                    case "TotalShipCount": playerCopy.ownedShipsInfo.totalShipCount = int.Parse(pair[1]); break;
                    case "LowTeir": lowTeirAbilitySave = int.Parse(pair[1]); break;
                    case "MidTeir": midTeirAbilitySave = int.Parse(pair[1]); break;
                    case "HighTeir": highTeirAbilitySave = int.Parse(pair[1]); break;
                    case "Mission": savedMissions.Add(pair[1]); break;
                    case "Ship": savedShips.Add(pair[1]); break;
                }
            }
        }

        /// <summary>
        /// Called by every scene's GameManager. Returns the same instance each time; from the
        /// second call on, firstStartedUp is false. The version arguments do not change the save
        /// file, which has a single format.
        /// </summary>
        public static ImmortalGameManager GetInstance(string gameVersion, bool majorFileChange)
        {
            if (GM.instanceHandedOut)
            {
                GM.firstStartedUp = false;
            }
            GM.instanceHandedOut = true;
            return GM;
        }

        #region Player
        /// <summary>
        /// True when the save file held a player, which is then in the copy GetPlayerCopy returns.
        /// The file was read when this manager was created.
        /// </summary>
        public static bool LoadPlayerFile(PlayerBase player)
        {
            return GM.hasSavedPlayer;
        }

        /// <summary>
        /// The last saved player, on its hidden holder.
        /// </summary>
        public static PlayerBase GetPlayerCopy()
        {
            return GM.playerCopy;
        }

        /// <summary>
        /// Keeps the player for the next scene, and writes the file as well so that the progress
        /// also survives a restart.
        /// </summary>
        public void SavePLayer(PlayerBase player)
        {
            SaveToPlayerFile(player);
        }

        /// <summary>
        /// Keeps the player in memory, with its tier abilities as AbilityPool child positions and the
        /// current daily missions, then writes the whole save file.
        /// </summary>
        public static void SaveToPlayerFile(PlayerBase player)
        {
            CopyPlayer(player, GetPlayerCopy());

            // An empty tier slot keeps the last saved position, so the loaded index stays valid.
            if (player.lowTeir != null) { GM.lowTeirAbilitySave = player.lowTeir.childPos; }
            if (player.midTeir != null) { GM.midTeirAbilitySave = player.midTeir.childPos; }
            if (player.highTeir != null) { GM.highTeirAbilitySave = player.highTeir.childPos; }
            GM.hasSavedPlayer = true;

            // The daily missions are read from the scene's MissionManager when it is there and has
            // all three, and the tutorial progress from its TutorialManager, since the quit save is
            // the only one that follows a lesson finished in the last scene.
            GameObject gameManager = GameObject.FindGameObjectWithTag("GameManager");
            if (gameManager != null)
            {
                TutorialManager tutorial = gameManager.GetComponent<TutorialManager>();
                GM.tutorialProgress = new bool[] { tutorial.movementTutorialFinished, tutorial.swipeTutorialFinished,
                                                   tutorial.tapTutorialFinished, tutorial.menuTutorialFinished };
                MissionManager missionManager = gameManager.GetComponent<MissionManager>();
                if (missionManager.dailyMission1 != null && missionManager.dailyMission2 != null && missionManager.dailyMission3 != null)
                {
                    GM.savedMissions.Clear();
                    GM.savedMissions.Add(missionManager.dailyMission1.GenerateSaveData());
                    GM.savedMissions.Add(missionManager.dailyMission2.GenerateSaveData());
                    GM.savedMissions.Add(missionManager.dailyMission3.GenerateSaveData());
                }
            }

            WriteSaveFile();
        }

        /// <summary>
        /// Deletes the save file and puts everything that survives a reload back to a new player's
        /// state. The settings other than the tutorial and HUD ones, and the daily window, are kept.
        /// </summary>
        public static void ResetPlayerFile()
        {
            File.Delete(SavePath());

            // The old hidden holders are destroyed and new ones start from the defaults, with no
            // saved ship lines left.
            UnityEngine.Object.Destroy(GetPlayerCopy().gameObject);
            GM.playerCopy = NewPlayerCopy();
            GM.hasSavedPlayer = false;
            UnityEngine.Object.Destroy(ownedShips[shipIDList[0]].gameObject);
            GM.savedShips.Clear();
            shipTable = NewShipTable();

            GM.lowTeirAbilitySave = 0;
            GM.midTeirAbilitySave = 0;
            GM.highTeirAbilitySave = 0;
            GM.tutorialProgress = new bool[4];
            GM.TutorialOn = true;
            GM.HUDVisibility = true;
            GM.savedMissions.Clear();
            GM.highScore = 0;
            ApplyTutorialState();
        }
        #endregion

        #region Tutorial and Settings
        public static void CopyTutorialProgress(bool[] progress)
        {
            GM.tutorialProgress = progress;
        }

        /// <summary>
        /// Never null: all four lessons read unfinished when nothing is saved.
        /// </summary>
        public static bool[] GrabTutorialProgress()
        {
            return GM.tutorialProgress;
        }

        /// <summary>
        /// Runs every frame once the lessons are done, so it only acts while the tutorial is still
        /// on.
        /// </summary>
        public static void TutorialOFF()
        {
            if (GM.TutorialOn)
            {
                GM.TutorialOn = false;
                ApplyTutorialState();
            }
        }

        public static void ToggleTutorial()
        {
            GM.TutorialOn = !GM.TutorialOn;
            ApplyTutorialState();
        }

        /// <summary>
        /// The settings were read from the file when this manager was created and are kept in
        /// memory from then on; this applies the tutorial setting to the new scene.
        /// </summary>
        public static void LoadSettings()
        {
            ApplyTutorialState();
        }

        /// <summary>
        /// The tutorial labels and bubble follow the TutorialManager component, so it is switched
        /// with TutorialOn.
        /// </summary>
        private static void ApplyTutorialState()
        {
            GameObject.FindGameObjectWithTag("GameManager").GetComponent<TutorialManager>().enabled = GM.TutorialOn;
        }
        #endregion

        #region Missions
        /// <summary>
        /// Puts the saved daily missions back into the MissionManager, set up like newly generated
        /// ones. Without saved missions the slots are left alone, so MissionManager.Init
        /// generates new ones. The daily window is checked here too, so a window that passed while
        /// the game was closed refreshes the missions on this load.
        /// </summary>
        public static void LoadMissionData()
        {
            GameObject gameManagerObj = GameObject.FindGameObjectWithTag("GameManager");
            GameManager gameManager = gameManagerObj.GetComponent<GameManager>();
            MissionManager missionManager = gameManagerObj.GetComponent<MissionManager>();

            if (GM.savedMissions.Count == 3)
            {
                missionManager.dailyMission1 = LoadMission(gameManager, GM.savedMissions[0]);
                missionManager.dailyMission2 = LoadMission(gameManager, GM.savedMissions[1]);
                missionManager.dailyMission3 = LoadMission(gameManager, GM.savedMissions[2]);
            }

            CheckDailyRefresh();
        }

        /// <summary>
        /// Reads one "id,letter,completed,rewardsAccepted" line. The last three fields are taken
        /// from the end, so an ID holding a comma still matches. Null when no pool mission has the
        /// ID.
        /// </summary>
        private static MissionBase LoadMission(GameManager gameManager, string saveData)
        {
            string[] data = saveData.Split(',');
            int last = data.Length - 1;
            MissionBase mission = gameManager.GetDailyMissionByID(string.Join(",", data, 0, last - 2));
            if (mission != null)
            {
                switch (data[last - 2])
                {
                    case "E":
                        mission.difficulty = MissionDifficulty.Easy;
                        break;
                    case "M":
                        mission.difficulty = MissionDifficulty.Medium;
                        break;
                    case "H":
                        mission.difficulty = MissionDifficulty.Hard;
                        break;
                    case "W":
                        mission.difficulty = MissionDifficulty.WhyHaveYouDoneThis;
                        break;
                }
                mission.completed = bool.Parse(data[last - 1]);
                mission.rewardsAccepted = bool.Parse(data[last]);
                mission.missionSetUp = true;
                mission.gameObject.SetActive(true);
            }
            return mission;
        }

        /// <summary>
        /// Runs every frame. Once the daily window has passed, dailyRefresh is raised and the next
        /// window starts 24 hours from now. The saved missions belong to the old window, so they
        /// are dropped, and the file is written at once so a restart keeps the new window.
        /// </summary>
        public static void CheckDailyRefresh()
        {
            if (DateTime.UtcNow.Ticks >= GM.dailyWindowEnd)
            {
                GM.dailyRefresh = true;
                GM.dailyWindowEnd = DateTime.UtcNow.Ticks + dailyWindowTicks;
                GM.savedMissions.Clear();
                WriteSaveFile();
            }
        }
        #endregion

        #region Score and Rewards
        public static int GetHighScore()
        {
            return GM.highScore;
        }

        /// <summary>
        /// Stores and writes the score only when it beats the best so far; true when it did.
        /// </summary>
        public static bool SaveHighScore(int score)
        {
            if (score > GM.highScore)
            {
                GM.highScore = score;
                WriteSaveFile();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rolls one of the rewards after None, which only means no reward is pending.
        /// </summary>
        public static InGameReward GenerateReward()
        {
            return (InGameReward)UnityEngine.Random.Range(1, Enum.GetValues(typeof(InGameReward)).Length);
        }
        #endregion

        #region Save File
        private static string SavePath()
        {
            return Path.Combine(Application.persistentDataPath, saveFileName);
        }

        private static string[] ReadSaveFile()
        {
            if (!File.Exists(SavePath()))
            {
                return new string[0];
            }
            return File.ReadAllLines(SavePath());
        }

        /// <summary>
        /// Writes everything held in memory. The player lines are left out until a player has
        /// been saved.
        /// </summary>
        private static void WriteSaveFile()
        {
            ImmortalGameManager gm = GM;
            List<string> lines = new List<string>();
            lines.Add("SfxOn=" + gm.SfxOn);
            lines.Add("MusicOn=" + gm.MusicOn);
            lines.Add("VibrateOn=" + gm.VibrateOn);
            lines.Add("HUDVisibility=" + gm.HUDVisibility);
            lines.Add("TutorialOn=" + gm.TutorialOn);
            lines.Add("TutorialProgress=" + string.Join(",", gm.tutorialProgress));
            lines.Add("HighScore=" + gm.highScore);
            lines.Add("DailyWindowEnd=" + gm.dailyWindowEnd);

            if (gm.hasSavedPlayer)
            {
                PlayerBase player = GetPlayerCopy();
                lines.Add("PlayerLvl=" + player.playerLvl);
                lines.Add("LottoTicket=" + player.lottoTicket);
                lines.Add("PersonalHighscore=" + player.personalHighscore);
                lines.Add("CurrentExp=" + player.currentExp.ToString(CultureInfo.InvariantCulture));
                lines.Add("MaxExp=" + player.maxExp.ToString(CultureInfo.InvariantCulture));
                lines.Add("CurrentShip=" + player.ownedShipsInfo.currentShip);
                lines.Add("OwnedShipCount=" + player.ownedShipsInfo.ownedShipCount);
                lines.Add("TotalShipCount=" + player.ownedShipsInfo.totalShipCount);
                lines.Add("LowTeir=" + gm.lowTeirAbilitySave);
                lines.Add("MidTeir=" + gm.midTeirAbilitySave);
                lines.Add("HighTeir=" + gm.highTeirAbilitySave);
            }

            for (int i = 0; i < shipIDList.Count; i++)
            {
                lines.Add("Ship=" + ownedShips[shipIDList[i]].PrintInfo());
            }
            for (int i = 0; i < gm.savedMissions.Count; i++)
            {
                lines.Add("Mission=" + gm.savedMissions[i]);
            }

            File.WriteAllLines(SavePath(), lines);
        }
        #endregion

        #region Hidden Objects
        /// <summary>
        /// An inactive object kept across scene loads. Being inactive, the components added to it
        /// never run Start or Update.
        /// </summary>
        private static GameObject NewHiddenObject(string name)
        {
            GameObject hidden = new GameObject(name);
            hidden.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(hidden);
            return hidden;
        }

        /// <summary>
        /// A default player on a new hidden object, its ship info set to a new default one.
        /// </summary>
        private static PlayerBase NewPlayerCopy()
        {
            PlayerBase copy = NewHiddenObject("PlayerCopy").AddComponent<PlayerBase>();
            copy.ownedShipsInfo = new ShipCollection();
            return copy;
        }

        /// <summary>
        /// Copies the saved player fields. ownedShipsInfo is copied by value, so the copy does not
        /// share it with the live player.
        /// </summary>
        private static void CopyPlayer(PlayerBase from, PlayerBase to)
        {
            to.lottoTicket = from.lottoTicket;
            to.personalHighscore = from.personalHighscore;
            to.playerLvl = from.playerLvl;
            to.currentExp = from.currentExp;
            to.maxExp = from.maxExp;
            to.myShipModel = from.myShipModel;
            to.myShipMat = from.myShipMat;

            to.ownedShipsInfo = new ShipCollection();
            to.ownedShipsInfo.currentShip = from.ownedShipsInfo.currentShip;
            to.ownedShipsInfo.ownedShipCount = from.ownedShipsInfo.ownedShipCount;
            to.ownedShipsInfo.totalShipCount = from.ownedShipsInfo.totalShipCount;
        }

        /// <summary>
        /// A ship table on a new hidden object, one ShipContainer per ID. By default only the first
        /// ship is owned, at variant 1. The values then come from the "Ship=" lines the save file
        /// held when this manager read it (ShipContainer.PrintInfo format).
        /// </summary>
        private static Dictionary<string, ShipContainer> NewShipTable()
        {
            GameObject holder = NewHiddenObject("OwnedShips");
            Dictionary<string, ShipContainer> table = new Dictionary<string, ShipContainer>();
            for (int i = 0; i < shipIDList.Count; i++)
            {
                ShipContainer ship = holder.AddComponent<ShipContainer>();
                ship.shipID = shipIDList[i];
                ship.owned = i == 0;
                ship.shipVariants = i == 0 ? 1 : 0;
                table.Add(ship.shipID, ship);
            }

            foreach (string line in GM.savedShips)
            {
                string[] info = line.Split('\t');
                if (table.ContainsKey(info[0]))
                {
                    table[info[0]].owned = bool.Parse(info[1]);
                    table[info[0]].shipVariants = int.Parse(info[2]);
                }
            }
            return table;
        }
        #endregion
    }
}
