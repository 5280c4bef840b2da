// Stand-in for Forge's NetworkManager and MainThreadManager: objects created for every peer,
// RPCs, synced fields, scenes followed by clients, and the master server calls. The generated
// half of NetworkManager (prefab arrays, Instantiate<Name>) is in src/Generated.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using BeardedManStudios.Forge.Networking.Frame;
using BeardedManStudios.SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BeardedManStudios.Forge.Networking.Unity
{
    public class MainThreadManager : MonoBehaviour
    {
        public enum UpdateType { FixedUpdate }

        static MainThreadManager instance;
        static readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

        public static MainThreadManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("Main Thread Manager");
                    instance = go.AddComponent<MainThreadManager>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        /// <summary>Runs the action on the main thread, at this object's next Update.</summary>
        public static void Run(Action action, UpdateType type = UpdateType.FixedUpdate) { actions.Enqueue(action); }

        /// <summary>
        /// This stub runs every queued action here in Update, whatever UpdateType was given to Run;
        /// Forge's manager keeps a separate queue for each update type and runs FixedUpdate work in
        /// FixedUpdate.
        /// </summary>
        void Update()
        {
            for (int count = actions.Count; count > 0 && actions.TryDequeue(out Action action); count--)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void OnDestroy() { actions.Clear(); }
    }

    public partial class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Instance { get; private set; }
        public NetWorker Networker { get; private set; }
        public bool IsServer { get { return Networker is IServer; } }

        public delegate void InstantiateEvent(INetworkBehavior behavior, NetworkObject obj);
        public event InstantiateEvent objectInitialized;
        public delegate void SceneChangingEvent(int buildIndex, LoadSceneMode mode);
        public event SceneChangingEvent networkSceneChanging;

        readonly SortedDictionary<uint, NetworkObject> objects = new SortedDictionary<uint, NetworkObject>();
        readonly List<(NetworkObject obj, object[] rpc)> buffered = new List<(NetworkObject, object[])>();
        readonly Dictionary<int, NetworkObject> pending = new Dictionary<int, NetworkObject>();
        uint nextObjectId = 1;
        int nextToken = 1;
        int currentScene = -1, heldScene = -1;
        bool heldSceneLoaded;
        Link masterLink;

        private partial GameObject[] Prefabs(string contract);

        void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            Rpc.MainThreadRunner = MainThreadManager.Instance;
            SceneManager.sceneLoaded += SceneLoaded;
        }

        void OnDestroy()
        {
            if (Instance != this) return;
            SceneManager.sceneLoaded -= SceneLoaded;
            Networker?.Disconnect(false);
            masterLink?.Close();
        }

        public void Initialize(NetWorker networker, string masterServerHost = "", ushort masterServerPort = 15940, JSONNode masterServerRegisterData = null)
        {
            Networker = networker;
            objects.Clear();
            buffered.Clear();
            pending.Clear();
            heldScene = -1;
            if (networker is IServer && masterServerRegisterData != null) RegisterOnMaster(masterServerHost, masterServerPort, masterServerRegisterData);
        }

        /// <summary>Closes the networker; the manager stays for the next connection.</summary>
        public void Disconnect() { Networker?.Disconnect(false); }

        // ---- Objects ----

        T Spawn<T>(string contract, int index, Vector3? position) where T : NetworkBehavior
        {
            NetworkObject obj = Make(contract, index, position, Networker.Me);
            if (IsServer)
            {
                Register(obj, nextObjectId++);
            }
            else
            {
                int token = nextToken++;
                pending[token] = obj;
                Networker.Send(null, new object[] { (byte)Message.CreateRequest, token, contract, index, position });
            }
            return (T)obj.behavior;
        }

        /// <summary>The object is known here: on the server it is also made on every other peer.</summary>
        void Register(NetworkObject obj, uint id, NetworkingPlayer creator = null, int token = 0)
        {
            obj.id = id;
            obj.registered = true;
            objects[id] = obj;
            if (IsServer)
            {
                if (creator != null) Networker.Send(creator, new object[] { (byte)Message.Created, token, id });
                foreach (NetworkingPlayer player in Clients(creator)) Networker.Send(player, CreateMessage(obj));
            }
            foreach (Action send in obj.held.ToArray()) send();
            obj.held.Clear();
            try
            {
                obj.behavior.StartNetwork();
                objectInitialized?.Invoke(obj.behavior, obj);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        object[] CreateMessage(NetworkObject obj)
        {
            return new object[] { (byte)Message.Create, obj.id, obj.contract, obj.prefabIndex, obj.Owner.NetworkId, obj.behavior.transform.position, obj.Fields };
        }

        IEnumerable<NetworkingPlayer> Clients(NetworkingPlayer except)
        {
            return Networker.Players.Where(p => !p.IsHost && p != except).ToArray();
        }

        internal void SendRpc(NetworkObject obj, byte methodId, Receivers receivers, object[] args, NetworkingPlayer from = null)
        {
            if (obj.Networker != Networker) return;
            var message = new object[] { (byte)Message.Rpc, obj.id, methodId, (int)receivers, args };
            if (IsServer)
            {
                if (receivers != Receivers.Server)
                {
                    foreach (NetworkingPlayer player in Clients(from)) Networker.Send(player, message);
                }
                if (receivers == Receivers.AllBuffered || receivers == Receivers.OthersBuffered) buffered.Add((obj, message));
                if (from != null || receivers == Receivers.All || receivers == Receivers.AllBuffered || receivers == Receivers.Server) Invoke(obj, methodId, args);
            }
            else
            {
                Networker.Send(null, message);
                if (receivers == Receivers.All || receivers == Receivers.AllBuffered) Invoke(obj, methodId, args);
            }
        }

        void Invoke(NetworkObject obj, byte methodId, object[] args)
        {
            if (!obj.behavior) return;
            try
            {
                obj.behavior.Rpcs[methodId](new RpcArgs(args));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal void SendField(NetworkObject obj, int index, object value, NetworkingPlayer from)
        {
            if (obj.Networker != Networker) return;
            var message = new object[] { (byte)Message.Field, obj.id, index, value };
            if (IsServer)
            {
                foreach (NetworkingPlayer player in Clients(from)) Networker.Send(player, message);
            }
            else
            {
                Networker.Send(null, message);
            }
        }

        /// <summary>Removes the object here, tells the other peers, and destroys its game object.</summary>
        internal void Remove(NetworkObject obj, NetworkingPlayer from, bool tell)
        {
            obj.destroyed = true;
            if (obj.Networker == Networker && obj.registered)
            {
                objects.Remove(obj.id);
                buffered.RemoveAll(b => b.obj == obj);
                var message = new object[] { (byte)Message.Destroy, obj.id };
                if (IsServer && tell)
                {
                    foreach (NetworkingPlayer player in Clients(from)) Networker.Send(player, message);
                }
                else if (tell)
                {
                    Networker.Send(null, message);
                }
            }
            if (obj.behavior) Destroy(obj.behavior.gameObject);
        }

        NetworkObject Find(object id)
        {
            if (objects.TryGetValue((uint)id, out NetworkObject obj) && obj.behavior) return obj;
            return null;
        }

        // ---- Scenes: the server's scene is followed by its clients ----

        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.buildIndex == heldScene) heldSceneLoaded = true;
            if (!IsServer || scene.buildIndex == 0) return;
            currentScene = scene.buildIndex;
            foreach (NetworkingPlayer player in Clients(null)) Networker.Send(player, new object[] { (byte)Message.Scene, currentScene, (int)mode });
        }

        void FollowScene(int index, LoadSceneMode mode)
        {
            heldScene = index;
            heldSceneLoaded = false;
            if (networkSceneChanging != null) networkSceneChanging(index, mode);
            else SceneManager.LoadSceneAsync(index, mode);
        }

        // ---- What arrived, on the main thread, in order ----

        void Update()
        {
            if (Networker == null) return;
            if (Networker is UDPServer server) server.CheckTimeouts();
            while (true)
            {
                // Once told of a scene, a client applies nothing more until that scene has started.
                if (heldScene >= 0)
                {
                    if (!heldSceneLoaded) return;
                    heldScene = -1;
                }
                if (!Networker.inbox.TryDequeue(out var item)) return;
                try
                {
                    Receive(item.from, item.message);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void Receive(NetworkingPlayer from, object[] m)
        {
            switch ((Message)(byte)m[0])
            {
                case Message.Join:
                    if (((UDPServer)Networker).Admit(from)) Welcome(from);
                    break;
                case Message.Left:
                    if (IsServer) Networker.PlayerLeft(from, false);
                    else Networker.Closed();
                    break;
                case Message.Welcome:
                    Networker.Me = new NetworkingPlayer((uint)m[1], false, Networker);
                    break;
                case Message.Scene:
                    FollowScene((int)m[1], (LoadSceneMode)(int)m[2]);
                    break;
                case Message.CreateRequest:
                    NetworkObject made = Make((string)m[2], (int)m[3], (Vector3?)m[4], from);
                    Register(made, nextObjectId++, from, (int)m[1]);
                    break;
                case Message.Create:
                    uint ownerId = (uint)m[4];
                    NetworkingPlayer owner = ownerId == Networker.Me.NetworkId ? Networker.Me : new NetworkingPlayer(ownerId, ownerId == 0, Networker);
                    NetworkObject remote = Make((string)m[2], (int)m[3], (Vector3)m[5], owner);
                    object[] fields = (object[])m[6];
                    for (int i = 0; i < fields.Length; i++) remote.SetField(i, fields[i]);
                    Register(remote, (uint)m[1]);
                    break;
                case Message.Created:
                    if (pending.Remove((int)m[1], out NetworkObject mine) && mine.behavior) Register(mine, (uint)m[2]);
                    break;
                case Message.Rpc:
                    NetworkObject target = Find(m[1]);
                    if (target == null) break;
                    if (IsServer) SendRpc(target, (byte)m[2], (Receivers)(int)m[3], (object[])m[4], from);
                    else Invoke(target, (byte)m[2], (object[])m[4]);
                    break;
                case Message.Field:
                    NetworkObject synced = Find(m[1]);
                    if (synced == null) break;
                    synced.SetField((int)m[2], m[3]);
                    if (IsServer) SendField(synced, (int)m[2], m[3], from);
                    break;
                case Message.Destroy:
                    NetworkObject gone = Find(m[1]);
                    if (gone != null && (!IsServer || gone.Owner == from)) Remove(gone, from, IsServer);
                    break;
            }
        }

        NetworkObject Make(string contract, int index, Vector3? position, NetworkingPlayer owner)
        {
            GameObject[] prefabs = Prefabs(contract);
            GameObject go = position.HasValue ? Instantiate(prefabs[index], position.Value, Quaternion.identity) : Instantiate(prefabs[index]);
            NetworkBehavior behavior = go.GetComponent<NetworkBehavior>();
            NetworkObject obj = behavior.Bind();
            obj.behavior = behavior;
            obj.manager = this;
            obj.Networker = Networker;
            obj.Owner = owner;
            obj.contract = contract;
            obj.prefabIndex = index;
            return obj;
        }

        /// <summary>A joining client gets the server's scene, then the live objects, then the buffered RPCs.</summary>
        void Welcome(NetworkingPlayer player)
        {
            Networker.Send(player, new object[] { (byte)Message.Welcome, player.NetworkId });
            if (currentScene > 0) Networker.Send(player, new object[] { (byte)Message.Scene, currentScene, (int)LoadSceneMode.Additive });
            foreach (NetworkObject dead in objects.Values.Where(o => !o.behavior).ToArray()) Remove(dead, null, true);
            foreach (NetworkObject obj in objects.Values) Networker.Send(player, CreateMessage(obj));
            foreach (var (obj, rpc) in buffered) Networker.Send(player, rpc);
        }

        // ---- The master server ----

        public JSONNode MasterServerRegisterData(NetWorker server, string id, string serverName, string type, string mode, string comment = "", bool useElo = false, int eloRequired = 0)
        {
            // useElo and eloRequired are ignored in this stub; Forge's version writes the elo
            // settings into the register data.
            var data = new JSONNode();
            data["id"] = id;
            data["name"] = serverName;
            data["type"] = type;
            data["mode"] = mode;
            data["comment"] = comment;
            data["port"] = server is UDPServer udp ? udp.Port.ToString() : "0";
            return data;
        }

        void RegisterOnMaster(string host, ushort port, JSONNode data)
        {
            try
            {
                var client = new TcpClient();
                client.Connect(host, port);
                masterLink = new Link(client, _ => { }, () => Debug.Log("The master server closed the listing's connection"));
                masterLink.Send(new object[] { "register", data.ToString() });
            }
            catch (SocketException e)
            {
                Debug.LogWarning($"Can't reach the master server at {host}:{port}; going on without it ({e.Message})");
            }
        }

        public void UpdateMasterServerListing(NetWorker server, string comment, string gameType, string mode)
        {
            masterLink?.Send(new object[] { "update", comment, gameType, mode });
        }

        /// <summary>Asks the master server for listings; the callback runs on the main thread, with null if it can't be reached.</summary>
        public void MatchmakingServersFromMasterServer(string masterServerHost, ushort masterServerPort, int elo, Action<MasterServerResponse> callback = null, string gameId = "", string gameType = "any", string gameMode = "all")
        {
            // This stub does not send the elo argument, so listings are not filtered by it;
            // Forge's query passes it to the master server.
            new Thread(() =>
            {
                MasterServerResponse response = null;
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(masterServerHost, masterServerPort);
                        NetworkStream stream = client.GetStream();
                        Frames.Write(stream, new object[] { "query", gameId, gameType, gameMode });
                        response = new MasterServerResponse(Frames.Read(stream));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"Can't reach the master server at {masterServerHost}:{masterServerPort} ({e.Message})");
                }
                MainThreadManager.Run(() => callback?.Invoke(response));
            }) { IsBackground = true }.Start();
        }
    }
}
