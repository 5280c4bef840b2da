// Stand-in for Forge's master server, its answers and the SimpleJSON register data: listings
// (game id, name, type, mode, comment, address, port) kept while the registering server's
// connection is open, and answers to matchmaking queries. `runner -- master` starts it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using BeardedManStudios.Forge.Networking.Frame;

namespace BeardedManStudios.SimpleJSON
{
    public class JSONNode
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string key]
        {
            get { return values.TryGetValue(key, out string value) ? value : null; }
            set { values[key] = value; }
        }

        public override string ToString() { return JsonSerializer.Serialize(values); }
    }
}

namespace BeardedManStudios.Forge.Networking
{
    public class MasterServerResponse
    {
        /// <summary>
        /// Only Address, Port and Mode are filled in this stub; Forge's Server also carries the
        /// listing's name, comment, type and player counts.
        /// </summary>
        public class Server
        {
            public string Address;
            public ushort Port;
            public string Mode;
        }

        public List<Server> serverResponse = new List<Server>();

        internal MasterServerResponse(object[] answer)
        {
            foreach (object[] listing in answer.Skip(1))
            {
                serverResponse.Add(new Server { Address = (string)listing[0], Port = ushort.Parse((string)listing[1]), Mode = (string)listing[2] });
            }
        }
    }

    public class MasterServer
    {
        sealed class Listing
        {
            public Dictionary<string, string> data;
            public string address;
        }

        readonly List<Listing> listings = new List<Listing>();
        readonly TcpListener listener;

        public MasterServer(string host, ushort port)
        {
            listener = new TcpListener(IPAddress.Parse(host), port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            Listing listing = null;
            try
            {
                var stream = client.GetStream();
                object[] message;
                while ((message = Frames.Read(stream)) != null)
                {
                    lock (listings)
                    {
                        switch ((string)message[0])
                        {
                            case "register":
                                listing = new Listing
                                {
                                    data = JsonSerializer.Deserialize<Dictionary<string, string>>((string)message[1]),
                                    address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString(),
                                };
                                listings.Add(listing);
                                Console.Error.WriteLine($"Registered {listing.data["name"]} at {listing.address}:{listing.data["port"]}");
                                break;
                            case "update":
                                listing.data["comment"] = (string)message[1];
                                listing.data["type"] = (string)message[2];
                                listing.data["mode"] = (string)message[3];
                                break;
                            case "query":
                                var answer = new List<object> { "servers" };
                                foreach (Listing l in listings.Where(l => Matches(l, (string)message[1], (string)message[2], (string)message[3])))
                                {
                                    answer.Add(new object[] { l.address, l.data["port"], l.data["mode"] });
                                }
                                Frames.Write(stream, answer.ToArray());
                                break;
                        }
                    }
                }
            }
            catch (Exception) { }
            lock (listings) listings.Remove(listing);
            client.Close();
        }

        static bool Matches(Listing listing, string gameId, string gameType, string gameMode)
        {
            return listing.data["id"] == gameId && (gameType == "any" || listing.data["type"] == gameType) && (gameMode == "all" || listing.data["mode"] == gameMode);
        }
    }
}
