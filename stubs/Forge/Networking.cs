// Stand-in for Forge Networking Remastered's networkers: a server and its clients over TCP,
// with length-prefixed frames. The class names stay Forge's.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BeardedManStudios.Forge.Networking.Frame;
using BeardedManStudios.Forge.Networking.Unity;
using UnityEngine;

namespace BeardedManStudios.Forge.Networking
{
    /// <summary>
    /// Forge's own enum has more targets, among them Others and Target. This stub offers only these
    /// four.
    /// </summary>
    public enum Receivers { All, AllBuffered, OthersBuffered, Server }

    public class RpcArgs
    {
        readonly object[] args;
        int next;

        public RpcArgs(object[] args) { this.args = args; }

        public T GetNext<T>() { return (T)args[next++]; }
    }

    public interface INetworkBehavior { }

    public interface IServer
    {
        /// <summary>Closes the player's link; the player is removed later, not inside the caller's loop.</summary>
        void Disconnect(NetworkingPlayer player, bool forced);
    }

    public static class Rpc
    {
        public static MainThreadManager MainThreadRunner;
    }

    public delegate void BaseNetworkEvent(NetWorker sender);
    public delegate void PlayerEvent(NetworkingPlayer player, NetWorker sender);

    public class NetworkingPlayer
    {
        public uint NetworkId { get; }
        public bool IsHost { get; }
        public NetWorker Networker { get; }
        public event BaseNetworkEvent disconnected;

        internal Link link;
        internal long lastHeard = Environment.TickCount64;

        internal NetworkingPlayer(uint id, bool host, NetWorker networker)
        {
            NetworkId = id;
            IsHost = host;
            Networker = networker;
        }

        internal void Disconnected() { disconnected?.Invoke(Networker); }
    }

    /// <summary>The messages on the wire; Join and Left are posted by the link itself.</summary>
    enum Message : byte { Join, Left, Heartbeat, Welcome, Scene, Create, CreateRequest, Created, Rpc, Field, Destroy }

    public abstract class NetWorker
    {
        public bool IsBound { get; protected set; }
        public NetworkingPlayer Me { get; internal set; }
        public List<NetworkingPlayer> Players { get; } = new List<NetworkingPlayer>();

        public event BaseNetworkEvent disconnected;
        public event PlayerEvent playerDisconnected;
        public event PlayerEvent playerTimeout;

        /// <summary>What arrived, in order, for the main thread (NetworkManager.Update).</summary>
        internal readonly ConcurrentQueue<(NetworkingPlayer from, object[] message)> inbox = new ConcurrentQueue<(NetworkingPlayer, object[])>();
        bool closed;

        internal void Post(NetworkingPlayer from, object[] message) { inbox.Enqueue((from, message)); }

        internal abstract void Send(NetworkingPlayer to, object[] message);

        public abstract void Disconnect(bool forced);

        internal void Closed()
        {
            if (closed) return;
            closed = true;
            IsBound = false;
            disconnected?.Invoke(this);
        }

        internal void PlayerLeft(NetworkingPlayer player, bool timedOut)
        {
            if (!Players.Remove(player)) return;
            player.link.Close();
            if (timedOut) playerTimeout?.Invoke(player, this);
            else playerDisconnected?.Invoke(player, this);
            player.Disconnected();
        }
    }

    public class UDPServer : NetWorker, IServer
    {
        const int TimeoutMilliseconds = 15000;
        readonly int maxConnections;
        TcpListener listener;
        uint nextId = 1;

        public ushort Port { get; private set; }

        public UDPServer(int maxConnections)
        {
            this.maxConnections = maxConnections;
            Me = new NetworkingPlayer(0, true, this);
            Players.Add(Me);
        }

        public void Connect(string host, ushort port)
        {
            try
            {
                listener = new TcpListener(IPAddress.Parse(host), port);
                listener.Start();
                Port = port;
                IsBound = true;
                new Thread(Accept) { IsBackground = true }.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError($"Can't listen on {host}:{port}: {e.Message}");
            }
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                var player = new NetworkingPlayer(nextId++, false, this);
                player.link = new Link(client, message =>
                {
                    player.lastHeard = Environment.TickCount64;
                    Post(player, message);
                }, () => Post(player, new object[] { (byte)Message.Left }));
                Post(player, new object[] { (byte)Message.Join });
            }
        }

        /// <summary>Admits a joined player, or refuses one past the limit.</summary>
        internal bool Admit(NetworkingPlayer player)
        {
            if (Players.Count > maxConnections)
            {
                player.link.Close();
                return false;
            }
            Players.Add(player);
            return true;
        }

        internal void CheckTimeouts()
        {
            foreach (NetworkingPlayer player in Players.ToArray())
            {
                if (!player.IsHost && Environment.TickCount64 - player.lastHeard > TimeoutMilliseconds) PlayerLeft(player, true);
            }
        }

