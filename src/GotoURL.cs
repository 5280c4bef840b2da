/*
 * Opens a given URL through Unity's Application.OpenURL, for example from a button.
 */
using UnityEngine;

public class GotoURL : MonoBehaviour
{
    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }
}
