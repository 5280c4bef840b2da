/*
 * Tests the station rules on single GameObjects rather than a scene. Station builds a PlayerNode
 * with four empty belt and card slots and its own belt positions, and Started resets Engine and
 * GameData.instance, adds a ChainGraveyard-tagged object and steps once before a test uses the
 * node. Parallel runs are turned off for the assembly, as these tests reset and change shared
 * statics.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The station rules the games rest on: belt, card, completion and joins.</summary>
public class NodeRulesTests
{
    /// <summary>
    /// Sets the named field at every level of the type chain that declares it, public or not; a
    /// name found at no level is ignored.
    /// </summary>
    static void Field(object target, string name, object value)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)?.SetValue(target, value);
    }

    static PlayerNode Station(int id, params ChainType[] order)
    {
        var go = new GameObject("Node " + id);
        PlayerNode node = go.AddComponent<PlayerNode>();
        Field(node, "nodeID", id);
        // Four null entries give the lists fixed indexes 0 to 3; an empty slot is null, as the
        // belt assertion below expects.
        node.beltLinks = new List<ChainLink>(new ChainLink[4]);
        node.cardLinks = new List<ChainLink>(new ChainLink[4]);
        var slots = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            slots[i] = new GameObject("Belt").transform;
            // Slot i of station id sits at x = id * 10 + i. So station 1's second slot is at (11,
            // 0, 0), where the blue link lands below.
            slots[i].position = new Vector3(id * 10 + i, 0, 0);
        }
        go.GetComponent<BeltLinks>().linkPositions = slots;
        node.SetCardOrder(order);
        return node;
    }

    static ChainLink Link(ChainType type)
    {
        ChainLink link = new GameObject("Link").AddComponent<ChainLink>();
        Field(link, "type", type);
        return link;
    }

    static PlayerNode Started(params ChainType[] order)
    {
        Engine.Reset();
        GameData.instance.ResetData();
        PlayerNode node = Station(1, order);
        new GameObject("Graveyard").tag = "ChainGraveyard";
        Engine.Step(0.02f);
        return node;
    }

    [Fact]
    public void BeltFillsInOrderTakesFromTheTopAndHoldsFour()
    {
        PlayerNode node = Started(ChainType.RED, ChainType.RED, ChainType.RED, ChainType.NULL);
        ChainLink red = Link(ChainType.RED), blue = Link(ChainType.BLUE);
        node.AddLink(red);
        node.AddLink(blue);
        Assert.Equal(new[] { red, blue, null, null }, node.beltLinks);
        Assert.Equal(new Vector3(11, 0, 0), blue.transform.position);

        // Links leave from the top: the last one added comes off first, and an empty belt gives
        // null.
        Assert.Same(blue, node.RemoveLink());
        Assert.Same(red, node.RemoveLink());
        Assert.Null(node.RemoveLink());
        node.AddLink(null);
        Assert.Equal(0, node.LinkCounter);

        for (int i = 0; i < 4; i++) node.AddLink(Link(ChainType.GREEN));
        Assert.False(node.HasSpaceForLinks());
        node.RemoveLink();
        Assert.True(node.HasSpaceForLinks());
    }

    [Fact]
    public void OnlyTheTopLinkMatchingTheNextCardSlotCanBeAdded()
    {
        PlayerNode node = Started(ChainType.RED, ChainType.BLUE, ChainType.GREEN, ChainType.YELLOW);
        Assert.False(node.CanAddToCard());
        node.AddLink(Link(ChainType.BLUE));
        // Blue on top does not match the card's first slot, which is red; once red is on top it
        // does.
        Assert.False(node.CanAddToCard());
        node.AddLink(Link(ChainType.RED));
        Assert.True(node.CanAddToCard());

        node.AddToCard();
        Assert.Equal(ChainType.RED, node.cardLinks[0].GetChainType());
        Assert.Equal(2, node.LinkCounter);
        Assert.True(node.CanAddToCard());

        // Filling the last card slot directly makes the blue top link unusable, even though slot 1
        // is still empty.
        node.cardLinks[3] = Link(ChainType.YELLOW);
        Assert.False(node.CanAddToCard());
    }

    [Fact]
    public void StandardCompletionNeedsTheCardAndAnEmptyBeltCustomerOrderOnlyTheCard()
    {
        PlayerNode node = Started(ChainType.RED, ChainType.GREEN, ChainType.BLUE, ChainType.NULL);
        node.cardLinks[0] = Link(ChainType.RED);
        node.cardLinks[1] = Link(ChainType.GREEN);
        Assert.False(node.IsComplete());
        node.cardLinks[2] = Link(ChainType.YELLOW);
        Assert.False(node.IsComplete());
        node.cardLinks[2] = Link(ChainType.BLUE);
        node.AddLink(Link(ChainType.RED));
        // The card holds the right types, but a link is left on the belt, so a standard station is
        // not yet complete.
        Assert.False(node.IsComplete());
        Assert.False(node.CompleteFlag);

        // Variation lives on the shared GameData.instance, so it is set back to STANDARD before
        // the last checks.
        GameData.instance.Variation = GameVariation.CUSTOMER_ORDER;
        Assert.True(node.IsComplete());
        GameData.instance.Variation = GameVariation.STANDARD;
        node.RemoveLink();
        Assert.True(node.IsComplete());
        Assert.True(node.CompleteFlag);
    }

    [Fact]
    public void JoinsWorkEitherWayAndALifesaverCordAddsOne()
    {
        Engine.Reset();
        var layout = new GameObject("Layout");
        Connections connections = layout.AddComponent<Connections>();
        var customer = new GameObject("Customer");
        customer.transform.SetParent(layout.transform);
        CustomerNode customerNode = customer.AddComponent<CustomerNode>();
        PlayerNode one = Station(1), two = Station(2), three = Station(3);
        foreach (PlayerNode node in new[] { one, two, three }) node.transform.SetParent(layout.transform);
        // from and to pair by index: customer to 1, 1 to 2, and 2 to 3. So 1 and 3 are not joined,
        // and only station 1 reaches the customer.
        connections.from = new Node[] { customerNode, one, two };
        connections.to = new Node[] { one, two, three };

        Assert.True(one.IsConnectedTo(two));
        Assert.True(two.IsConnectedTo(one));
        Assert.False(one.IsConnectedTo(three));
        Assert.True(one.IsConnectedToCustomer());
        Assert.False(two.IsConnectedToCustomer());

        // The cord joins 3 and 1 both ways but gives station 3 no path to the customer.
        connections.AddLifesaverCord(three, one);
        Assert.True(one.IsConnectedTo(three));
        Assert.True(three.IsConnectedTo(one));
        Assert.False(three.IsConnectedToCustomer());
    }
}
