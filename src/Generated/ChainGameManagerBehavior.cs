// Network contract code, as Forge's wizard generates it for the ChainGameManager contract.
using System;
using UnityEngine;

namespace BeardedManStudios.Forge.Networking.Generated
{
    public abstract class ChainGameManagerBehavior : NetworkBehavior
    {
        /// <summary>
        /// Each RPC id is the position of its method in Rpcs below, because an incoming call runs
        /// Rpcs[methodId]; for example RPC_SEND_CARD = 4 reaches SendCard, the fifth entry.
        /// </summary>
        public const byte RPC_SETUP_GAME = 0;
        public const byte RPC_SEND_LINK = 1;
        public const byte RPC_NODE_COMPLETE = 2;
        public const byte RPC_ADD_TO_CARD = 3;
        public const byte RPC_SEND_CARD = 4;

        public ChainGameManagerNetworkObject networkObject = null;

        public abstract void SetupGame(RpcArgs args);
        public abstract void SendLink(RpcArgs args);
        public abstract void NodeComplete(RpcArgs args);
        public abstract void AddToCard(RpcArgs args);
        public abstract void SendCard(RpcArgs args);

        internal override NetworkObject Bind() { return networkObject = new ChainGameManagerNetworkObject(); }

        internal override Action<RpcArgs>[] Rpcs { get { return new Action<RpcArgs>[] { SetupGame, SendLink, NodeComplete, AddToCard, SendCard }; } }
    }

    public class ChainGameManagerNetworkObject : NetworkObject
    {
        double timerValue;

        public double timer
        {
            get { return timerValue; }
            set
            {
                // An unchanged value returns before FieldChanged, so assigning the same timer
                // twice calls FieldChanged only once.
                if (timerValue == value) return;
                timerValue = value;
                FieldChanged(0, value);
            }
        }

        internal override object[] Fields { get { return new object[] { timerValue }; } }

        /// <summary>
        /// Writes the backing field rather than the property, so a value applied from a peer does
        /// not go through FieldChanged again; the index is ignored because timer is field 0, the
        /// only one.
        /// </summary>
        internal override void SetField(int index, object value) { timerValue = (double)value; }
    }
}
