using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Countdown that completes or fails the mission when it runs out while the player is alive.
    /// </summary>
    [RequireComponent(typeof(TimerScript))]
    public class TimeLimitScript : MonoBehaviour
    {
        public Vector3 timeLimit;
        public CompletionType completionType;

        [HideInInspector]
        public TimerScript myTimer;

        private PlayerBase _playerBase;
        private MissionBase _missionBase;

        private bool missionStart;

        // Start is called before the first frame update
        void Start()
        {
            _playerBase = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().GetPlayer().GetComponent<PlayerBase>();
            _missionBase = GetComponent<MissionBase>();
            myTimer = GetComponent<TimerScript>();
            myTimer.timerType = TimerType.Countdown;
            myTimer.countDownTime = timeLimit;
            myTimer.ResetTimer();
        }

        // Update is called once per frame
        void Update()
        {
            if (!missionStart)
            {
                // The timer starts on the first frame out of the main menu, and again on the first such frame after SetTimer.
                if (_missionBase._gameManager.currentGameState != GameState.MainMenu)
                {
                    myTimer.StartTimer();
                    missionStart = true;
                }
            }
            else if(myTimer.countDownFinished && !_playerBase.isDead)
            {
                // Only reached while the player is alive, so dying before zero means neither
                // outcome is set here.
                switch(completionType)
                {
                    case CompletionType.CompleteMission:
                        _missionBase.completed = true;
                        break;
                    case CompletionType.FailMission:
                        _missionBase.failed = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps timeLimit and the timer in step and restarts the countdown, on the next frame out of
        /// the main menu. Start reads timeLimit only once.
        /// </summary>
        public void SetTimer(Vector3 time)
        {
            timeLimit = time;
            myTimer.countDownTime = timeLimit;
            myTimer.ResetTimer();
            missionStart = false;
        }
    }

    /// <summary>
    /// Whether a countdown running out completes or fails its mission.
    /// </summary>
    public enum CompletionType
    {
        CompleteMission,
        FailMission
    }
}
