/*
 * Runs the end-of-round screen. On first enable it snapshots the score shown by ScoreManager and
 * the player's currency, and from them works out the currency the round is worth. Update only
 * records taps; FixedUpdate refreshes the labels, counts the displayed score up, and turns a tap
 * into either the deposit step or a level restart. The CashIn coroutine drains the player's score
 * in fixed steps and spawns MoneyGUI objects, which steer from the currency label toward a UI
 * pivot. The player is saved whenever this component is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace NorriRo
{
    
    public class EndGameManager : MonoBehaviour
    {
        private float tmp;
        public float waitExpExchangeTime = 2.0f;
        private bool waitExpExchange = true;
        private float expExchangeTimer = 0.0f;

        private float timeLeft;

        public GameObject player;

        private PlayerBase _playerBase;
        private GameManager _gameManager;
        private UIManager _uiManager;

        public TextMeshProUGUI currencyText;
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI levelPercentText;
        public Slider expSlider;

        /// <summary>
        /// Money objects that are in flight; each holds its own timer and steering state.
        /// </summary>
        private List<MoneyGUI> moneyList;

        public GameObject moneyObject;

        public Material moneyMaterial;

        /// <summary>
        /// Score points per unit of currency, used as an integer divisor in OnEnable and as the
        /// step size in CashIn.
        /// </summary>
        public int exchangeAmount;

        private int tmpScore;
        private int startCurrency;
        private int finalCurrency;
        private int playerLevel;

        /// <summary>
        /// deposite switches the next tap from depositing to restarting; grabbedFinalScore makes
        /// the score snapshot happen once only.
        /// </summary>
        private bool deposite;
        private bool grabbedFinalScore;
        private bool appliedDoubleEndGame;
        private bool fastSceneTransition;
        private bool tapped;

        private void Awake()
        {
            moneyList = new List<MoneyGUI>();
            // Needs a GameManager-tagged object that carries GameManager, UIManager and
            // ScoreManager, and a player that has PlayerBase.
            _playerBase = player.GetComponent<PlayerBase>();
            _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            _uiManager = _gameManager.GetComponent<UIManager>();

            startPoint = currencyText.gameObject;
            // Money starts at the currency label and flies to the first child of the UI pivot.
            targetPoint = _uiManager.pivot.transform.GetChild(0).gameObject;
            scoreManager = _gameManager.transform.GetComponent<ScoreManager>();
        }

        private void OnEnable()
        {
            // Runs only on the first enable, so enabling the screen again keeps the first round's
            // numbers.
            if (!grabbedFinalScore)
            {
                GameObject.FindGameObjectWithTag("MainCamera").GetComponent<ScreenShake>().ForceStop();
                // int.Parse throws FormatException if the score label does not hold a plain
                // integer.
                tmpScore = int.Parse(_gameManager.transform.GetComponent<ScoreManager>().scoreText.text);
                startCurrency = _playerBase.currency;
                // Integer division drops the remainder. For example, score 257, exchangeAmount 10
                // and currency 30 give 30 + 25 = 55. An exchangeAmount of 0 throws
                // DivideByZeroException.
                finalCurrency = startCurrency + (tmpScore / exchangeAmount);
                grabbedFinalScore = true;
            }
            currencyText.text = "" + _playerBase.currency;
            // Resets the counter that UpdatedScore counts up from, so each enable replays the
            // count from zero.
            currentScore.text = "0";
        }

        private void OnDisable()
        {
            ImmortalGameManager.SaveToPlayerFile(_playerBase);
        }

        public void DepositeRestOfCurrency()
        {
            if (!fastSceneTransition)
            {
                // Passes the currency gained this round as experience, 55 - 30 = 25 in the
                // OnEnable example. The flag stops a second call from adding it again.
                _playerBase.IncreaseExp(finalCurrency - startCurrency);
                fastSceneTransition = true;
            }
        }

        // A tap is read on the frame it happens and handled once, on the next fixed step.
        private void Update()
        {
            if (Input.GetButtonDown("Fire1"))
            {
                tapped = true;
            }
        }

        private void FixedUpdate()
        {
            // The first child label shows the score with a percent sign; levelPercentText shows
            // the same number without one.
            this.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "" + _playerBase.score + "%";
            levelPercentText.text = "" + _playerBase.score;
            levelText.text = "Lv. " + _playerBase.playerLvl;

            UpdatedScore();

            //Exiting endgame condition
            if (tapped)
            {
                // The tap is used up even while an ad is showing, so a tap during an ad is dropped
                // rather than held.
                tapped = false;
                if (!Advertisement.isShowing)
                {
                    // The first accepted tap starts the deposit; because DepositeMoney sets
                    // deposite, the next one restarts the level.
                    if (!deposite)
                    {
                        DepositeMoney();
                    }
                    else
                    {
                        _gameManager.RestartLevel();
                    }
                }
            }

        }
        public void UpdatedScore()
        {
            

            // Counts up one point per fixed step. A score of 120 takes 120 steps to reach.
            int currentText = int.Parse(currentScore.text);
            int currentPlayerScore = _playerBase.score;
            if (currentText < currentPlayerScore)
            {
                currentText++;
                currentScore.text = "" + currentText;
            } else
            {
                //Check high score                
                bool success = ImmortalGameManager.SaveHighScore(_playerBase.score);
                if (success)
                {
                    scoreManager.NewHighScore();
                }
            }
        }
        public void DepositeMoney()
        {
            deposite = true;
            _uiManager.DepositeMoneyUI();
        }
            
        private IEnumerator CashIn(float time, int exchange)
        {
            yield return new WaitForSeconds(time);
            
            // Reads the score label only when tmp is 0, so tmp carries the remaining amount across
            // calls until it is reset below.
            if (tmp == 0)
            {
                tmp = int.Parse(scoreManager.scoreText.text);
            }
                if (_playerBase.score > 0)
                {

                // Clamped at zero. For example, with tmp 100, score 100 and exchange 10, the score
                // becomes 90; 100 - 90 >= 10, so tmp drops to 90 and one money object spawns. With
                // tmp 5 and score 5, the score goes to 0; 5 - 0 < 10, so nothing spawns.
                _playerBase.score -= exchange;
                if(_playerBase.score <= 0)
                {
                    _playerBase.score = 0;
                }
                if (tmp - _playerBase.score >= exchange)
                {
                    tmp -= exchange;
                    // Parented to the currency label with its world position kept, turned to face
                    // the main camera and doubled in size.
                    GameObject temp = Instantiate(moneyObject, startPoint.transform, true);
                    temp.transform.position = startPoint.transform.position;
                    temp.transform.LookAt(Camera.main.transform.position);
                    temp.transform.localScale *= 2f;
                    temp.GetComponent<Renderer>().material = moneyMaterial;
                    moneyList.Add(new MoneyGUI(temp, targetPoint, curvePoint, time));
                }

                }
                else
                {
                    // A score already at zero clears tmp, so the next call reads the label again.
                    tmp = 0;
                }
            this.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = _playerBase.score.ToString();
        }
        private GameObject startPoint;
        private GameObject targetPoint;
        public GameObject curvePoint;
        public TextMeshProUGUI currentScore;

        private ScoreManager scoreManager;
        /// <summary>
        /// Moves one money object toward a target by steering. Each Update adds a steering force,
        /// caps the step, and hides the object once it is close enough.
        /// </summary>
        public class MoneyGUI
        {
            private Vector3 acceleration = Vector3.zero;
            private GameObject moneyObject;
            public GameObject target;
            public float speed = 1f;
            private Vector3 velocity;
            private float time;
            private float duration = 1f;
            private float startDelay = 0.25f;
            public bool reachedTarget;

            public MoneyGUI(GameObject moneyObject, GameObject target, float time)
            {
                this.moneyObject = moneyObject;
                this.target = target;
                reachedTarget = false;
                this.time = 0f;
                duration = time;
                velocity = Vector3.zero;
            }

            public MoneyGUI(GameObject moneyObject, GameObject target, GameObject velocityPoint, float time)
            {
                this.moneyObject = moneyObject;
                this.target = target;
                reachedTarget = false;
                this.time = 0f;
                duration = time;
                // The start velocity points from velocityPoint through the object, so the flight
                // begins by bowing away from that point before steering bends it toward the
                // target.
                velocity = moneyObject.transform.position - velocityPoint.transform.position;
            }

            public void Update()
            {
                time += Time.deltaTime;

                // Holds still for the first 0.25 seconds, then grows the object toward scale 25
                // while it moves.
                if (!reachedTarget && time > startDelay)
                {
                    float normalizedTime = (time - startDelay) / duration;

                    moneyObject.transform.localScale = Vector3.Lerp(moneyObject.transform.localScale, Vector3.one * 25f, normalizedTime);
                    Arrive(target.transform.position);


                    velocity += acceleration;
                    if (velocity.magnitude > 2)
                    {
                        // Caps movement at 2 world units per frame, since velocity is added to the
                        // position directly each frame.
                        velocity = velocity.normalized * 2;
                    }
                    moneyObject.transform.position += velocity;
                    // Forces do not carry over; Arrive rebuilds the acceleration on every frame.
                    acceleration = Vector3.zero;
                    if (HitTarget(0.3f))
                    {
                        // Within 0.3 units of the target, the object is hidden at once and
                        // destroyed one second later. reachedTarget stops any further updates.
                        moneyObject.gameObject.SetActive(false);
                        reachedTarget = true;
                        GameObject.Destroy(moneyObject, 1f);
                    }
                }
            }

            public void Arrive(Vector3 target)
            {
                Vector3 desired = target - moneyObject.transform.position;
                float distance = desired.magnitude;
                desired.Normalize();
                // The desired speed grows with both the distance and the elapsed time. For
                // example, distance 4, time 0.5 and duration 1 give a desired speed of 2.
                float m = distance * (time / duration);
                desired *= m;
                Vector3 steer = desired - velocity;
                acceleration += steer;
            }

            public bool HitTarget(float distance)
            {
                if (Vector3.Magnitude(moneyObject.transform.position - target.transform.position) < distance)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }
    }
}
