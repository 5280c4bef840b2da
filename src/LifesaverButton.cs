/*
 * Toggles the facilitator's lifesaver through the FacilitatorSessionManager found in the scene and
 * colours this button's Image to match. While the lifesaver is on, it listens for status changes
 * so the colour follows the manager, and it stops listening once a change reports the lifesaver
 * off.
 */
using BeardedManStudios.Forge.Networking.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LifesaverButton : MonoBehaviour
{
    [SerializeField]
    private Color normalColor = Color.white;
    [SerializeField]
    private Color lifesaverEnabledColor = Color.red;

    public void ClickLifeSaver()
    {
        FacilitatorSessionManager facilitatorSessionManager = FindObjectOfType<FacilitatorSessionManager>();
        // The colour is read from LifesaverActive after the toggle call, so it reflects whatever
        // state the manager holds at that point.
        facilitatorSessionManager.LifesaverEnabled(!facilitatorSessionManager.LifesaverActive);
        transform.GetComponent<Image>().color = facilitatorSessionManager.LifesaverActive ? lifesaverEnabledColor : normalColor;
        // Removing before adding keeps exactly one subscription when the button is clicked
        // repeatedly.
        facilitatorSessionManager.OnLifeSaverChangeStatus -= LifesaverUsed;
        facilitatorSessionManager.OnLifeSaverChangeStatus += LifesaverUsed;
    }

    public void LifesaverUsed(bool currentStatus)
    {
        transform.GetComponent<Image>().color = currentStatus ? lifesaverEnabledColor : normalColor;
        if (!currentStatus)
        {
            FindObjectOfType<FacilitatorSessionManager>().OnLifeSaverChangeStatus -= LifesaverUsed;
        }
    }
}
