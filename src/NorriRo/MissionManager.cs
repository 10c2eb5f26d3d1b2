/*
 * Tracks which of three daily missions is shown, mirrors its progress into UI text, and counts
 * kills per enemy type. Init asks the GameManager on this object for new missions if any slot is
 * null, selects the first uncompleted mission, and enables all three. ResetManager zeroes the
 * counters, resets the missions and disables them, so Init is needed again afterwards. Update
 * polls the shown mission each frame and opens the completed or failed panel. The
 * SetDailyMissionNActive methods toggle which mission is shown.
 */
using TMPro;
using UnityEngine;

namespace NorriRo
{
    public class MissionManager : MonoBehaviour
    {
	    public MissionBase curMissionDisplay;
	    /// <summary>
	    /// 1 to 3 for the shown daily mission, 0 after a reset or deselect; set alongside
	    /// curMissionDisplay.
	    /// </summary>
	    [HideInInspector]
	    public int curMisNum;
	    public GameObject completedUI;
		public GameObject failedUI;
		public TextMeshProUGUI progressText;
		public TextMeshProUGUI failedText;
		
		// Daily Missions
		public MissionBase dailyMission1;
		public MissionBase dailyMission2;
		public MissionBase dailyMission3;
		
		
		/// <summary>
		/// Per-type kill counts raised by UpdateKillCount and zeroed by ResetManager.
		/// </summary>
		public int staticKillCount = 0;
		public int seekerKillCount = 0;
		public int laserKillCount = 0;
		public int chargerKillCount = 0;
		public int bomberKillCount = 0;
		public int spiralKillCount = 0;
		public int totalKillCount = 0;
		
		
		
		void Start ()
		{

		}

		public void Init()
		{
			if (dailyMission1 == null || dailyMission2 == null || dailyMission3 == null)
			{
				GetComponent<GameManager>().GenerateNewDailyMissions();
			}
			// Daily Missions Check
			
			// If no mission is currently active, load first unfinished mission
			if (curMissionDisplay == null)
			{
				// If all three are completed, nothing is selected and curMissionDisplay stays
				// null.
				if (dailyMission1.completed == false)
				{
					curMisNum = 1;
					curMissionDisplay = dailyMission1;
					GetComponent<UIManager>().SetActiveDailyMission1On();
				}
				else if (dailyMission2.completed == false)
				{
					curMisNum = 2;
					curMissionDisplay = dailyMission2;
					GetComponent<UIManager>().SetActiveDailyMission2On();
				}
				else if (dailyMission3.completed == false)
				{
					curMisNum = 3;
					curMissionDisplay = dailyMission3;
					GetComponent<UIManager>().SetActiveDailyMission3On();
				}
			}
			
			dailyMission1.gameObject.SetActive(true);
			dailyMission2.gameObject.SetActive(true);
			dailyMission3.gameObject.SetActive(true);
			
		}
		void Update () 
		{
			if (curMissionDisplay != null)
			{
				// Once either panel is open, text and state stop refreshing; completion is checked
				// before failure, so a mission flagged as both shows as completed.
				if (completedUI.activeInHierarchy == false && failedUI.activeInHierarchy == false)
				{
					progressText.text = curMissionDisplay.progessDesc;
                
					if (curMissionDisplay.completed)
					{
						completedUI.SetActive(true);
					}
					else if (curMissionDisplay.failed)
					{
						failedText.text = curMissionDisplay.failedText;
						failedUI.SetActive(true);
					}
				}
			}
			else
			{
				// With no mission selected, the progress text is blanked.
				progressText.text = string.Empty;
			}
		}

		public void ResetManager()
		{
			
			curMisNum = 0;
			curMissionDisplay = null;
			staticKillCount = 0;
			seekerKillCount = 0;
			laserKillCount = 0;
			chargerKillCount = 0;
			bomberKillCount = 0;
			spiralKillCount = 0;
			totalKillCount = 0;
			
			// Reset Daily Missions
			dailyMission1.ResetMission();
			dailyMission2.ResetMission();
			dailyMission3.ResetMission();
			dailyMission1.gameObject.SetActive(false);
			dailyMission2.gameObject.SetActive(false);
			dailyMission3.gameObject.SetActive(false);
		}

		public void SetDailyMission1Active()
		{
			// Choosing the mission already shown, or a completed one, deselects everything instead
			// of switching.
			if (curMissionDisplay != dailyMission1 && dailyMission1.completed == false)
			{
				curMissionDisplay = dailyMission1;
				GetComponent<UIManager>().SetActiveDailyMission1On();
				curMisNum = 1;
			}
			else
			{
				curMissionDisplay = null;
				GetComponent<UIManager>().SetActiveDailyAllOff();
				curMisNum = 0;
			}
		}
		
		public void SetDailyMission2Active()
		{
			if (curMissionDisplay != dailyMission2 && dailyMission2.completed == false)
			{
				curMissionDisplay = dailyMission2;
				GetComponent<UIManager>().SetActiveDailyMission2On();
				curMisNum = 2;
			}
			else
			{
				curMissionDisplay = null;
				GetComponent<UIManager>().SetActiveDailyAllOff();
				curMisNum = 0;
			}
		}
		
		public void SetDailyMission3Active()
		{
			if (curMissionDisplay != dailyMission3 && dailyMission3.completed == false)
			{
				curMissionDisplay = dailyMission3;
				GetComponent<UIManager>().SetActiveDailyMission3On();
				curMisNum = 3;
			}
			else
			{
				curMissionDisplay = null;
				GetComponent<UIManager>().SetActiveDailyAllOff();
				curMisNum = 0;
			}
		}
		
		
		public void UpdateKillCount(EnemyType eneType)
		{
			switch (eneType)
			{
				case EnemyType.Static:
					staticKillCount += 1;
					break;
				case EnemyType.Seeker:
					seekerKillCount += 1;
					break;
				case EnemyType.Laser:
					laserKillCount += 1;
					break;
				case EnemyType.Charger:
					chargerKillCount += 1;
					break;
				case EnemyType.Bomber:
					bomberKillCount += 1;
					break;
				case EnemyType.Spiral:
					spiralKillCount += 1;
					break;
			}
			
			// Counted on every call, including enemy types with no counter of their own above.
			totalKillCount += 1;
		}
	}
}
