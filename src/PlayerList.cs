/*
 * Keeps a scrolling list of player rows keyed by Forge network ID. Each row is instantiated from a
 * prefab, labelled with the player name and wired to a caller-supplied click action. Rows are
 * destroyed again by ID.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class PlayerList : MonoBehaviour
{
    public GameObject playerListPrefab;
    [SerializeField]
    private Transform contentParent;

    /// <summary>
    /// Maps each Forge ID to its row so RemovePlayer can find and destroy it.
    /// </summary>
    private Dictionary<uint, GameObject> playerListObjects = new Dictionary<uint, GameObject>();

    private void Start()
    {
    }

    public GameObject AddPlayer(string usrName, uint forgeID, UnityAction buttonAction)
    {
        if (usrName == "Facilitator")
        {
            // The facilitator gets no row, and callers receive null rather than a GameObject.
            return null;
        }
        GameObject playerlist = Instantiate(playerListPrefab, contentParent);
        // Dictionary.Add throws on an ID that is already present, so each ID can be added once
        // until RemovePlayer removes it.
        playerListObjects.Add(forgeID, playerlist);
        playerlist.GetComponentInChildren<TextMeshProUGUI>().text = usrName;
        playerlist.GetComponentInChildren<Button>().onClick.AddListener(buttonAction);
        return playerlist;
    }

    public void RemovePlayer(uint forgeID)
    {
        // Unknown IDs are ignored, so removing a player twice is harmless.
        if (playerListObjects.ContainsKey(forgeID))
        {
            Destroy(playerListObjects[forgeID]);
            playerListObjects.Remove(forgeID);
        }
    }
}
