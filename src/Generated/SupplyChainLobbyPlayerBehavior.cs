// Network contract code, as Forge's wizard generates it for the SupplyChainLobbyPlayer contract.
using System;

namespace BeardedManStudios.Forge.Networking.Generated
{
    public abstract class SupplyChainLobbyPlayerBehavior : NetworkBehavior
    {
        /// <summary>
        /// The ids index Rpcs, so RPC_SET_UP_GAME = 3 runs SetupGame, the fourth entry; the
        /// constant is spelled differently from the method, and only their order ties them
        /// together.
        /// </summary>
        public const byte RPC_JOINED = 0;
        public const byte RPC_SET_APPEARANCE = 1;
        public const byte RPC_SEND_MESSAGE = 2;
        public const byte RPC_SET_UP_GAME = 3;

        public SupplyChainLobbyPlayerNetworkObject networkObject = null;

        public abstract void Joined(RpcArgs args);
        public abstract void SetAppearance(RpcArgs args);
        public abstract void SendMessage(RpcArgs args);
        public abstract void SetupGame(RpcArgs args);

        internal override NetworkObject Bind() { return networkObject = new SupplyChainLobbyPlayerNetworkObject(); }

        internal override Action<RpcArgs>[] Rpcs { get { return new Action<RpcArgs>[] { Joined, SetAppearance, SendMessage, SetupGame }; } }
    }

    /// <summary>
    /// Declares no synced fields; lobby state passes through the four RPCs.
    /// </summary>
    public class SupplyChainLobbyPlayerNetworkObject : NetworkObject
    {
    }
}
