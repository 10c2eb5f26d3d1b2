/*
 * Keeps the run's score, the combo multiplier and the HUD text for score, high score, ship count
 * and health. Hits passed to IncrementScore are multiplied by the current multiplier and shown as
 * floating text. Every call copies the total to the player and redraws the stats panel.
 * IncrementMultiplier opens a 5 second combo window that Update counts down, and when it runs out
 * the multiplier and combo go back to their start values.
 */
using UnityEngine;
using TMPro;
using NorriRo;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour
{
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI highScoreText;
    public Text multiplierText;
    public GameObject floatingText;
    public Transform playerPos;
    public TextMeshProUGUI[] shipCountText;

    PlayerBase player;

    [SerializeField]
    private int score;
    private string newScoreString;
    [SerializeField]
    private int scoreMuliplier = 1;
    [SerializeField]
    private int maxScoreMultiplier = 3;
    [SerializeField]
    private int comboTracker;
    [SerializeField]
    private float comboTrackerTimer;
    public GameObject statsUI;
    Color baseColor;

    int numLength = 7;

    void Start()
    {
        scoreText.text = "0";

        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
        int highScore = ImmortalGameManager.GetHighScore();
        int length = numLength - highScore.ToString().Length;
        newScoreString = "0";

        for (int i = 0; i < shipCountText.Length; i++)
        {
            // Shows the stored owned count, which includes the starting ship, as UpdateShipCount
            // does.
            shipCountText[i].text = "" + player.ownedShipsInfo.ownedShipCount + "/" + player.ownedShipsInfo.totalShipCount;
        }
        SetHighScore();
    }

    // Update is called once per frame
    void Update()
    {
        // The timer only counts down while a combo is running. Once it reaches zero the combo and
        // multiplier are reset.
        if(comboTracker >= 1)
        {
            comboTrackerTimer -= Time.deltaTime;
            if(comboTrackerTimer <= 0)
            {
                ResetComboTracker();
            }
        }
    }

    public void IncrementScore(int scoreValue, bool hit)
    {
        int total = scoreValue;

        // Only hits are multiplied and shown as floating text. With a multiplier of 3, a hit worth
        // 10 adds 30, and a non-hit worth 10 adds just 10.
        if(hit)
        {
            total *= scoreMuliplier;
            DisplayFloatingText(total.ToString());
        }
        
        score += total;

        // The player's score is overwritten with the running total rather than added to.
        player.score = score;

        UpdateStats();
    }

    public void IncrementScore(int scoreValue, Vector3 pos, bool hit)
    {
        int total = scoreValue;

        if (hit)
        {
            total *= scoreMuliplier;
            DisplayFloatingText(total.ToString(), pos);
        }

        score += total;

        player.score = score;

        baseColor = statsUI.GetComponent<Image>().color;


        UpdateStats();

    }

    /// <summary>
    /// Each call restarts the 5 second combo window. The combo count keeps rising, but the
    /// multiplier stops at maxScoreMultiplier.
    /// </summary>
    public void IncrementMultiplier()
    {
        comboTracker++;
        comboTrackerTimer = 5f;
        DisplayComboText();

        if (scoreMuliplier >= maxScoreMultiplier)
            return;

        scoreMuliplier++;
    }

    public void ResetComboTracker()
    {
        scoreMuliplier = 1;
        comboTracker = 0;
    }

    public Transform SetPlayerPos(Transform currentPos)
    {
        playerPos = currentPos;
        return playerPos;
    }

    public void DisplayFloatingText(string textValue, Vector3 pos)
    {
        // Floating text spawns tilted 45 degrees about the x axis. The position-less overload
        // spawns it at the player's position instead.
        GameObject text = Instantiate(floatingText, pos, Quaternion.Euler(45, 0, 0));
        text.GetComponentInChildren<TextMeshProUGUI>().text = textValue;
    }

    public void DisplayFloatingText(string textValue)
    {
        GameObject text = Instantiate(floatingText, player.transform.position, Quaternion.Euler(45, 0, 0));
        text.GetComponentInChildren<TextMeshProUGUI>().text = textValue;
    }

    private void DisplayScore()
    {
        int length = numLength - score.ToString().Length;

        newScoreString = null;
        // Adding a string to null gives just that string, so the label shows the plain score, such
        // as "1250".
        newScoreString += "" + score;

        scoreText.text = newScoreString;
    }

    private void DisplayComboText()
    {
        string textValue = "Combo \nx" + comboTracker;
        DisplayFloatingText(textValue);
    }

    public int GetScore()
    {
        return score;
    }

    public void SetScore(int value)
    {
        score = value;
    }

    public void SetHighScore()
    {
        int highScore = ImmortalGameManager.GetHighScore();
        int length = numLength - highScore.ToString().Length;
        newScoreString = string.Empty;

        // newScoreString is empty here, so the label shows just the stored high score.
        highScoreText.text = string.Empty + newScoreString + highScore;
    }

    public void UpdateShipCount()
    {
        for (int i = 0; i < shipCountText.Length; i++)
        {
            shipCountText[i].text = "" + player.ownedShipsInfo.ownedShipCount + "/" + player.ownedShipsInfo.totalShipCount;
        }
    }

    public void UpdateStats()
    {
        DisplayScore();

        // Each child of stats panel child 2 is one health pip. All are turned off, then the first
        // player.health are turned back on. With health 2 and five pips, pips 0 and 1 show; zero
        // or negative health hides them all.
        for (int i = 0; i < statsUI.transform.GetChild(2).childCount; i++)
        {
            statsUI.transform.GetChild(2).GetChild(i).gameObject.SetActive(false);

            if (i < player.health)
                statsUI.transform.GetChild(2).GetChild(i).gameObject.SetActive(true);
        }
    }

    public void NewHighScore()
    {
        // Shows the high score text's second child before refreshing the number.
        highScoreText.transform.GetChild(1).gameObject.SetActive(true);

        SetHighScore();
    }

}
