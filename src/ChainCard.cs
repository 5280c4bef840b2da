/*
 * Shows the links a station must collect, one per text slot. SetLinks fills the slots and restarts
 * the count, and each LinkAdded marks the next slot as added.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The player's card: the links their station must collect, in order.
/// </summary>
public class ChainCard : MonoBehaviour
{
    public TextMeshProUGUI[] slots;
    public GameObject addButton;

    int linksAdded;

    public void SetLinks(ChainType[] order)
    {
        linksAdded = 0;
        for (int i = 0; i < slots.Length; i++)
        {
            // The order is read by slot index, so it needs at least as many entries as there are
            // slots. A NULL entry leaves its slot empty.
            slots[i].text = order[i] == ChainType.NULL ? "" : order[i].ToString();
        }
    }

    public void LinkAdded()
    {
        if (linksAdded < slots.Length)
        {
            // Once every slot is marked, further calls only raise the count.
            slots[linksAdded].text += " added";
        }
        linksAdded++;
    }

    public void SetAddVisible(bool visible)
    {
        addButton.SetActive(visible);
    }
}
