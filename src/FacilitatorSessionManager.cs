using UnityEngine;
using BeardedManStudios.Forge.Networking.Unity;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using BeardedManStudios.Forge.Networking;
using Assets.Scripts;
using BeardedManStudios.Forge.Networking.Generated;

//The main "manager" script for a facilitator session.  For the most part, the Facilitator is keeping all game settings, and telling
//other players to load the game and related data, however certain things will still need to be controlled by the Facilitator, such as making
//sure the correct player is connected to Chain Game Manager object.  We also store player profile for supply chain here at the moment, until we
//can move that into a shared, game independent, session.
public class FacilitatorSessionManager : FacilitatorSessionManagerBehavior
{
    public LifeSaverStatus OnLifeSaverChangeStatus;
    public delegate void LifeSaverStatus(bool active);

    PlayerNode startNode;
    PlayerNode endNode;

    //Whether this player has activated the lifesaver cord ability
    public bool LifesaverActive { get; private set; }

    List<PlayerProfile> playerMappings;

    //Overriden from NetworkStart
    protected override void NetworkStart()
    {
        base.NetworkStart();
  
        //Register for network events.  We'll respond to them as needed
        NetworkManager.Instance.objectInitialized += ObjectInitialized;

        NetworkManager.Instance.Networker.disconnected += Disconnected;

        //Extra network events we want to listen for when we are the server(Facilitator Player)
        if (networkObject.IsServer)
        {
            // Losing the owner's connection ends the session for everyone through
            // FacilitatorExitGame.
            networkObject.Owner.disconnected += FacilitatorLeft;

   
            NetworkManager.Instance.Networker.playerTimeout += PlayerTimeout;
            NetworkManager.Instance.Networker.playerDisconnected += PlayerDisconnected;
        }

        //If this is the facilitator, setup player list for supply chain
        if(GameData.instance.Facilitator)
        {
            if(SceneManager.GetActiveScene().buildIndex == (int)SceneIndexes.SETUP)
            {
                // The list is sized to PlayerCount only while in the setup scene. Each slot holds
                // a fresh profile until PlayerJoined fills it, so the list can hold at most
                // PlayerCount joined players.
                GameData.instance.FacilitatorPlayerList = ListInitializer.Repeated(new PlayerProfile(), GameData.instance.PlayerCount);
            }
        }
    }

    //Clean up
    private void OnDestroy()
    {
        NetworkManager.Instance.objectInitialized -= ObjectInitialized;

        //Remove events for when we lose connection
        NetworkManager.Instance.Networker.disconnected -= Disconnected;

        //Remove events for when the facilitator leaves
        if (networkObject.IsServer)
        {
            networkObject.Owner.disconnected -= FacilitatorLeft;
        }

        //If we are the server, remove events concerning other players
        if(networkObject.IsServer)
        { 
            NetworkManager.Instance.Networker.playerTimeout -= PlayerTimeout;
            NetworkManager.Instance.Networker.playerDisconnected -= PlayerDisconnected;
        }

        //Force the object to destroy locally, incase de-instantiation happens before network callback.
        networkObject.Destroy(0);
    }

    void ObjectInitialized(INetworkBehavior behavior, NetworkObject obj)
    {
        if (!(obj is SupplyChainLobbyPlayerNetworkObject || obj is ChainPlayerNetworkObject))
        {
            return;
        }

        if (NetworkManager.Instance.Networker is IServer)
        {
            //Have to manually handle the destruction of our client networked objects.  At the moment, we apparently don't
            //automatically get a destroy call
            obj.Owner.disconnected += (NetWorker sender) =>
            {
                // Objects owned by a client are destroyed on the server once that client's
                // connection drops.
                obj.Destroy(0);
            };
        }
    }

    void Disconnected(NetWorker sender)
    {
        // The handler unsubscribes itself first, so a repeated disconnect callback cannot start a
        // second transition to the title screen.
        NetworkManager.Instance.Networker.disconnected -= Disconnected;

        Debug.Log("I was disconnected");
        // Network callbacks can arrive off the main thread, and scene changes must run on Unity's
        // main thread.
        MainThreadManager.Run(() =>
        {
            GameManager.instance.TransitionToScene(SceneIndexes.TITLE_SCREEN);
        });
    }

    void PlayerDisconnected(NetworkingPlayer player, NetWorker sender)
    {
        Debug.Log(string.Format("player {0} disconnected", player.NetworkId));
        // Disconnects and timeouts share one RPC. Every peer receives it, but only the facilitator
        // acts on it in RemovePlayerID.
        networkObject.SendRpc(RPC_REMOVE_PLAYER_ID, Receivers.All, player.NetworkId);
    }

