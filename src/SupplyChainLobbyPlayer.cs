/*
 * Runs the networked lobby for one connected player: chat, join announcements, kicking and game
 * settings. On start the server broadcasts the session settings, and each owner's SetupGame copies
 * them into GameData. An owner hooks the chat box so entered text goes out through RpcSendMessage,
 * and SendMessage shows it on every peer. A non-server owner also announces itself with a buffered
 * Joined call. On the facilitator, that call records the player's name and adds a list entry with
 * a kick button. If the owner's link drops, the application quits.
 */
using System;
using BeardedManStudios;
using BeardedManStudios.Forge.Networking;
using BeardedManStudios.Forge.Networking.Generated;
using BeardedManStudios.Forge.Networking.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Random = UnityEngine.Random;

public class SupplyChainLobbyPlayer : SupplyChainLobbyPlayerBehavior
{
    // Reference to the canvas that displays the chat.
    TMP_InputField chatInput;

    protected override void NetworkStart()
    {
        base.NetworkStart();


        // Initial setup of game
        if (networkObject.IsServer)
        {
            // Only the server instance broadcasts the settings, and it does so as soon as its
            // object starts on the network.
            RpcSetupGame();
        }

        if (networkObject.IsOwner)
        {
            chatInput = FindObjectOfType<ChatBox>().inputField;
            MainThreadManager.Run(() =>
            {
                chatInput.onEndEdit.AddListener(ChatValueChanged);
            });

            // Quit application if an owner notices they disconnected.
            if (!networkObject.IsServer)
            {
                // Only client owners subscribe, so losing the connection to the server closes the
                // client application.
                networkObject.Owner.Networker.disconnected += Disconnected;

                // Notify everyone that a new peer joined:
                UserJoined();
            }
        }


    }

    private void OnDestroy()
    {
        // The disconnect handler is removed before the networked object is destroyed, so it no
        // longer fires for an object that is gone.
        networkObject.Owner.Networker.disconnected -= Disconnected;
        networkObject.Destroy();
    }

    void Disconnected(NetWorker sender)
    {
        Debug.Log("I was disconnected");
        // The quit is routed through MainThreadManager so that it runs on Unity's main thread.
        MainThreadManager.Run(() => { Application.Quit(); });
    }

    public void ChatValueChanged(string currentMessage)
    {
        if (!string.IsNullOrEmpty(currentMessage) && currentMessage.Trim().Length > 0)
        {
            // Empty or whitespace-only input is skipped by the check above. Line breaks are
            // stripped so each chat entry stays on one line, and the input box is cleared after
            // sending.
            string sendMessage = currentMessage.Replace("\r", string.Empty).Replace("\n", string.Empty);
            RpcSendMessage(sendMessage);
            chatInput.text = string.Empty;
        }
    }

    // NOTE: this is currently a hacky solution and should not be used in other projects as is.
    // Simple visibility in lobby to show who is connected.
    // This is called for every player (non-serverside) on initial joining, and mid-lobby.
    public void UserJoined()
    {
        if (networkObject.IsOwner)
        {
            // The call is buffered, so peers that connect later still receive this join. A
            // facilitator announces itself under the fixed name "Facilitator", not its player
            // name.
            networkObject.SendRpc(RPC_JOINED, Receivers.AllBuffered, GameData.instance.Facilitator ? "Facilitator" : GameData.instance.playerName, NetworkManager.Instance.Networker.Me.NetworkId);
        }

    }

    // Show the message the server has sent out
    public override void Joined(RpcArgs args)
    {
        string playerName = args.GetNext<string>();

        uint networkID = args.GetNext<uint>();

        if (GameData.instance.Facilitator)
        {
            // The facilitator finds the profile whose network id matches the joiner. It reads the
            // profile out, sets its name and writes it back into the list.
            for (int i = 0; i < GameData.instance.FacilitatorPlayerList.Count; i++)
            {
                if (GameData.instance.FacilitatorPlayerList[i].ForgeNetworkid == networkID)
                {
                    PlayerProfile tempPlayerprofile = GameData.instance.FacilitatorPlayerList[i];
                    tempPlayerprofile.Name = playerName;
                    GameData.instance.FacilitatorPlayerList[i] = tempPlayerprofile;
                    break;
                }
            }

            FindObjectOfType<FacilitatorSessionManager>().PlayerJoined(networkID, playerName);
            Debug.Log($"networkID is {networkID}");
            // The kick button captures this joiner's network id, so pressing it later asks the
            // session manager to kick that player.
            FindObjectOfType<PlayerList>().AddPlayer(playerName, networkID, () => KickButtonAction(networkID));
        }

        // Every peer receives Joined, but only the server echoes the join into chat, so the
        // message appears once.
        if (!networkObject.IsServer)
        {
            return;
        }

        RpcSendMessage(playerName + " joined.");
    }


    public void KickButtonAction(uint playerID)
    {
        Debug.Log("kicking");
        FindObjectOfType<FacilitatorSessionManager>().RpcKickPlayer(playerID);
    }

    public override void SetAppearance(RpcArgs args)
    {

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
        // The facilitator check runs after the server check, so a facilitator that is also the
        // server is labelled "Facilitator".
        if (GameData.instance.Facilitator)
        {
            playerName = "Facilitator";
            type = ChatType.FACILITATOR;

        }
        networkObject.SendRpc(RPC_SEND_MESSAGE, Receivers.All, playerName, message, (int)type);

    }

    public override void SendMessage(RpcArgs args)
    {
        string senderName = args.GetNext<string>();
        string rawMessage = args.GetNext<string>();
        ChatType type = (ChatType)args.GetNext<int>();
        FindObjectOfType<ChatBox>().CreateMessage(senderName, rawMessage, type);
    }

    public void RpcSetupGame()
    {
        if (!networkObject.IsServer)
        {
            return;
        }
        // The values are sent in a fixed order, with enums cast to int. SetupGame must read them
        // back in exactly this order and with the same types.
        networkObject.SendRpc(RPC_SET_UP_GAME, Receivers.All, GameData.instance.PlayerCount, GameData.instance.GuestsInAudio, GameData.instance.AvatarCustomization, (int)GameData.instance.Difficulty, (int)GameData.instance.Environment, GameData.instance.SessionMinutes, (int)GameData.instance.Variation);
    }

    public override void SetupGame(RpcArgs args)
    {
        // Only the owning instance applies the settings, so each peer writes them into its own
        // GameData once.
        if (!networkObject.IsOwner)
        {
            return;
        }

        int playerCount = args.GetNext<int>();
        bool guestsInAudio = args.GetNext<bool>();
        bool avatarCustomization = args.GetNext<bool>();
        GameDifficulty difficulty = (GameDifficulty)args.GetNext<int>();
        GameEnvironment environment = (GameEnvironment)args.GetNext<int>();
        int sessionMinutes = args.GetNext<int>();
        GameVariation variation = (GameVariation)args.GetNext<int>();

        GameData.instance.SetData(playerCount, guestsInAudio, avatarCustomization, difficulty, environment, sessionMinutes,
    variation);
    }
}
