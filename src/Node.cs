using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.SocialPlatforms;

// Ignore warning CS1591 (missing XML comments)
#pragma warning disable CS1591

[RequireComponent(typeof(BeltLinks))]
public abstract class Node : MonoBehaviour
{
    // Variables
    [SerializeField]
    private int nodeID;
    /// <summary>
    /// beltLinks is a fixed set of slots, with null marking an empty one. AddLink fills the lowest
    /// empty slot, RemoveLink takes the highest filled one, and neither changes the list's size.
    /// </summary>
    public List<ChainLink> beltLinks;
    public List<ChainLink> cardLinks;
    public CustomerOrder card;

    public GameObject arrow;
    public CustomizationVisualizer Visualizer;

    public delegate void ChainLinkEvent();
    public ChainLinkEvent OnLinkUpdateCard;

    public delegate void ChainLinkCheck(bool availableToAdd);
    public ChainLinkCheck OnLinkSentToBelt;
    public ChainLinkCheck OnLinkRemovedFromBelt;
    public ChainLinkCheck OnLinkSentToCard;

    /// <summary>
    /// Must equal the number of non-null beltLinks. HasSpaceForLinks trusts this counter instead of
    /// scanning.
    /// </summary>
    private int linkCounter = 0;
    private BeltLinks belt;

    [SerializeField]
    public ChainType[] cardOrder;
    public string AssignedPlayerName = "";

    // Link Storage max
    private const int MAXLINKCOUNT = 4;

    // Metrics
    public int LinkMoves;
    public int CardMoves;
    public int completeSeconds;

    public int NodeID() { return nodeID; }

    //Properties
    public int LinkCounter { get { return linkCounter; } set { linkCounter = value; } }
    public bool CompleteFlag { get; private set; }

