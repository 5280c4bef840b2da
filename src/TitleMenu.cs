/*
 * Runs the title screen: players join by name, facilitators log in with a code, and a host can
 * start a server. Joining goes either through the master server's matchmaking or straight to a
 * fixed address. Every successful path ends in Connected, which makes sure a Forge NetworkManager
 * exists, registers with the master server when one is configured, initialises the networker and,
 * for a server, moves on to the game-choice screen.
 */
using System;
using BeardedManStudios.Forge.Networking;
using BeardedManStudios.Forge.Networking.Unity;
using TMPro;
using UnityEngine;

public class TitleMenu : MonoBehaviour
{
    public TMP_InputField nameText;
    public TMP_InputField codeText;
    public GameObject micToggle;

    //Connection stuff
    private string address = "game-server.example";
    private ushort port = 15937;
    [SerializeField]
    private GameObject networkManager;
    [SerializeField]
    private bool connectUsingMatchmaking = true;
    [SerializeField]
    private string masterServerHost = "game-server.example";
    [SerializeField]
    private ushort masterServerPort = 15940;
    private BeardedManStudios.Forge.Networking.Unity.NetworkManager mgr;

    string[] users = { "facilitator-code-1", "facilitator-code-2" };

    private void Start()
    {
        mgr = FindObjectOfType<BeardedManStudios.Forge.Networking.Unity.NetworkManager>();
        // Forge RPCs are dispatched through MainThreadManager, so their handlers can touch Unity
        // objects.
        Rpc.MainThreadRunner = MainThreadManager.Instance;

        // Clears data left over from an earlier session each time the title screen opens.
        GameData.instance.ResetData();
    }

    public void Play()
    {
        GameData.instance.playerName = nameText.text;
        // Cleared here so a previous facilitator login does not carry over into a player join.
        GameData.instance.Facilitator = false;
        Connect();
    }

    public void FacilitatorLogin()
    {
        foreach (string usr in users)
        {
            // Input is lower-cased and trimmed before comparison, so case and surrounding spaces
            // do not matter; a failed match clears the field.
            if (codeText.text.ToLower().Trim().Equals(usr))
            {
                GameData.instance.Facilitator = true;
                Connect();
                return;
            }
        }
        Debug.Log("incorrect password");
        codeText.text = "";
    }

    private void Connect()
    {
        if (connectUsingMatchmaking)
        {
            ConnectToMatchmaking();
            return;
        }
        NetWorker networker;
        networker = new UDPClient();
        ((UDPClient)networker).Connect(address, port);

        Connected(networker);
    }

    private void ConnectToMatchmaking()
    {
        // Matchmaking needs either an existing manager or a prefab to instantiate one from.
        if (mgr == null && networkManager == null)
            throw new Exception("A network manager was not provided, this is required for the tons of fancy stuff");


        if (mgr == null)
            mgr = Instantiate(networkManager).GetComponent<BeardedManStudios.Forge.Networking.Unity.NetworkManager>();

        mgr.MatchmakingServersFromMasterServer(masterServerHost, masterServerPort, 0, (response) =>
        {
            Debug.LogFormat("Matching Server(s) count[{0}]", response == null ? 0 : response.serverResponse.Count);
            // With no response or no servers, nothing happens beyond the log line.
            if (response != null && response.serverResponse.Count > 0)
            {
                var server = response.serverResponse[0];
                // The first listed server is used, and its Mode string is parsed as the player
                // count; int.Parse throws if it is not a whole number.
                GameData.instance.PlayerCount = int.Parse(server.Mode);
                var client = new UDPClient();
                client.Connect(server.Address, server.Port);
                Connected(client);
            }
        },
        "valbebex", "any", "all");
    }

    public void Host()
    {
        NetWorker server;

        server = new UDPServer(64);
        ((UDPServer)server).Connect("0.0.0.0", port);
        server.playerTimeout += (player, sender) =>
        {
            Debug.Log("Player " + player.NetworkId + " timed out");
        };

        Connected(server);
    }

    private void Connected(NetWorker networker)
    {
        // It's a good idea to check if the networker was able to bind,
        // if it was not able to bind then there is no reason to continue
        if (!networker.IsBound)
        {
            Debug.LogError("NetWorker failed to bind");
            return;
        }

        // If neither a found manager nor a prefab is available, a bare NetworkManager is created
        // on a new GameObject.
        if (mgr == null && networkManager == null)
        {
            Debug.LogWarning("A network manager was not provided, generating a new one instead");
            networkManager = new GameObject("Network Manager");
            mgr = networkManager.AddComponent<BeardedManStudios.Forge.Networking.Unity.NetworkManager>();
        }
        else if (mgr == null)
            mgr = Instantiate(networkManager).GetComponent<BeardedManStudios.Forge.Networking.Unity.NetworkManager>();

        BeardedManStudios.SimpleJSON.JSONNode masterServerData = null;
        // Registration data is built only when a master server host is set; otherwise null is
        // passed to Initialize.
        if (!string.IsNullOrEmpty(masterServerHost))
            masterServerData = mgr.MasterServerRegisterData(networker, /* Name of game (has to be constant) */"valbebex", /* Name of Instance (can be anything) */ "Forge Game", "Supply Chain", "6",/* Game Password */ "CODE", false, 0);

        mgr.Initialize(networker, masterServerHost, masterServerPort, masterServerData);

        // Only a server moves on here; clients stay on this screen until GameManager's
        // networkSceneChanging handler moves them.
        if (networker is IServer)
        {
            GameManager.instance.TransitionToScene(SceneIndexes.GAME_CHOICE);
            return;
        }
    }

    public void ToggleMic()
    {
        GameData.instance.micOn = !GameData.instance.micOn;
        // The mic toggle object is shown exactly while micOn is false.
        micToggle.SetActive(!GameData.instance.micOn);
    }
}