    void PlayerTimeout(NetworkingPlayer player, NetWorker sender)
    {
        Debug.Log(string.Format("player {0} timed out", player.NetworkId));
        networkObject.SendRpc(RPC_REMOVE_PLAYER_ID, Receivers.All, player.NetworkId);
    }

    string RemoveFromPlayerList(uint forgeID)
    {
        if(GameData.instance.Facilitator)
        {
            for(int i = 0; i < GameData.instance.FacilitatorPlayerList.Count; i++)
            {
                if(GameData.instance.FacilitatorPlayerList[i].ForgeNetworkid == forgeID)
                {
                    string name = GameData.instance.FacilitatorPlayerList[i].Name;
                    // A fresh profile frees the slot so a later PlayerJoined can reuse it.
                    GameData.instance.FacilitatorPlayerList[i] = new PlayerProfile();
                    return name;
                }
            }
        }

        // Returned both when no slot matches and on a non-facilitator. RemovePlayerID treats it as
        // "nothing to announce".
        return string.Empty;
    }

    public override void RemovePlayerID(RpcArgs args)
    {
        uint forgeID = args.GetNext<uint>();

        if(GameData.instance.Facilitator)
        {
            // The list update, scene lookups and chat message run on the main thread. The ID was
            // read from args beforehand.
            MainThreadManager.Run(() =>
            {
                string name = RemoveFromPlayerList(forgeID);

                if(name != string.Empty)
                {
                    var playerList = FindObjectOfType<PlayerList>();
                    playerList?.RemovePlayer(forgeID);

                    var gameManager = FindObjectOfType<ChainGameManager>();
                    gameManager?.Me?.RpcSendMessage(name + " has disconnected.");
                }
            });
        }
    }

    //Called from lobby player network object.  Here we can get the network ID of the sender along with their name
    //and add them to the player list
    public void PlayerJoined(uint networkID, string playerName)
    {
        //The facilitator takes slot one
        if (networkID == networkObject.Owner.NetworkId)
        {
            // The facilitator never takes a slot in FacilitatorPlayerList.
            return;
        }

        //Search for our slot by name or empty spot 
        int indexID = int.MaxValue;
        // int.MaxValue in indexID means no slot chosen yet. Only the first empty slot is kept, but
        // the loop keeps going, because a match on networkID found later still takes priority.
        bool playerReturning = false;
        for (int i = 0; i < GameData.instance.FacilitatorPlayerList.Count; i++)
        {
            //To assist with connection timeout handling, we look for this player in our facilitator list first
            //if found, it means they are rejoining, and to make the rejoin 'seamless' we keep the same join ID,
            //and return it to them.
            //The game should then treat them like this is a seamless reconnect
            if (GameData.instance.FacilitatorPlayerList[i].ForgeNetworkid == networkID)
            {
                Debug.Log(string.Format("player is already in list. JoinID: {0} currentIndexId: {1}", networkID, GameData.instance.FacilitatorPlayerList[i].ForgeNetworkid));
                playerReturning = true;

                indexID = i;
                break;
            }
            else if (GameData.instance.FacilitatorPlayerList[i].ForgeNetworkid == (uint)int.MaxValue && indexID == int.MaxValue)
            {
                //We found an empty spot tentatively
                Debug.Log("Found new empty slot for player");
                indexID = i;
            }
        }

        //If the player is already in the player list, just resend the current info, no need to overwrite the data in the list
        if (playerReturning)
        {
            //Rejoin was successful.  This will also update the profile ID on the client
            networkObject.SendRpc(RPC_NOTIFY_PLAYER_ID, Receivers.AllBuffered, networkID, indexID + 1);
            return;
        }

        //Otherwise the player is entirely new, and we should set things up normally; the slot is
        //taken at once, so a player joining in the same frame finds the next one
        {
            Debug.Log(string.Format("Setting up new profile. id: {0}", indexID));

            PlayerProfile p = new PlayerProfile();
            p.ForgeNetworkid = networkID;
            p.Name = playerName;

            //Set profile ID
            GameData.instance.FacilitatorPlayerList[indexID] = p;

            networkObject.SendRpc(RPC_NOTIFY_PLAYER_ID, Receivers.AllBuffered, networkID, indexID + 1);
        }
    }

    private void Update()
    {
        // Only the owner's clicks place a lifesaver.
        if(networkObject.IsOwner == false)
        {
            return;
        }

        if(LifesaverActive && Input.GetMouseButtonDown(0))
        {
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            // A zero direction makes this a point test at the clicked position, so the distance
            // has no effect.
            RaycastHit2D cast = Physics2D.Raycast(worldPos, Vector2.zero, 100f);

            if(cast)
            {
                if(cast.transform.CompareTag("Node"))
                {
                    var hitObject = cast.transform.gameObject.GetComponent<PlayerNode>();

                    // Two clicks are needed. The first picks the start node, the second a
                    // different end node. Clicking the start node again is ignored.
                    if (startNode != null)
                    {
                        if (hitObject == startNode)
                        {
                            return;
                        }

                        endNode = hitObject;
                        // Buffered, so peers that join afterwards also create the cord.
                        networkObject.SendRpc(RPC_ADD_LIFESAVER, Receivers.AllBuffered, startNode.NodeID(), endNode.NodeID());

                        //once finished, we can auto disable the life saver
                        LifesaverEnabled(false);
                    }
                    else
                    {
                        startNode = hitObject;
                    }
                }
            }
        }
    }

