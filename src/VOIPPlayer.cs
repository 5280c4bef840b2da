/*
 * Starts voice chat for a networked player using the attached WebcamRTCBroadcast. A client owner
 * with the microphone on starts as the sender and shares its address with the other peers. Those
 * peers store the address and start as receivers.
 */
using BeardedManStudios;
using BeardedManStudios.Forge.Networking;
using BeardedManStudios.Forge.Networking.Generated;
using UnityEngine;

[RequireComponent(typeof(WebcamRTCBroadcast))]
public class VOIPPlayer : VOIPPlayerBehavior
{
    private WebcamRTCBroadcast voiceChat;

    protected override void NetworkStart()
    {
        base.NetworkStart();
        voiceChat = GetComponent<WebcamRTCBroadcast>();

        if (networkObject.IsOwner && !networkObject.IsServer && GameData.instance.micOn)
        {
            InitVoice();
        }
    }

    public override void SendWebRTCKey(RpcArgs args)
    {
        // Only want to hear/recieve members
        string rawMessage = args.GetNext<string>();
        Debug.Log(rawMessage);
        // This runs on every instance except one that is both owner and server. There the received
        // address is stored, and voice starts in receive mode.
        if (!networkObject.IsOwner || !networkObject.IsServer)
        {
            voiceChat.sAddress = rawMessage;
            InitVoice();
        }
    }

    private void InitVoice()
    {
        voiceChat.uSender = networkObject.IsOwner;
        StartCoroutine(voiceChat.InitExample());
        if (networkObject.IsOwner)
        {
            // The RPC is buffered to the other peers, so players who join later also get the
            // sender's address.
            networkObject.SendRpc(RPC_SEND_W_E_B_R_T_C_KEY, Receivers.OthersBuffered, voiceChat.sAddress);
        }

    }
}
