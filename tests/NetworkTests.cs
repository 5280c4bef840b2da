using System.Text.RegularExpressions;
using Xunit;

/// <summary>Jobs across peers: a master, a server, a facilitator and players as separate processes.</summary>
public class NetworkTests
{
    static Peer Facilitator()
    {
        var facilitator = new Peer();
        facilitator.WaitFor("Title");
        facilitator.Do("click Facilitator Tab", "type Code facilitator-code-1", "click Log In");
        facilitator.WaitFor("Customer Order \"Customer Order\"");
        return facilitator;
    }

    static Peer Player(string name)
    {
        var player = new Peer();
        player.WaitFor("Title");
        player.Do("type Name " + name, "click Play");
        return player;
    }

    [Fact]
    public void PlayersMeetTheFacilitatorThroughTheMasterServerAndFollowTheServersScreens()
    {
        using var master = new Peer("master");
        master.WaitForLog("Master server on");
        using var server = new Peer("server");
        master.WaitForLog("Registered Forge Game at 127.0.0.1:15937");
        server.WaitFor("Game Choice \\(active\\)");

        using Peer facilitator = Facilitator();
        using Peer alice = Player("Alice");
        alice.WaitFor("Waiting for the facilitator");
        using Peer bob = Player("Bob");
        bob.WaitFor("Waiting for the facilitator");

        facilitator.Do("click Standard");
        facilitator.WaitFor("Setup \\(active\\)");
        Assert.Contains("Game Choice (active)", alice.Show());
        facilitator.Do("slide Player Count 2", "click Set Up");
        string lobby = facilitator.WaitFor("Name \"Bob\"");
        Assert.Contains("Name \"Alice\"", lobby);
        alice.WaitFor("Lobby \\(active\\)");

        alice.WaitForLog("broadcasting the microphone at voice-");
        string address = Regex.Match(alice.Log, "at (voice-\\w+)").Groups[1].Value;
        foreach (Peer peer in new[] { bob, facilitator, server }) peer.WaitForLog("receiving from " + address);

        alice.Do("type Chat Input hi all");
        bob.WaitFor("Alice: hi all");

        facilitator.Do("click Begin");
        string game = alice.WaitFor("Slot 1 \"[A-Z]");
        Assert.Contains("Time \"30:00\"", game);
        Assert.Matches("Node \\d [^\\n]*\\[order [A-Z]+[^\\n]*\\n *Label\\n *Name \"You\"", game);
        bob.WaitFor("Name \"Alice\"");

        facilitator.Do("type Chat Input in the game");
        alice.WaitFor("Facilitator: in the game");
    }

    [Fact]
    public void KickedPlayersQuitLateJoinersGetTheGameAndLosingTheServerReturnsToTheTitle()
    {
        using var master = new Peer("master");
        master.WaitForLog("Master server on");
        using var server = new Peer("server");
        master.WaitForLog("Registered");
        using Peer facilitator = Facilitator();
        using Peer alice = Player("Alice");
        alice.WaitFor("Waiting for the facilitator");
        using Peer bob = Player("Bob");
        bob.WaitFor("Waiting for the facilitator");
        facilitator.Do("click Standard");
        facilitator.WaitFor("Setup \\(active\\)");
        facilitator.Do("slide Player Count 2", "click Set Up");
        facilitator.WaitFor("Name \"Bob\"");
        string lobby = facilitator.WaitFor("Name \"Alice\"");

        // The first row's player is kicked: that client quits and its row goes.
        string first = Regex.Match(lobby, "Player Row\\(Clone\\)\\n *Name \"(\\w+)\"").Groups[1].Value;
        (Peer kicked, Peer stays, string other) = first == "Alice" ? (alice, bob, "Bob") : (bob, alice, "Alice");
        facilitator.Do("click Player Row(Clone)/Kick");
        Assert.True(kicked.Exited());
        facilitator.WaitFor($"Name \"{first}\"", false);

        facilitator.Do("click Begin");
        stays.WaitFor("Slot 1 \"[A-Z]");
        using Peer carol = Player("Carol");
        string late = carol.WaitFor("Slot 1 \"[A-Z]");
        Assert.Matches("Node \\d [^\\n]*\\[order [A-Z]+[^\\n]*\\n *Label\\n *Name \"You\"", late);
        Assert.Contains($"Name \"{other}\"", late);

        stays.Do("quit");
        facilitator.WaitFor($"Facilitator: {other} has disconnected.");

        server.Dispose();
        carol.WaitFor("Title \\(active\\)");
        facilitator.WaitFor("Title \\(active\\)");
    }
}
