using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Spins the player and fires evenly spaced bullet streams while it lasts; movement is disabled
    /// and the player is immune until the timer ends.
    /// </summary>
    public class SpiralAssault : Ability
    {
        // Struct to hold all the information needed for this ability 
        [System.Serializable]
        public struct TeirInfo
        {
            // Ability time
            public float abilityActivationTime;

            // How fast the player spins
            public float playerRotSpeed;

            // How fast bullets will be shot
            public float attackSpeed;

            // How many bullets that are shot at once
            public int numOfBulletStreams;

            // How fast a bullet will be
            public float bulletSpeed;
        }

        [Header("Teir Settings")]
        // Teir structs
        public TeirInfo lowTeirInfo;
        public TeirInfo midTeirInfo;
        public TeirInfo highTeirInfo;

        // The current teir
        private TeirInfo currentTeirInfo;

        // Game object player
        private GameObject player;

        // Getting the player script and the player movement script
        private PlayerBase _playerScript;
        private PlayerMovement _playerMovement;

        /// <summary>
        /// Shared player bullet pool; when every child is active, shots are skipped.
        /// </summary>
        private GameObject playerBulletPool;

        /// <summary>
        /// Set again by ShootTimer after each volley, so volleys are spaced at least attackSpeed
        /// apart.
        /// </summary>
        private bool canShoot;

        // Start is called before the first frame update
        void Start()
        {
            // Finding the player game object
            player = GameObject.FindGameObjectWithTag("Player");

            // Getting the player script component and the player movement script
            _playerScript = player.GetComponent<PlayerBase>();
            _playerMovement = player.GetComponent<PlayerMovement>();

            // Finding the player bullet pool
            playerBulletPool = GameObject.FindGameObjectWithTag("PlayerBulletPool");

            // Setting the current set to low teir
            currentTeirInfo = lowTeirInfo;
        }

        // Update is called once per frame
        void Update()
        {
            // Checking if the ability is active
            if (thisAbilityIsActive)
            {
                // Disabling player controls
                _playerMovement.isControlOn = false;

                // Getting the player object's rotation
                Vector3 rotation = player.transform.rotation.eulerAngles;

                // Spinning the player object
                player.transform.rotation = Quaternion.Euler(rotation.x, 
                    (rotation.y + currentTeirInfo.playerRotSpeed * Time.deltaTime), 
                    rotation.z);

                // Checking if the player can shoot
                if (canShoot)
                {
                    // Creating a float to keep track of how much the bullets will be spread out
                    float bulletSpread = (1.0f / currentTeirInfo.numOfBulletStreams) * 360.0f;

                    // Shooting a bullet on each increment between 0-360 degrees
                    for (int i = 0; i < currentTeirInfo.numOfBulletStreams; i++)
                    {
                        // With 4 streams the spread is 90 degrees, so shots go at 0, 90, 180 and
                        // 270 degrees around the player's current forward.
                        ShootBullet(Quaternion.Euler(0, bulletSpread * i, 0) * player.transform.forward);
                    }

                    // Starting the timer
                    StartCoroutine(ShootTimer(currentTeirInfo.attackSpeed));
                    // Cleared after the timer starts; if it were not, a volley would fire every
                    // frame.
                    canShoot = false;
                }
            }
        }

        // Funciton to activate the skill
        public override void ActivateSkill()
        {
            // Disabling move controls
            _playerMovement.isControlOn = false;

            // Allowing the player to shoot
            canShoot = true;

            // Starting the ability activation timer
            StartCoroutine(AbilityActivationTimer(currentTeirInfo.abilityActivationTime));
        }

        // Function to shoot the bullets
        public void ShootBullet(Vector3 direction)
        {
            // Enabling one of the game objects in the queue
            for (int i = 0; i < playerBulletPool.transform.childCount; i++)
            {
                // Checking if the child is deactivated
                if (!playerBulletPool.transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    // Activating the bullet
                    PlayerBullet bullet = playerBulletPool.transform.GetChild(i).GetComponent<PlayerBullet>();
                    // The bullet spawns 2 units out along its direction so it does not start
                    // inside the player.
                    bullet.gameObject.SetActive(true);
                    bullet.ActivateBullet(player.transform.position + (direction * 2.0f), direction, 1, currentTeirInfo.bulletSpeed, 2);

                    // Breaking out of loop
                    break;
                }
            }
        }

        // Function to set the teir type
        public override void SetTeirType(TeirType type)
        {
            // Setting the current teir
            currentTeir = type;

            // Checking the current teir
            switch (currentTeir)
            {
                case TeirType.LowTeir:
                    currentTeirInfo = lowTeirInfo;
                    break;
                case TeirType.MidTeir:
                    currentTeirInfo = midTeirInfo;
                    break;
                case TeirType.HighTeir:
                    currentTeirInfo = highTeirInfo;
                    break;
            }
        }

        public override void UpdateAbilty()
        {
        }

        // Timer to shoot more bullets
        public IEnumerator ShootTimer(float time)
        {
            // Wait for some time
            yield return new WaitForSeconds(time);
            // After the ability ends canShoot stays false, so a new activation must set it again.
            if (thisAbilityIsActive)
            {
                // The player can shoot again
                canShoot = true;
            }
        }

        // Function to time the ability
        public override IEnumerator AbilityActivationTimer(float time)
        {
            // Activte the ability
            thisAbilityIsActive = true;
            // Immunity and control lock are only removed here, so stopping this coroutine leaves
            // the player immune and unable to move.
            thisAbilityIsActive = true;

            // Making player have immunity
            _playerScript.hasImmunity = true;

            // Wait for some time
            yield return new WaitForSeconds(time);

            // Deactivate the ability
            thisAbilityIsActive = false;

            // Allowing movement
            _playerMovement.isControlOn = true;

            // Removing immunity from player
            _playerScript.hasImmunity = false;

            // Deactivate the ability
            thisAbilityIsActive = false;
        }
    }
}
