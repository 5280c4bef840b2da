// Stand-in for Forge's network objects and behaviours: the base classes that the generated
// contract code (src/Generated) builds on.
using System;
using System.Collections.Generic;
using BeardedManStudios.Forge.Networking.Unity;
using UnityEngine;

namespace BeardedManStudios.Forge.Networking
{
    public abstract class NetworkObject
    {
        internal uint id;
        internal bool registered, destroyed;
        internal NetworkBehavior behavior;
        internal NetworkManager manager;
        internal string contract;
        internal int prefabIndex;
        internal readonly List<Action> held = new List<Action>();

        public NetWorker Networker { get; internal set; }
        public NetworkingPlayer Owner { get; internal set; }
        public bool IsOwner { get { return Owner.NetworkId == Networker.Me.NetworkId; } }
        public bool IsServer { get { return Networker is IServer; } }
        public uint MyPlayerId { get { return Networker.Me.NetworkId; } }

        /// <summary>Sends an RPC; before the server has registered the object it is held, then sent.</summary>
        public void SendRpc(byte methodId, Receivers receivers, params object[] args)
        {
            if (destroyed) return;
            if (!registered)
            {
                held.Add(() => SendRpc(methodId, receivers, args));
                return;
            }
            manager.SendRpc(this, methodId, receivers, args);
        }

        /// <summary>Removes the object on every peer; only the owner or the server may.</summary>
        public void Destroy(int timeInMilliseconds = 0)
        {
            if (destroyed || !(IsOwner || IsServer)) return;
            manager.Remove(this, null, true);
        }

        internal virtual object[] Fields { get { return Array.Empty<object>(); } }
        internal virtual void SetField(int index, object value) { }

        /// <summary>The owner sends a field that changed to the other peers.</summary>
        protected void FieldChanged(int index, object value)
        {
            if (registered && !destroyed && IsOwner) manager.SendField(this, index, value, null);
        }
    }

    public abstract class NetworkBehavior : MonoBehaviour, INetworkBehavior
    {
        protected virtual void NetworkStart() { }

        internal void StartNetwork() { NetworkStart(); }

        /// <summary>Makes and binds the typed networkObject.</summary>
        internal abstract NetworkObject Bind();

        internal abstract Action<RpcArgs>[] Rpcs { get; }
    }
}
