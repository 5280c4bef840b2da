/*
 * Asset, creatable from the editor menu, that links a player count and layout type to a prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Layout", menuName = "SupplyChainLayout", order = 0)]
public class LinkLayout : ScriptableObject
{
    public int PlayerCount;
    public LayoutType LayoutType;
    public GameObject LayoutPrefab;
}
