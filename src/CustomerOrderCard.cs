using TMPro;
using UnityEngine;

/// <summary>
/// The customer order card as the player sees it: the links added to the order so far.
/// </summary>
public class CustomerOrderCard : MonoBehaviour
{
    public GameObject cardButton;
    public GameObject addButton;
    public TextMeshProUGUI[] slots;

    int linkCount;

    public void SetAddVisible(bool visible)
    {
        addButton.SetActive(visible);
    }

    public int GetLinkCount()
    {
        return linkCount;
    }

    public void LinkAdded()
    {
        ChainLink link = ChainGameManager.Instance.customerOrderLinkAdded;
        if (linkCount < slots.Length && link != null)
        {
            slots[linkCount].text = link.GetChainType().ToString();
        }
        linkCount++;
    }
}
