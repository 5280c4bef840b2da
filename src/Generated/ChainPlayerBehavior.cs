// Network contract code, as Forge's wizard generates it for the ChainPlayer contract.
using System;

namespace BeardedManStudios.Forge.Networking.Generated
{
    public abstract class ChainPlayerBehavior : NetworkBehavior
    {
        /// <summary>
        /// Each constant is its method's index in Rpcs; for example RPC_REQUEST_SEND_CARD = 7 is
        /// RequestSendCard, the eighth entry, so a new RPC has to be added to both lists in step.
        /// </summary>
        public const byte RPC_REQUEST_SEND_LINK = 0;
        public const byte RPC_REQUEST_ADD_TO_CARD = 1;
        public const byte RPC_REQUEST_CARD_ORDER = 2;
        public const byte RPC_SET_CARD_ORDER = 3;
        public const byte RPC_REQUEST_I_D = 4;
        public const byte RPC_SET_APPEARANCE = 5;
        public const byte RPC_SEND_MESSAGE = 6;
        public const byte RPC_REQUEST_SEND_CARD = 7;

        public ChainPlayerNetworkObject networkObject = null;

        public abstract void RequestSendLink(RpcArgs args);
        public abstract void RequestAddToCard(RpcArgs args);
        public abstract void RequestCardOrder(RpcArgs args);
        public abstract void SetCardOrder(RpcArgs args);
        public abstract void RequestID(RpcArgs args);
        public abstract void SetAppearance(RpcArgs args);
        public abstract void SendMessage(RpcArgs args);
        public abstract void RequestSendCard(RpcArgs args);

        /// <summary>
        /// Bind stores the new object in networkObject before returning it, so the behavior can
        /// reach it once the manager has made it.
        /// </summary>
        internal override NetworkObject Bind() { return networkObject = new ChainPlayerNetworkObject(); }

        internal override Action<RpcArgs>[] Rpcs { get { return new Action<RpcArgs>[] { RequestSendLink, RequestAddToCard, RequestCardOrder, SetCardOrder, RequestID, SetAppearance, SendMessage, RequestSendCard }; } }
    }

    /// <summary>
    /// Declares no synced fields; the player's state travels through the RPCs above.
    /// </summary>
    public class ChainPlayerNetworkObject : NetworkObject
    {
    }
}
