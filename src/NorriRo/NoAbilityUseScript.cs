using UnityEngine;

namespace NorriRo
{
    public class NoAbilityUseScript : MonoBehaviour
    {
        private MissionBase _missionBase;

        // Start is called before the first frame update
        void Start()
        {
            _missionBase = GetComponent<MissionBase>();    
        }

        // Update is called once per frame
        void Update()
        {
            // Fails the mission on the first frame an ability is active. Nothing here clears
            // failed again.
            if(_missionBase._playerBase.currentAbility.thisAbilityIsActive)
            {
                _missionBase.failed = true;
                _missionBase.failedText = "Special ability used...";
            }
        }
    }
}
