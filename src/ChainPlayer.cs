using System.Linq;
using Assets.Scripts;
using BeardedManStudios;
using BeardedManStudios.Forge.Networking;
using BeardedManStudios.Forge.Networking.Frame;
using BeardedManStudios.Forge.Networking.Generated;
using BeardedManStudios.Forge.Networking.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Networked player object. The owning instance reads input and sends requests to the server.
/// Server-side handlers pass those requests on to ChainGameManager. Non-owner copies mirror the
/// owner's node and appearance.
/// </summary>
public class ChainPlayer : ChainPlayerBehavior
{
    TMP_InputField chatInput;

    public PlayerNode myNode { get; private set; }
    public Node hitNode { get; private set; }

    // Peer References
    private ChainCard card;
    private CustomerOrderCard customerOrderCard;

    private bool init = false;


    /// <summary>
    /// A pID of 0 means no id has been assigned yet. In that case the join is only announced here
    /// and Finishinit is left to run once ids are set. The facilitator has no node, so it stops
    /// after the chat hookup.
    /// </summary>
    protected override void NetworkStart()
    {
        base.NetworkStart();

        if (networkObject.IsOwner)
        {
            chatInput = FindObjectOfType<ChatBox>().inputField;
            // The listener is added through MainThreadManager so the UI call runs on Unity's main
            // thread.
            MainThreadManager.Run(() =>
            {
                chatInput.onEndEdit.AddListener(ChatValueChanged);
            });
        }

        // Facilitator does not need to run the rest of this.
        if (GameData.instance.Facilitator)
        {
            return;
        }

        // Other Processes
        if (GameData.instance.pID == 0)
        {
            RpcRequestId();
        }
        else
        {
            Finishinit();
        }
    }

    // Called after ids are set by server
    public void Finishinit()
    {
        // Precondition: a node whose NodeID equals pID must exist. Otherwise myNode stays null and
        // the owner block below dereferences it.
        foreach (PlayerNode node in GameSceneInit.Instance.nodeList)
        {
            if (node.NodeID() == GameData.instance.pID)
            {
                myNode = node;
                // Child 0 of child 0 is the name label that SetAppearance fills in.
                myNode.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                Debug.Log($"I AM {node.NodeID()}");
                break;
            }
        }

        // Passing local references to my node
        if (networkObject.IsOwner)
        {
            // Call Remote procedure so we send everyone on screen to our appearance
            RpcSetAppearance();

            // Get Scene References
            card = FindObjectOfType<ChainCard>();

            // Assign Events to peer
            myNode.OnLinkUpdateCard += card.LinkAdded;
            // All three belt and card events pass CanAddToCard's result to SetAddVisible, so the
            // add button follows every belt change.
            myNode.OnLinkSentToCard += card.SetAddVisible;
            myNode.OnLinkSentToBelt += card.SetAddVisible;
            myNode.OnLinkRemovedFromBelt += card.SetAddVisible;

            // Request Card Assignment
            RpcRequestCardOrder();

            // customerOrderCard is only looked up in this variation. Update and
            // ShowHideCustomerOrderUI use it only behind the same check.
            if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
            {
                customerOrderCard = FindObjectOfType<CustomerOrderCard>();
                ShowHideCustomerOrderUI();
            }
        }

        // Client setup done
        init = true;
    }

    /// <summary>
    /// Destroying the network object also removes this player's copies on the other peers.
    /// </summary>
    private void OnDestroy()
    {
        networkObject.Destroy();
    }

