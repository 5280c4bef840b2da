// Network contract code, as Forge's wizard generates it for the VOIPPlayer contract.
using System;

namespace BeardedManStudios.Forge.Networking.Generated
{
    public abstract class VOIPPlayerBehavior : NetworkBehavior
    {
        /// <summary>
        /// Its value 0 is SendWebRTCKey's index in Rpcs, which is how an incoming call finds the
        /// method.
        /// </summary>
        public const byte RPC_SEND_W_E_B_R_T_C_KEY = 0;

        public VOIPPlayerNetworkObject networkObject = null;

        public abstract void SendWebRTCKey(RpcArgs args);

        internal override NetworkObject Bind() { return networkObject = new VOIPPlayerNetworkObject(); }

        internal override Action<RpcArgs>[] Rpcs { get { return new Action<RpcArgs>[] { SendWebRTCKey }; } }
    }

    public class VOIPPlayerNetworkObject : NetworkObject
    {
    }
}
