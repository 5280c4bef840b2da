/*
 * Drives whole sessions end to end. Each test builds a Session from player names, sends peers text
 * commands such as click, type, slide and quit through Do, and checks their screens with regular
 * expressions on what Show and WaitFor give back, or their logs through WaitForLog. Each step
 * waits for the screen the previous one leads to before acting. Moves are searched with Play.Solve
 * over the server's belts and orders and replayed with session.Play.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>Jobs across peers: a master, a server, a facilitator and players as separate processes.</summary>
public class NetworkTests
{
    [Fact]
    public void PlayersMeetTheFacilitatorThroughTheMasterServerAndFollowTheServersScreens()
    {
        using var session = new Session("Alice", "Bob");
        Peer alice = session.Players[0], bob = session.Players[1], facilitator = session.Facilitator;
        session.Server.WaitFor("Game Choice \\(active\\)");

        facilitator.Do("click Standard");
        facilitator.WaitFor("Setup \\(active\\)");
        // While the facilitator is in Setup, Alice still shows Game Choice: players change screen
        // only as the server does, here once Set Up opens the lobby.
        Assert.Contains("Game Choice (active)", alice.Show());
        facilitator.Do("slide Player Count 2", "click Set Up");
        facilitator.WaitFor("Name \"Alice\"");
        facilitator.WaitFor("Name \"Bob\"");
        alice.WaitFor("Lobby \\(active\\)");

        alice.WaitForLog("broadcasting the microphone at voice-");
        // WebcamRTCBroadcast makes the address from voice- plus eight characters cut from a Guid,
        // and \w+ captures all of it. Every other peer, the server included, must log receiving
        // from that exact address.
        string address = Regex.Match(alice.Log, "at (voice-\\w+)").Groups[1].Value;
        foreach (Peer peer in new[] { bob, facilitator, session.Server }) peer.WaitForLog("receiving from " + address);

        alice.Do("type Chat Input hi all");
        bob.WaitFor("Alice: hi all");

        facilitator.Do("click Begin");
        session.Dealt();
        string game = alice.Show();
        Assert.Contains("Time \"30:00\"", game);
        // The regex wants a Node line with an [order ...] tag, followed by Label and Name "You"
        // lines. A player's own station is named You, while Bob's station keeps his name.
        Assert.Matches("Node \\d [^\\n]*\\[order [A-Z]+[^\\n]*\\n *Label\\n *Name \"You\"", game);
        Assert.Contains("Name \"Bob\"", game);

        facilitator.Do("type Chat Input in the game");
        alice.WaitFor("Facilitator: in the game");
    }

    [Fact]
    public void KickedPlayersQuitLateJoinersGetTheGameAndLosingTheServerReturnsToTheTitle()
    {
        using var session = new Session("Alice", "Bob");
        Peer facilitator = session.Facilitator;
        session.ToLobby("Standard");

        // The second row's player is kicked: that client quits and its row goes.
        string second = Regex.Matches(facilitator.Show(), "Player Row\\(Clone\\)\\n *Name \"(\\w+)\"")[1].Groups[1].Value;
        // Join order decides who is in the second row, so the kicked peer, the staying peer and
        // the other name are all picked from the name read there.
        Peer kicked = session.Players[second == "Alice" ? 0 : 1], stays = session.Players[second == "Alice" ? 1 : 0];
        string other = second == "Alice" ? "Bob" : "Alice";
        facilitator.Do("click Kick#2");
        Assert.True(kicked.Exited());
        // With false, the wait is for the kicked name to leave the facilitator's list.
        facilitator.WaitFor($"Name \"{second}\"", false);

        facilitator.Do("click Begin");
        stays.WaitFor("Slot 1 \"[A-Z]");
        Peer carol = session.Join("Carol");
        // Carol, joining after Begin, gets the running game: her own station named You and the
        // remaining player's name.
        string late = carol.WaitFor("Slot 1 \"[A-Z]");
        Assert.Matches("Node \\d [^\\n]*\\[order [A-Z]+[^\\n]*\\n *Label\\n *Name \"You\"", late);
        Assert.Contains($"Name \"{other}\"", late);

        stays.Do("quit");
        facilitator.WaitFor($"Facilitator: {other} has disconnected.");

        session.Server.Dispose();
        carol.WaitFor("Title \\(active\\)");
        facilitator.WaitFor("Title \\(active\\)");
    }

    [Fact]
    public void StandardGameMovesNoticesClockAndLifesaverShowOnEveryClient()
    {
        using var session = new Session("Alice", "Bob", "Carol");
        session.ToLobby("Standard");
        session.Facilitator.Do("click Begin");
        session.Dealt();
        Peer one = session.At(1), facilitator = session.Facilitator;
        string view = one.Show();
        // Each of the three stations shows the default Head 0; only two names appear because the
        // viewer's own station reads You.
        Assert.Equal(3, Regex.Matches(view, "Head 0\\(Clone\\)").Count);
        Assert.Equal(2, Regex.Matches(view, "Name \"(Alice|Bob|Carol)\"").Count);

        facilitator.Do("click Play Pause");
        Thread.Sleep(2500);
        // The second click pauses the clock, so the time read from the server holds while each
        // peer is checked; the third click starts it again for the moves.
        facilitator.Do("click Play Pause");
        Thread.Sleep(1000);
        string time = Regex.Match(session.Server.Show(), "Time \"([^\"]+)\"").Groups[1].Value;
        Assert.NotEqual("30:00", time);
        foreach (Peer peer in session.Players.Append(facilitator)) Assert.Contains($"Time \"{time}\"", peer.Show());
        facilitator.Do("click Play Pause");

        one.Do("click Node 3");
        one.WaitFor("You aren't connected to this player.");
        one.Do("click OK");
        var state = session.State();
        // FindIndex gives the 0-based belt holding four links, and adding 1 makes it a station
        // number. Stations join only when their numbers differ by one. For example, with a full
        // belt at 3, station 2 clicks Node 3 and gets the no-space message.
        int full = System.Array.FindIndex(state.belts, b => b.Count == 4) + 1;
        Peer neighbour = session.At(full == 2 ? 1 : 2);
        neighbour.Do("click Node " + full);
        neighbour.WaitFor("This player has no space for links!");
        neighbour.Do("click OK");

        // Moves clicked by the players until a card gets its first link (a few deals allow none:
        // then one link is passed); every client sees the belts and cards as the server has them.
        System.Func<int, int, bool> joined = (a, b) => System.Math.Abs(a - b) == 1;
        var moves = Play.Solve(state.belts, state.orders, joined, 0, (belts, cards) => cards.Any(c => c > 0))
            ?? Play.Solve(state.belts, state.orders, joined, 0, (belts, cards) => belts[1].Count != state.belts[1].Count);
        session.Play(moves);
        foreach (Match station in Regex.Matches(session.Server.Show(), "Node \\d \\[belt [^\\]]*\\] \\[card [^\\]]*\\]"))
        {
            foreach (Peer player in session.Players) player.WaitFor(Regex.Escape(station.Value), true, 10);
        }
        // When the last move goes to 0, the mover's first card slot reports the link type as
        // added.
        if (moves.Last().to == 0) session.At(moves.Last().from).WaitFor("Slot 1 \"[A-Z]+ added\"");

        facilitator.Do("click Lifesaver", "click Node 1");
        Thread.Sleep(500);
        facilitator.Do("click Node 3");
        // Placing the cord uses up the Lifesaver; afterwards station 1 may click Node 3 without
        // the not-connected message.
        facilitator.WaitFor("Lifesaver", false);
        one.Do("click Node 3");
        Thread.Sleep(1000);
        Assert.DoesNotContain("aren't connected", one.Show());
    }

    [Fact]
    public void CustomerOrderGamesAreWonFromTheClientsThenResultsRestartAndTheSessionEnds()
    {
        using var session = new Session("Alice", "Bob", "Carol");
        session.ToLobby("Customer Order");
        session.Facilitator.Do("click Begin");
        session.Dealt();
        session.Facilitator.Do("click Play Pause");
        Peer holder = session.At(1), two = session.At(2);
        holder.WaitFor("Order Slot 1");

        holder.Do("click Node 2");
        holder.WaitFor("Pass Card");
        holder.Do("click Pass Card");
        two.WaitFor("Order Slot 1");
        two.Do("click Node 1");
        two.WaitFor("Pass Card");
        two.Do("click Pass Card");
        holder.WaitFor("Order Slot 1");

        for (int game = 1; game <= 2; game++)
        {
            var state = session.State();
            // The goal is station 1's card holding all four links with its belt empty; the holder
            // then clicks Customer to deliver.
            var moves = Play.Solve(state.belts, state.orders, (a, b) => System.Math.Abs(a - b) == 1, 1, (belts, cards) => cards[0] == 4 && belts[0].Count == 0);
            session.Play(moves, 1);
            holder.Do("click Customer");
            foreach (Peer peer in session.Players.Append(session.Facilitator)) peer.WaitFor("The customer has received the completed customer order.");
            if (game == 1)
            {
                holder.Do("click Node 2");
                // After the win the holder's belt is empty, so sending a link is refused with this
                // message.
                holder.WaitFor("You don't have any links to send!");
            }

            session.Facilitator.Do("click Exit");
            foreach (Peer player in session.Players) player.WaitFor($"Tab {game}\\n *Title \"Game {game}\"");
            Assert.Matches("Name \"Bob\"\\n *Links \"\\d+ links passed\"\\n *Cards \"Card passed \\d+ times\"", session.Facilitator.Show());
            if (game == 1)
            {
                // Restart deals again, and the loop's second pass plays the new game, whose
                // results go to tab 2.
                session.Facilitator.Do("click Restart");
                session.Dealt();
                session.Facilitator.Do("click Play Pause");
            }
        }

        session.Facilitator.Do("click End Session");
        // End Session closes every client, and the server goes back to Game Choice.
        foreach (Peer peer in session.Players.Append(session.Facilitator)) Assert.True(peer.Exited());
        session.Server.WaitFor("Game Choice \\(active\\)");
    }
}
