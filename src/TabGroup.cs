using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TabGroup : MonoBehaviour
{
    public List<TabButton> tabButtons;
    public Sprite tabIdle;
    public Sprite tabHover;
    public Sprite tabActive;
    public TabButton selectedTab;

    private GameObject customerOrderGameData;


    public TextMeshProUGUI totalMovesLabel;
    public TextMeshProUGUI totalTimeLabel;

    public GameObject customerOrderResultPrefab;

    [SerializeField] private Transform contentHolder;
    
   

    /// <summary>
    /// The sibling index decides the title: positions 0 to 3 become "Game 1" to "Game 4", and any
    /// later position becomes "All Games".
    /// </summary>
    public void Subscribe(TabButton button){
        if(tabButtons == null){
            tabButtons = new List<TabButton>();
        }
        tabButtons.Add(button);

        // Check if the current tab is one of the 4 game tabs
        if(button.transform.GetSiblingIndex() < 4){
            // Set the tab title
            button.transform.Find("Title").GetComponent<TextMeshProUGUI>().SetText("Game " + (button.transform.GetSiblingIndex() + 1));
        }else{
            // Set the tab title
            button.transform.Find("Title").GetComponent<TextMeshProUGUI>().SetText("All Games");

        }
    }

    public void OnTabEnter(TabButton button)
    {
        // The selected tab keeps its active sprite while hovered.
        if(selectedTab == null || button != selectedTab){
            button.background.sprite = tabHover;
        }
    }

     public void OnTabExit(TabButton button)
    {
        // Resets every unselected active tab to idle, not only the tab that was left.
        ResetTabs();
    }
   public void OnTabSelected(TabButton button){
       
       // selectedTab must be set before ResetTabs so that ResetTabs skips this tab, which then
       // gets the active sprite.
       selectedTab = button;
       ResetTabs();
       ResetResults();
       //Change the backgroud sprite
       button.background.sprite = tabActive;
       
       // Check if the current tab is one of the 4 game tabs
       int gameNumber = button.transform.GetSiblingIndex();
       // The sibling index is also the index into gameResults, so the first four tabs must be
       // ordered like the rounds.
       if(gameNumber < 4){
           ShowGameResults(gameNumber);
       }else{
           ShowAllGameResults();
       }
   }

    public void ResetTabs(){
        foreach(TabButton button in tabButtons){
            if(selectedTab != null && button == selectedTab){ continue;}
            //check if the button game object is disabled or enabled
            bool isActive = button.isActiveAndEnabled;
            // Inactive tabs keep whatever sprite they had.
            if(isActive){
                button.background.sprite = tabIdle;
            }
        }
    }

    public void ResetResults(){
  
        // Destroy is deferred to the end of the frame, so the old rows are still children while
        // the new rows are added.
        foreach(Transform child in contentHolder){
            Destroy(child.gameObject);
        }
    }

    public void ShowGameResults(int tab){

        GameResults gameResults = GetGameResults(tab);

        foreach (CustomerOrderPlayerCompleteNode player in gameResults.players)
        {
            //instantiate customer order result prefab
            customerOrderGameData = Instantiate(customerOrderResultPrefab, contentHolder);
            customerOrderGameData.GetComponent<ResultItem>().SetCustomerOrderData(player.name, player.linksSent, player.cardsSent);
        }

        //Show total moves and time
        totalMovesLabel.text = gameResults.totalMoves;
        totalTimeLabel.text = gameResults.totalTime;
    }

    public GameResults GetGameResults(int tab){
        // ElementAt throws if there are fewer stored results than tab + 1.
        return GameData.instance.gameResults.ElementAt(tab);
    }

    public void ShowAllGameResults(){

        List<GameResults> gameResultsList = new List<GameResults>();

        //Add all game results to a list
        foreach (GameResults gameResults in GameData.instance.gameResults)
        {
            gameResultsList.Add(gameResults);
        }

        //Initialise a new game results object
        GameResults allGameResults = new GameResults();
        allGameResults.players = new List<CustomerOrderPlayerCompleteNode>();
        // One zeroed row per player; every round's players list must have at least this many
        // entries, in the same player order.
        for(int i = 0; i < GameData.instance.customerOrderPlayerCompleteNodes.Count; i++){
            CustomerOrderPlayerCompleteNode player = new CustomerOrderPlayerCompleteNode
            {
                name = "",
                linksSent = 0,
                cardsSent = 0
            };
            allGameResults.players.Add(player);
        }

        //Add player results from all games to the total list
        foreach (GameResults gameResults in gameResultsList)
        {
            for(int i = 0; i < GameData.instance.customerOrderPlayerCompleteNodes.Count; i++){
                // The name comes from the last round; counts add up, e.g. links 3, 5, 2, 4 give
                // 14.
                allGameResults.players[i].name = gameResults.players[i].name;
                allGameResults.players[i].linksSent += gameResults.players[i].linksSent;
                allGameResults.players[i].cardsSent += gameResults.players[i].cardsSent;
            }
        }

        //Add all player performance in total
        foreach (CustomerOrderPlayerCompleteNode player in allGameResults.players)
        {
            //instantiate customer order result prefab
            customerOrderGameData = Instantiate(customerOrderResultPrefab, contentHolder);
            customerOrderGameData.GetComponent<ResultItem>().SetCustomerOrderData(player.name, player.linksSent, player.cardsSent);
        }

        //Show total moves and time
        var totalMoves = 0;
        //sum total moves of all game results
        foreach (GameResults gameResult in GameData.instance.gameResults)
        {
            // totalMoves is stored as text; null counts as 0 and non-numeric text throws.
            totalMoves += Convert.ToInt32(gameResult.totalMoves);
        }
        // Whole minutes and zero-padded Seconds, e.g. 63 minutes 7 seconds shows as 63:07.
        var totalTime = String.Format("{0}:{1}", (int)GameData.instance.customerOrderGamesTotalTime.TotalMinutes, GameData.instance.customerOrderGamesTotalTime.Seconds.ToString("00"));
        totalMovesLabel.text = Convert.ToString(totalMoves);
        totalTimeLabel.text = totalTime;
    }

}
