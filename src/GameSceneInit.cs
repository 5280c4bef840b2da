using UnityEngine;

//Handles generating and maintaining the game data associated with supply chain
public class GameSceneInit : MonoBehaviour
{
    public static GameSceneInit Instance;

    /// <summary>
    /// Accessor for undelying Nodes that are created
    /// </summary>
    public Assets.Scripts.PlayerNode[] nodeList { get; private set; }

    public Assets.Scripts.CustomerNode customer { get; private set; }

    /// <summary>
    /// All instantiable node layout data, extended as needed.  Used for online game, as there are multiple player count variations
    /// </summary>
    [SerializeField] LinkLayout[] standardNodeLayouts;

    /// <summary>
    /// Customer Order Game mode is much more specific with the layout we want.  It has a special "Customer" node to work with, which
    /// is kinda like the LifeSaver node, in that it is a singular source, which many other nodes want.
    /// </summary>
    [SerializeField] LinkLayout[] customerNodeLayouts;

    /// <summary>
    /// If we need to debug a particular layout, set it here
    /// </summary>
    public LinkLayout DebugLayout = null;

    /// <summary>
    /// Enforces the use of DebugLayout
    /// </summary>
    public bool DebugMode;

    /// <summary>
    /// Initalize the node list on start
    /// </summary>
	private void Start()
    {
        //Ensure only one instance of this exists.  There should only ever be one, as we are not carrying this over from session to session
        if (Instance == null)
        {
            // Instance is only assigned here and is never cleared by this class.
            Instance = this;
        }
        else
        {
            // Destroys only this component, not its GameObject.
            Destroy(this);
            return;
        }

        //Populate node list
        nodeList = GenerateNodes();

        //Spawn chain game manager if server
        if(BeardedManStudios.Forge.Networking.Unity.NetworkManager.Instance.IsServer)
        {
            // Only the server spawns the chain game manager. Every peer builds its own node layout
            // first.
            BeardedManStudios.Forge.Networking.Unity.NetworkManager.Instance.InstantiateChainGameManager();
        }
	}

    /// <summary>
    /// After this function is called, a layout will have been instantiated, and this object will contain reference to the underlying nodes
    /// This is the external point of entry for this class.
    /// </summary>
    public Assets.Scripts.PlayerNode[] GenerateNodes()
    {
        //If this function is called more than once, we shouldn't allow it to duplicate anything
        if(nodeList == null)
        {
            GameObject layoutObject = null;

            // Stays null if Variation is neither STANDARD nor CUSTOMER_ORDER, and the foreach
            // below needs a list.
            LinkLayout[] layouts = null;

            //If we are using the debug layout, skip all NodeLayout spawning
            if (DebugMode == false)
            {
                //Pick list of layouts based on game data
                if (GameData.instance.Variation == GameVariation.STANDARD)
                {
                    layouts = standardNodeLayouts;
                }
                else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
                {
                    layouts = customerNodeLayouts;
                }

                //Search for the correct layout, and if it's there instantiate it
                foreach (var node in layouts)
                {
                    // The first layout whose PlayerCount equals the session's player count wins.
                    if (node.PlayerCount == GameData.instance.PlayerCount)
                    {
                        layoutObject = Instantiate(node.LayoutPrefab);
                        break;
                    }
                }
            }

            //No layout generated above, and we have a valid debug layout given, use that instead.
            if (layoutObject == null && DebugLayout != null)
            {
                // Used when DebugMode is on or no layout matched the player count.
                layoutObject = Instantiate(DebugLayout.LayoutPrefab);
            }

            //Remember instantiated node list
            nodeList = layoutObject.GetComponentsInChildren<Assets.Scripts.PlayerNode>();

            if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
            {
                // Only customer-order layouts get a customer node. Otherwise customer stays null.
                customer = layoutObject.GetComponentInChildren<Assets.Scripts.CustomerNode>();
            }

            return nodeList;
        }

        // Later calls return the existing nodes without instantiating another layout.
        return nodeList;
    }

    /// <summary>
    /// Find a Node based on its unique id.  Used by FacilitatorSessionManager to spawn in a link that didn't previously exist
    /// </summary>
    public Node GetNodeByID(int id)
    {
        foreach (Node node in nodeList)
        {
            // Player nodes are checked first, so a player node with ID 0 would be returned instead
            // of the customer.
            if (node.NodeID() == id)
            {
                return node;
            }
        }

        if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
        {
            if (id == 0)
            {
                return customer;
            }
        }

        Debug.LogWarning(string.Format("Couldn't find a node with ID {0}", id));
        // Callers receive null for an unknown ID.
        return null;
    }
}
