/*
 * Spawns the local player's lobby object and voice player when the lobby opens, and lets a button
 * move the session on to the game scene.
 */
using BeardedManStudios.Forge.Networking.Unity;
using UnityEngine;

public class LobbyManager : MonoBehaviour
{
    public SupplyChainLobbyPlayer MyLobbyPlayer { get; private set; }

    private void Start()
    {
        // The spawned network object is cast and kept so other scripts can read the local lobby
        // player through MyLobbyPlayer.
        MyLobbyPlayer = (SupplyChainLobbyPlayer)NetworkManager.Instance.InstantiateSupplyChainLobbyPlayer();
        NetworkManager.Instance.InstantiateVOIPPlayer();
    }

    private void Update()
    {
    }

    public void BeginGameBtn()
    {
        // Uses the FacilitatorSessionManager in the scene to switch to the GAME scene; if no such
        // manager exists, FindObjectOfType returns null and the call throws.
        FindObjectOfType<FacilitatorSessionManager>().RpcChangeToScene(SceneIndexes.GAME);
    }
}
