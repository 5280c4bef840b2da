// Network contract code, as Forge's wizard generates it: the NetworkManager's prefab arrays and
// Instantiate methods.
using BeardedManStudios.Forge.Networking.Generated;
using UnityEngine;

namespace BeardedManStudios.Forge.Networking.Unity
{
    public partial class NetworkManager
    {
        /// <summary>
        /// There is one array per contract; the index passed to an Instantiate method picks the
        /// entry, and Prefabs maps a contract name back to its array.
        /// </summary>
        public GameObject[] ChainGameManagerPrefabs = null;
        public GameObject[] ChainPlayerPrefabs = null;
        public GameObject[] ChainLinkPrefabs = null;
        public GameObject[] CustomerOrderPrefabs = null;
        public GameObject[] FacilitatorSessionManagerPrefabs = null;
        public GameObject[] SupplyChainLobbyPlayerPrefabs = null;
        public GameObject[] VOIPPlayerPrefabs = null;

        /// <summary>
        /// Each Instantiate method hands its contract name to Spawn. On the server, Spawn makes the
        /// prefab here and registers it at once. On a client, it keeps the object pending until the
        /// server answers with an id.
        /// </summary>
        public ChainGameManagerBehavior InstantiateChainGameManager(int index = 0, Vector3? position = null)
        {
            return Spawn<ChainGameManagerBehavior>("ChainGameManager", index, position);
        }

        /// <summary>
        /// ChainPlayer, ChainLink and CustomerOrder are returned as their own classes, so the
        /// prefab's NetworkBehavior component must be of that type, or the cast in Spawn throws.
        /// </summary>
        public ChainPlayer InstantiateChainPlayer(int index = 0, Vector3? position = null)
        {
            return Spawn<ChainPlayer>("ChainPlayer", index, position);
        }

        public ChainLink InstantiateChainLink(int index = 0, Vector3? position = null)
        {
            return Spawn<ChainLink>("ChainLink", index, position);
        }

        public CustomerOrder InstantiateCustomerOrder(int index = 0, Vector3? position = null)
        {
            return Spawn<CustomerOrder>("CustomerOrder", index, position);
        }

        public FacilitatorSessionManagerBehavior InstantiateFacilitatorSessionManager(int index = 0, Vector3? position = null)
        {
            return Spawn<FacilitatorSessionManagerBehavior>("FacilitatorSessionManager", index, position);
        }

        public SupplyChainLobbyPlayerBehavior InstantiateSupplyChainLobbyPlayer(int index = 0, Vector3? position = null)
        {
            return Spawn<SupplyChainLobbyPlayerBehavior>("SupplyChainLobbyPlayer", index, position);
        }

        public VOIPPlayerBehavior InstantiateVOIPPlayer(int index = 0, Vector3? position = null)
        {
            return Spawn<VOIPPlayerBehavior>("VOIPPlayer", index, position);
        }

        /// <summary>
        /// These names must match the strings the Instantiate methods pass, since Make looks
        /// prefabs up by them; an unknown name gives null, and Make then throws when it indexes it.
        /// </summary>
        private partial GameObject[] Prefabs(string contract)
        {
            switch (contract)
            {
                case "ChainGameManager": return ChainGameManagerPrefabs;
                case "ChainPlayer": return ChainPlayerPrefabs;
                case "ChainLink": return ChainLinkPrefabs;
                case "CustomerOrder": return CustomerOrderPrefabs;
                case "FacilitatorSessionManager": return FacilitatorSessionManagerPrefabs;
                case "SupplyChainLobbyPlayer": return SupplyChainLobbyPlayerPrefabs;
                case "VOIPPlayer": return VOIPPlayerPrefabs;
            }
            return null;
        }
    }
}
