/*
 * Runs a launcher that the player docks in and is fired out of. Start needs child 1 as the centre
 * point and child 2 as the launch point, and can move the launcher to a random XZ spot at the
 * player's height. While the player is undocked, the launcher turns to face the player on the
 * horizontal plane. A trigger entry by the Player docks it: immunity is set and movement control
 * is switched off. While docked, the launcher turns according to its type, holds the player on the
 * centre point and launches by timer or by button. LaunchTunnelNode switches both launch flags off
 * and calls LaunchPlayer itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class LauncherScript : MonoBehaviour
    {
        [Header("Launcher Setting")]
        public LauncherType type;

        [Header("Spawning Settings")]
        public float spawningXRange;
        public float spawningZRange;

        private PlayerBase _playerBase;
        private PlayerMovement _playerMovement;
        private GameObject player;
        private GameObject centerPoint;
        private GameObject launchPoint;

        public float autoLaunchTimer = 8f;
        private float autoLaunchTime;

        public bool clockWise = true;

        [Header("SmoothRotation Settings")]
        public float smoothRotSpeed = 30f;

        [Header("RidgidRotation Settings")]
        public float ridgidRotSpeed = 30f;
        public float turnIntervals = 3f;
        private float turnTimer;

        [Header("PlayerControlledLoose Settings")]
        public float playerCLTurnSpeed = 30f;

        [HideInInspector]
        public bool playerDocked;
        /// <summary>
        /// Set during the one second after a launch so the undocked launcher does not turn back
        /// toward the player straight away.
        /// </summary>
        private bool launched;

        public bool canSpawn = true;
        public bool playerLaunchON = true;
        public bool autoLaunchON = true;

        // Start is called before the first frame update
        void Start()
        {
            player = GameObject.FindGameObjectWithTag("Player");
            _playerMovement = player.GetComponent<PlayerMovement>();
            _playerBase = player.GetComponent<PlayerBase>();
            centerPoint = this.transform.GetChild(1).gameObject;
            launchPoint = this.transform.GetChild(2).gameObject;

            if (canSpawn)
            {
                Spawn();
            }
        }

        private void Spawn()
        {
            float yPos = GameObject.FindGameObjectWithTag("Player").transform.position.y;
            float randomX = Random.Range(-spawningXRange, spawningXRange);
            float randomZ = Random.Range(-spawningZRange, spawningZRange);
            this.transform.position = new Vector3(randomX, yPos, randomZ);
        }

        private void Update()
        {
            //if player is not in launcher 
            if (!playerDocked)
            {
                //face it towards the player
                if (!launched)
                {
                    Vector3 playerDir = player.transform.position - this.transform.position;
                    // Zeroing y keeps the launcher turning only about the vertical axis.
                    this.transform.forward = new Vector3(playerDir.x, 0, playerDir.z);
                }
            }
            else//player is in launcher
            {
                #region Rotatoion Type
                switch (type)
                {
                    case LauncherType.SmoothRotation:
                        Vector3 rotation = this.transform.rotation.eulerAngles;
                        // Turns smoothRotSpeed degrees per second, so 30 gives a full turn in 12
                        // seconds.
                        this.transform.rotation = Quaternion.Euler(rotation.x, rotation.y + smoothRotSpeed * Time.deltaTime, rotation.z);
                        break;
                    case LauncherType.RidgidRotation:
                        // Snaps by ridgidRotSpeed degrees each time turnTimer reaches
                        // turnIntervals. With the defaults that is 30 degrees about every 3
                        // seconds. The frame that turns also resets the timer and adds no time.
                        if (turnTimer/turnIntervals >= 1)
                        {
                            Vector3 rotatoin = this.transform.rotation.eulerAngles;
                            this.transform.rotation = Quaternion.Euler(rotatoin.x, rotatoin.y + ridgidRotSpeed, rotatoin.z);
                            turnTimer = 0f;
                        }
                        else
                        {
                            turnTimer = turnTimer + Time.deltaTime;
                        }
                        break;
                    case LauncherType.PlayerControlledLoose:
                        break;
                    case LauncherType.PlayerControlledStrict:
                        break;
                }
                #endregion

                #region Player tranform lock to launcher perspective
                // Overwriting the player's position and facing every frame keeps the player fixed
                // to the launcher until LaunchPlayer clears playerDocked.
                player.transform.position = centerPoint.transform.position;
                player.transform.forward = this.transform.forward;
                #endregion

                #region Launch when reaches autoLaunch count or hit the launching button
                // && binds tighter than ||, so the auto-launch time alone qualifies. The timer only
                // counts while autoLaunchON is true; Fire1 launches while playerLaunchON is true.
                if (autoLaunchTime / autoLaunchTimer >= 1 || Input.GetButton("Fire1") && playerLaunchON)
                {
                    // When both flags are false, as LaunchTunnelNode sets them, this block never
                    // launches and the timer never counts.
                    if (autoLaunchON || playerLaunchON)
                    {
                        LaunchPlayer();
                        // Resetting the timer here means the next docking starts its countdown
                        // from zero.
                        autoLaunchTime = 0f;
                    }
                }
                else
                {
                    //count autolaunch time if player does not launch manually
                    if (autoLaunchON)
                    {
                        autoLaunchTime = autoLaunchTime + Time.deltaTime;
                    }
                }
                #endregion
            }
        }

        public void LaunchPlayer()
        {
            launched = true;
            playerDocked = false;
            // launched is set before the coroutine begins, so Update skips turning toward the
            // player for the one-second launchCD wait.
            _playerMovement.ClapBack(launchPoint);
            StartCoroutine(launchCD(1f));
        }

        private void DockPlayerShip()
        {
            _playerBase.hasImmunity = true;
            _playerMovement.isControlOn = false;
            playerDocked = true;
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Player")
            {
                // The undocked launcher faces the player. Flipping its forward makes the docked
                // player face away from the side it came in from.
                this.transform.forward *= -1;
               DockPlayerShip();
            }
        }

        IEnumerator launchCD(float time)
        {
            yield return new WaitForSeconds(time);
            launched = false;
        }
    }

    /// <summary>
    /// How a launcher turns. The two player-controlled types add no rotation of their own.
    /// </summary>
    public enum LauncherType
    {
        SmoothRotation,
        RidgidRotation,
        PlayerControlledLoose,
        PlayerControlledStrict
    }
}
