/*
 * Shows or hides one configured GameObject by flipping its active state.
 */
using UnityEngine;

public class BetterToggle : MonoBehaviour
{
    [SerializeField]
    private GameObject toggleObject;

    public void ToggleObject()
    {
        toggleObject.SetActive(!toggleObject.activeSelf);
    }

}
