/*
 * Networked chain link piece. Its owner publishes its position each frame and the other peers
 * follow it, and the server places it into a station through a buffered RPC that runs on every
 * peer.
 */
using UnityEngine;
using Assets.Scripts;
using BeardedManStudios.Forge.Networking;
using BeardedManStudios.Forge.Networking.Generated;
using BeardedManStudios.Forge.Networking.Unity;

public class ChainLink : ChainLinkBehavior
{
    /// <summary>
    /// Set in the Inspector; Type and GetChainType both return it.
    /// </summary>
    [SerializeField]
    ChainType type = ChainType.NULL;
    
    public Color chainColor;

    public ChainType Type()
    {
        return type;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Tints the sprite with chainColor once at start.
        GetComponent<SpriteRenderer>().color = chainColor;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
    }

    private void OnDestroy()
    {
        networkObject.Destroy();
    }

    public ChainType GetChainType()
    {
        return type;
    }

    // Update is called once per frame
    void Update()
    {
        // Non-owners copy the synced position and skip publishing.
        if (!networkObject.IsOwner)
        {
            transform.position = networkObject.position;
            return;
        }

        networkObject.position = transform.position;
    }

    public void RpcAssignToNode(int targetID)
    {
        if (networkObject.IsServer)
            networkObject.SendRpc(RPC_ASSIGN_TO_NODE, Receivers.AllBuffered, targetID);
    }

    public override void AssignToNode(RpcArgs args)
    {
        int targetID = args.GetNext<int>();

        // The ID must belong to a PlayerNode; the link is added to it on each peer.
        PlayerNode node = (PlayerNode)GameSceneInit.Instance.GetNodeByID(targetID);
        node.AddLink(this);
    }
}
