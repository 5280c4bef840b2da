public enum GameVariation
{
    STANDARD,
    CUSTOMER_ORDER,
    // Other names of the standard game
    REGULAR = STANDARD,
    BUILD_OBJECTIVE = STANDARD,
}

/// <summary>
/// Build indexes of the screens; scene 0 holds the managers.
/// </summary>
public enum SceneIndexes
{
    TITLE_SCREEN = 1,
    SETUP = 2,
    GAME_CHOICE = 3,
    LOBBY = 4,
    GAME = 5,
    REPORTSTATS = 6,
}

/// <summary>
/// The four kinds of link; NULL marks an empty card slot.
/// </summary>
public enum ChainType
{
    RED,
    GREEN,
    BLUE,
    YELLOW,
    NULL,
}

public enum ChatType
{
    USER,
    SERVER,
    FACILITATOR,
}

public enum TimerControlSignal
{
    RESET,
    PLAY_PAUSE,
    ADD_ONE,
    ADD_FIVE,
}

/// <summary>
/// In the order of the avatar string's characters.
/// </summary>
public enum Apperance_Detail
{
    SKIN_COLOR,
    HAIR_COLOR,
    HEAD_MODEL,
    TOP_MODEL,
    LEGS_MODEL,
    SHOE_MODEL,
    ACCESSORY,
}

public enum GameDifficulty
{
    STANDARD = 0,
    HARD = 1,
}

public enum GameEnvironment
{
    OFFICE,
    WAREHOUSE,
    FACTORY,
}

public enum LayoutType
{
    STANDARD,
    CUSTOMER_ORDER,
}