    // Start is called before the first frame update
    void Start()
    {
        belt = GetComponent<BeltLinks>();
        Visualizer = GetComponentInChildren<CustomizationVisualizer>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public bool IsConnectedTo(Node otherNode)
    {
        return GetComponentInParent<Connections>().isConnected(this, otherNode);
    }

    // Simple Search to see if there is space for links. Used to right effect (negative or not)
    public bool HasSpaceForLinks()
    {
        // With MAXLINKCOUNT 4, a counter of 4 or more means full.
        if (linkCounter >= MAXLINKCOUNT)
        {
            Debug.Log("Max number of links reached.");
            return false;
        }
        return true;
    }

    // Sets cardOrder to an array of ChainTypes
    public void SetCardOrder(ChainType[] cards)
    {
        cardOrder = cards;
    }

    // Checks whether next card link can be added.
    public bool CanAddToCard()
    {
        // Uses the highest filled belt slot, the same link RemoveLink would hand out. The card
        // fills from index 0 upward. If its highest filled slot is k, slot 3 means full, otherwise
        // cardOrder[k + 1] must match. An empty card compares against cardOrder[0]. Example: with
        // slots 0 and 1 filled, the top belt link must equal cardOrder[2]. cardLinks and cardOrder
        // need four entries.
        for (int i = beltLinks.Count - 1; i >= 0; i--)
        {
            if (beltLinks[i] != null)
            {
                // Get the type of the next link to add to the card.
                ChainType nextLinkType = beltLinks[i].GetChainType();

                // Loop through the card. Find the first available slot.
                for (int k = cardLinks.Count - 1; k >= 0; k--)
                {
                    // If we're dealing with a valid slot,
                    if (cardLinks[k] != null)
                    {
                        // If the first available slot is the last index, we can't add to the card.
                        if (k == 3)
                        {
                            return false;
                        }

                        // Check if the next card link will match the desired card order.
                        // If it matches, the card isn't full, so we can return true.
                        // If it doesn't, we can't add anything else to the card.
                        return cardOrder[k + 1] == nextLinkType;
                    }
                }

                // If we haven't reached any links in the card and our type matches the first slot, we can add.
                return cardOrder[0] == nextLinkType;
            }
        }

        // If we don't have any links, we obviously can't add them.
        return false;
    }

    // Remove a Link from the arraylist and return it.
    public ChainLink RemoveLink()
    {
        // Returns null on an empty belt, and no event fires.
        for (int i = beltLinks.Count - 1; i >= 0; i--)
        {
            if (beltLinks[i] != null)
            {
                ChainLink linkToSend = beltLinks[i];
                beltLinks[i] = null;
                linkCounter--;
                if (OnLinkRemovedFromBelt is not null)
                {
                    // Fired after the slot is cleared, so CanAddToCard sees the new top link.
                    OnLinkRemovedFromBelt(CanAddToCard());
                }
                return linkToSend;
            }
        }

        return null;
    }

    // Adds a link to the arraylist
    public void AddLink(ChainLink link)
    {
        if (link == null)
        {
            Debug.Log("No link sent.");
            return;
        }

        // With no empty slot, the link is dropped and linkCounter is unchanged.
        for (int i = 0; i < beltLinks.Count; i++)
        {
            if (beltLinks[i] == null)
            {
                beltLinks[i] = link;
                linkCounter++;
                link.transform.position = belt.GetLinkPosition(i);

                if (OnLinkSentToBelt is not null)
                {
                    OnLinkSentToBelt(CanAddToCard());
                }

                return;
            }
        }
    }

    // Marks a completed node as complete and calculates some metrics
    public bool IsComplete()
    {
        // The standard variation also requires an empty belt. The customer order variation checks
        // only the card.
        if (GameData.instance.Variation == GameVariation.STANDARD)
        {
            foreach (ChainLink item in beltLinks)
            {
                // If there is an item in a chain
                if (item != null)
                {
                    return false;
                }
            }
        }

        // Loop through the card,
        for (int i = 0; i < MAXLINKCOUNT; i++)
        {
            // An empty slot matches only where cardOrder holds ChainType.NULL.
            ChainType linkType = ChainType.NULL;

            // If our chain link is valid,
            if (cardLinks[i] != null)
            {
                linkType = cardLinks[i].GetChainType();
            }

            // Check the card types against our card order. Return false if they don't match
            if (linkType != cardOrder[i])
            {
                return false;
            }
        }

        // Only set here and never cleared in this class.
        CompleteFlag = true;
        return true;
    }

    // The logic to complete a player node
    public void NodeComplete()
    {
        if (GameData.instance.Variation == GameVariation.STANDARD)
            GetComponentInParent<Connections>().NodeComplete(this);

        // An unnamed node is recorded as "Me".
        if (AssignedPlayerName == "")
        {
            AssignedPlayerName = "Me";
        }

        if (GameData.instance.Variation == GameVariation.STANDARD)
        {
            PlayerCompleteNode newComplete;
            newComplete.name = AssignedPlayerName;
            newComplete.linksSent = LinkMoves;
            newComplete.completeSeconds = completeSeconds;

            GameData.instance.playerCompleteNodes.Add(newComplete);
        }
        else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
        {
            CustomerOrderPlayerCompleteNode newComplete = new CustomerOrderPlayerCompleteNode();
            newComplete.name = AssignedPlayerName;
            newComplete.linksSent = LinkMoves;
            newComplete.cardsSent = CardMoves;

            GameData.instance.customerOrderPlayerCompleteNodes.Add(newComplete);
        }
    }

    // Adds a card to the node
    public void AddCard(CustomerOrder order)
    {
        if (order == null)
        {
            Debug.Log("No card sent.");
            return;
        }

        card = order;
    }

    // Removes a card to the node
    public CustomerOrder RemoveCard()
    {
        // Returns null when no card is held. The card is always cleared.
        CustomerOrder cardToSend = null;

        if (card != null)
        {
            cardToSend = card;
        }

        card = null;

        return cardToSend;
    }
}
