/*
 * Button handler that forwards an add-to-card request through the local player's own RPC method.
 */
using UnityEngine;

public class BtnAddToCard : MonoBehaviour
{
    public void ButtonPressAddToCard()
    {
        ChainGameManager.Instance.Me.RpcRequestAddToCard();
    }
}
