using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ResultsPanel : MonoBehaviour
{
    public GameObject standardResultPrefab;
    public GameObject customerOrderResultPrefab;
    [SerializeField] // Holds the content of the scrollview
    Transform contentHolder;
    public TextMeshProUGUI totalMovesLabel;
    public TextMeshProUGUI totalTimeLabel;
    public GameObject restartGameButton;

    public List<GameObject> Tabs;

    private void Start()
    {
        string moves = GameData.instance.TotalMoves.ToString();
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(GameData.instance.TotalTimeSeconds);
        // Same format as ResultItem: 3725 s shows as "62:05".
        string time = string.Format("{0}:{1}", (int)timeSpan.TotalMinutes, timeSpan.Seconds.ToString("00"));

        totalMovesLabel.text = moves;
        totalTimeLabel.text = time;

        if (GameData.instance.Variation == GameVariation.STANDARD)
        {
            foreach (PlayerCompleteNode node in GameData.instance.playerCompleteNodes)
            {
                AddResult(node.name, node.linksSent, node.completeSeconds);
            }
        }
        // Get data for customer order game variation
        else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
        {
            // Adds to a running total across games each time this panel starts.
            GameData.instance.customerOrderGamesTotalTime += timeSpan;

            List<CustomerOrderPlayerCompleteNode> players = GameData.instance.customerOrderPlayerCompleteNodes;

            // Recorded before the rows are listed. AddGameResults stores a new list, so later
            // changes to customerOrderPlayerCompleteNodes don't alter the stored game.
            AddGameResults(moves, time, players);

            foreach (CustomerOrderPlayerCompleteNode node in players)
            {
                AddCustomerOrderResult(node.name, node.linksSent, node.cardsSent);
            }

            ShowHideTabs();
        }
    }

    public void AddResult(string playerName, int linksPassed, int timeToComplete)
    {
        GameObject prefab = Instantiate(standardResultPrefab, contentHolder);

        ResultItem item = prefab.GetComponent<ResultItem>();
        item.SetData(playerName, linksPassed, timeToComplete);
    }

    // Add a result to the result list for the customer order game variation
    public void AddCustomerOrderResult(string playerName, int linksPassed, int cardsPassed)
    {
        GameObject prefab = Instantiate(customerOrderResultPrefab, contentHolder);

        ResultItem item = prefab.GetComponent<ResultItem>();
        item.SetCustomerOrderData(playerName, linksPassed, cardsPassed);
    }

    public void RestartGame()
    {
        FindObjectOfType<FacilitatorSessionManager>().RpcChangeToScene(SceneIndexes.GAME);
    }

    public void EndSession()
    {
        FindObjectOfType<FacilitatorSessionManager>().FacilitatorExitGame();
    }

    public void AddGameResults(string totalMoves, string totalTime, List<CustomerOrderPlayerCompleteNode> players)
    {
        // A struct local: every field must be assigned before it is added.
        GameResults gameResult;
        // Add moves and time to the game result, and bind it to the game data for export to CSV
        gameResult.totalMoves = totalMoves;
        gameResult.totalTime = totalTime;

        // Add each player to the list of players in each game
        List<CustomerOrderPlayerCompleteNode> tempPlayer = new List<CustomerOrderPlayerCompleteNode>();

        foreach (CustomerOrderPlayerCompleteNode player in players)
        {
            tempPlayer.Add(player);
        }
        gameResult.players = tempPlayer;

        GameData.instance.gameResults.Add(gameResult);
    }

    public void ShowHideTabs()
    {
        // Tabs must hold at least one entry per stored game. At the fourth game an extra tab, the
        // continue button, is shown and restart is hidden. ElementAt throws if Tabs is shorter.
        if (GameData.instance.gameResults != null)
        {
            // Show the appropriate tabs and info
            for (int i = 0; i < GameData.instance.gameResults.Count; i++)
            {
                Tabs.ElementAt(i).SetActive(true);

                // Show the continue button after the last tab to continue to the next screen
                if (i == 3) // HARDCODE
                {
                    Tabs.ElementAt(i + 1).SetActive(true);  // HARDCODE

                    // Hide the restart game button since we've used all 4 games
                    restartGameButton.SetActive(false);
                }
            }
        }
    }
}
