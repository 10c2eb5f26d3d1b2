/*
 * Shared state and helpers for one mission. Mission-type scripts such as KillSpecNumScript and
 * SurviveScript, and the mission UI, read and write its identity, difficulty and status flags.
 * Update fetches the player's PlayerBase through GameManager if it is missing, and keeps
 * displayNotification true while the mission is completed but its rewards are not accepted.
 * ResetMission clears the status and raises missionReset, which the mission-type scripts consume
 * to run their Init again. GenerateSaveData packs the ID, a difficulty letter and two flags into
 * one comma-separated string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class MissionBase : MonoBehaviour
    {
        [Header("Base Settings")]
        public string missionName;
        public string missionID;
        public MissionType missionType;
        public MissionDifficulty difficulty;
        [TextArea]
        public string missionDesc;
        /// <summary>
        /// Mission-type scripts set completed and failed, and ResetMission clears them.
        /// </summary>
        public bool completed;
        public bool failed;
        public bool rewardsAccepted;
        /// <summary>
        /// A one-shot signal: it is set here and cleared by the mission-type script that reacts to
        /// it.
        /// </summary>
        public bool missionReset;

        // Normal Mission Stage Tracking
        public int curStageLevel = 1;
        public int MaxStageLevel = 1;

        [HideInInspector]
        public GameManager _gameManager;

        [HideInInspector]
        public MissionManager _missionManager;

        [HideInInspector]
        public PlayerBase _playerBase;

        [HideInInspector]
        public string progessDesc;

        [HideInInspector]
        public string failedText;

        [HideInInspector]
        public bool displayNotification;

        /// <summary>
        /// Gates the Init of the mission-type scripts, which run it only while this is true.
        /// </summary>
        [HideInInspector]
        public bool missionSetUp;

        [HideInInspector]
        public bool rewardUISetUp;

        /// <summary>
        /// Filled by a mission-type script's Init with the list for the current difficulty.
        /// MissionUIContainer builds reward icons from it.
        /// </summary>
        [HideInInspector]
        public List<RewardInfo> rewards;

        private void Start()
        {
            // Needs an object tagged GameManager that carries both GameManager and MissionManager.
            _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            _missionManager = _gameManager.GetComponent<MissionManager>();
        }

        public void Update()
        {
            // Retried every frame until a player is found, because Start does not fetch it.
            if (_playerBase == null)
            {
                _playerBase = _gameManager.GetPlayer().GetComponent<PlayerBase>();
            }

            if (completed && !rewardsAccepted)
            {
                displayNotification = true;
            }
            else
            {
                displayNotification = false;
            }
        }

        public void ResetMission()
        {
            completed = false;
            failed = false;
            rewardsAccepted = false;
            missionReset = true;
        }

        public string GenerateSaveData()
        {
            string dataString = string.Empty;
            // Setting up the unique id for mission ID
            dataString = missionID + ",";

            // Adding mission difficulty
            switch (difficulty)
            {
                case MissionDifficulty.Easy:
                    dataString += "E";
                    break;
                case MissionDifficulty.Medium:
                    dataString += "M";
                    break;
                case MissionDifficulty.Hard:
                    dataString += "H";
                    break;
                case MissionDifficulty.WhyHaveYouDoneThis:
                    dataString += "W";
                    break;
            }

            // C# turns bools into "True" or "False". Example: ID "m1", Hard, completed and not
            // accepted gives "m1,H,True,False".
            dataString = dataString + "," + completed + "," + rewardsAccepted;
            return dataString;
        }

        public string GetDifficultyDesc()
        {
            // The default covers Easy, so that case needs no branch.
            string difficultyString = "(Easy)";
            switch (difficulty)
            {
                case MissionDifficulty.Medium:
                    difficultyString = "(Medium)";
                    break;
                case MissionDifficulty.Hard:
                    difficultyString = "(Hard)";
                    break;
                case MissionDifficulty.WhyHaveYouDoneThis:
                    difficultyString = "(WhyHaveYouDoneThis)";
                    break;
            }

            return difficultyString;
        }
    }

    /// <summary>
    /// Difficulty of a mission. The values 0 to 3 are rolled by GameManager and saved as the letters
    /// E, M, H and W.
    /// </summary>
    public enum MissionDifficulty
    {
        Easy,
        Medium,
        Hard,
        WhyHaveYouDoneThis
    }

    /// <summary>
    /// Kind of mission. The behaviour itself comes from the mission-type script on the same object.
    /// </summary>
    public enum MissionType
    {
        KillCount,
        Survive,
        NoAbilityUse
    }

    /// <summary>
    /// One reward of a mission: the reward prefab, which carries a RewardScript, and how many of
    /// it are granted.
    /// </summary>
    [System.Serializable]
    public struct RewardInfo
    {
        public GameObject reward;
        public int ammount;
    }
}
