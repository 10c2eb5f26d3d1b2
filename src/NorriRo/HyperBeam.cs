using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Beam ability with only a duration; while the timer runs it just holds thisAbilityIsActive
    /// true.
    /// </summary>
    public class HyperBeam : Ability
    {
        // Struct to hold all the information needed for this ability 
        [System.Serializable]
        public struct TeirInfo
        {
            // Ability time
            public float abilityActivationTime;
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
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Each call starts a separate timer, so overlapping activations clear the flag when the
        /// first one ends.
        /// </summary>
        public override void ActivateSkill()
        {
            // Starting the ability activation timer
            StartCoroutine(AbilityActivationTimer(currentTeirInfo.abilityActivationTime));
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

        // Function to time the ability
        public override IEnumerator AbilityActivationTimer(float time)
        {
            // Activte the ability
            thisAbilityIsActive = true;

            // Wait for some time
            yield return new WaitForSeconds(time);

            // Deactivate the ability
            thisAbilityIsActive = false;
        }
    }
}
