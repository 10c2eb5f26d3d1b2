/*
 * Kill-count mission logic that sits beside a MissionBase on the same object. Every frame, Update
 * reads MissionBase flags: a reset clears init, and while init is false and the mission is set up
 * it calls Init. Init chooses the kill target and reward list for the mission's difficulty. While
 * the mission is neither completed nor failed, UpdateKillCount writes a progress line from the
 * MissionManager counter for the tracked enemy type and marks the mission completed once that
 * counter reaches the target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class KillSpecNumScript : MonoBehaviour
    {
        /// <summary>
        /// Chooses which MissionManager counter UpdateKillCount reads and describes.
        /// </summary>
        [Header("Mission Settings")]
        public KillCountType enemyToTrack;

        /// <summary>
        /// There is one entry per difficulty, and Init copies only the one matching
        /// MissionBase.difficulty.
        /// </summary>
        public MissionDifficultyInfo easyInfo;

        public MissionDifficultyInfo mediumInfo;

        public MissionDifficultyInfo hardInfo;

        public MissionDifficultyInfo fuckInfo;

        private MissionBase _missionBase;
        /// <summary>
        /// Stays 0 until Init sets it, and a target of 0 is met by any counter value.
        /// </summary>
        private int targetKillCount;

        private bool init;

        /// <summary>
        /// Each value maps to one counter in UpdateKillCount, and All reads totalKillCount.
        /// </summary>
        public enum KillCountType
        {
            All,
            Static,
            Seeker,
            Laser,
            Charger,
            Bomber,
            Spiral
        }

        /// <summary>
        /// Serializable so each difficulty's target and rewards can be edited in the Inspector.
        /// </summary>
        [System.Serializable]
        public struct MissionDifficultyInfo
        {
            public int defaultKillCount;
            public List<RewardInfo> rewards;
        }

        private void Start()
        {
            // Update dereferences this on every frame, so a MissionBase must be on the same
            // GameObject.
            _missionBase = GetComponent<MissionBase>();
        }

        /// <summary>
        /// List is a reference type, so MissionBase.rewards ends up sharing this Inspector list
        /// rather than holding a copy.
        /// </summary>
        public void Init()
        {
            switch (_missionBase.difficulty)
            {
                case MissionDifficulty.Easy:
                    targetKillCount = easyInfo.defaultKillCount;
                    _missionBase.rewards = easyInfo.rewards;
                    break;
                case MissionDifficulty.Medium:
                    targetKillCount = mediumInfo.defaultKillCount;
                    _missionBase.rewards = mediumInfo.rewards;
                    break;
                case MissionDifficulty.Hard:
                    targetKillCount = hardInfo.defaultKillCount;
                    _missionBase.rewards = hardInfo.rewards;
                    break;
                case MissionDifficulty.WhyHaveYouDoneThis:
                    targetKillCount = fuckInfo.defaultKillCount;
                    _missionBase.rewards = fuckInfo.rewards;
                    break;
            }
        }

        public void Update()
        {
            // Clearing the flag here makes the reset a single event instead of one that repeats
            // every frame.
            if (_missionBase.missionReset)
            {
                init = false;
                _missionBase.missionReset = false;
            }

            if(!init && _missionBase.missionSetUp)
            {
                Init();
            }

            // Once completed or failed, the progress text freezes at its last value.
            if (!_missionBase.completed && !_missionBase.failed)
            {
                UpdateKillCount();
            }
        }

        private void UpdateKillCount()
        {
            switch (enemyToTrack)
            {
                case KillCountType.All:
                    // Example: with totalKillCount 7 and a target of 10 the text reads "Kill (7 /
                    // 10) of any enemy in one game!". Reaching 10 sets completed, which nothing in
                    // this class sets back to false.
                    _missionBase.progessDesc = $"Kill ({_missionBase._missionManager.totalKillCount} / {targetKillCount}) of any enemy in one game!";
                    if(_missionBase._missionManager.totalKillCount >= targetKillCount)
                    {
                        _missionBase.completed = true;
                    }
                    break;
                case KillCountType.Static:
                    _missionBase.progessDesc = $"Kill ({_missionBase._missionManager.staticKillCount} / {targetKillCount}) static enemies in one game!";
                    if (_missionBase._missionManager.staticKillCount >= targetKillCount)
                    {
                        _missionBase.completed = true;
                    }
                    break;
                case KillCountType.Seeker:
                    _missionBase.progessDesc = $"Kill ({_missionBase._missionManager.seekerKillCount} / {targetKillCount}) seeker enemies in one game!";
                    if (_missionBase._missionManager.seekerKillCount >= targetKillCount)
                    {
                        _missionBase.completed = true;
                    }
                    break;
                case KillCountType.Laser:
                    _missionBase.progessDesc = $"Kill ({_missionBase._missionManager.laserKillCount} / {targetKillCount}) laser enemies in one game!";
                    if (_missionBase._missionManager.laserKillCount >= targetKillCount)
                    {
                        _missionBase.completed = true;
                    }
                    break;
                case KillCountType.Charger:
                    _missionBase.progessDesc = $"Kill ({_missionBase._missionManager.chargerKillCount} / {targetKillCount}) charger enemies in one game!";
                    if (_missionBase._missionManager.chargerKillCount >= targetKillCount)
                    {
                        _missionBase.completed = true;
                    }
                    break;
                case KillCountType.Bomber:
                    _missionBase.progessDesc = $"Kill ({_missionBase._missionManager.bomberKillCount} / {targetKillCount}) bomber enemies in one game!";
                    if (_missionBase._missionManager.bomberKillCount >= targetKillCount)
                    {
                        _missionBase.completed = true;
                    }
                    break;
                case KillCountType.Spiral:
                    _missionBase.progessDesc = $"Kill ({_missionBase._missionManager.spiralKillCount} / {targetKillCount}) spiral enemies in one game!";
                    if (_missionBase._missionManager.spiralKillCount >= targetKillCount)
                    {
                        _missionBase.completed = true;
                    }
                    break;
            }
        }
    }
}
