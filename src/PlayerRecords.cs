using System.Collections.Generic;

/// <summary>
/// A facilitator's player slot; <c>new PlayerProfile()</c> is an empty slot.
/// </summary>
public struct PlayerProfile
{
    public string Name;
    public uint ForgeNetworkid;

    public PlayerProfile()
    {
        Name = "";
        ForgeNetworkid = int.MaxValue;
    }
}

public struct PlayerCompleteNode
{
    public string name;
    public int linksSent;
    public int completeSeconds;
}

public class CustomerOrderPlayerCompleteNode
{
    public string name;
    public int linksSent;
    public int cardsSent;
}

/// <summary>
/// One customer order game's results.
/// </summary>
public struct GameResults
{
    public string totalMoves;
    public string totalTime;
    public List<CustomerOrderPlayerCompleteNode> players;
}
