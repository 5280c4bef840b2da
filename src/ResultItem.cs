/*
 * Fills one row of the results list with a player's name and stats, in one of two layouts. SetData
 * fills the time line for the standard game, and SetCustomerOrderData fills the cards line for the
 * customer order game.
 */
using TMPro;
using UnityEngine;

public class ResultItem : MonoBehaviour
{
    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI linksLabel;
    public TextMeshProUGUI cardsLabel;
    public TextMeshProUGUI timeLabel;

    // Set the name, move counter, and time the player took to finish
    public void SetData(string playerName, int linksPassed, int timeToComplete)
    {
        nameLabel.text = playerName;
        linksLabel.text = string.Format("{0} links passed", linksPassed);
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(timeToComplete);
        // The minutes are the whole minutes and the seconds are padded to two digits. For example,
        // 125 seconds gives TotalMinutes of about 2.08, cast to 2, and Seconds of 5, written as
        // "05", so the label reads "Card completed in 2:05".
        timeLabel.text = string.Format("Card completed in {0}:{1}", (int)timeSpan.TotalMinutes, timeSpan.Seconds.ToString("00"));
    }

    public void SetCustomerOrderData(string playerName, int linksPassed, int cardsPassed)
    {
        nameLabel.text = playerName;
        linksLabel.text = string.Format("{0} links passed", linksPassed);
        cardsLabel.text = string.Format("Card passed {0} times", cardsPassed);
    }
}
