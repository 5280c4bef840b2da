/*
 * Button handler that returns to the title screen through GameManager's loading-screen transition.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BeardedManStudios.Forge.Networking.Unity;

public class ExitBtn : MonoBehaviour
{
    public void ExitGame()
    {
        GameManager.instance.TransitionToScene(SceneIndexes.TITLE_SCREEN);
    }
}
