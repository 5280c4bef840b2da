/*
 * Runs one networked supply-chain round. The server broadcasts the session settings, every peer
 * applies them, and the server then deals chain links to the player stations along with the card
 * order each station works toward. The Rpc* methods check requests on the server and rebroadcast
 * them as buffered RPCs, and the override handlers (SendLink, AddToCard, SendCard, NodeComplete)
 * apply the same change on every peer. The owner of the network object drives the countdown and
 * mirrors it into networkObject.timer for the other peers. CheckWinConditions, acting only on the
 * server, ends the round when every station is complete or after time runs out, and passes the
 * result to the facilitator session manager.
 */
using Assets.Scripts;
using BeardedManStudios.Forge.Networking;
using BeardedManStudios.Forge.Networking.Generated;
using BeardedManStudios.Forge.Networking.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChainGameManager : ChainGameManagerBehavior
{
    /// <summary>
    /// Single shared instance; Start keeps the first one and destroys the component on any later
    /// copy.
    /// </summary>
    public static ChainGameManager Instance;

    private Timer timer;

    public delegate void TimerUpdate(double time);
    /// <summary>
    /// Raised each frame on peers that do not own the network object, with the synced seconds
    /// remaining.
    /// </summary>
    public TimerUpdate OnTimerUpdate;

    public ChainPlayer Me { get; private set; }
    public CustomerOrder Order { get; private set; }

    Vector3 graveyard;

    /// <summary>
    /// Incremented on every peer each time a card addition happens in the customer order variation.
    /// </summary>
    public int customerOrderLinkCount = 0;
    public ChainLink customerOrderLinkAdded;
    /// <summary>
    /// Links on the customer order card; SendCard copies them into every station that holds a card,
    /// so this list must be set and no longer than each station's cardLinks.
    /// </summary>
    public List<ChainLink> customerOrderCardLinks;

    /// <summary>
    /// Cleared when the timer runs out or the round is won; CheckWinConditions reads it to tell a
    /// timeout apart from a round still in progress.
    /// </summary>
    public bool playing = true;
    /// <summary>
    /// CheckWinConditions returns early once this is set, so it reports a result at most once.
    /// </summary>
    bool finished = false;
    /// <summary>
    /// Total link and card transfers this round, counted on every peer and sent with the final
    /// result.
    /// </summary>
    int moves = 0;

    void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroy(this) removes only this component, not its GameObject, and the return skips
            // the setup below.
            Destroy(this);
            return;
        }

        timer = FindObjectOfType<Timer>();
        // Completion lists left from a previous round are emptied before this one starts.
        GameData.instance.playerCompleteNodes.Clear();
        GameData.instance.customerOrderPlayerCompleteNodes.Clear();
    }

    /// <summary>
    /// Tears down the networked object along with this component.
    /// </summary>
    private void OnDestroy()
    {
        networkObject.Destroy();
    }

    void Update()
    {
        // Start's lookup can come back null, so it is retried every frame until a Timer is found.
        if (timer == null)
        {
            timer = FindObjectOfType<Timer>();
        }
        if (playing)
        {
            // Only the owner counts down; the other peers display the value it writes to
            // networkObject.timer.
            if (networkObject.IsOwner)
            {
                if (timer.TimerSeconds <= 0)
                {
                    timer.TimerRunning = false;
                    playing = false;
                    // The standard game checks below every frame; the customer order game ends here.
                    if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
                        CheckWinConditions();
                }
                networkObject.timer = timer.TimerSeconds;
            }
            else
            {
                OnTimerUpdate?.Invoke(networkObject.timer);
            }
        }

        // Runs every frame on every peer, but CheckWinConditions returns at once except on the
        // server, until the game has finished.
        if (GameData.instance.Variation == GameVariation.STANDARD)
            CheckWinConditions();
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        // Only the server broadcasts the settings; AllBuffered means clients that connect later
        // still receive them.
        if (networkObject.IsServer)
            RpcSetupGame();
    }

    void RpcSetupGame()
    {
        if (networkObject.IsServer)
        {
            // The argument order here must match the GetNext reads in SetupGame, and enums are
            // sent as ints.
            networkObject.SendRpc(RPC_SETUP_GAME, Receivers.AllBuffered,
                                    GameData.instance.PlayerCount, GameData.instance.GuestsInAudio, GameData.instance.AvatarCustomization, (int)GameData.instance.Difficulty, (int)GameData.instance.Environment, GameData.instance.SessionMinutes, (int)GameData.instance.Variation);
        }
    }

    /// <summary>
    /// Runs on every peer, including the server, and reads the arguments back in the order
    /// RpcSetupGame sent them.
    /// </summary>
    public override void SetupGame(RpcArgs args)
    {
        int playerCount = args.GetNext<int>();
        bool guestsInAudio = args.GetNext<bool>();
        bool avatarCustomization = args.GetNext<bool>();
        GameDifficulty difficulty = (GameDifficulty)args.GetNext<int>();
        GameEnvironment environment = (GameEnvironment)args.GetNext<int>();
        int sessionMinutes = args.GetNext<int>();
        GameVariation variation = (GameVariation)args.GetNext<int>();

        GameData.instance.SetData(playerCount, guestsInAudio, avatarCustomization, difficulty, environment, sessionMinutes, variation);
        FindObjectOfType<BackgroundChanger>().ChangeEnvironment(environment);
        if (networkObject.IsServer)
        {
            // The server spawns a player of its own only when it is the facilitator; every client
            // always spawns one.
            if (GameData.instance.Facilitator)
            {
                Me = NetworkManager.Instance.InstantiateChainPlayer();
            }

            // Only the server deals links and cards; clients receive the results through the link
            // and node RPCs.
            if (GameData.instance.Variation == GameVariation.STANDARD)
                StartCoroutine(GenerateStandardLinks());
            else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
            {
                Order = NetworkManager.Instance.InstantiateCustomerOrder();
                StartCoroutine(GenerateCustomerOrderLinks());
            }
        }
        else
        {
            Me = NetworkManager.Instance.InstantiateChainPlayer();
        }
    }

    /// <summary>
    /// Deals links so that, summed over all stations, the cards ask for exactly the link types
    /// created. With n stations it makes 3n links plus an extra count e, where e = (n/3)*2 when n
    /// divides by 3 and (n/3)*2+1 otherwise. e stations get four-link cards and the rest get
    /// three-link cards, which uses 4e + 3(n-e) = 3n + e entries, the whole pool. Example: n = 4
    /// gives e = 3, 15 links, three four-link cards and one three-link card.
    /// </summary>
    IEnumerator GenerateStandardLinks()
    {
        graveyard = GameObject.FindGameObjectWithTag("ChainGraveyard").gameObject.transform.position;
        int linkCount = GameSceneInit.Instance.nodeList.Length * 3;
        if (GameSceneInit.Instance.nodeList.Length % 3 == 0)
        {
            linkCount += (GameSceneInit.Instance.nodeList.Length / 3) * 2;
        }
        else
        {
            linkCount += (GameSceneInit.Instance.nodeList.Length / 3) * 2 + 1;
        }

        List<int> linksToMake = new List<int>();
        for (int i = 0; i < linkCount; i++)
        {
            // Random.Range with ints excludes the upper bound, so each type is 0 to 3.
            linksToMake.Add(Random.Range(0, 4));
        }

        // Cards draw from a copy, so linksToMake keeps the order used for instantiation and
        // assignment.
        List<int> cardPool = new List<int>(linksToMake);
        List<ChainType[]> cardsToMake = new List<ChainType[]>();

        int fourLinkCount = 0;
        if (GameSceneInit.Instance.nodeList.Length % 3 == 0)
        {
            fourLinkCount = (GameSceneInit.Instance.nodeList.Length / 3) * 2;
        }
        else
        {
            fourLinkCount = (GameSceneInit.Instance.nodeList.Length / 3) * 2 + 1;
        }
        for (int i = 0; i < fourLinkCount; i++)
        {
            ChainType[] card = new ChainType[] { ChainType.NULL, ChainType.NULL, ChainType.NULL, ChainType.NULL };
            for (int j = 0; j < 4; j++)
            {
                int index = Random.Range(0, cardPool.Count);
                card[j] = (ChainType)cardPool[index];
                cardPool.RemoveAt(index);
            }
            cardsToMake.Add(card);
        }

        for (int i = 0; i < GameSceneInit.Instance.nodeList.Length - fourLinkCount; i++)
        {
            // Three-link cards leave the fourth slot as NULL.
            ChainType[] card = new ChainType[] { ChainType.NULL, ChainType.NULL, ChainType.NULL, ChainType.NULL };
            for (int j = 0; j < 3; j++)
            {
                int index = Random.Range(0, cardPool.Count);
                card[j] = (ChainType)cardPool[index];
                cardPool.RemoveAt(index);
            }
            cardsToMake.Add(card);
        }

        // Cards go to stations in random order, and each card is used once.
        foreach (PlayerNode node in GameSceneInit.Instance.nodeList)
        {
            int index = Random.Range(0, cardsToMake.Count);
            node.SetCardOrder(cardsToMake[index]);
            cardsToMake.RemoveAt(index);
        }

        List<ChainLink> networkedLinks = new List<ChainLink>();
        foreach(int type in linksToMake)
        {
            // Every link starts at the graveyard position.
            networkedLinks.Add(NetworkManager.Instance.InstantiateChainLink(type, graveyard));
        }

        // Assignment begins only after a five-second wait, and each link then follows 0.3 seconds
        // after the previous one.
        yield return new WaitForSeconds(5);

        // Station i in nodeList has node ID i + 1 and gets the links at indexes 3i to 3i+2, so
        // every station starts with three.
        for (int i = 0; i < GameSceneInit.Instance.nodeList.Length; i++)
        {
            networkedLinks[i * 3].RpcAssignToNode(i + 1);
            yield return new WaitForSeconds(0.3f);
            networkedLinks[i * 3 + 1].RpcAssignToNode(i + 1);
            yield return new WaitForSeconds(0.3f);
            networkedLinks[i * 3 + 2].RpcAssignToNode(i + 1);
            yield return new WaitForSeconds(0.3f);
        }

        // The e surplus links go to random stations, re-rolling until HasSpaceForLinks is true.
        for (int i = GameSceneInit.Instance.nodeList.Length * 3; i < linkCount; i++)
        {
            int index = 0;
            bool found = false;
            while (!found)
            {
                index = Random.Range(0, GameSceneInit.Instance.nodeList.Length);
                if (GameSceneInit.Instance.nodeList[index].HasSpaceForLinks())
                {
                    found = true;
                }
            }
            networkedLinks[i].RpcAssignToNode(index + 1);
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// In the customer order variation, the station connected to the customer is the supplier and
    /// gets no links, and every station shares one four-link card drawn from the created pool.
    /// Counts use m, the number of stations other than the supplier, with the same 3m plus e rule
    /// as the standard deal. Example: m = 3 gives 11 links, with indexes 0 to 8 dealt in blocks and
    /// 9 and 10 as surplus.
    /// </summary>
    IEnumerator GenerateCustomerOrderLinks()
    {
        var playerListMinusSupplier = new List<PlayerNode>();
        int supplierID = 0;

        foreach(PlayerNode node in GameSceneInit.Instance.nodeList)
        {
            if (!node.IsConnectedToCustomer())
            {
                playerListMinusSupplier.Add(node);
            }
            else
            {
                // If several stations touch the customer, the last one wins; if none do,
                // supplierID stays 0, which matches no ID, so no station is skipped.
                supplierID = node.NodeID();
            }
        }

        graveyard = GameObject.FindGameObjectWithTag("ChainGraveyard").gameObject.transform.position;
        // Counts are based on stations other than the supplier.
        int linkCount = playerListMinusSupplier.Count * 3;
        if (playerListMinusSupplier.Count % 3 == 0)
        {
            linkCount += (playerListMinusSupplier.Count / 3) * 2;
        }
        else
        {
            linkCount += (playerListMinusSupplier.Count / 3) * 2 + 1;
        }

        List<int> linksToMake = new List<int>();
        for (int i = 0; i < linkCount; i++)
        {
            linksToMake.Add(Random.Range(0, 4));
        }

        List<int> cardPool = new List<int>(linksToMake);

        ChainType[] customerOrderCard = new ChainType[] { ChainType.NULL, ChainType.NULL, ChainType.NULL, ChainType.NULL };
        for (int j = 0; j < 4; j++)
        {
            int index = Random.Range(0, cardPool.Count);
            customerOrderCard[j] = (ChainType)cardPool[index];
            cardPool.RemoveAt(index);
        }

        foreach (PlayerNode node in GameSceneInit.Instance.nodeList)
        {
            // The same array is passed to every station.
            node.SetCardOrder(customerOrderCard);
        }

        List<ChainLink> networkedLinks = new List<ChainLink>();
        foreach (int type in linksToMake)
        {
            networkedLinks.Add(NetworkManager.Instance.InstantiateChainLink(type, graveyard));
        }

        yield return new WaitForSeconds(5);

        // Blocks of 3 go to the stations other than the supplier, in order.
        int block = 0;
        // block advances only for stations other than the supplier, so link indexes stay
        // contiguous while the station index skips the supplier.
        for (int i = 0; i < GameSceneInit.Instance.nodeList.Length; i++)
        {
            if (i + 1 != supplierID)
            {
                networkedLinks[block * 3].RpcAssignToNode(i + 1);
                yield return new WaitForSeconds(0.3f);
                networkedLinks[block * 3 + 1].RpcAssignToNode(i + 1);
                yield return new WaitForSeconds(0.3f);
                networkedLinks[block * 3 + 2].RpcAssignToNode(i + 1);
                yield return new WaitForSeconds(0.3f);
                block++;
            }
        }

        // Surplus indexes are whatever lies past the block assignment.
        var linkIndexes = new List<int>();
        for (int i = playerListMinusSupplier.Count * 3; i < linkCount; i++)
        {
            linkIndexes.Add(i);
        }

        // Both the target station and the surplus link are picked at random, and each link index
        // is removed once it is used.
        for (int i = playerListMinusSupplier.Count * 3; i < linkCount; i++)
        {
            int index = 0;
            bool found = false;
            while (!found)
            {
                index = Random.Range(0, GameSceneInit.Instance.nodeList.Length);
                if (GameSceneInit.Instance.nodeList[index].HasSpaceForLinks() && index + 1 != supplierID)
                {
                    found = true;
                }
            }
            int linkIndex = Random.Range(0, linkIndexes.Count);
            networkedLinks[linkIndexes[linkIndex]].RpcAssignToNode(index + 1);
            linkIndexes.RemoveAt(linkIndex);
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// The ID must belong to a PlayerNode for the cast to succeed.
    /// </summary>
    public ChainType[] GetCardOrder(int nodeID)
    {
        return ((PlayerNode)GameSceneInit.Instance.GetNodeByID(nodeID)).cardOrder;
    }

    /// <summary>
    /// Server-side check for a link transfer: it broadcasts only while the timer runs, both IDs
    /// resolve, the stations are connected and the target has room. Any failed check drops the
    /// request without a reply.
    /// </summary>
    public void RpcSendLink(int senderID, int targetID)
    {
        if (!networkObject.IsServer)
        {
            return;
        }
        if (!timer.TimerRunning)
        {
            return;
        }

        PlayerNode senderNode = (PlayerNode)GameSceneInit.Instance.GetNodeByID(senderID);
        PlayerNode targetNode = (PlayerNode)GameSceneInit.Instance.GetNodeByID(targetID);

        if (senderNode == null || targetNode == null)
        {
            return;
        }

        if (!senderNode.IsConnectedTo(targetNode))
        {
            return;
        }

        if (!targetNode.HasSpaceForLinks())
        {
            return;
        }

        networkObject.SendRpc(RPC_SEND_LINK, Receivers.AllBuffered, senderID, targetID);
    }

    /// <summary>
    /// Applied on every peer in buffered order: the link removed from the sender is added to the
    /// target, and both move counters go up.
    /// </summary>
    public override void SendLink(RpcArgs args)
    {
        int senderID = args.GetNext<int>();
        int targetID = args.GetNext<int>();

        PlayerNode senderNode = (PlayerNode)GameSceneInit.Instance.GetNodeByID(senderID);
        ((PlayerNode)(GameSceneInit.Instance.GetNodeByID(targetID))).AddLink(senderNode.RemoveLink());

        moves++;
        senderNode.LinkMoves++;

        if (networkObject.IsServer)
        {
            // In the standard game the sender is checked for completion once; CompleteFlag stops a
            // repeat broadcast.
            if (GameData.instance.Variation == GameVariation.STANDARD && !senderNode.CompleteFlag && senderNode.IsComplete())
            {
                // Elapsed seconds: with a 10-minute session and 420 seconds left, this stores 600
                // - 420 = 180.
                senderNode.completeSeconds = (int)((GameData.instance.SessionMinutes * 60) - timer.TimerSeconds);
                networkObject.SendRpc(RPC_NODE_COMPLETE, Receivers.AllBuffered, senderID, senderNode.completeSeconds);
            }
        }
    }

    /// <summary>
    /// The timer check runs on any peer, but only the server rebroadcasts.
    /// </summary>
    public void RpcAddToCard(int nodeID)
    {
        if (!timer.TimerRunning)
        {
            return;
        }

        if (networkObject.IsServer)
            networkObject.SendRpc(RPC_ADD_TO_CARD, Receivers.AllBuffered, nodeID);
    }

    public override void AddToCard(RpcArgs args)
    {
        int nodeID = args.GetNext<int>();

        PlayerNode node = (PlayerNode)GameSceneInit.Instance.GetNodeByID(nodeID);
        node.AddToCard();

        if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
        {
            customerOrderLinkCount++;
        }

        if (networkObject.IsServer)
        {
            if (GameData.instance.Variation == GameVariation.STANDARD)
            {
                if (node.IsComplete())
                {
                    node.completeSeconds = (int)((GameData.instance.SessionMinutes*60) - timer.TimerSeconds);
                    networkObject.SendRpc(RPC_NODE_COMPLETE, Receivers.AllBuffered, nodeID, node.completeSeconds);
                }
                // In the standard game the win check also runs right after each card addition, in
                // addition to the per-frame check in Update.
                CheckWinConditions();
            }
        }
        
    }

    /// <summary>
    /// Stores the server's elapsed seconds on the station before calling its NodeComplete.
    /// </summary>
    public override void NodeComplete(RpcArgs args)
    {
        int nodeID = args.GetNext<int>();
        int seconds = args.GetNext<int>();

        PlayerNode node = (PlayerNode)GameSceneInit.Instance.GetNodeByID(nodeID);
        node.completeSeconds = seconds;
        node.NodeComplete();
    }

    /// <summary>
    /// Acts only on the server and reports at most once. If every station has CompleteFlag set, the
    /// round ends as a success; otherwise it ends as a failure only after a timeout has cleared
    /// playing. An empty nodeList counts as all complete.
    /// </summary>
    public void CheckWinConditions()
    {
        if (!networkObject.IsServer || finished)
            return;

        bool completeCheck = true;
        foreach (PlayerNode node in GameSceneInit.Instance.nodeList)
        {
            if (!node.CompleteFlag)
            {
                completeCheck = false;
            }
        }

        if (completeCheck)
        {
            playing = false;
            finished = true;
            timer.TimerRunning = false;
            GameData.instance.TotalTimeSeconds = (int)(GameData.instance.SessionMinutes * 60 - timer.TimerSeconds);
            FindObjectOfType<FacilitatorSessionManager>().RpcFinishGame(completeCheck, moves, GameData.instance.TotalTimeSeconds);
            return;
        }

        // Still playing with stations incomplete, so there is nothing to report yet.
        if (playing)
            return;

        finished = true;
        // Timeout path: completeCheck is false here, and elapsed time is measured the same way as
        // for a win.
        GameData.instance.TotalTimeSeconds = (int)(GameData.instance.SessionMinutes * 60 - timer.TimerSeconds);
        FindObjectOfType<FacilitatorSessionManager>().RpcFinishGame(completeCheck, moves, GameData.instance.TotalTimeSeconds);
    }

    /// <summary>
    /// Same check as RpcSendLink but on plain Nodes, so the customer can be a target, and with no
    /// capacity check.
    /// </summary>
    public void RpcSendCard(int senderID, int targetID)
    {
        if (!networkObject.IsServer)
        {
            return;
        }
        if (!timer.TimerRunning)
        {
            return;
        }

        Node senderNode = GameSceneInit.Instance.GetNodeByID(senderID);
        Node targetNode = GameSceneInit.Instance.GetNodeByID(targetID);

        if (senderNode == null || targetNode == null)
        {
            return;
        }

        if (!senderNode.IsConnectedTo(targetNode))
        {
            return;
        }

        networkObject.SendRpc(RPC_SEND_CARD, Receivers.AllBuffered, senderID, targetID);
    }

    /// <summary>
    /// Moves the card and its arrow on every peer. On the server, a card that reaches the customer
    /// ends the round as a success: every station is broadcast as complete with the same elapsed
    /// seconds before the result is sent.
    /// </summary>
    public override void SendCard(RpcArgs args)
    {
        int senderID = args.GetNext<int>();
        int targetID = args.GetNext<int>();

        Node senderNode = GameSceneInit.Instance.GetNodeByID(senderID);
        Node receiverNode = GameSceneInit.Instance.GetNodeByID(targetID);

        senderNode.arrow.gameObject.SetActive(false);
        receiverNode.arrow.gameObject.SetActive(true);

        moves++;
        senderNode.CardMoves++;

        if (networkObject.IsServer)
        {
            if (receiverNode == GameSceneInit.Instance.customer)
            {
                foreach (PlayerNode node in GameSceneInit.Instance.nodeList)
                {
                    node.completeSeconds = (int)((GameData.instance.SessionMinutes * 60) - timer.TimerSeconds);
                    networkObject.SendRpc(RPC_NODE_COMPLETE, Receivers.AllBuffered, node.NodeID(), node.completeSeconds);
                }
                playing = false;
                timer.TimerRunning = false;
                GameData.instance.TotalTimeSeconds = (int)(GameData.instance.SessionMinutes * 60 - timer.TimerSeconds);
                FindObjectOfType<FacilitatorSessionManager>().RpcFinishGame(true, moves, GameData.instance.TotalTimeSeconds);
            }
        }

        // The card transfer itself happens on every peer, after the server's finish call.
        receiverNode.AddCard(senderNode.RemoveCard());
        

        // Resyncs every station's card links with the customer order card: null entries where the
        // station holds no card, and the shared links where it does.
        foreach (PlayerNode node in GameSceneInit.Instance.nodeList)
        {
            for(int i = 0; i < customerOrderCardLinks.Count; i++)
            {
                if(node.card == null)
                {
                    node.cardLinks[i] = null;
                }
                else
                {
                    node.cardLinks[i] = customerOrderCardLinks[i];
                }
            }
        }
    }
}
