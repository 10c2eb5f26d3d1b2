using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Fires slugs in random directions from the player's position for the ability's duration and
    /// grants ability immunity meanwhile.
    /// </summary>
    public class MeteoricSlugs : Ability
    {
        // Struct to hold all the information needed for this ability 
        [System.Serializable]
        public struct TeirInfo
        {
            // Ability time
            public float abilityActivationTime;

            /// <summary>
            /// Slug lifetime and speed are passed straight to MeteoricSlugScript.Activate together
            /// with the wave settings.
            /// </summary>
            [Header("Slug Settings")]
            // Slug lifetime
            public float slugLifeTime;

            // Slug speed
            public float slugSpeed;

            // How fast the slugs will be shot
            public float attackSpeed;

            /// <summary>
            /// Wave values control the bullets each slug fires after it launches.
            /// </summary>
            [Header("Bullet Settings")]
            // The number of waves for the subsequent bullets
            public int numOfWaves;

            // The number of bullets in each wave
            public int numOfBulletsPerWave;

            // The time between each wave shot
            public float timeBetweenWaves;

            // The speed of the subsequent bullets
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
        /// Parent of the pooled slugs; slugs are reused, never created, so the pool size caps how
        /// many are live.
        /// </summary>
        private GameObject slugPool;

        // Start is called before the first frame update
        void Start()
        {
            // Finding the player game object
            player = GameObject.FindGameObjectWithTag("Player");

            // Getting the player script component and the player movement script
            _playerScript = player.GetComponent<PlayerBase>();
            _playerMovement = player.GetComponent<PlayerMovement>();

            // Setting the current set to low teir
            currentTeirInfo = lowTeirInfo;

            // Finding the slug pool game object
            slugPool = GameObject.FindGameObjectWithTag("MeteoricSlugPool");
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// The timer runs first so the flag is already true when ShootSlug checks it; the coroutine
        /// sets it before its first yield.
        /// </summary>
        public override void ActivateSkill()
        {
            // Starting the ability activation timer
            StartCoroutine(AbilityActivationTimer(currentTeirInfo.abilityActivationTime));

            // Shooting a slug
            ShootSlug();
        }

        // Funciton to shoot a slug
        void ShootSlug()
        {
            // Setting the random x and z direction of the slug
            float randomX = (float)Random.Range(-100, 100) / 100;
            // Int Range excludes 100, so each axis is -1.00 to 0.99 in steps of 0.01; the
            // direction is not normalized and can be zero.
            float randomZ = (float)Random.Range(-100, 100) / 100;
            Vector3 randomDirection = new Vector3(randomX , 0, randomZ);

            // Enabling one of the slug game objects
            for (int i = 0; i < slugPool.transform.childCount; i++)
            {
                // Checking if the child is deactivated
                if (!slugPool.transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    // Activating the slug
                    MeteoricSlugScript mSlug = slugPool.transform.GetChild(i).GetComponent<MeteoricSlugScript>();
                    // If every pooled slug is active, no slug is fired this time, but the cooldown
                    // loop still continues.
                    mSlug.gameObject.SetActive(true);

                    // Setting the slug position to the players position
                    mSlug.transform.position = player.transform.position;

                    // Activating the slug
                    mSlug.Activate(randomDirection, 
                        currentTeirInfo.slugLifeTime, 
                        currentTeirInfo.slugSpeed, 
                        currentTeirInfo.bulletSpeed, 
                        currentTeirInfo.timeBetweenWaves, 
                        currentTeirInfo.numOfWaves,
                        currentTeirInfo.numOfBulletsPerWave);

                    // Exiting loop
                    break;
                }
            }

            // Starting shooting cd timer if the player is still boosting
            if (thisAbilityIsActive)
            {
                // Starting shooting cd timer
                StartCoroutine(ShootSlugCD(currentTeirInfo.attackSpeed));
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


        // Slug shooting cooldown
        IEnumerator ShootSlugCD(float time)
        {
            // Wait for some time
            yield return new WaitForSeconds(time);

            // Shoot another slug if the ability is still active
            if (thisAbilityIsActive) ShootSlug();
        }

        // Function to time the ability
        public override IEnumerator AbilityActivationTimer(float time)
        {
            // Activte the ability
            thisAbilityIsActive = true;

            // Making the player immune
            _playerScript.hasAbilityImmunity = true;

            // Wait for some time
            yield return new WaitForSeconds(time);

            // Removing immunity from player
            _playerScript.hasAbilityImmunity = false;

            // Deactivate the ability
            thisAbilityIsActive = false;
        }
    }
}
