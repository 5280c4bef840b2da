/*
 * Holds the session's settings, this peer's identity and the game results in a single static
 * instance that lasts for the whole run. SetData writes the seven shared settings together.
 * ResetData restores the defaults and empties the results, and the constructor calls it, so a new
 * instance already holds a fresh session's state.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The session's settings and records, shared by every scene and kept for the whole run.
/// </summary>
public class GameData
{
    /// <summary>
    /// Created when the type is first used, so callers never see a null instance.
    /// </summary>
    public static GameData instance = new GameData();

    public delegate void EnvironmentChange(GameEnvironment environment);
    public EnvironmentChange OnEnvironmentChanged;

    // Settings the facilitator chooses, shared with every peer
    public int PlayerCount;
    public bool GuestsInAudio;
    public bool AvatarCustomization;
    public GameDifficulty Difficulty;
    public GameEnvironment Environment;
    public int SessionMinutes;
    public GameVariation Variation;

    // This peer
    public bool Facilitator;
    public bool micOn;
    public int pID;
    public string playerName;
    public string playerCustomizations;
    public List<PlayerProfile> FacilitatorPlayerList;

    // Results
    public int TotalMoves;
    public int TotalTimeSeconds;
    public List<PlayerCompleteNode> playerCompleteNodes = new List<PlayerCompleteNode>();
    public List<CustomerOrderPlayerCompleteNode> customerOrderPlayerCompleteNodes = new List<CustomerOrderPlayerCompleteNode>();
    public List<GameResults> gameResults = new List<GameResults>();
    public TimeSpan customerOrderGamesTotalTime;

    /// <summary>
    /// The field initializers run before this body, so the lists that ResetData clears already
    /// exist.
    /// </summary>
    public GameData()
    {
        ResetData();
    }

    public void SetData(int playerCount, bool guestsInAudio, bool avatarCustomization, GameDifficulty difficulty, GameEnvironment environment, int sessionMinutes, GameVariation variation)
    {
        PlayerCount = playerCount;
        GuestsInAudio = guestsInAudio;
        AvatarCustomization = avatarCustomization;
        Difficulty = difficulty;
        Environment = environment;
        SessionMinutes = sessionMinutes;
        Variation = variation;
    }

    /// <summary>
    /// Returns to a new session's state.
    /// </summary>
    public void ResetData()
    {
        // These defaults match the setup scene's starting controls: six players, guests in audio
        // on, avatar customization on, standard difficulty, the OFFICE environment and 30 minutes.
        SetData(6, true, true, GameDifficulty.STANDARD, GameEnvironment.OFFICE, 30, GameVariation.STANDARD);
        Facilitator = false;
        micOn = true;
        pID = 0;
        playerName = "";
        playerCustomizations = "";
        // This list is replaced with a new one, while the result lists below are cleared in place.
        // Anything still holding the old player list keeps its old contents.
        FacilitatorPlayerList = new List<PlayerProfile>();
        TotalMoves = 0;
        TotalTimeSeconds = 0;
        playerCompleteNodes.Clear();
        customerOrderPlayerCompleteNodes.Clear();
        gameResults.Clear();
        customerOrderGamesTotalTime = TimeSpan.Zero;
    }
}
