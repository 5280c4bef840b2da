/*
 * Runs one game server in this process, acting as facilitator, through the Play, Runner and Engine
 * helpers. Play.Server opens Game Choice, Play.Do sends the same click, type, slide, hover and
 * leave commands the network tests use, Play.Game starts a game for a choice and player count, and
 * Engine.Step advances time in seconds. Moves for a win come from Play.Solve and are replayed with
 * Play.Moves. Several tests finish by checking that Engine.Exceptions stayed empty, so a script
 * error fails them even when the screens look right.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using BeardedManStudios.Forge.Networking.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs one game server, left as facilitator, plays alone through the runner's scenes.</summary>
public class OnePeerTests
{
    /// <summary>
    /// Text reads the TextMeshProUGUI text on the named object. BeltCount counts the filled slots
    /// of a station's belt, whose empty slots are null.
    /// </summary>
    static string Text(string name) { return Engine.Find(name).GetComponent<TextMeshProUGUI>().text; }
    static string Active { get { return SceneManager.GetActiveScene().name; } }
    static int BeltCount(int id) { return Play.Node(id).beltLinks.Count(l => l != null); }

    /// <summary>
    /// Seeds Random with 1, 2, 3 and so on, dealing a new game each time, until Play.Solve finds
    /// moves that reach the goal. The loop has no limit: it returns only when a seed gives a
    /// solvable deal.
    /// </summary>
    static List<(int, int)> Deal(string choice, int players, int minutes = 0, System.Func<List<ChainType>[], int[], bool> goal = null)
    {
        for (int seed = 1; ; seed++)
        {
            UnityEngine.Random.InitState(seed);
            Play.Game(choice, players, minutes);
            List<(int, int)> moves = Play.Solve(choice == "Customer Order", goal);
            if (moves != null) return moves;
        }
    }

    [Fact]
    public void SetupSharesTheChosenGameSettingsAndTheLoadingScreenShowsProgress()
    {
        Play.Server();
        Assert.Equal("Game Choice", Active);
        Runner.Command("click Customer Order");
        Play.Wait(0.3f);
        // At 0.3 s the loading bar is partway, between 1% and 99%; by 2 s the loading screen is
        // gone.
        Assert.InRange(Engine.Find("Loading Screen/Progress Bar/Fill").GetComponent<Image>().fillAmount, 0.01f, 0.99f);
        Play.Wait(2);
        Assert.Null(Engine.Find("Loading Screen"));
        Assert.Equal("15", Text("Minutes"));

        Play.Do("click FACTORY");
        Assert.Equal("FACTORY background", Engine.Find("Background").GetComponent<Image>().sprite.name);
        Play.Do("slide Player Count 4");
        Play.Do("click Guests In Audio");
        Play.Do("click Hard Difficulty");
        Play.Do("type Session Minutes 5");
        Play.Do("click Set Up", 2);

        Assert.Equal("Lobby", Active);
        GameData data = GameData.instance;
        // The 5 typed minutes come back as 15, the Customer Order value shown above. The Guests In
        // Audio click leaves GuestsInAudio false, and avatar customization is on without any
        // click.
        Assert.Equal((4, false, true, GameDifficulty.HARD, GameEnvironment.FACTORY, 15, GameVariation.CUSTOMER_ORDER),
            (data.PlayerCount, data.GuestsInAudio, data.AvatarCustomization, data.Difficulty, data.Environment, data.SessionMinutes, data.Variation));
        Assert.Equal("FACTORY background", Engine.Find("Background").GetComponent<Image>().sprite.name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SetupClampsTheStandardGamesMinutesAndBackReturnsToTheTitle()
    {
        Play.Server();
        Play.Do("click Standard", 2);
        Assert.Equal("30", Text("Minutes"));
        Play.Do("type Session Minutes 200");
        // Back from Setup returns to the title, not to Game Choice.
        Play.Do("click Back", 2);
        Assert.Equal("Title", Active);

        Play.Server();
        Play.Do("click Standard", 2);
        Play.Do("type Session Minutes 10");
        Play.Do("click Set Up", 2);
        // For Standard, 10 typed minutes give 30.
        Assert.Equal(30, GameData.instance.SessionMinutes);
    }

    [Fact]
    public void StandardGameIsWonWhenEveryCardIsCompleteThenResultsRestartAGame()
    {
        List<(int, int)> moves = Deal("Standard", 2, 90);
        // 61 one-minute steps put the clock at 61 minutes, which the completion and total times
        // below read as 61:0 followed by the seconds.
        for (int minute = 0; minute < 61; minute++) Engine.Step(60);
        Play.Moves(moves);
        Play.Wait(1);
        Assert.Equal("Congratulations!", Text("Win Lose/Title"));
        Assert.NotNull(Engine.Find("Node 1/Complete"));
        Assert.NotNull(Engine.Find("Node 2/Complete"));
        Assert.False(Object.FindObjectOfType<Timer>().TimerRunning);

        Play.Do("click Exit", 2);
        Assert.Equal("Results", Active);
        Assert.Equal(2, Engine.Find("Results").transform.childCount);
        Assert.Equal("Me", Text("Result(Clone)/Name"));
        Assert.StartsWith("Card completed in 61:0", Text("Result(Clone)/Time"));
        // Moves whose second item is 0 are left out of the total.
        Assert.Equal(moves.Count(m => m.Item2 != 0).ToString(), Text("Total Moves"));
        Assert.StartsWith("61:0", Text("Total Time"));

        ChainGameManager first = ChainGameManager.Instance;
        // Restart builds a new ChainGameManager and deals again: 7 links over two stations, as in
        // the deal table below.
        Play.Do("click Restart", 10);
        Assert.Equal("Game", Active);
        Assert.NotSame(first, ChainGameManager.Instance);
        Assert.Equal(7, Enumerable.Range(1, 2).Sum(BeltCount));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AStationThatPassesOnALinkAfterItsCardIsCompleteIsCountedOnce()
    {
        // Station 1's finished three-link card leaves room for one link from station 2.
        Play.Moves(Deal("Standard", 2, goal: (belts, cards) => Play.Node(1).cardOrder[3] == ChainType.NULL && cards[0] == 3 && belts[0].Count == 0 && belts[1].Count > 0));
        Play.Moves(new List<(int, int)> { (2, 1), (1, 2) });
        Assert.Single(GameData.instance.playerCompleteNodes);
    }

    [Fact]
    public void GamesAreLostWhenTheClockRunsOut()
    {
        foreach (var (choice, message) in new[] { ("Standard", "Not everyone completed their personal objective card."), ("Customer Order", "The customer didn't receive the completed customer order in time.") })
        {
            Play.Game(choice, 2);
            // 31 one-minute steps run one minute past the 30 minutes a standard game starts with.
            for (int minute = 0; minute < 31; minute++) Engine.Step(60);
            Play.Wait(0.5f);
            Assert.Equal(("Oh no!", message), (Text("Win Lose/Title"), Text("Win Lose/Info")));
            Assert.Null(Engine.Find("Node 1/Complete"));
            // The game is finished once: a clock started again later changes no total.
            int total = GameData.instance.TotalTimeSeconds;
            Play.Do("click Play Pause", 2);
            Assert.Equal(total, GameData.instance.TotalTimeSeconds);
        }
    }

    [Fact]
    public void CustomerOrderGameIsWonAtTheCustomerThenTheSessionEnds()
    {
        List<(int, int)> moves = Deal("Customer Order", 3);
        Assert.True(Play.Node(1).IsConnectedToCustomer());
        Assert.NotNull(Play.Node(1).card);
        Play.Moves(moves);
        // Station 2 sending to 0, the customer, is refused, because station 1 still holds the
        // card. From station 1, which joins the customer, the order arrives and the game is won.
        ChainGameManager.Instance.RpcSendCard(2, 0);
        Play.Wait(0.2f);
        Assert.NotNull(Play.Node(1).card);

        ChainGameManager.Instance.RpcSendCard(1, 0);
        Play.Wait(1);
        Assert.Equal("The customer has received the completed customer order.", Text("Win Lose/Info"));
        Assert.NotNull(GameSceneInit.Instance.customer.card);

        Play.Do("click Exit", 2);
        Assert.Equal("Game 1", Text("Tab 1/Title"));
        Assert.Equal(3, Engine.Find("Results").transform.childCount);
        // The one pass to the customer counts as one card pass.
        Assert.Equal("Card passed 1 times", Text("Order Result(Clone)/Cards"));

        Play.Do("click End Session", 3);
        Assert.Equal("Game Choice", Active);
        // End Session clears the game results but keeps this peer as facilitator.
        Assert.Empty(GameData.instance.gameResults);
        Assert.True(GameData.instance.Facilitator);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AllGamesTabSumsTheFourCustomerOrderGames()
    {
        Play.Server();
        GameData data = GameData.instance;
        data.Variation = GameVariation.CUSTOMER_ORDER;
        CustomerOrderPlayerCompleteNode Row(string name, int links, int cards) => new CustomerOrderPlayerCompleteNode { name = name, linksSent = links, cardsSent = cards };
        // Three earlier results plus the current game's rows. Ann's links sum to 1 + 2 + 3 + 4 =
        // 10 and her cards to 1 + 1 + 1 + 2 = 5. Bob's links sum to 2 + 4 + 6 + 1 = 13 and his
        // cards to 0 + 0 + 0 + 1 = 1. Moves sum to 10 + 20 + 30 + 5 = 65.
        for (int game = 1; game <= 3; game++)
        {
            data.gameResults.Add(new GameResults { totalMoves = (game * 10).ToString(), totalTime = "1:00", players = new List<CustomerOrderPlayerCompleteNode> { Row("Ann", game, 1), Row("Bob", 2 * game, 0) } });
        }
        data.customerOrderGamesTotalTime = System.TimeSpan.FromMinutes(63);
        data.customerOrderPlayerCompleteNodes.AddRange(new[] { Row("Ann", 4, 2), Row("Bob", 1, 1) });
        data.TotalMoves = 5;
        data.TotalTimeSeconds = 65;
        GameManager.instance.TransitionToScene(SceneIndexes.REPORTSTATS);
        Play.Wait(2);

        Assert.Equal("All Games", Text("Tab 5/Title"));
        Assert.Null(Engine.Find("Restart"));
        Play.Do("click Tab 5");
        Assert.Equal(new[] { "Ann", "10 links passed", "Card passed 5 times", "Bob", "13 links passed", "Card passed 1 times" },
            Engine.Find("Results").GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        Assert.Equal("65", Text("Total Moves"));
        // The 63 stored minutes plus the current 65 seconds give 64:05, so the results' 1:00
        // strings are not added in.
        Assert.Equal("64:05", Text("Total Time"));

        Play.Do("click Tab 2");
        // Tab 2 shows game 2 alone: Ann's first row with 2 links and 20 moves.
        Assert.Equal("2 links passed", Text("Order Result(Clone)/Links"));
        Assert.Equal("20", Text("Total Moves"));
    }

    [Fact]
    public void LinksAndCardsAreDealtForThePlayerCount()
    {
        foreach (var (choice, players, links) in new[] { ("Standard", 2, 7), ("Standard", 3, 11), ("Customer Order", 4, 11) })
        {
            Play.Game(choice, players);
            PlayerNode[] nodes = GameSceneInit.Instance.nodeList;
            Assert.Equal(links, nodes.Sum(n => BeltCount(n.NodeID())));
            List<ChainType> dealt = nodes.SelectMany(n => n.beltLinks.Where(l => l != null).Select(l => l.GetChainType())).ToList();
            if (choice == "Standard")
            {
                Assert.All(nodes, n => Assert.InRange(BeltCount(n.NodeID()), 3, 4));
                // Standard deals exactly the links the cards ask for, compared as sorted lists.
                Assert.Equal(dealt.OrderBy(t => t), nodes.SelectMany(n => n.cardOrder).Where(t => t != ChainType.NULL).OrderBy(t => t));
                // The count of four-link cards is players / 3 * 2, plus one when players % 3 is
                // not 0. So 2 players get one four-link and one three-link card, 7 links, and 3
                // players get two four-link cards and a three-link card, 11 links.
                Assert.Equal(players / 3 * 2 + (players % 3 == 0 ? 0 : 1), nodes.Count(n => n.cardOrder[3] != ChainType.NULL));
            }
            else
            {
                // In Customer Order, station 1 starts with an empty belt, every station shares the
                // same order list object, and the dealt links include each link the order needs.
                Assert.Equal(0, BeltCount(1));
                Assert.All(nodes, n => Assert.Same(nodes[0].cardOrder, n.cardOrder));
                foreach (ChainType type in nodes[0].cardOrder) Assert.True(dealt.Remove(type));
            }
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheServerRefusesMovesThatBreakTheRules()
    {
        Play.Game("Standard", 3);
        int[] Belts() => Enumerable.Range(1, 3).Select(BeltCount).ToArray();
        int[] before = Belts();
        Play.Do("click Play Pause");
        // While paused by the click above, the server ignores both a send and an add to card.
        ChainGameManager.Instance.RpcSendLink(2, 1);
        ChainGameManager.Instance.RpcAddToCard(2);
        Play.Wait(0.2f);
        Assert.Equal(before, Belts());
        Assert.Null(Play.Node(2).cardLinks[0]);

        Play.Do("click Play Pause");
        // Stations 1 and 3 are not joined, and there is no station 9, so both sends are refused.
        ChainGameManager.Instance.RpcSendLink(1, 3);
        ChainGameManager.Instance.RpcSendLink(2, 9);
        Play.Wait(0.2f);
        Assert.Equal(before, Belts());

        while (BeltCount(2) < 4) Play.Moves(new List<(int, int)> { (BeltCount(1) > 0 ? 1 : 3, 2) });
        // With belt 2 filled by the loop above, station 3's link is refused, while station 2 can
        // still send to a neighbour with room.
        int[] full = Belts();
        ChainGameManager.Instance.RpcSendLink(3, 2);
        Play.Wait(0.2f);
        Assert.Equal(full, Belts());
        int to = BeltCount(1) < 4 ? 1 : 3;
        ChainGameManager.Instance.RpcSendLink(2, to);
        Play.Wait(0.2f);
        Assert.Equal(full[to - 1] + 1, BeltCount(to));
    }

    [Fact]
    public void PlayerSlotsGoInJoinOrderStayWithAReturningPlayerAndFreeWhenOneLeaves()
    {
        Play.Server();
        Play.Do("click Standard", 2);
        Play.Do("click Set Up", 2);
        FacilitatorSessionManager session = Object.FindObjectOfType<FacilitatorSessionManager>();
        uint[] Slots() => GameData.instance.FacilitatorPlayerList.Select(p => p.ForgeNetworkid).ToArray();
        // A free slot holds int.MaxValue as its id.
        const uint empty = int.MaxValue;
        session.PlayerJoined(5, "Ann");
        session.PlayerJoined(6, "Bo");
        // Ann joining again with id 5 keeps her slot instead of taking a third one.
        session.PlayerJoined(5, "Ann");
        Assert.Equal(new[] { 5u, 6u, empty, empty, empty, empty }, Slots());

        session.RemovePlayerID(new BeardedManStudios.Forge.Networking.RpcArgs(new object[] { 5u }));
        Play.Wait(0.1f);
        session.PlayerJoined(6, "Bo");
        session.PlayerJoined(7, "Cy");
        // Bo returning keeps slot 2, and Cy takes slot 1, freed when id 5 left.
        Assert.Equal(new[] { 7u, 6u, empty, empty, empty, empty }, Slots());
    }

    [Fact]
    public void TheFacilitatorsClockRunsPausesAddsAndResets()
    {
        Play.Game("Standard", 2, 90);
        Timer timer = Object.FindObjectOfType<Timer>();
        Play.Wait(10);
        // 90 minutes are 5400 s; after 10 s of waiting, the clock reads about 5390.
        Assert.InRange(timer.TimerSeconds, 5389, 5391);
        Assert.StartsWith("89:", Text("Timer/Time"));
        FacilitatorSessionManager session = Object.FindObjectOfType<FacilitatorSessionManager>();
        session.RpcTimerControl(TimerControlSignal.ADD_ONE);
        session.RpcTimerControl(TimerControlSignal.ADD_FIVE);
        // ADD_ONE and ADD_FIVE add 6 minutes, 360 s: 5390 + 360 = 5750.
        Assert.InRange(timer.TimerSeconds, 5749, 5751);
        Play.Do("click Play Pause");
        double paused = timer.TimerSeconds;
        Play.Wait(5);
        Assert.Equal(paused, timer.TimerSeconds);
        Play.Do("click Reset");
        // Reset returns to the full 90 minutes even while the clock is paused.
        Assert.Equal(5400, timer.TimerSeconds);
        Assert.Equal("90:00", Text("Timer/Time"));
    }

    [Fact]
    public void TheLifesaverCordJoinsTwoStationsOncePerGame()
    {
        Play.Game("Standard", 3);
        Assert.False(Play.Node(1).IsConnectedTo(Play.Node(3)));
        Play.Do("click Lifesaver");
        Play.Do("click Node 1");
        Play.Do("click Node 3");
        // The cord joins 3 to 1, and the Lifesaver object is gone once placed.
        Assert.True(Play.Node(3).IsConnectedTo(Play.Node(1)));
        Assert.Null(GameObject.FindWithTag("Lifesaver"));

        // A link passes along the cord, to whichever end has room (station 2 makes some if neither does).
        if (BeltCount(1) == 4 && BeltCount(3) == 4) ChainGameManager.Instance.RpcSendLink(1, 2);
        Play.Wait(0.2f);
        // to is the end with room, trying 3 first, and 4 - to is the other end, so either 3 sends
        // to 1 or 1 sends to 3.
        int to = BeltCount(3) < 4 ? 3 : 1, before = BeltCount(to);
        ChainGameManager.Instance.RpcSendLink(4 - to, to);
        Play.Wait(0.2f);
        Assert.Equal(before + 1, BeltCount(to));
    }

    [Fact]
    public void ChatShowsTheFacilitatorsMessagesInTheLobbyAndTheGame()
    {
        Play.Server();
        Play.Do("click Standard", 2);
        Play.Do("slide Player Count 2");
        Play.Do("click Set Up", 2);
        Play.Do("type Chat Input hello");
        TextMeshProUGUI message = Engine.Find("Messages/Message(Clone)").GetComponent<TextMeshProUGUI>();
        // Facilitator messages show in black with the sender prefix, and the input clears after
        // sending.
        Assert.Equal(("Facilitator: hello", Color.black), (message.text, message.color));
        Assert.Equal("", Engine.Find("Chat Input").GetComponent<TMP_InputField>().text);
        Play.Do("type Chat Input");
        // An empty message adds no row.
        Assert.Equal(1, Engine.Find("Messages").transform.childCount);

        Play.Do("click Begin", 2);
        Play.Do("type Chat Input in game");
        Assert.Equal("Facilitator: in game", Text("Messages/Message(Clone)"));
        Play.Do("click Chat Toggle");
        Assert.Null(Engine.Find("Chat"));
    }

    [Fact]
    public void StationsShowTheAvatarTheStringDescribes()
    {
        Play.Game("Standard", 2);
        Play.Node(1).Visualizer.SetAppearance("0110101");
        Play.Wait(0.1f);
        CustomizationDictionary choices = CustomizationDictionary.instance;
        Assert.NotNull(Engine.Find("Node 1/Avatar/Head/Head 1(Clone)"));
        Assert.NotNull(Engine.Find("Node 1/Avatar/Top/Top 0(Clone)"));
        Assert.NotNull(Engine.Find("Node 1/Avatar/Legs/Legs 1(Clone)"));
        Assert.NotNull(Engine.Find("Node 1/Avatar/Accessory/OFFICE Accessory(Clone)"));
        Assert.Equal(choices.skincolorChoices[0], Engine.Find("Head 1(Clone)").GetComponent<SpriteRenderer>().color);
        Assert.Equal(choices.haircolorChoices[1], Engine.Find("Head 1(Clone)/Hair").GetComponent<SpriteRenderer>().color);

        // Only the last character differs from the string above, and it removes the office
        // accessory.
        Play.Node(1).Visualizer.SetAppearance("0110100");
        Play.Wait(0.1f);
        Assert.Null(Engine.Find("Node 1/Avatar/Accessory/OFFICE Accessory(Clone)"));
    }

    [Fact]
    public void TitleScreenPiecesWorkAndAWrongFacilitatorCodeStays()
    {
        Runner.Boot();
        Play.Wait(2);
        Play.Do("click Facilitator Tab");
        Assert.Null(Engine.Find("Player Page"));
        Play.Do("type Code not-a-code");
        Play.Do("click Log In");
        // A wrong code clears the field and leaves the Log In button and the non-facilitator role
        // in place.
        Assert.Equal("", Engine.Find("Code").GetComponent<TMP_InputField>().text);
        Assert.NotNull(Engine.Find("Log In"));
        Assert.False(GameData.instance.Facilitator);

        Play.Do("click Mic");
        Assert.NotNull(Engine.Find("Mic Off"));
        Play.Do("click Mic");
        Assert.Null(Engine.Find("Mic Off"));

        var printed = new StringWriter();
        TextWriter stdout = System.Console.Out;
        // Console output is redirected only around the About click, where the URL to open is
        // printed.
        System.Console.SetOut(printed);
        Play.Do("click About");
        System.Console.SetOut(stdout);
        Assert.Contains("OpenURL https://", printed.ToString());
    }

    [Fact]
    public void UiPiecesRespondWhereTheScenesUseThem()
    {
        Play.Game("Standard", 2);
        Play.Do("hover Node 1");
        Assert.True(Engine.Find("Node 1/Hover").GetComponent<SpriteRenderer>().enabled);
        Play.Do("leave Node 1");
        Assert.False(Engine.Find("Node 1/Hover").GetComponent<SpriteRenderer>().enabled);

        Play.Server();
        Image standard = Engine.Find("Standard").GetComponent<Image>();
        Play.Do("hover Standard");
        Assert.Equal(Color.gray, standard.color);
        Play.Do("leave Standard");
        Assert.Equal(Color.white, standard.color);
        Play.Do("click Standard", 2);
        Assert.Equal("Setup", Active);
        Color[] Environments() => Engine.Find("Environments").GetComponentsInChildren<Image>().Select(i => i.color).ToArray();
        // Black marks the chosen environment: the first by default, then WAREHOUSE, the second.
        Assert.Equal(new[] { Color.black, Color.white, Color.white }, Environments());
        Play.Do("click WAREHOUSE");
        Assert.Equal(new[] { Color.white, Color.black, Color.white }, Environments());

        var level = new GameObject("Door");
        level.AddComponent<BoxCollider>().isTrigger = true;
        level.AddComponent<SceneChanger>().targetLevelName = "Title";
        var walker = new GameObject("Walker") { tag = "Player" };
        walker.transform.position = new Vector3(5, 0, 0);
        walker.AddComponent<BoxCollider>();
        // At x = 5 the walker's box does not reach the trigger, so the scene stays. At the origin
        // the boxes overlap, and the door loads Title.
        Play.Wait(0.2f);
        Assert.Equal("Setup", Active);
        walker.transform.position = Vector3.zero;
        Play.Wait(0.2f);
        Assert.Equal("Title", Active);
    }
}