    public void LifesaverEnabled(bool active)
    {
        LifesaverActive = active;
        if (!LifesaverActive)
        {
            // Clearing the selection means the next activation starts from a new first click.
            startNode = null;
            endNode = null;
        }

        OnLifeSaverChangeStatus?.Invoke(LifesaverActive);
    }

    //This is then facilitator telling everyone to change scene.  All players, including the facilitator will switch.
	public void RpcChangeToScene(SceneIndexes sceneID)
    {
        //Can only call this if we are the facilitator, and not the server(If we are server, don't really
        //need to call this, as we can just do it directly, plus it will cause recursion)
        if (GameData.instance.Facilitator == false && networkObject.IsServer == false)
        {
            return;
        }

        // The server runs ChangeToScene. The guard above lets the facilitator or the server send
        // this.
        networkObject.SendRpc(RPC_CHANGE_TO_SCENE, Receivers.Server, (int)sceneID);
    }

    //Tells everyone to go to a new scene
	public override void ChangeToScene(RpcArgs args)
    {
        //Only the facilitator or the server acts on this
        if (GameData.instance.Facilitator == false && networkObject.IsServer == false)
        {
            return;
        }

        int sceneID = args.GetNext<int>();

        GameManager.instance.TransitionToScene((SceneIndexes)sceneID);
    }

    //This is the facilitator sending the game settings which we want to be shared across all players.
    public void RpcSetupGame()
    {
        //Facilitator only
        if(GameData.instance.Facilitator == false)
        {
            return;
        }

        // The arguments must stay in the order SetupGame reads them. Enums travel as ints.
        networkObject.SendRpc(RPC_SETUP_GAME, Receivers.Server, GameData.instance.PlayerCount, 
                                                                GameData.instance.GuestsInAudio,
                                                                GameData.instance.AvatarCustomization,
                                                                (int)GameData.instance.Difficulty,
                                                                (int)GameData.instance.Environment,
                                                                GameData.instance.SessionMinutes,
                                                                (int)GameData.instance.Variation);
    }

    //Applies the shared game settings, and on the server updates the master server listing
	public override void SetupGame(RpcArgs args)
    {
        int playerCount = args.GetNext<int>();
        bool guestsInAudio = args.GetNext<bool>();
        bool avatarCustomization = args.GetNext<bool>();
        var difficulty = (GameDifficulty)args.GetNext<int>();
        var environment = (GameEnvironment)args.GetNext<int>();
        int sessionMinutes = args.GetNext<int>();
        var variation = (GameVariation)args.GetNext<int>();
       
        GameData.instance.SetData(playerCount, guestsInAudio, avatarCustomization, difficulty, environment, sessionMinutes, variation);

        if (networkObject.IsServer)
        {
            // Only the server updates the master server listing, using the new player count.
            NetworkManager.Instance.UpdateMasterServerListing(NetworkManager.Instance.Networker, "CODE", "Supply Chain", playerCount.ToString());
        }
    }

    //Facilitator tells the server to control the game timer
    public void RpcTimerControl(TimerControlSignal signal)
    {
        if(GameData.instance.Facilitator == false)
        {
            return;
        }

        networkObject.SendRpc(RPC_TIMER_CONTROL, Receivers.Server, (int)signal);
    }

    //Actual timer control, only handled on the server
    public override void TimerControl(RpcArgs args)
    {
        if(networkObject.IsServer == false)
        {
            return;
        }

        TimerControlSignal signal = (TimerControlSignal)args.GetNext<int>();

        var gameTimer = FindObjectOfType<Timer>();
        // Expects a Timer in the scene.
        gameTimer.TimerControl(signal);
    }


	public override void AddLifesaver(RpcArgs args)
    {
        int startNodeID = args.GetNext<int>();
        int endNodeID = args.GetNext<int>();

        var startNode = (PlayerNode)GameSceneInit.Instance.GetNodeByID(startNodeID);
        var endNode = (PlayerNode)GameSceneInit.Instance.GetNodeByID(endNodeID);

        // FindObjectOfType and Destroy must run on the main thread.
        MainThreadManager.Run(() =>
        {
            //Add a lifesaver connection between the nodes from all perspectives
            var connections = FindObjectOfType<Connections>();
            connections.AddLifesaverCord(startNode, endNode);

            //remove the lifesaver applied at the start
            var lifesaver = GameObject.FindWithTag("Lifesaver");
            // Absent on peers that never placed a lifesaver, hence the null check.
            if(lifesaver != null)
            {
                Destroy(lifesaver);
            }
        });
    }

