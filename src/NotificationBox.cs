/*
 * Drives three modal panels: a general notice, a win/lose result and a link-or-card choice. Each
 * display method first enables the Image on this object as a backdrop, then fills in text and
 * shows its panel. NotificationIsActive reports whether any of the three is showing. The remaining
 * methods are button handlers that pass the player's choice to the local player or to the
 * facilitator session manager.
 */
using BeardedManStudios.Forge.Networking.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationBox : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private TextMeshProUGUI infoText;

    [SerializeField]
    private GameObject winLoseBox;
    [SerializeField]
    private TextMeshProUGUI winLoseTitle;
    [SerializeField]
    private TextMeshProUGUI winLoseInfo;
    [SerializeField]
    private Button exitButton;

    [SerializeField]
    private GameObject linkOrCardBox;
    [SerializeField]
    private TextMeshProUGUI linkOrCardTitle;
    [SerializeField]
    private TextMeshProUGUI linkOrCardInfo;

    public void CreateNotification(string title, string info)
    {
        GetComponent<Image>().enabled = true;
        titleText.text = title;
        infoText.text = info;
        panel.SetActive(true);
    }

    public void DisplayWinMessage(bool win)
    {
        GetComponent<Image>().enabled = true;
        // Wording depends on the game variation; for any other variation the title and info keep
        // whatever text they already had.
        if (GameData.instance.Variation == GameVariation.BUILD_OBJECTIVE)
        {
            if (win)
            {
                winLoseTitle.text = "Congratulations!";
                winLoseInfo.text = "Everyone completed their personal objective card.";

            }
            else
            {
                winLoseTitle.text = "Oh no!";
                winLoseInfo.text = "Not everyone completed their personal objective card.";
            }
        }
        else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
        {
            if (win)
            {
                winLoseTitle.text = "Congratulations!";
                winLoseInfo.text = "The customer has received the completed customer order.";

            }
            else
            {
                winLoseTitle.text = "Oh no!";
                winLoseInfo.text = "The customer didn't receive the completed customer order in time.";
            }
        }

        // Only the facilitator gets the exit button, which leads on to the stats screen through
        // FacilitatorMoveToStats.
        if (GameData.instance.Facilitator)
        {
            exitButton.gameObject.SetActive(true);
        }
        winLoseBox.SetActive(true);
    }

    public void DisplaySendLinkOrCardMessage()
    {
        GetComponent<Image>().enabled = true;

        linkOrCardTitle.text = "Link or Card?";
        linkOrCardInfo.text = "Would you like to pass a link or the Customer Order Card to this player?";

        linkOrCardBox.SetActive(true);
    }

    public bool NotificationIsActive()
    {
        // True while any of the three panels is visible.
        if(panel.activeSelf || winLoseBox.activeSelf || linkOrCardBox.activeSelf)
        {
            return true;
        }
        else { return false; }
    }

    public void FacilitatorMoveToStats()
    {
        FindObjectOfType<FacilitatorSessionManager>().RpcChangeToScene(SceneIndexes.REPORTSTATS);
    }

    public void PassLink()
    {
        // Works on the node the local player last hit; with no space for links it shows a notice
        // instead of sending the request.
        if (!ChainGameManager.Instance.Me.hitNode.HasSpaceForLinks())
        {
            // The notice goes to the first NotificationBox found in the scene, not necessarily
            // this instance.
            FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "This player has no space for links!");
        }
        else
        {
            ChainGameManager.Instance.Me.RpcRequestSendLink(ChainGameManager.Instance.Me.hitNode.NodeID());
        }

    }

    public void PassCard()
    {
        // The request is sent with the hit node's ID only when the local player's CheckMaxLinks
        // returns false; otherwise the notice is shown.
        if (ChainGameManager.Instance.Me.CheckMaxLinks())
        {
            FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "This player has no space for links!");
        }
        else
        {
            ChainGameManager.Instance.Me.RpcRequestSendCard(ChainGameManager.Instance.Me.hitNode.NodeID());
        }
    }
}
