/*
 * Makes child BetterButtons behave as a single-choice group, deselecting and repainting every
 * child except the one passed in.
 */
using UnityEngine;

public class BetterToggleGroup : MonoBehaviour
{
    [SerializeField]
    private BetterButton[] buttons;
    void Start()
    {
        buttons = transform.GetComponentsInChildren<BetterButton>();
    }

    public void ResetButtons(BetterButton newActive)
    {
        // Buttons are looked up again on each call, so children added after Start are included;
        // inactive children are not returned by this lookup.
        BetterButton[] arr = transform.GetComponentsInChildren<BetterButton>();
        foreach (BetterButton button in arr)
        {
            if (button != newActive)
            {
                button.Reset(true);
            }
        }
    }
}
