using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using UnityEngine;
using Xunit;

/// <summary>Drives one peer, a game server left as facilitator, through the runner's scenes.</summary>
static class Play
{
    public const float Frame = 0.05f;

    public static void Server()
    {
        Runner.Boot();
        while (Object.FindObjectOfType<TitleMenu>() == null) Engine.Step(Frame);
        // As EndSession leaves the server: the facilitator, playing every scene alone.
        GameData.instance.Facilitator = true;
        Runner.Host(Frame);
        Wait(2);
    }

    /// <summary>From the game choice to a dealt game with the clock running.</summary>
    public static void Game(string choice, int players, int minutes = 0)
    {
        Server();
        Do("click " + choice, 2);
        Do("slide Player Count " + players);
        if (minutes > 0) Do("type Session Minutes " + minutes);
        Do("click Set Up", 2);
        Do("click Begin", 10);
        Do("click Play Pause");
    }

    public static void Wait(float seconds)
    {
        for (float t = 0; t < seconds; t += Frame) Engine.Step(Frame);
    }

    public static void Do(string command, float seconds = 0.5f)
    {
        string[] words = command.Split(' ', 2);
        if (words[0] == "click") Assert.True(Engine.Find(words[1]) != null, "No active " + words[1]);
        Runner.Command(command);
        Wait(seconds);
    }

    public static string Show { get { return Engine.Dump(); } }

    public static PlayerNode Node(int id) { return (PlayerNode)GameSceneInit.Instance.GetNodeByID(id); }

    /// <summary>The moves that win the game dealt on this server, or reach the goal given (see Solve below).</summary>
    public static List<(int from, int to)> Solve(bool customerOrder, System.Func<List<ChainType>[], int[], bool> goal = null)
    {
        PlayerNode[] nodes = GameSceneInit.Instance.nodeList;
        ChainType[][] orders = nodes.Select(n => n.cardOrder).ToArray();
        int holder = customerOrder ? nodes.First(n => n.card != null).NodeID() : 0;
        return Solve(nodes.Select(n => n.beltLinks.Where(l => l != null).Select(l => l.GetChainType()).ToList()).ToArray(),
            orders, (a, b) => nodes[a - 1].IsConnectedTo(nodes[b - 1]), holder,
            goal ?? ((belts, cards) => holder > 0 ? cards[holder - 1] == 4 && belts[holder - 1].Count == 0
                : Enumerable.Range(0, nodes.Length).All(i => belts[i].Count == 0 && cards[i] == orders[i].Count(t => t != ChainType.NULL))));
    }

    /// <summary>
    /// The shortest list of moves, by the server's rules, to a goal on the belts and the counts of
    /// links on the cards: (from, to) sends a link, (from, 0) adds the top link to the card; only
    /// the order card's holder adds in the customer order game (holder > 0). Links on a card take
    /// places on that station's belt, as the clients check. Stations are numbered
    /// from 1; belts list their links bottom first.
    /// </summary>
    public static List<(int from, int to)> Solve(List<ChainType>[] start, ChainType[][] orders, System.Func<int, int, bool> joined, int holder,
        System.Func<List<ChainType>[], int[], bool> goal)
    {
        int count = start.Length;
        string Key(List<ChainType>[] belts, int[] cards) => string.Join("|", belts.Select((b, i) => string.Join(",", b) + ":" + cards[i]));
        var path = new Dictionary<string, (string previous, (int, int) move)> { [Key(start, new int[count])] = (null, (0, 0)) };
        var queue = new Queue<(List<ChainType>[] belts, int[] cards)>(new[] { (start, new int[count]) });
        while (queue.Count > 0)
        {
            var (belts, cards) = queue.Dequeue();
            string key = Key(belts, cards);
            if (goal(belts, cards))
            {
                var moves = new List<(int, int)>();
                for (string at = key; path[at].previous != null; at = path[at].previous) moves.Insert(0, path[at].move);
                return moves;
            }
            for (int a = 0; a < count; a++)
            {
                if (belts[a].Count == 0) continue;
                ChainType top = belts[a][^1];
                var next = new List<(int, int)>();
                if (cards[a] < 4 && (holder == 0 || a == holder - 1) && orders[a][cards[a]] == top) next.Add((a + 1, 0));
                for (int b = 0; b < count; b++)
                {
                    if (b != a && joined(a + 1, b + 1) && belts[b].Count + cards[b] < 4) next.Add((a + 1, b + 1));
                }
                foreach (var (from, to) in next)
                {
                    var newBelts = belts.Select(x => x.ToList()).ToArray();
                    int[] newCards = (int[])cards.Clone();
                    newBelts[a].RemoveAt(newBelts[a].Count - 1);
                    if (to == 0) newCards[a]++;
                    else newBelts[to - 1].Add(top);
                    string newKey = Key(newBelts, newCards);
                    if (path.ContainsKey(newKey)) continue;
                    path[newKey] = (key, (from, to));
                    queue.Enqueue((newBelts, newCards));
                }
            }
        }
        return null;
    }

    /// <summary>Enters the moves where a client's requests reach the server.</summary>
    public static void Moves(List<(int from, int to)> moves)
    {
        foreach (var (from, to) in moves)
        {
            if (to == 0) ChainGameManager.Instance.RpcAddToCard(from);
            else ChainGameManager.Instance.RpcSendLink(from, to);
            Wait(Frame);
        }
    }
}
