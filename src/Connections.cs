using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A layout's joins between stations; join i is from[i] with to[i], either way. The customer is
/// the node with ID 0.
/// </summary>
public class Connections : MonoBehaviour
{
    public Node[] from;
    public Node[] to;

    List<(Node, Node)> lifesaverCords = new List<(Node, Node)>();

    public bool isConnected(Node a, Node b)
    {
        for (int i = 0; i < from.Length; i++)
        {
            if ((from[i] == a && to[i] == b) || (from[i] == b && to[i] == a))
            {
                return true;
            }
        }
        foreach (var (start, end) in lifesaverCords)
        {
            if ((start == a && end == b) || (start == b && end == a))
            {
                return true;
            }
        }
        return false;
    }

    public bool isConnectedToCustomer(Node node)
    {
        for (int i = 0; i < from.Length; i++)
        {
            if ((from[i] == node && to[i].NodeID() == 0) || (to[i] == node && from[i].NodeID() == 0))
            {
                return true;
            }
        }
        return false;
    }

    public void AddLifesaverCord(Node start, Node end)
    {
        lifesaverCords.Add((start, end));
    }

    /// <summary>
    /// Shows the station's complete mark.
    /// </summary>
    public void NodeComplete(Node node)
    {
        node.transform.Find("Complete").gameObject.SetActive(true);
    }
}
