// Network contract code, as Forge's wizard generates it for the FacilitatorSessionManager contract.
using System;

namespace BeardedManStudios.Forge.Networking.Generated
{
    public abstract class FacilitatorSessionManagerBehavior : NetworkBehavior
    {
        /// <summary>
        /// The nine ids run from 0 to 8 in the same order as the methods in Rpcs, because an
        /// incoming call runs Rpcs[methodId]; RPC_END_SESSION = 8 reaches EndSession, so inserting
        /// one method shifts every later id.
        /// </summary>
        public const byte RPC_REMOVE_PLAYER_ID = 0;
        public const byte RPC_NOTIFY_PLAYER_ID = 1;
        public const byte RPC_ADD_LIFESAVER = 2;
        public const byte RPC_CHANGE_TO_SCENE = 3;
        public const byte RPC_SETUP_GAME = 4;
        public const byte RPC_TIMER_CONTROL = 5;
        public const byte RPC_KICK_PLAYER = 6;
        public const byte RPC_FINISH_GAME = 7;
        public const byte RPC_END_SESSION = 8;

        public FacilitatorSessionManagerNetworkObject networkObject = null;

        public abstract void RemovePlayerID(RpcArgs args);
        public abstract void NotifyPlayerID(RpcArgs args);
        public abstract void AddLifesaver(RpcArgs args);
        public abstract void ChangeToScene(RpcArgs args);
        public abstract void SetupGame(RpcArgs args);
        public abstract void TimerControl(RpcArgs args);
        public abstract void KickPlayer(RpcArgs args);
        public abstract void FinishGame(RpcArgs args);
        public abstract void EndSession(RpcArgs args);

        /// <summary>
        /// Bind replaces networkObject with a fresh object on each call; the manager calls it once,
        /// when it makes the prefab instance.
        /// </summary>
        internal override NetworkObject Bind() { return networkObject = new FacilitatorSessionManagerNetworkObject(); }

        /// <summary>
        /// The array is rebuilt on every read, so each dispatched RPC allocates it anew.
        /// </summary>
        internal override Action<RpcArgs>[] Rpcs { get { return new Action<RpcArgs>[] { RemovePlayerID, NotifyPlayerID, AddLifesaver, ChangeToScene, SetupGame, TimerControl, KickPlayer, FinishGame, EndSession }; } }
    }

    public class FacilitatorSessionManagerNetworkObject : NetworkObject
    {
    }
}
