// Network contract code, as Forge's wizard generates it for the ChainLink contract.
using System;
using UnityEngine;

namespace BeardedManStudios.Forge.Networking.Generated
{
    public abstract class ChainLinkBehavior : NetworkBehavior
    {
        public const byte RPC_ASSIGN_TO_NODE = 0;

        public ChainLinkNetworkObject networkObject = null;

        public abstract void AssignToNode(RpcArgs args);

        internal override NetworkObject Bind() { return networkObject = new ChainLinkNetworkObject(); }

        internal override Action<RpcArgs>[] Rpcs { get { return new Action<RpcArgs>[] { AssignToNode }; } }
    }

    public class ChainLinkNetworkObject : NetworkObject
    {
        Vector3 positionValue;

        public Vector3 position
        {
            get { return positionValue; }
            set
            {
                // An equal position returns before FieldChanged, so only a changed position is
                // passed on, as field 0.
                if (positionValue == value) return;
                positionValue = value;
                FieldChanged(0, value);
            }
        }

        internal override object[] Fields { get { return new object[] { positionValue }; } }

        /// <summary>
        /// Fields and SetField share index 0: a Create message carries Fields, and the receiver
        /// puts each entry back with SetField(i, fields[i]), so the value there must cast to
        /// Vector3.
        /// </summary>
        internal override void SetField(int index, object value) { positionValue = (Vector3)value; }
    }
}
