/*
 * Stopwatch or countdown held as hours, minutes and seconds in the x, y and z of a Vector3 and
 * advanced by Update while unpaused. The timer starts paused, so StartTimer must be called after
 * ResetTimer or Start. When a countdown runs out it zeroes itself, pauses and sets
 * countDownFinished. The two string methods format the current value.
 */
using UnityEngine;

namespace NorriRo
{
    public class TimerScript : MonoBehaviour
    {
        public TimerType timerType;
        [HideInInspector]
        public bool countDownFinished;


        // DAYS : HRS : MIN : SEC
        public Vector3 countDownTime = Vector3.zero;
        /// <summary>
        /// x holds hours, y minutes and z seconds, with fractional seconds kept in z.
        /// </summary>
        Vector3 curTimer = Vector3.zero;

        bool pauseTimer = true;
        // Start is called before the first frame update
        void Start()
        {
            ResetTimer();
        }

        // Update is called once per frame
        void Update()
        {
            if (!pauseTimer)
            {
                switch (timerType)
                {
                    case TimerType.StopWatch:

                        curTimer.z += Time.deltaTime;

                        // The seconds wrap to zero at 60, dropping any fraction. From 59.99 plus
                        // 0.02, the minutes go up by one and the seconds read 0, not 0.01. Hours
                        // have no upper limit.
                        if (curTimer.z >= 60)
                        {
                            curTimer.z = 0;
                            curTimer.y++;

                            if (curTimer.y >= 60)
                            {
                                curTimer.y = 0;
                                curTimer.x++;

                            }

                        }



                        break;

                    case TimerType.Countdown:
                        {
                            curTimer.z -= Time.deltaTime;

                            // Borrows a minute when the seconds drop below zero. From 1 min 0.01 s
                            // with a frame of 0.02, the result is 0 min 59.98 s.
                            if (curTimer.z < 0)
                            {
                                // minus a minute
                                curTimer.y--;

                                if (curTimer.y < 0)
                                {
                                    // minus one hour
                                    curTimer.x--;

                                    // Borrowing past zero hours means the countdown has run out.
                                    // Countdown (0,0,5) finishes on the frame its seconds fall
                                    // below zero.
                                    if (curTimer.x < 0)
                                    {
                                        pauseTimer = true;
                                        countDownFinished = true;

                                        // zero out current
                                        curTimer.z = 0;
                                        curTimer.y = 0;
                                        curTimer.x = 0;


                                    }
                                    else
                                    {
                                        // The seconds refill to 60 minus the frame time, so the
                                        // last frame is deducted again.
                                        curTimer.z = 60 - Time.deltaTime;
                                        curTimer.y = 59;
                                    }
                                }
                                else
                                {
                                    curTimer.z = 60 - Time.deltaTime;
                                }
                            }

                        }
                        break;


                }
            }
        }

        /// <summary>
        /// A stopwatch starts from zero and leaves countDownFinished untouched. A countdown loads
        /// countDownTime and clears the finished flag.
        /// </summary>
        void SetUpTimer()
        {

            switch (timerType)
            {
                case TimerType.StopWatch:
                    curTimer.z = 0f;
                    curTimer.y = 0;
                    curTimer.x = 0;
                    break;

                case TimerType.Countdown:

                    curTimer.z = countDownTime.z;
                    curTimer.y = countDownTime.y;
                    curTimer.x = countDownTime.x;

                    // set false
                    countDownFinished = false;

                    break;
            }



        }

        public void ResetTimer()
        {
            pauseTimer = true;
            SetUpTimer();
        }

        public void StartTimer()
        {
            pauseTimer = false;
        }

        public void StopTimer()
        {
            pauseTimer = true;
        }

        public Vector3 GetTimerTime()
        {
            return curTimer;
        }

        public string TimerToStringH_M_S()
        {

            int h, m, s;
            // The casts truncate, so 59.98 seconds shows as 59. Minutes and seconds are padded to
            // two digits and hours are not, giving 1:05:09.
            h = (int)curTimer.x;
            m = (int)curTimer.y;
            s = (int)curTimer.z;

            string min, sec;

            min = string.Empty + m;
            sec = string.Empty + s;

            if (m < 10)
            {
                min = "0" + m;
            }

            if (s < 10)
            {
                sec = "0" + s;
            }

            return string.Empty + h + ":" + min + ":" + sec;
        }


        public string TimerToStringM_S()
        {


            int m, s;

            // Hours are left out, so 1 h 2 min shows as 02:xx.
            m = (int)curTimer.y;
            s = (int)curTimer.z;

            string min, sec;

            min = string.Empty + m;
            sec = string.Empty + s;

            if (m < 10)
            {
                min = "0" + m;
            }

            if (s < 10)
            {
                sec = "0" + s;
            }

            return string.Empty + min + ":" + sec;
        }
    }

    /// <summary>
    /// A stopwatch counts up from zero; a countdown counts down to zero.
    /// </summary>
    public enum TimerType
    {
        StopWatch,
        Countdown
    }
}