    public void RpcNotifyPlayerID(uint forgeID, int id)
    {
        if(networkObject.IsOwner == false)
        {
            return;
        }

        // Unbuffered, unlike the copy PlayerJoined sends.
        networkObject.SendRpc(RPC_NOTIFY_PLAYER_ID, Receivers.All, forgeID, id);
    }

    //This is called so that the new clients which join will be assigned the correct indexes 
	public override void NotifyPlayerID(RpcArgs args)
    {
        uint forgeID = args.GetNext<uint>();
        int id = args.GetNext<int>();

        // Every peer gets this, but only the client whose Forge ID matches takes the join ID.
        if(networkObject.MyPlayerId == forgeID)
        {
            GameData.instance.pID = id;

            // If the game scene is already loaded, the local player finishes initialising now that
            // its ID is known.
            FindObjectOfType<ChainGameManager>()?.Me?.Finishinit();
        }
    }

    public void RpcKickPlayer(uint id)
    {
        if(networkObject.IsOwner == false)
        {
            return;
        }

        //Send to all peers so that they know who needs to be removed
        networkObject.SendRpc(RPC_KICK_PLAYER, Receivers.AllBuffered, id);
    }

	public override void KickPlayer(RpcArgs args)
    {
        uint kickID = args.GetNext<uint>();
        Debug.Log(string.Format("Kick id ID is {0}", kickID));

        //Check to see if the kick was for us, and if so act on it
        try
        {
            // Throws NullReferenceException when NetworkManager or its networker is already gone.
            if (kickID == NetworkManager.Instance.Networker.Me.NetworkId)
            {
                NetworkManager.Instance.Disconnect();
            }
        }
        catch(NullReferenceException)
        {
            //No Singleton instance of networkmanager, which means we probably already have exited the game.
            Debug.Log("Could not find 'something' network related, probably already quit.");
            return;
        }
    }

    public void RpcFinishGame(bool win, int moves, int totalSeconds)
    {
        if(networkObject.IsServer == false)
        {
            return;
        }

        // Only the server sends the result. It is buffered for late joiners.
        networkObject.SendRpc(RPC_FINISH_GAME, Receivers.AllBuffered, win, moves, totalSeconds);
    }

	public override void FinishGame(RpcArgs args)
    {
        bool win = args.GetNext<bool>();
        int moves = args.GetNext<int>();
        int totalSeconds = args.GetNext<int>();

        GameData.instance.TotalTimeSeconds = totalSeconds;
        GameData.instance.TotalMoves = moves;
        var victoryMessage = FindObjectOfType<NotificationBox>();
        // Expects a NotificationBox in the scene.
        victoryMessage.DisplayWinMessage(win);

        return;
    }

    private void FacilitatorLeft(NetWorker sender)
    {
        FacilitatorExitGame();
    }

    //Call this function to force all players(other than the server ones) to destroy all network connections
    //Forget all player data, and then simply change scenes to the MainMenu
    public void FacilitatorExitGame()
    {
        if(networkObject.IsOwner == false && networkObject.IsServer == false)
        {
            return;
        }

        // Receivers.All includes the sender, so the server runs EndSession itself.
        networkObject.SendRpc(RPC_END_SESSION,Receivers.All);
    }

	public override void EndSession(RpcArgs args)
    {
        //Not the server?
        if(networkObject.IsServer == false)
        {
            //destroy all network connections
            NetworkManager.Instance.Disconnect();

            //Just close the app here
            Application.Quit();
            return;
        }
        else
        {
            //We are the server.  Need to drop the connection of all other players, then switch scenes to the game choice screen
            MainThreadManager.Run(() =>
            {
                // Players can change from network threads, so the list is locked while it is
                // walked.
                lock(NetworkManager.Instance.Networker.Players)
                {
                    foreach(var player in NetworkManager.Instance.Networker.Players)
                    {
                        // The host is skipped so the server keeps its own connection.
                        if(player.IsHost == false)
                        {
                            (NetworkManager.Instance.Networker as IServer).Disconnect(player, false);
                        }
                    }
                }

                //Reset game data
                GameData.instance.ResetData();
                // This machine stays the facilitator after the reset. That also lets
                // RpcChangeToScene pass its guard below.
                GameData.instance.Facilitator = true;

                //Switch back to game choice
                RpcChangeToScene(SceneIndexes.GAME_CHOICE);
            });
            return;
        }
    }
}