    // Update is called once per frame
    void Update()
    {
        // Input is ignored until Finishinit has set myNode and the card references.
        if (init && networkObject.IsOwner && !GameData.instance.Facilitator)
        {
            // If card active, show graphics
            if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
            {
                /////////////////
                // Get the links and the amount of links sent in the order, and compare them with the links in the card.
                if (customerOrderCard.GetLinkCount() != ChainGameManager.Instance.customerOrderLinkCount)
                {
                    // Show the latest link added to the card and add it to the node links.
                    customerOrderCard.LinkAdded();
                    myNode.UpdateCustomerOrder();
                }
                // Runs every frame, so the card button follows card changes that arrive by RPC.
                ShowHideCustomerOrderUI();
                /////////////////
            }

            if (Input.GetMouseButtonDown(0))
            {
                // A zero direction turns the raycast into a point query at the cursor's world
                // position.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 100f);

                // Only a click on a station sends. The belt keeps empty slots; a card holder may
                // still pass the card.
                if (hit && hit.transform.CompareTag("Node") && myNode.beltLinks.Count(link => link != null) <= 0 && myNode.card == null)
                {
                    // This check comes before the open-notification test below, so it fires even
                    // while a notification is showing. It applies only when every belt slot is
                    // null and no card is held.
                    FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "You don't have any links to send!");
                    return;
                }

                // Clicks on nodes are ignored while a notification is open.
                if (hit && hit.transform.CompareTag("Node") && !FindObjectOfType<NotificationBox>().NotificationIsActive())
                {
                    hitNode = hit.transform.gameObject.GetComponent<Node>();
                    Debug.Log(hitNode.NodeID() + " Hit.");
                    // Clicking your own node does nothing.
                    if (hitNode != myNode)
                    {

                        if (GameData.instance.Variation == GameVariation.STANDARD)
                        {

                            // Connection is checked before capacity, so an unconnected full node
                            // reports the connection message.
                            if (!hitNode.IsConnectedTo(myNode))
                            {
                                FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "You aren't connected to this player.");
                                return;
                            }


                            if (!hitNode.HasSpaceForLinks())
                            {
                                FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "This player has no space for links!");
                                return;
                            }

                            // This is only a request. The server decides whether the link moves.
                            RpcRequestSendLink(hitNode.NodeID());
                        }
                        else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
                        {
                            if (!hitNode.IsConnectedTo(myNode))
                            {
                                // If not connected, but the target node is the customer, show notification of not being connected to customer.
                                if (hitNode == GameSceneInit.Instance.customer)
                                {
                                    FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "You aren't connected to the customer.");
                                    return;
                                }

                                // If not connected to another node, show notification of not being connected to that player.
                                FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "You aren't connected to this player.");
                                return;
                            }

                            // A held card can only go to the customer, and only once complete.
                            // Clicking another player shows a message and sends nothing.
                            if (myNode.card != null)
                            {
                                if (hitNode == GameSceneInit.Instance.customer)
                                {
                                    // If the card isn't complete, notify the player that they can't complete it yet.
                                    if (!myNode.IsComplete())
                                    {
                                        FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "You can only send a completed card to the customer.");
                                        return;
                                    }

                                    // The card button hides only after the server clears
                                    // myNode.card. Update calls ShowHideCustomerOrderUI again
                                    // every frame.
                                    RpcRequestSendCard(hitNode.NodeID());

                                    // Hide the card
                                    ShowHideCustomerOrderUI();
                                }
                                else
                                {
                                    FindObjectOfType<NotificationBox>().DisplaySendLinkOrCardMessage();

                                    // Hide the card
                                    ShowHideCustomerOrderUI();
                                }
                            }
                            else
                            {
                                // If the target node has no space for links, show the notification.
                                if (!hitNode.HasSpaceForLinks())
                                {
                                    FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "This player has no space for links!");
                                    return;
                                }

                                // If the target node has a card and the node has no space for links, show the notification.
                                if (hitNode.card != null && CheckMaxLinks())
                                {
                                    FindObjectOfType<NotificationBox>().CreateNotification("Oops!", "This player has no space for links!");
                                    return;
                                }

