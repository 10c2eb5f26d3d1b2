using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Auto-attack ability: a short-lived collider gathers nearby enemies, then one is attacked,
    /// and each hit on a target retriggers the cycle until the timer runs out.
    /// </summary>
    public class AutoClapBack : Ability
    {
        // Game object auto clapback collider
        private GameObject autoClapBackCollider;

        // Enum to hold the info for the auto attack state
        public enum AutoAttackState : int
        {
            /// <summary>
            /// Values are serialized as ints in the inspector, so reordering them changes what
            /// saved tier settings mean.
            /// </summary>
            AttackClosest = 0, AttackFarthest, Random
        }

        // Struct to hold all the information needed for this ability 
        [System.Serializable]
        public struct TeirInfo
        {
            // Ability time
            public float abilityActivationTime;

            // The state that the auto clap back will be in
            public AutoAttackState attackState;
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
        /// <summary>
        /// Start reads the collider by tag and then disables it; an inactive object cannot be found
        /// by tag, so the collider must be active when the scene loads.
        /// </summary>
        private PlayerMovement _playerMovement;

        // Start is called before the first frame update
        void Start()
        {
            // Finding the player game object
            player = GameObject.FindGameObjectWithTag("Player");

            // Getting the player script component and the player movement script
            _playerScript = player.GetComponent<PlayerBase>();
            _playerMovement = player.GetComponent<PlayerMovement>();

            // Finding the auto clap back collider game object
            autoClapBackCollider = GameObject.FindGameObjectWithTag("AutoClapBackCollider");

            // Setting the auto clap back collider to false
            autoClapBackCollider.SetActive(false);
        }

        /// <summary>
        /// Finds the player early so it is set even if another script calls in before Start.
        /// </summary>
        private void Awake()
        {
            player = GameObject.FindGameObjectWithTag("Player");
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Stops the old collider and activation timers first, so a reactivation does not end early
        /// when an earlier timer expires.
        /// </summary>
        public override void ActivateSkill()
        {
            // Starting the ability activation timer
            StopAllCoroutines();
            Zoom();
        }

        // Function to auto clap back
        private void Zoom()
        {
            // Getting the players position
            autoClapBackCollider.transform.position = _playerScript.transform.position;

            // Making sure the array in autoclapbackcolliderscript is empty
            autoClapBackCollider.GetComponent<AutoClapBackColliderScript>().ResetEnemies();

            // Activting the auto clap back collider
            autoClapBackCollider.SetActive(true);

            // Starting the auto clapback timer
            StartCoroutine(AutoColliderDeactivateTimer(0.1f));

            // Starting the ability activation timer
            StartCoroutine(AbilityActivationTimer(currentTeirInfo.abilityActivationTime));
        }

        // Function to deactivate the autoclapback collider
        IEnumerator AutoColliderDeactivateTimer(float time)
        {
            // Wait for some time
            yield return new WaitForSeconds(time);

            // Checking if the player is still boosting
            if (thisAbilityIsActive)
            {
                // Deactivate the auto clap back collider
                autoClapBackCollider.SetActive(false);

                // Checking what state
                switch (currentTeirInfo.attackState)
                {
                    // The collider is turned off before attacking, so the enemy list it collected
                    // over 0.1 seconds is fixed at that point.
                    case AutoAttackState.AttackClosest:
                        autoClapBackCollider.GetComponent<AutoClapBackColliderScript>().AttackClosest();
                        break;
                    case AutoAttackState.AttackFarthest:
                        autoClapBackCollider.GetComponent<AutoClapBackColliderScript>().AttackFarthest();
                        break;
                    // Range(0, 100) with ints returns 0 to 99, so rand < 50 is an even 50/50
                    // split.
                    case AutoAttackState.Random:

                        // Creating random int
                        int rand = UnityEngine.Random.Range(0, 100);

                        // Checking the random number
                        if (rand < 50)
                        {
                            // Attacking the closest
                            autoClapBackCollider.GetComponent<AutoClapBackColliderScript>().AttackClosest();
                        }
                        else
                        {
                            // Attacking the farthest
                            autoClapBackCollider.GetComponent<AutoClapBackColliderScript>().AttackFarthest();
                        }

                        // Nothing is attacked if the ability ended during the 0.1 second wait.
                        break;
                }
            }
        }

        // Function to time the ability
        public override IEnumerator AbilityActivationTimer(float time)
        {
            // Activte the ability
            thisAbilityIsActive = true;

            // Wait for some time
            yield return new WaitForSeconds(time);

            // Deactivate the ability
            thisAbilityIsActive = false;

            // Turning the exhaust particles off
            _playerMovement.exhaustParticles.Stop();

            // Deactivating the auto clap back collider
            autoClapBackCollider.SetActive(false);
        }

        // Update the ability and inputs
        public override void UpdateAbilty()
        {
            // Checking if the player has auto clapbacked an enemy
            if (_playerMovement.hitTarget)
            {
                // Resetting the bool
                _playerMovement.hitTarget = false;

                // Activating the zoom function
                Zoom();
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
    }
}
