/*
 * At Awake, hides UI groups by the role and game variation read from GameData; it only deactivates
 * objects, so groups it does not hide keep their scene state.
 */
using UnityEngine;

public class RoleToggleUI : MonoBehaviour
{
    public GameObject[] facilitatorUI;
    public GameObject[] playerUI;
    public GameObject[] standardUI;
    public GameObject[] customerOrderUI;

    private void Awake() {
        if(GameData.instance.Facilitator){
            SetObjVisibility(playerUI, false);
            SetObjVisibility(customerOrderUI, false);
            SetObjVisibility(standardUI, false);
        }else{
            SetObjVisibility(facilitatorUI, false);
        }
        
        // For a player, REGULAR hides customerOrderUI and keeps standardUI, and CUSTOMER_ORDER
        // does the reverse; a facilitator has both groups hidden already.
        if(GameData.instance.Variation == GameVariation.REGULAR){
            SetObjVisibility(customerOrderUI, false); 
        }else if(GameData.instance.Variation == GameVariation.CUSTOMER_ORDER){
            SetObjVisibility(standardUI, false);
        }
    }

    void SetObjVisibility(GameObject[] elements, bool state)
    {
        foreach (var element in elements)
        {
            element.SetActive(state);
        }
    }
}