                                RpcRequestSendLink(hitNode.NodeID());
                            }
                        }
                    }
                }
            }
        }
    }


    public void RpcRequestSendLink(int nodeID)
    {
        if (networkObject.IsOwner)
        {
            // Argument order is sender, then target. RequestSendLink reads them in that order.
            networkObject.SendRpc(RPC_REQUEST_SEND_LINK, Receivers.Server, myNode.NodeID(), nodeID);
        }
    }

    public override void RequestSendLink(RpcArgs args)
    {
        if (!networkObject.IsServer)
        {
            return;
        }
        // Reads must follow the SendRpc argument order.
        int senderID = args.GetNext<int>();
        int nodeID = args.GetNext<int>();
        ChainGameManager.Instance.RpcSendLink(senderID, nodeID);
    }

    public void RpcRequestAddToCard()
    {
        if (networkObject.IsOwner)
        {
            networkObject.SendRpc(RPC_REQUEST_ADD_TO_CARD, Receivers.Server, myNode.NodeID());
        }
    }

    public override void RequestAddToCard(RpcArgs args)
    {
        // The argument is read on every receiver, but only the server acts on it.
        int playerID = args.GetNext<int>();
        if (networkObject.IsServer)
        {
            ChainGameManager.Instance.RpcAddToCard(playerID);
        }
    }

    public void RpcRequestCardOrder()
    {
        if (networkObject.IsOwner)
        {
            networkObject.SendRpc(RPC_REQUEST_CARD_ORDER, Receivers.Server, myNode.NodeID());
        }
    }

    public override void RequestCardOrder(RpcArgs args)
    {
        if (!networkObject.IsServer)
        {
            return;
        }
        int nodeID = args.GetNext<int>();
        ChainType[] cards = ChainGameManager.Instance.GetCardOrder(nodeID);
        // AllBuffered lets late joiners receive it. Every copy gets every player's order, and
        // SetCardOrder applies it only on the owner. GetCardOrder must return at least four
        // entries.
        networkObject.SendRpc(RPC_SET_CARD_ORDER, Receivers.AllBuffered, (int)cards[0], (int)cards[1], (int)cards[2], (int)cards[3]);
    }

    public void RpcSetCardOrder()
    {

    }

    public override void SetCardOrder(RpcArgs args)
    {
        if (!networkObject.IsOwner)
        {
            return;
        }

        // Array elements are evaluated left to right, so cards[0..3] keep the sent order.
        ChainType[] cards = new ChainType[] { (ChainType)args.GetNext<int>(), (ChainType)args.GetNext<int>(), (ChainType)args.GetNext<int>(), (ChainType)args.GetNext<int>() };
        Debug.Log($"Setting card order");
        myNode.SetCardOrder(cards);
        card.SetLinks(cards);
        // Runs after the order is set, so visibility reflects the new order.
        card.SetAddVisible(myNode.CanAddToCard());
    }

    // Join Code
    // This is so late players don't get messed up settings
    private void RpcRequestId()
    {
        if (networkObject.IsOwner)
        {
            // Every peer receives this, but only the facilitator acts, registering the id as a
            // late player.
            networkObject.SendRpc(RPC_REQUEST_I_D, Receivers.All, networkObject.MyPlayerId);
        }
    }

    public override void RequestID(RpcArgs args)
    {
        // Read as uint to match the type of MyPlayerId.
        uint nodeId = args.GetNext<uint>();
        if (GameData.instance.Facilitator)
        {
            FindObjectOfType<FacilitatorSessionManager>().PlayerJoined(nodeId, "latePlayer");
        }
    }

    private void RpcSetAppearance()
    {
        if (!networkObject.IsOwner)
        {
            return;
        }

        string avatarData = GameData.instance.playerCustomizations;
        if (string.IsNullOrEmpty(avatarData))
        {
            // Fallback so receivers never get an empty appearance string.
            avatarData = "0000000";
        }

        // AllBuffered so players who join later still get this appearance.
        networkObject.SendRpc(RPC_SET_APPEARANCE, Receivers.AllBuffered, myNode.NodeID(), avatarData, GameData.instance.playerName);
    }

    public override void SetAppearance(RpcArgs args)
    {
        int nodeID = args.GetNext<int>();
        string avatarData = args.GetNext<string>();
        string playerName = args.GetNext<string>();
        Debug.Log("Recieved player " + networkObject.Owner.NetworkId + "'s appearance setting: " + avatarData);
        // Applied on every receiver, the owner included.
        GameSceneInit.Instance.GetNodeByID(nodeID).Visualizer.SetAppearance(avatarData);

        // Non-owner copies rebind myNode to the sender's node. Finishinit matched the local pID,
        // which is this machine's player, not this copy's owner.
        if (!networkObject.IsOwner)
        {
            myNode = GameSceneInit.Instance.GetNodeByID(nodeID) as PlayerNode;
            myNode.AssignedPlayerName = playerName;
            myNode.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
            myNode.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = playerName;
            if (GameData.instance.Facilitator)
            {
                // nodeID is 1-based here: node 1 maps to index 0.
                PlayerProfile tempPlayerprofile = GameData.instance.FacilitatorPlayerList[nodeID - 1];
                GameData.instance.FacilitatorPlayerList[nodeID - 1] = tempPlayerprofile;

            }
        }
    }

    public void ChatValueChanged(string currentMessage)
    {
        // Empty and whitespace-only input is not sent.
        if (!string.IsNullOrEmpty(currentMessage) && currentMessage.Trim().Length > 0)
        {
            // All CR and LF characters are removed so the message stays on one line.
            string sendMessage = currentMessage.Replace("\r", string.Empty).Replace("\n", string.Empty);
            RpcSendMessage(sendMessage);
            chatInput.text = string.Empty;
        }
    }

    public void RpcSendMessage(string message)
    {
        string playerName = GameData.instance.playerName;
        ChatType type = ChatType.USER;
        if (networkObject.IsServer)
        {
            playerName = "[SERVER]";
            type = ChatType.SERVER;
        }
        // Checked after the server case, so the facilitator label wins when both apply.
        if (GameData.instance.Facilitator)
        {
            playerName = "Facilitator";
            type = ChatType.FACILITATOR;

        }
        // Receivers.All includes the sender, so its own chat shows the message through
        // SendMessage.
        networkObject.SendRpc(RPC_SEND_MESSAGE, Receivers.All, playerName, message, (int)type);
    }

    public override void SendMessage(RpcArgs args)
    {
        string senderName = args.GetNext<string>();
        string rawMessage = args.GetNext<string>();
        ChatType type = (ChatType)args.GetNext<int>();
        FindObjectOfType<ChatBox>().CreateMessage(senderName, rawMessage, type);
    }

    public void RpcRequestSendCard(int nodeID)
    {
        if (networkObject.IsOwner)
        {
            networkObject.SendRpc(RPC_REQUEST_SEND_CARD, Receivers.Server, myNode.NodeID(), nodeID);
        }
    }

    public override void RequestSendCard(RpcArgs args)
    {
        if (!networkObject.IsServer)
        {
            return;
        }
        int senderID = args.GetNext<int>();
        int nodeID = args.GetNext<int>();
        Debug.Log("Sender Node: " + senderID);
        Debug.Log("Target Node: " + nodeID);
        ChainGameManager.Instance.RpcSendCard(senderID, nodeID);
    }

    // Information Hiding

    // Shows and/or hides the customer order UI
    private void ShowHideCustomerOrderUI()
    {
        // Does nothing outside the customer order variation.
        if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
        {
            if (myNode.card != null)
            {
                customerOrderCard.cardButton.SetActive(true);
                customerOrderCard.SetAddVisible(myNode.CanAddToCard());
            }
            else
            {
                customerOrderCard.cardButton.SetActive(false);
            }
        }
    }

    // This bool is used to know whether the player node can receive the items.
    public bool CheckMaxLinks()
    {
        // hitNode must already be set, as Update does before calling this. The count is the
        // customer card's links plus the target's non-null belt slots. The threshold 4 matches
        // Node's MAXLINKCOUNT. Example: 2 customer links plus 2 belt links gives 4. That returns
        // true when the target holds a card and false when it doesn't, since the no-card case
        // needs more than 4.
        int linksCount = 0;

        // Check if the customer has links in their card and if the count is greater than 0
        if (ChainGameManager.Instance.customerOrderCardLinks != null)
        {
            linksCount = ChainGameManager.Instance.customerOrderCardLinks.Count;
        }

        // Check how many links the target node has.
        for (int i = 0; i < hitNode.beltLinks.Count; i++)
        {
            if (hitNode.beltLinks[i] != null)
            {
                linksCount += 1;
            }
        }

        // If the links count pluss the customer links are larger than 4 and the target node doesn't have a card, return true.
        if (linksCount > 4 && hitNode.card == null)
        {
            return true;
        }

        // Or if the links count is over or equal to 4 and the target NODE has a card, return true.
        if (linksCount >= 4 && hitNode.card != null)
        {
            return true;
        }

        return false;
    }
}
