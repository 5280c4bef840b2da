/*
 * Networked customer order card. When it spawns, it shows the arrow on each station connected to
 * the customer and is handed to those stations on every peer.
 */
using UnityEngine;
using Assets.Scripts;
using BeardedManStudios.Forge.Networking;
using BeardedManStudios.Forge.Networking.Generated;
using BeardedManStudios.Forge.Networking.Unity;

public class CustomerOrder : CustomerOrderBehavior
{
    protected override void NetworkStart()
    {
        base.NetworkStart();
        Debug.Log("Spawned");
        // This loop runs on every peer, but only the server's RpcAssignToNode sends the buffered
        // RPC.
        foreach (PlayerNode node in GameSceneInit.Instance.nodeList)
        {
            if (node.IsConnectedToCustomer())
            {
                node.arrow.gameObject.SetActive(true);

                RpcAssignToNode(node.NodeID());
            }
        }
    }

    public void RpcAssignToNode(int targetID)
    {
        if (networkObject.IsServer)
            networkObject.SendRpc(RPC_ASSIGN_TO_NODE, Receivers.AllBuffered, targetID);
    }

    public override void AssignToNode(RpcArgs args)
    {
        Debug.Log("HIT");
        int targetID = args.GetNext<int>();

        Node node = GameSceneInit.Instance.GetNodeByID(targetID);
        Debug.Log($"Assigning to node {node}", node.gameObject);
        // Each peer adds this order as the card of the target node.
        node.AddCard(this);
    }
}
