/*
 * Survive-mission logic paired with a MissionBase and a required TimeLimitScript. Update clears
 * init on a reset, and once the mission is set up Init picks the time limit and rewards for the
 * difficulty. Init passes the limit and completionType to TimeLimitScript and sets init so it runs
 * only once per setup. TimeLimitScript then completes or fails the mission when its countdown ends
 * while the player is alive. The progress text is rebuilt from the timer every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    [RequireComponent(typeof(TimeLimitScript))]
    public class SurviveScript : MonoBehaviour
    {
        /// <summary>
        /// Copied into TimeLimitScript by Init. CompleteMission means that lasting through the
        /// countdown wins.
        /// </summary>
        public CompletionType completionType;

        public MissionDifficultyInfo easyInfo;

        public MissionDifficultyInfo mediumInfo;

        public MissionDifficultyInfo hardInfo;

        public MissionDifficultyInfo fuckInfo;

        private bool init;
        private MissionBase _missionBase;
        private TimeLimitScript _timeLimitScript;
        private Vector3 curTimeLimit = Vector3.zero;

        [System.Serializable]
        public struct MissionDifficultyInfo
        {
            /// <summary>
            /// Passed unchanged to TimeLimitScript.SetTimer as the countdown length.
            /// </summary>
            public Vector3 timeLimit;
            public List<RewardInfo> rewards;
        }

        private void Start()
        {
            _missionBase = GetComponent<MissionBase>();
            _timeLimitScript = GetComponent<TimeLimitScript>();
        }

        public void Init()
        {
            switch (_missionBase.difficulty)
            {
                case MissionDifficulty.Easy:
                    curTimeLimit = easyInfo.timeLimit;
                    _missionBase.rewards = easyInfo.rewards;
                    break;
                case MissionDifficulty.Medium:
                    curTimeLimit = mediumInfo.timeLimit;
                    _missionBase.rewards = mediumInfo.rewards;
                    break;
                case MissionDifficulty.Hard:
                    curTimeLimit = hardInfo.timeLimit;
                    _missionBase.rewards = hardInfo.rewards;
                    break;
                case MissionDifficulty.WhyHaveYouDoneThis:
                    curTimeLimit = fuckInfo.timeLimit;
                    _missionBase.rewards = fuckInfo.rewards;
                    break;
            }

            // SetTimer resets the countdown and makes it start again on the next frame outside the
            // main menu.
            _timeLimitScript.SetTimer(curTimeLimit);
            _timeLimitScript.completionType = completionType;
            init = true;
        }

        private void Update()
        {
            if (_missionBase.missionReset)
            {
                init = false;
                _missionBase.missionReset = false;
            }

            if (!init && _missionBase.missionSetUp)
            {
                Init();
            }

            // Rebuilt every frame, even before Init, so it always shows the timer's current value.
            _missionBase.progessDesc = "Survie for (" + _timeLimitScript.myTimer.TimerToStringM_S() + ") long, don't die!";
        }
    }
}
