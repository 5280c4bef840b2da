// The game's scenes and network prefabs, built in code with the values an inspector would hold,
// in the plainest form the scripts need. Art is blank: a sprite is a name, a colour is a colour.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using BeardedManStudios.Forge.Networking.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// One colour for each of the four link types, indexed by the type's number when the link
    /// prefabs are built in Managers.
    /// </summary>
    static readonly Color[] linkColors = { Color.red, new Color(0, 1, 0), new Color(0, 0, 1), new Color(1, 1, 0) };

    /// <summary>
    /// Each builder runs when its scene index is loaded. Managers takes index 0 because Boot loads
    /// scene 0. Describe is bound to the GameObject overload of Station, which returns null for
    /// objects without a Node.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene(0, "Managers", Managers);
        Engine.AddScene((int)SceneIndexes.TITLE_SCREEN, "Title", Title);
        Engine.AddScene((int)SceneIndexes.SETUP, "Setup", Setup);
        Engine.AddScene((int)SceneIndexes.GAME_CHOICE, "Game Choice", GameChoiceScene);
        Engine.AddScene((int)SceneIndexes.LOBBY, "Lobby", Lobby);
        Engine.AddScene((int)SceneIndexes.GAME, "Game", Game);
        Engine.AddScene((int)SceneIndexes.REPORTSTATS, "Results", Results);
        Engine.Describe = Station;
    }

    // ---- Helpers for the shapes that repeat ----

    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        // With worldPositionStays false, the child keeps its own local position rather than being
        // moved to hold its world position.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        // Active is set last, so a child made inactive under an active parent still starts hidden.
        go.SetActive(active);
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        TextMeshProUGUI label = Make(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The label text equals the object name. The click listener is only added when given; callers
    /// that pass null add their own listener later, once they have added the component it calls.
    /// </summary>
    static Button Button(string name, Transform parent, UnityAction onClick, bool active = true)
    {
        GameObject go = Make(name, parent, active);
        go.AddComponent<Image>();
        go.AddComponent<TextMeshProUGUI>().text = name;
        Button button = go.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static BetterButton BetterButton(string name, Transform parent, UnityAction onFired)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<TextMeshProUGUI>().text = name;
        BetterButton button = go.AddComponent<BetterButton>();
        // These fields may be private, so they are written through Set rather than assigned.
        Set(button, ("buttonImage", go.AddComponent<Image>()), ("hoverColor", Color.gray), ("selectedColor", Color.black));
        button.OnButtonFired.AddListener(onFired);
        return button;
    }

    static TMP_InputField Input(string name, Transform parent, UnityAction<string> onEndEdit)
    {
        TMP_InputField input = Make(name, parent).AddComponent<TMP_InputField>();
        if (onEndEdit != null) input.onEndEdit.AddListener(onEndEdit);
        return input;
    }

    static Toggle Toggle(string name, Transform parent, bool on, UnityAction<bool> changed)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<TextMeshProUGUI>().text = name;
        Toggle toggle = go.AddComponent<Toggle>();
        toggle.isOn = on;
        toggle.onValueChanged.AddListener(changed);
        return toggle;
    }

    /// <summary>Sets serialized fields, private ones included, as the inspector does.</summary>
    static void Set(object target, params (string field, object value)[] values)
    {
        foreach (var (field, value) in values)
        {
            FieldInfo info = null;
            // Walks from the object's own type up through its base types until one declares the
            // field. If no type in the chain declares it, t ends as null and the next GetField
            // call throws.
            for (System.Type t = target.GetType(); info == null; t = t.BaseType)
            {
                info = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            info.SetValue(target, value);
        }
    }

    static T Prefab<T>(string name) where T : Component
    {
        return Engine.Prefab(name).AddComponent<T>();
    }

    static void Initialisation(int spawnAmount = 20)
    {
        // Every scene builder ends with this. Its spawn amount is 20 unless another value is
        // given.
        Make("Initialisation").AddComponent<Initialisation>().spawnAmount = spawnAmount;
    }

    static void Background()
    {
        BackgroundChanger changer = Make("Background Changer").AddComponent<BackgroundChanger>();
        Set(changer, ("image", Make("Background", changer.transform).AddComponent<Image>()));
        // One background entry for each GameEnvironment value, each with a blank sprite named
        // after that environment.
        changer.backgrounds = System.Enum.GetValues<GameEnvironment>()
            .Select(env => new BackgroundChanger.Background { env = env, sprite = new Sprite(env + " background") }).ToArray();
    }

    static void RoleUI(GameObject[] facilitator, GameObject[] player, GameObject[] standard, GameObject[] customerOrder)
    {
        RoleToggleUI roles = Make("Role UI").AddComponent<RoleToggleUI>();
        roles.facilitatorUI = facilitator;
        roles.playerUI = player;
        roles.standardUI = standard;
        roles.customerOrderUI = customerOrder;
    }

    static ChatBox Chat()
    {
        ChatBox chat = Make("Chat").AddComponent<ChatBox>();
        chat.chatPrefab = Engine.Prefab("Message");
        // The message prefab's text is a pattern with two placeholders, which suggests it is
        // filled with a sender and a message.
        chat.chatPrefab.AddComponent<TextMeshProUGUI>().text = "{0}: {1}";
        Set(chat, ("contentParent", Make("Messages", chat.transform).transform));
        chat.inputField = Input("Chat Input", chat.transform, null);
        return chat;
    }

    // ---- Scene 0: the managers, for the whole run ----

    static void Managers()
    {
        Make("Main Camera").AddComponent<Camera>().tag = "MainCamera";

        GameManager manager = Make("Game Manager").AddComponent<GameManager>();
        // The loading screen is made inactive, so it stays hidden until something shows it.
        manager.loadingScreen = Make("Loading Screen", manager.transform, false);
        Text("Loading", manager.loadingScreen.transform, "Loading...");
        manager.bar = Make("Progress Bar", manager.loadingScreen.transform).AddComponent<ProgressBar>();
        manager.bar.fillBar = Make("Fill", manager.bar.transform).AddComponent<Image>();

        NetworkManager network = Make("Network Manager").AddComponent<NetworkManager>();
        network.ChainGameManagerPrefabs = new[] { Prefab<ChainGameManager>("Chain Game Manager").gameObject };
        network.ChainPlayerPrefabs = new[] { Prefab<ChainPlayer>("Chain Player").gameObject };
        // Builds one prefab for each of the chain type values 0 to 3, in order. For example, type
        // 2 becomes "Link " plus the enum name for 2, has its private type field set to 2, and
        // takes linkColors[2], which is blue.
        network.ChainLinkPrefabs = Enumerable.Range(0, 4).Select(type =>
        {
            GameObject link = Engine.Prefab("Link " + (ChainType)type);
            link.AddComponent<SpriteRenderer>();
            ChainLink chainLink = link.AddComponent<ChainLink>();
            Set(chainLink, ("type", (ChainType)type));
            chainLink.chainColor = linkColors[type];
            return link;
        }).ToArray();
        network.CustomerOrderPrefabs = new[] { Prefab<CustomerOrder>("Customer Order Card").gameObject };
        network.FacilitatorSessionManagerPrefabs = new[] { Prefab<FacilitatorSessionManager>("Facilitator Session Manager").gameObject };
        network.SupplyChainLobbyPlayerPrefabs = new[] { Prefab<SupplyChainLobbyPlayer>("Lobby Player").gameObject };
        network.VOIPPlayerPrefabs = new[] { Prefab<VOIPPlayer>("Voice Player").gameObject };

        CustomizationDictionary dictionary = Make("Customization Dictionary").AddComponent<CustomizationDictionary>();
        dictionary.skincolorChoices = new[] { new Color(0.9f, 0.75f, 0.6f), new Color(0.55f, 0.4f, 0.3f) };
        dictionary.haircolorChoices = new[] { Color.black, new Color(0.6f, 0.4f, 0.2f) };
        dictionary.headModels = Parts("Head", 2, true);
        dictionary.topModels = Parts("Top", 2);
        dictionary.legModels = Parts("Legs", 2);
        dictionary.shoeModels = Parts("Shoes", 2);
        // Each environment gets a single accessory. With a count of 1, Parts uses the bare name,
        // such as OFFICE followed by " Accessory", with no index.
        dictionary.accessoryModels = System.Enum.GetValues<GameEnvironment>().Select(env => Parts(env + " Accessory", 1)[0]).ToArray();
    }

    /// <summary>Blank parts; a head's sprite takes the skin colour, its hair the hair colour.</summary>
    static GameObject[] Parts(string name, int count, bool head = false)
    {
        return Enumerable.Range(0, count).Select(i =>
        {
            // An index is appended only when there are several parts. For example, Parts("Head",
            // 2, true) makes "Head 0" and "Head 1", each holding a Skin-tagged sprite with a
            // Hair-tagged child sprite.
            GameObject part = Engine.Prefab(count > 1 ? name + " " + i : name);
            if (!head) return part;
            part.AddComponent<SpriteRenderer>().tag = "Skin";
            Make("Hair", part.transform).AddComponent<SpriteRenderer>().tag = "Hair";
            return part;
        }).ToArray();
    }

    // ---- Scene 1: title ----

    static void Title()
    {
        TitleMenu menu = Make("Title Menu").AddComponent<TitleMenu>();
        // The title menu takes the master server's address from the same constants the runner's
        // master mode listens on.
        Set(menu, ("masterServerHost", Runner.MasterHost), ("masterServerPort", Runner.MasterPort));

        PanelGroup pages = Make("Pages").AddComponent<PanelGroup>();
        GameObject playerPage = Make("Player Page", pages.transform);
        menu.nameText = Input("Name", playerPage.transform, null);
        Button("Play", playerPage.transform, menu.Play);
        GameObject facilitatorPage = Make("Facilitator Page", pages.transform);
        menu.codeText = Input("Code", facilitatorPage.transform, null);
        Button("Log In", facilitatorPage.transform, menu.FacilitatorLogin);
        pages.panels = new[] { playerPage, facilitatorPage };
        // The tab buttons have no parent, so they sit at the scene root. Index 0 is the player
        // page and index 1 is the facilitator page, following the panels order just above.
        Button("Player Tab", null, () => pages.SetPageIndex(0));
        Button("Facilitator Tab", null, () => pages.SetPageIndex(1));

        Button("Mic", null, menu.ToggleMic);
        menu.micToggle = Text("Mic Off", null, "Microphone off").gameObject;
        // The microphone-off text starts hidden.
        menu.micToggle.SetActive(false);

        // Created without a listener because the GotoURL component it calls is added afterwards.
        Button about = Button("About", null, null);
        GotoURL url = about.gameObject.AddComponent<GotoURL>();
        about.onClick.AddListener(() => url.OpenURL("https://example.org/about"));
        Initialisation();
    }

    // ---- Scene 2: setup (facilitator) ----

    static void Setup()
    {
        Background();
        SetupPanel panel = Make("Setup Panel").AddComponent<SetupPanel>();
        // The default "30" matches GameData's default of 30 session minutes.
        panel.sessionMinutesText = Text("Minutes", panel.transform, "30").gameObject;

        Slider players = Make("Player Count", panel.transform).AddComponent<Slider>();
        players.minValue = 2;
        players.maxValue = 6;
        players.wholeNumbers = true;
        players.value = 6;
        // The listener is added after the value is set to 6, so the starting value does not call
        // SetPlayerCount. The slider allows whole numbers from 2 to 6.
        players.onValueChanged.AddListener(_ => panel.SetPlayerCount(players));

        BetterToggleGroup environments = Make("Environments", panel.transform).AddComponent<BetterToggleGroup>();
        foreach (GameEnvironment env in System.Enum.GetValues<GameEnvironment>())
        {
            // The variable is declared before the call so the lambda can capture it and, when
            // fired, pass the button that was actually created to ResetButtons. The loop variable
            // env is captured fresh on each pass.
            BetterButton button = null;
            button = BetterButton(env.ToString(), environments.transform, () =>
            {
                panel.SetEnvironment((int)env);
                environments.ResetButtons(button);
            });
            // OFFICE starts selected, matching GameData's default environment.
            button.isSelected = env == GameEnvironment.OFFICE;
        }

        // The starting states match GameData's defaults: guests in audio on, customization on, and
        // hard difficulty off because the default is STANDARD.
        Toggle("Guests In Audio", panel.transform, true, panel.SetGuestAudio);
        Toggle("Avatar Customization", panel.transform, true, panel.SetCustomizationToggle);
        Toggle("Hard Difficulty", panel.transform, false, panel.SetDifficultyToggle);
        Input("Session Minutes", panel.transform, panel.SetSessionMinutes);
        Button("Set Up", panel.transform, panel.SetupGame);
        Button("Back", panel.transform, panel.Back);
        Initialisation();
    }

    // ---- Scene 3: game choice ----

    static void GameChoiceScene()
    {
        GameChoice choice = Make("Game Choice").AddComponent<GameChoice>();
        GameObject standard = BetterButton("Standard", choice.transform, choice.Standard).gameObject;
        GameObject customerOrder = BetterButton("Customer Order", choice.transform, choice.CustomerOrder).gameObject;
        GameObject waiting = Text("Waiting", null, "Waiting for the facilitator to choose a game").gameObject;
        // The facilitator sees both game buttons and players see the waiting text. The other two
        // role groups get nothing in this scene.
        RoleUI(new[] { standard, customerOrder }, new[] { waiting }, new GameObject[0], new GameObject[0]);
        Initialisation();
    }

    // ---- Scene 4: lobby ----

    static void Lobby()
    {
        Background();
        LobbyManager lobby = Make("Lobby Manager").AddComponent<LobbyManager>();
        Chat();

        PlayerList list = Make("Player List").AddComponent<PlayerList>();
        list.playerListPrefab = Engine.Prefab("Player Row");
        Text("Name", list.playerListPrefab.transform, "");
        // The row's Kick button gets no listener here.
        Button("Kick", list.playerListPrefab.transform, null);
        Set(list, ("contentParent", Make("Players", list.transform).transform));

        GameObject begin = Button("Begin", null, lobby.BeginGameBtn).gameObject;
        // Only the facilitator sees the Begin button and the player list.
        RoleUI(new[] { begin, list.gameObject }, new GameObject[0], new GameObject[0], new GameObject[0]);
        Initialisation();
    }

    // ---- Scene 5: game ----

    static void Game()
    {
        Background();
        GameSceneInit init = Make("Game Scene Init").AddComponent<GameSceneInit>();
        // Range(2, 5) gives player counts 2 through 6, so element 0 of each array is the
        // two-station layout and element 4 is the six-station one.
        Set(init,
            ("standardNodeLayouts", Enumerable.Range(2, 5).Select(count => Layout(count, false)).ToArray()),
            ("customerNodeLayouts", Enumerable.Range(2, 5).Select(count => Layout(count, true)).ToArray()));

        GameObject graveyard = Make("Graveyard");
        // A scene root tagged ChainGraveyard and placed 10 units below the origin.
        graveyard.tag = "ChainGraveyard";
        graveyard.transform.position = new Vector3(0, -10, 0);

        Timer timer = Make("Timer").AddComponent<Timer>();
        Text("Time", timer.transform, "");
        // Both timer buttons start inactive.
        timer.playPauseButton = Button("Play Pause", timer.transform, timer.PlayPause, false);
        timer.resetButton = Button("Reset", timer.transform, timer.Reset, false);

        ChatBox chat = Chat();
        BetterToggle chatToggle = Button("Chat Toggle", null, null).gameObject.AddComponent<BetterToggle>();
        Set(chatToggle, ("toggleObject", chat.gameObject));
        // The chat toggle is a plain button whose click calls the BetterToggle's ToggleObject,
        // aimed at the chat object set just above.
        chatToggle.GetComponent<Button>().onClick.AddListener(chatToggle.ToggleObject);

        NotificationBox box = Make("Notifications").AddComponent<NotificationBox>();
        Image backdrop = box.gameObject.AddComponent<Image>();
        // The backdrop starts disabled. Each close action below disables it again.
        backdrop.enabled = false;
        GameObject notice = Make("Notice", box.transform, false);
        GameObject winLose = Make("Win Lose", box.transform, false);
        GameObject linkOrCard = Make("Link Or Card", box.transform, false);
        // Returns an action that hides the given panel and disables the shared backdrop.
        UnityAction Close(GameObject shown) => () =>
        {
            shown.SetActive(false);
            backdrop.enabled = false;
        };
        // Each of the three panels gets its own Title and Info texts. The win/lose panel's Exit
        // button starts inactive and calls FacilitatorMoveToStats.
        Set(box,
            ("panel", notice), ("titleText", Text("Title", notice.transform, "")), ("infoText", Text("Info", notice.transform, "")),
            ("winLoseBox", winLose), ("winLoseTitle", Text("Title", winLose.transform, "")), ("winLoseInfo", Text("Info", winLose.transform, "")),
            ("exitButton", Button("Exit", winLose.transform, box.FacilitatorMoveToStats, false)),
            ("linkOrCardBox", linkOrCard), ("linkOrCardTitle", Text("Title", linkOrCard.transform, "")), ("linkOrCardInfo", Text("Info", linkOrCard.transform, "")));
        Button("OK", notice.transform, Close(notice));
        // The box's own action is added first and the close action second, so the pass is handled
        // before the panel hides.
        Button("Pass Link", linkOrCard.transform, box.PassLink).onClick.AddListener(Close(linkOrCard));
        Button("Pass Card", linkOrCard.transform, box.PassCard).onClick.AddListener(Close(linkOrCard));

        ChainCard card = Make("Card").AddComponent<ChainCard>();
        // Four slots named "Slot 1" to "Slot 4". ChainCard.SetLinks reads the order by slot index,
        // so each order it gets must hold at least four entries.
        card.slots = Enumerable.Range(1, 4).Select(i => Text("Slot " + i, card.transform, "")).ToArray();
        card.addButton = AddToCardButton("Add To Card", card.transform);

        CustomerOrderCard orderCard = Make("Customer Order").AddComponent<CustomerOrderCard>();
        // The order slots and their add button live under this inactive child, so the whole order
        // card starts hidden.
        orderCard.cardButton = Make("Order Card", orderCard.transform, false);
        orderCard.slots = Enumerable.Range(1, 4).Select(i => Text("Order Slot " + i, orderCard.cardButton.transform, "")).ToArray();
        orderCard.addButton = AddToCardButton("Add To Order", orderCard.cardButton.transform);

        Button lifesaver = Button("Lifesaver", null, null);
        lifesaver.tag = "Lifesaver";
        lifesaver.onClick.AddListener(lifesaver.gameObject.AddComponent<LifesaverButton>().ClickLifeSaver);

        // Roles: the facilitator gets the lifesaver, players get both cards, the customer order
        // group gets the order card, and the standard group gets nothing.
        RoleUI(new[] { lifesaver.gameObject }, new[] { card.gameObject, orderCard.gameObject }, new GameObject[0], new[] { orderCard.gameObject });
        Initialisation();
    }

    static GameObject AddToCardButton(string name, Transform parent)
    {
        // Starts inactive. The listener calls a BtnAddToCard component added to the same object.
        Button button = Button(name, parent, null, false);
        button.onClick.AddListener(button.gameObject.AddComponent<BtnAddToCard>().ButtonPressAddToCard);
        return button.gameObject;
    }

    /// <summary>Stations in a line, each joined to the next; the customer is joined to station 1.</summary>
    static LinkLayout Layout(int count, bool customerOrder)
    {
        // Builds a chain of stations, with from and to as parallel arrays of joins. For example,
        // Layout(3, false) joins 1–2 and 2–3, while Layout(3, true) starts with the customer as
        // node 0 and joins 0–1, 1–2 and 2–3.
        GameObject root = Engine.Prefab((customerOrder ? "Customer Order Layout " : "Layout ") + count);
        Connections connections = root.AddComponent<Connections>();
        var from = new List<Node>();
        var to = new List<Node>();
        Node previous = customerOrder ? Station(root.transform, 0) : null;
        for (int id = 1; id <= count; id++)
        {
            Node station = Station(root.transform, id);
            if (previous != null)
            {
                from.Add(previous);
                to.Add(station);
            }
            previous = station;
        }
        connections.from = from.ToArray();
        connections.to = to.ToArray();

        LinkLayout layout = ScriptableObject.CreateInstance<LinkLayout>();
        layout.PlayerCount = count;
        layout.LayoutType = customerOrder ? LayoutType.CUSTOMER_ORDER : LayoutType.STANDARD;
        layout.LayoutPrefab = root;
        return layout;
    }

    static Node Station(Transform layout, int id)
    {
        // Node 0 is named "Customer" and the others "Node" followed by the ID. Each is placed 4
        // units apart along x, so node 3 sits at x = 12.
        GameObject go = Make(id == 0 ? "Customer" : "Node " + id, layout);
        go.tag = "Node";
        go.transform.localPosition = new Vector3(id * 4, 0, 0);
        Transform label = Make("Label", go.transform).transform;
        // The label reads "Customer" or "You", but it is active only on the customer.
        Text("Name", label, id == 0 ? "Customer" : "You").gameObject.SetActive(id == 0);
        // The 2 by 2 collider makes the station hit-testable. The runner's click command sends
        // objects that have a Collider2D to Engine.PressWorld.
        go.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);

        Node node = id == 0 ? go.AddComponent<CustomerNode>() : go.AddComponent<PlayerNode>();
        Set(node, ("nodeID", id));
        // Four empty slots each, which the show output prints as "-".
        node.beltLinks = new List<ChainLink>(new ChainLink[4]);
        node.cardLinks = new List<ChainLink>(new ChainLink[4]);
        node.arrow = Make("Arrow", go.transform, false);
        // The customer stops here, with no belt positions, avatar, hover effect or complete mark.
        if (id == 0) return node;

        // Reads a BeltLinks component already present on the object instead of adding one. The
        // four belt positions sit at x = -1.5, -0.5, 0.5 and 1.5, with y = -1.5.
        go.GetComponent<BeltLinks>().linkPositions = Enumerable.Range(0, 4).Select(i =>
        {
            Transform slot = Make("Belt " + (i + 1), go.transform).transform;
            slot.localPosition = new Vector3(i - 1.5f, -1.5f, 0);
            return slot;
        }).ToArray();

        CustomizationVisualizer avatar = Make("Avatar", go.transform).AddComponent<CustomizationVisualizer>();
        Set(avatar,
            ("headAnchor", Make("Head", avatar.transform).transform), ("topAnchor", Make("Top", avatar.transform).transform),
            ("legAnchor", Make("Legs", avatar.transform).transform), ("shoeAnchor", Make("Shoes", avatar.transform).transform),
            ("accessoryAnchor", Make("Accessory", avatar.transform).transform));

        go.AddComponent<NodeHoverEffect>().effectRenderer = Make("Hover", go.transform).AddComponent<SpriteRenderer>();
        // Connections.NodeComplete looks up this child by the name "Complete" and activates it, so
        // the name must stay as it is.
        Make("Complete", go.transform, false);
        return node;
    }

    // ---- Scene 6: results ----

    static void Results()
    {
        ResultsPanel panel = Make("Results Panel").AddComponent<ResultsPanel>();
        Transform content = Make("Results", panel.transform).transform;
        Set(panel, ("contentHolder", content));
        panel.totalMovesLabel = Text("Total Moves", panel.transform, "");
        panel.totalTimeLabel = Text("Total Time", panel.transform, "");
        // The standard row fills timeLabel and the order row fills cardsLabel. ResultRow names the
        // extra text "Time" or "Cards" according to which field it sets.
        panel.standardResultPrefab = ResultRow("Result", "timeLabel");
        panel.customerOrderResultPrefab = ResultRow("Order Result", "cardsLabel");
        panel.restartGameButton = Button("Restart", panel.transform, panel.RestartGame).gameObject;
        GameObject endSession = Button("End Session", panel.transform, panel.EndSession).gameObject;

        TabGroup tabs = Make("Tabs", panel.transform).AddComponent<TabGroup>();
        tabs.tabIdle = new Sprite("Tab idle");
        tabs.tabHover = new Sprite("Tab hover");
        tabs.tabActive = new Sprite("Tab active");
        tabs.totalMovesLabel = panel.totalMovesLabel;
        tabs.totalTimeLabel = panel.totalTimeLabel;
        tabs.customerOrderResultPrefab = panel.customerOrderResultPrefab;
        // The tab group shares the panel's labels, order row prefab and content holder, so both
        // write into the same objects.
        Set(tabs, ("contentHolder", content));
        // Makes five inactive tabs, "Tab 1" to "Tab 5", each linked back to both the tab group and
        // the results panel.
        panel.Tabs = Enumerable.Range(1, 5).Select(i =>
        {
            GameObject tab = Make("Tab " + i, tabs.transform, false);
            TabButton button = tab.AddComponent<TabButton>();
            button.tabGroup = tabs;
            button.resultsPanel = panel;
            Text("Title", tab.transform, "");
            return tab;
        }).ToList();

        // Restart and End Session are shown to the facilitator only. The Exit button that follows
        // is not role-limited.
        RoleUI(new[] { panel.restartGameButton, endSession }, new GameObject[0], new GameObject[0], new GameObject[0]);
        Button exit = Button("Exit", null, null);
        exit.onClick.AddListener(exit.gameObject.AddComponent<ExitBtn>().ExitGame);
        Initialisation();
    }

    static GameObject ResultRow(string name, string lastLabel)
    {
        ResultItem item = Prefab<ResultItem>(name);
        item.nameLabel = Text("Name", item.transform, "");
        item.linksLabel = Text("Links", item.transform, "");
        Set(item, (lastLabel, Text(lastLabel == "timeLabel" ? "Time" : "Cards", item.transform, "")));
        return item.gameObject;
    }

    // ---- show: each station's belt, card, order and order card ----

    static string Station(GameObject go)
    {
        // Objects without a Node give null, which adds nothing to the show output.
        Node node = go.GetComponent<Node>();
        if (node == null) return null;
        string Links(List<ChainLink> links) => string.Join(" ", links.Select(l => l == null ? "-" : l.GetChainType().ToString()));
        // The order reads "none" when it is null or empty, and each NULL entry prints as "-".
        string order = node.cardOrder == null || node.cardOrder.Length == 0 ? "none" : string.Join(" ", node.cardOrder.Select(t => t == ChainType.NULL ? "-" : t.ToString()));
        // A fresh station prints "[belt - - - -] [card - - - -] [order none]", with the order card
        // note added only while node.card is set.
        return $"[belt {Links(node.beltLinks)}] [card {Links(node.cardLinks)}] [order {order}]" + (node.card != null ? " [holds the order card]" : "");
    }
}
