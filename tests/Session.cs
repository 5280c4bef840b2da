/*
 * Builds a full multi-process session. It starts the master, then the server, and waits until the
 * master logs the server's registration. Next it starts a client and logs it in as facilitator,
 * then joins one client per name. Every peer goes through Add, so Dispose stops them all. The
 * other methods read the server's show output with regexes. Play steps through moves by waiting
 * for the acting player to see the server's belts, clicking, and then waiting for the server's
 * stations to change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>A master, a server, a logged-in facilitator and players at the game choice screen, as processes.</summary>
sealed class Session : IDisposable
{
    public readonly Peer Master, Server, Facilitator;
    public readonly Peer[] Players;
    readonly string[] names;
    readonly List<Peer> peers = new List<Peer>();

    public Session(params string[] names)
    {
        Master = Add(new Peer("master"));
        Master.WaitForLog("Master server on");
        Server = Add(new Peer("server"));
        // Clients are started only after the server is registered at this address with the master.
        Master.WaitForLog("Registered Forge Game at 127.0.0.1:15937");
        Facilitator = Add(new Peer());
        Facilitator.WaitFor("Title");
        Facilitator.Do("click Facilitator Tab", "type Code facilitator-code-1", "click Log In");
        Facilitator.WaitFor("Customer Order \"Customer Order\"");
        this.names = names;
        // Players are joined one by one in the order of names, so Players[i] is names[i].
        Players = names.Select(name => Join(name)).ToArray();
    }

    public Peer Add(Peer peer)
    {
        peers.Add(peer);
        return peer;
    }

    public Peer Join(string name)
    {
        Peer player = Add(new Peer());
        player.WaitFor("Title");
        player.Do("type Name " + name, "click Play");
        // A player may land on either screen, depending on whether a game is already running.
        player.WaitFor("Waiting for the facilitator|Game \\(active\\)");
        return player;
    }

    public void ToLobby(string game)
    {
        Facilitator.Do("click " + game);
        Facilitator.WaitFor("Setup \\(active\\)");
        Facilitator.Do($"slide Player Count {Players.Length}", "click Set Up");
        // The lobby is ready only once the facilitator's screen lists every player's name.
        foreach (string name in names) Facilitator.WaitFor($"Name \"{name}\"");
    }

    /// <summary>Waits until every player has a station and card, and the links are dealt.</summary>
    public void Dealt()
    {
        // A station is assigned once Slot 1 shows a name that starts with a capital letter.
        foreach (Peer player in Players) player.WaitFor("Slot 1 \"[A-Z]");
        // Loops until two reads of the stations taken 1.5 seconds apart are equal and some belt
        // shows a capital-lettered link. The starting null forces at least one read.
        for (string dealt = null; dealt != Stations() || !Regex.IsMatch(dealt, "\\[belt [^\\]]*[A-Z]"); Thread.Sleep(1500)) dealt = Stations();
    }

    /// <summary>
    /// Each match runs from "Node" and a single digit to the end of its line.
    /// </summary>
    string Stations() { return string.Join("\n", Regex.Matches(Server.Show(), "Node \\d [^\\n]*").Select(m => m.Value)); }

    /// <summary>
    /// Keeps only the belt part of each node line, so a player's view and the server's can be
    /// compared.
    /// </summary>
    string Belts(string screen) { return string.Join("\n", Regex.Matches(screen, "Node \\d \\[belt [^\\]]*").Select(m => m.Value)); }

    /// <summary>The server's stations: belts (bottom first), card link counts, orders and the order card's holder.</summary>
    public (List<ChainType>[] belts, int[] cards, ChainType[][] orders, int holder) State()
    {
        // Groups: 1 is the node number, 2 the belt, 3 the card, 4 the order, and 5 is present only
        // on the order card's holder.
        MatchCollection nodes = Regex.Matches(Server.Show(), "Node (\\d) \\[belt ([^\\]]*)\\] \\[card ([^\\]]*)\\] \\[order ([^\\]]*)\\]( \\[holds)?");
        // A "-" marks an empty slot and becomes NULL.
        ChainType[] Types(Group g) => g.Value.Split(' ').Select(t => t == "-" ? ChainType.NULL : Enum.Parse<ChainType>(t)).ToArray();
        // Belts drop empty slots, cards count the filled ones ("A - -" gives 1), orders keep their
        // empty slots, and holder is 0 when no node holds the card.
        return (nodes.Select(n => Types(n.Groups[2]).Where(t => t != ChainType.NULL).ToList()).ToArray(),
            nodes.Select(n => Types(n.Groups[3]).Count(t => t != ChainType.NULL)).ToArray(),
            nodes.Select(n => Types(n.Groups[4])).ToArray(),
            nodes.Where(n => n.Groups[5].Success).Select(n => int.Parse(n.Groups[1].Value)).FirstOrDefault());
    }

    /// <summary>The player standing at the station.</summary>
    public Peer At(int node)
    {
        // Picks the player whose own screen shows this node followed by a Label line and Name
        // "You"; First throws if no player matches.
        return Players.First(p => Regex.IsMatch(p.Show(), $"Node {node} [^\\n]*\\n *Label\\n *Name \"You\""));
    }

    /// <summary>Each move clicked by the player at its station, once the server has taken the one before.</summary>
    public void Play(List<(int from, int to)> moves, int holder = 0)
    {
        foreach (var (from, to) in moves)
        {
            string before = Stations();
            Peer player = At(from);
            // Waits up to 50 tries of 100 ms for the player to see the same belts as the server
            // before it acts.
            for (int wait = 0; Belts(player.Show()) != Belts(before); wait++)
            {
                Assert.True(wait < 50, $"The belts never reached {from}:\n{player.Show()}");
                Thread.Sleep(100);
            }
            if (to == 0)
            {
                // A holder above 0 means the customer order game, where the add button is named
                // differently.
                string button = holder > 0 ? "Add To Order" : "Add To Card";
                player.WaitFor(button + " \"");
                player.Do("click " + button);
            }
            else
            {
                player.Do("click Node " + to);
                // A send from the order card's holder needs an extra Pass Link click.
                if (from == holder)
                {
                    player.WaitFor("Pass Link");
                    player.Do("click Pass Link");
                }
            }
            // The next move waits until the server's stations differ from the state before this
            // one.
            for (int wait = 0; Stations() == before; wait++)
            {
                Assert.True(wait < 50, $"The server never took {from} to {to}:\n{player.Show()}");
                Thread.Sleep(100);
            }
        }
    }

    public void Dispose()
    {
        foreach (Peer peer in peers) peer.Dispose();
    }
}
