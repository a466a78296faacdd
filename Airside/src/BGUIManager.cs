///<summary>
///This class helps the GUI of our game
///</summary>
///
using UnityEngine;
using UnityEngine.UI;




public class BGUIManager : TORBENIASingleton<BGUIManager>
{
    //These values represent the game time as well as the points per level
    public Text TimeText;
    public Canvas Canvas;
    public Text BonusText;
    public Text CoinsText;
    public Text AirportPointsText;

    //used for the end of game
    [SerializeField]
    private PointsObject _pointsPrefab;

    public GameObject EndOfGamePanel;
    public Transform SpawnPosition;

    //For the time left on screen
    private float _timeFadeTimer = 0f;


    public void CreatePointsUI(int pointsToAdd)
    {
        //This creates the points that we see on screen that appear and fly away
        PointsObject PointsPopup = Instantiate(_pointsPrefab);
        PointsPopup.transform.SetParent(Canvas.transform);
        PointsPopup.SetText(string.Format("+{0}", pointsToAdd));            //This will popup a +## at the position of the luggage that the plane catches
        PointsPopup.Init(SpawnPosition, CoinsText.transform, Color.green);
    }

    //Like the point creator but for time, the opposite, used when someone misses a luggage
    public void CreateTimeUI(float timeToLoose)
    {
        PointsObject TimePopup = Instantiate(_pointsPrefab);
        TimePopup.transform.SetParent(Canvas.transform);
        // The "0" format rounds to a whole number, so 2.6 shows as "-3".
        TimePopup.SetText(string.Format("-{0}", timeToLoose.ToString("0")));            //same as points ^^^
        TimePopup.Init(SpawnPosition, TimeText.transform, Color.red);
    }

    public void SetBonusText(string text)
    {
        BonusText.text = text;
    }

    //Set the points 
    public void SetCoinsText()
    {
        CoinsText.text = TORBENIASingleton<BGGameManager>.Instance.CurrentGamePoints.ToString("0");

        SetAPText();
    }

    //Set the Airport Points, this is the bank points
    private void SetAPText()
    {
        AirportPointsText.text = TORBENIASingleton<BGGameManager>.Instance.TotalAPEarnt.ToString("0");
    }

    public void SetTimeText(float remainingTime, float gameTime)
    {
        // Clamping keeps the display from going negative once the time runs out.
        TimeText.text = Mathf.Clamp(remainingTime, 0, int.MaxValue).ToString("0");

        //The flash of red at the end needs a countdown for the actual string itself.
        if (gameTime < 1)
        {
            TimeText.enabled = true;
        }
        else if (gameTime < 5)
        {
            _timeFadeTimer += Time.deltaTime;

            // Blink cycle is 0.6 s: visible for the first 0.3 s, hidden for the rest, then the
            // timer resets.
            if (_timeFadeTimer < 0.3f)
            {
                TimeText.enabled = true;
            }
            else
            {
                TimeText.enabled = false;
            }

            if (_timeFadeTimer > 0.6f)
            {
                _timeFadeTimer = 0f;
            }
        }
        else if (gameTime < 10)
        {
            TimeText.GetComponent<Text>().color = Color.red;
        }
    }

    //What happens at the end of the game
    public void ShowEndOfGame()
    {
        EndOfGamePanel.SetActive(true);

        TimeText.text = "0";

        // The end screen shows GamePoints, while the in-game counter shows CurrentGamePoints.
        CoinsText.text = TORBENIASingleton<BGGameManager>.Instance.GamePoints.ToString();
        AirportPointsText.text = TORBENIASingleton<BGGameManager>.Instance.TotalAPEarnt.ToString("0");
    }
}
