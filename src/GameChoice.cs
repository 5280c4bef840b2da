/*
 * Menu handlers that record the chosen game variation in GameData and then move to the setup
 * scene.
 */
using UnityEngine;

public class GameChoice : MonoBehaviour
{
    public void Standard()
    {
        GameData.instance.Variation = GameVariation.STANDARD;
        GameManager.instance.TransitionToScene(SceneIndexes.SETUP);
    }
    public void CustomerOrder()
    {
        GameData.instance.Variation = GameVariation.CUSTOMER_ORDER;
        GameManager.instance.TransitionToScene(SceneIndexes.SETUP);
    }
}