        internal override void Send(NetworkingPlayer to, object[] message) { to.link?.Send(message); }

        /// <summary>
        /// The forced flag is ignored here: the player's link only stops sending, and the peer is
        /// removed later, when its link closes. In Forge the flag chooses between a graceful and an
        /// immediate disconnect.
        /// </summary>
        public void Disconnect(NetworkingPlayer player, bool forced) { player.link?.Shutdown(); }

        public override void Disconnect(bool forced)
        {
            listener?.Stop();
            foreach (NetworkingPlayer player in Players) player.link?.Close();
            Closed();
        }
    }

    public class UDPClient : NetWorker
    {
        Link link;
        System.Threading.Timer heartbeat;

        public void Connect(string host, ushort port)
        {
            try
            {
                var client = new TcpClient();
                client.Connect(host, port);
                link = new Link(client, message => Post(null, message), () => Post(null, new object[] { (byte)Message.Left }));
                IsBound = true;
                heartbeat = new System.Threading.Timer(_ => link.Send(new object[] { (byte)Message.Heartbeat }), null, 1000, 1000);
            }
            catch (SocketException e)
            {
                Debug.LogError($"Can't connect to {host}:{port}: {e.Message}");
            }
        }

        internal override void Send(NetworkingPlayer to, object[] message) { link?.Send(message); }

        /// <summary>
        /// The forced flag is ignored here as well: the heartbeat stops, sending ends, and the
        /// disconnected event is raised straight away. Forge uses the flag to choose between a
        /// graceful and an immediate close.
        /// </summary>
        public override void Disconnect(bool forced)
        {
            heartbeat?.Dispose();
            link?.Shutdown();
            Closed();
        }
    }

    /// <summary>One TCP connection: frames out under a lock, frames in on a thread of its own.</summary>
    sealed class Link
    {
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object sending = new object();

        public Link(TcpClient client, Action<object[]> received, Action closed)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            new Thread(() =>
            {
                try
                {
                    object[] message;
                    while ((message = Frames.Read(stream)) != null) received(message);
                }
                catch (Exception) { }
                closed();
            }) { IsBackground = true }.Start();
        }

        public void Send(object[] message)
        {
            lock (sending)
            {
                try
                {
                    Frames.Write(stream, message);
                }
                catch (Exception) { }
            }
        }

        /// <summary>Ends sending after what was sent; the other side then closes.</summary>
        public void Shutdown()
        {
            lock (sending)
            {
                try
                {
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception) { }
            }
        }

        public void Close() { client.Close(); }
    }
}

namespace BeardedManStudios.Forge.Networking.Frame
{
    /// <summary>Length-prefixed frames holding a list of typed values.</summary>
    public static class Frames
    {
        public static void Write(Stream stream, object[] message)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            WriteValue(writer, message);
            var frame = new byte[4 + body.Length];
            BitConverter.TryWriteBytes(frame, (int)body.Length);
            body.ToArray().CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>The next frame, or null at the end of the stream.</summary>
        public static object[] Read(Stream stream)
        {
            var length = new byte[4];
            if (!Fill(stream, length)) return null;
            var body = new byte[BitConverter.ToInt32(length)];
            if (!Fill(stream, body)) return null;
            return (object[])ReadValue(new BinaryReader(new MemoryStream(body)));
        }

        static bool Fill(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            }
            return true;
        }

        static void WriteValue(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)0); break;
                case byte b: w.Write((byte)1); w.Write(b); break;
                case int i: w.Write((byte)2); w.Write(i); break;
                case uint u: w.Write((byte)3); w.Write(u); break;
                case bool b: w.Write((byte)4); w.Write(b); break;
                case string s: w.Write((byte)5); w.Write(s); break;
                case float f: w.Write((byte)6); w.Write(f); break;
                case double d: w.Write((byte)7); w.Write(d); break;
                case Vector3 v: w.Write((byte)8); w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
                case object[] list:
                    w.Write((byte)9);
                    w.Write(list.Length);
                    foreach (object item in list) WriteValue(w, item);
                    break;
                default: throw new ArgumentException("Can't send a " + value.GetType());
            }
        }

        static object ReadValue(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 0: return null;
                case 1: return r.ReadByte();
                case 2: return r.ReadInt32();
                case 3: return r.ReadUInt32();
                case 4: return r.ReadBoolean();
                case 5: return r.ReadString();
                case 6: return r.ReadSingle();
                case 7: return r.ReadDouble();
                case 8: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                default:
                    var list = new object[r.ReadInt32()];
                    for (int i = 0; i < list.Length; i++) list[i] = ReadValue(r);
                    return list;
            }
        }
    }
}
