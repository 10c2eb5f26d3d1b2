/*
 * Sits on the parry barrier collider. An enemy bullet entering it is parried, time slows, and
 * PlayerMovement.ClapBack sends the ship at the enemy that fired it. Each frame it also checks
 * whether the tap tutorial's slides have ended, and if so restores normal time, stops the player
 * and marks that tutorial finished.
 */
using UnityEngine;

namespace NorriRo
{
    public class PlayerParryBarrier : MonoBehaviour
    {
        PlayerBase _playerScript;
        PlayerMovement _playerMovement;

        TutorialManager _tutManager;


        private void Awake()
        {
            _playerScript = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            _playerMovement = _playerScript.GetComponent<PlayerMovement>();

            _tutManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<TutorialManager>();
        }

        // Update is called once per frame
        void Update()
        {
            // Looks the TutorialManager up again every frame instead of using the field set in
            // Awake.
            TutorialManager tut = GameObject.FindGameObjectWithTag("GameManager").GetComponent<TutorialManager>();


            if (!tut.tapTutorialFinished)
            {
                if (!tut.tapSystemLocked)
                {
                    if (tut.reachedTheEndOfSlides)
                    {
                        // Restores the time scale that TutorialBubble sets to 0. Setting
                        // tapTutorialFinished below keeps this block from running again.
                        Time.timeScale = 1;

                        // make Player stop
                        GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMovement>().StopPlayer();

                        tut.TurnOffTapSystem();
                        tut.tapTutorialFinished = true;
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Bullet")
            {
                if (other.GetComponent<EnemyBullet>() != null)
                {
                    // clap
                    if (ImmortalGameManager.GM.TutorialOn)
                    {
                        // Before the tap tutorial finishes, bullets pass through unparried until
                        // the slides have ended.
                        if (!_tutManager.tapTutorialFinished)
                        {
                            if (!_tutManager.reachedTheEndOfSlides)
                            {
                                return;
                            }
                        }
                    }

                    EnemyBullet bullet = other.GetComponent<EnemyBullet>();
                    bullet.Parried();

                    // slow time
                    _playerScript.ParrySlowTimeDown();

                    // The ship is sent at the enemy that fired the parried bullet.
                    _playerMovement.ClapBack(bullet.GetEnemyThatShot().gameObject);

                    _playerScript.chainParry = true;
                    _playerScript.parryHitSomething = true;

                }
            }
        }
    }
}
