using UnityEngine;


namespace Assets.Scripts
{
    public class PlayerNode : Node
    {
        public void AddToCard()
        {
            ChainLink link = RemoveLink();

            
            if(GameData.instance.Variation == GameVariation.CUSTOMER_ORDER){
                ChainGameManager.Instance.customerOrderLinkAdded = link;
                if (link != null) ChainGameManager.Instance.customerOrderCardLinks.Add(link);
            }

            if (link == null) return;

            // cardLinks holds a null placeholder for each empty slot.
            for (int i = 0; i < cardLinks.Count; i++)
            {
                if (cardLinks[i] == null)
                {
                    cardLinks[i] = link;
                    // In customer order mode the link is counted in UpdateCustomerOrder instead.
                    if(GameData.instance.Variation == GameVariation.REGULAR)
                        LinkCounter++;

                    // Needs an object tagged ChainGraveyard in the scene.
                    Vector3 vec = GameObject.FindGameObjectWithTag("ChainGraveyard").transform.position;
                    vec.z = 0.0f; // HACK, a bit confusing with 2D
                    link.transform.position = vec;

                /*  
                        Send out event when a link is send to a card and it is full
                    */
                    OnLinkSentToCard?.Invoke(CanAddToCard());
                    OnLinkUpdateCard?.Invoke();
                    Debug.Log("Link added to card");

                    

                    // Only the first empty slot is filled; if every slot is taken, nothing is
                    // placed and no event fires.
                    break;
                }
                    
            }
        }
        
        public bool IsConnectedToCustomer()
        {
            return GetComponentInParent<Connections>().isConnectedToCustomer(this);
        }

        /// <summary>
        /// Places the link last recorded by AddToCard into the first free slot and counts it; on the
        /// card holder's own peer AddToCard has already placed it, so it is only counted.
        /// </summary>
        public void UpdateCustomerOrder(){ 

            ChainLink link = ChainGameManager.Instance.customerOrderLinkAdded;
            
            for (int i = 0; i < cardLinks.Count; i++)
            {
                if (cardLinks[i] == null || cardLinks[i] == link)
                {
                    cardLinks[i] = link;
                    LinkCounter++; 
                    break;
                }
            }
        }

    }
}
