// Network contract code, as Forge's wizard generates it for the CustomerOrder contract.
using System;

namespace BeardedManStudios.Forge.Networking.Generated
{
    public abstract class CustomerOrderBehavior : NetworkBehavior
    {
        /// <summary>
        /// The id indexes Rpcs, where AssignToNode is entry 0, so both must change together.
        /// </summary>
        public const byte RPC_ASSIGN_TO_NODE = 0;

        public CustomerOrderNetworkObject networkObject = null;

        public abstract void AssignToNode(RpcArgs args);

        internal override NetworkObject Bind() { return networkObject = new CustomerOrderNetworkObject(); }

        internal override Action<RpcArgs>[] Rpcs { get { return new Action<RpcArgs>[] { AssignToNode }; } }
    }

    /// <summary>
    /// Declares no synced fields; the order's data reaches peers through AssignToNode.
    /// </summary>
    public class CustomerOrderNetworkObject : NetworkObject
    {
    }
}
