/*
 * Fills one mission panel with the data of one of MissionManager's three daily missions. Init must
 * run first: it finds the MissionManager, reaches the buttons and the indicator through fixed
 * child indices and hides the accept button. SetupMissionUI picks a mission by number, copies its
 * texts, shows its completion state, and creates its reward icons only if that mission's
 * rewardUISetUp flag is still false.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

namespace NorriRo
{
    public class MissionUIContainer : MonoBehaviour
    {
        public TextMeshProUGUI missionNameText;
        public TextMeshProUGUI missionDifficultyText;
        public TextMeshProUGUI missionDescText;
        public TextMeshProUGUI progressTrackerText;
        public GameObject completeTextObj;

        public GameObject rewardObj;
        public GameObject setMissionActiveButtonUI;
        public GameObject acceptRewardButtonUI;

        private Button setMissionActiveButton;

        [HideInInspector]
        public Button acceptRewardButton;
        
        [HideInInspector]
        public GameObject setMissionOnObj;

        private MissionManager _missionManager;

        public float difficultySpacing = 5.0f;

        public float rewardIconSpacing = 5.0f;

        public void Init()
        {
            _missionManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<MissionManager>();
            // Child index 0 of each button container and index 2 of the set-active container must
            // keep these roles in the hierarchy.
            acceptRewardButton = acceptRewardButtonUI.transform.GetChild(0).GetComponent<Button>();
            setMissionActiveButton = setMissionActiveButtonUI.transform.GetChild(0).GetComponent<Button>();
            setMissionOnObj = setMissionActiveButtonUI.transform.GetChild(2).gameObject;

            acceptRewardButton.gameObject.SetActive(false);
        }

        public void SetupMissionUI(int missionNum)
        {
            // Any number other than 2 or 3, including 1, shows dailyMission1.
            MissionBase _curDisplayMission = _missionManager.dailyMission1;
            switch(missionNum)
            {
                case 2:
                    _curDisplayMission = _missionManager.dailyMission2;
                    break;
                case 3:
                    _curDisplayMission = _missionManager.dailyMission3;
                    break;
            }

            missionNameText.text = _curDisplayMission.missionName;
            missionDescText.text = _curDisplayMission.missionDesc;
            progressTrackerText.text = _curDisplayMission.progessDesc;

            // Nothing here hides the button or the complete text for an unfinished mission, so
            // they keep whatever state they already had.
            if (_curDisplayMission.completed)
            {
                if (!_curDisplayMission.rewardsAccepted)
                {
                    acceptRewardButton.interactable = true;
                    acceptRewardButton.gameObject.SetActive(true);
                }
                completeTextObj.SetActive(true);
            }

            // The flag lives on the mission, so repeat calls don't create duplicate icons.
            if (!_curDisplayMission.rewardUISetUp)
            {
                for (int i = 0; i < _curDisplayMission.rewards.Count; i++)
                {
                    var _rewardObj = Instantiate(_curDisplayMission.rewards[i].reward, rewardObj.transform);
                    _rewardObj.GetComponent<RewardScript>().quantity = _curDisplayMission.rewards[i].ammount;
                    // Each icon is shifted by (i × spacing, -1.5, 0). With a spacing of 5 the
                    // third icon moves 10 units right.
                    _rewardObj.transform.position += new Vector3(i * rewardIconSpacing, -1.5f, 0);
                }
                _curDisplayMission.rewardUISetUp = true;
            }
        }
    }
}
